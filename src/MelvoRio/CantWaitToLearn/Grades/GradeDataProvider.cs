/*
 * Loads grade content from JSON files into a linked object graph and caches it. Each grade file
 * names buildings, and each building names lessons and an upgrades file; upgrades in turn name
 * minor upgrades, a character and an animal. LoadConfigFromJson rebuilds the shared grades,
 * building and lesson maps from scratch and also stores the grades under a programme id. The
 * public getters call it lazily when their map is null. GetGradesOfProgramme switches the remote
 * content to another programme, loads it and switches back, and Reset drops every cache so the
 * next access reloads.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Programme;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using MelvoRio.CantWaitToLearn.RemoteContent;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Grades
{
    public class GradeDataProvider : IGradeDataProvider, IProgrammeResettableProvider
    {
        [Inject] readonly PersistentContentService contentService;
        [Inject] readonly IRemoteContentService remoteContentService;

        public const int MAX_NUMBER_OF_GRADES = 4;

        /// <summary>
        /// Grades per programme id, filled by LoadConfigFromJson. The Grade objects here are the
        /// same instances held in gradesConfig for the programme loaded last.
        /// </summary>
        public Dictionary<string, GradesConfig> cachedGradeConfigs = new Dictionary<string, GradesConfig>();

        // Cache loaded building dictionary
        private Dictionary<string, Building> buildingsById;

        // Cache loaded lessons dictionary
        private Dictionary<string, Lesson> lessonsByLessonId;

        public List<Grade> Grades
        {
            get
            {
                // Any access with no config loaded triggers a full load of the current programme,
                // which also replaces both maps.
                if (gradesConfig == null) LoadConfigFromJson();
                return gradesConfig.Grades;
            }
        }

        public IEnumerable<Grade> NonDemoGrades => Grades.Where(grade => !grade.IsDemoGrade);

        /// <summary>
        /// Grades of whichever programme LoadConfigFromJson ran for last; the building and lesson
        /// maps belong to the same load.
        /// </summary>
        private GradesConfig gradesConfig;

        public Dictionary<string, Building> BuildingsById
        {
            get
            {
                if (buildingsById == null) LoadConfigFromJson();

                return buildingsById;
            }
        }

        public Dictionary<string, Lesson> LessonsByLessonId
        {
            get
            {
                if (lessonsByLessonId == null) LoadConfigFromJson();

                return lessonsByLessonId;
            }
        }

        /// <summary>
        /// Null when no grade is flagged as demo. DemoExercise then falls through its
        /// null-conditional chain to null, as it also does when the first building, lesson or
        /// configuration is missing.
        /// </summary>
        public Grade DemoGrade => Grades.FirstOrDefault(grade => grade.IsDemoGrade);

        public ButtonConfig DemoExercise => DemoGrade?.Buildings?.FirstOrDefault()?.Lessons?.FirstOrDefault()?.Configuration?.FirstOrDefault();

        /// <summary>
        /// Scans every lesson's configuration list and returns the first lesson holding a matching
        /// exercise id, or null if none does. The cost grows with all configurations loaded, and
        /// when two lessons share an exercise id, which one is returned follows dictionary order.
        /// </summary>
        public Lesson LessonByExerciseId(string exerciseId)
        {
            if (lessonsByLessonId == null) LoadConfigFromJson();

            foreach (string lessonId in lessonsByLessonId.Keys)
            {
                if (lessonsByLessonId[lessonId].Configuration.Find(x => x.ExerciseId == exerciseId) != null)
                {
                    return lessonsByLessonId[lessonId];
                }
            }

            return null;
        }

        /// <summary>
        /// Clearing the fields rather than reloading means the next getter call loads the content
        /// for whatever programme is current at that moment.
        /// </summary>
        public UniTask Reset()
        {
            gradesConfig = null;
            buildingsById = null;
            lessonsByLessonId = null;
            cachedGradeConfigs.Clear();
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Results are cached by programme id, so a second call for the same id returns the stored
        /// config without touching remote content. Example: with programme A current and B
        /// requested, B's content is loaded and parsed into the cache, then A is loaded and parsed
        /// again so the shared maps describe A. If no programme was current, the shared maps stay
        /// on B.
        /// </summary>
        public GradesConfig GetGradesOfProgramme(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme)
        {
            if (!cachedGradeConfigs.ContainsKey(programme.Id)) // If was not loaded
            {
                if (remoteContentService.CurrentProgramme == programme)
                {
                    // Current Programme already correctly loaded, so load programme
                    LoadConfigFromJson(programme);
                }
                else
                {
                    // A different programme was loaded for the current programme
                    MelvoRio.CantWaitToLearn.Programme.Model.Programme previous = remoteContentService.CurrentProgramme;

                    // First load and store the requested programme
                    remoteContentService.LoadProgrammeContent(programme);
                    LoadConfigFromJson(programme);

                    // After loading it, load back the previous one
                    // So the content is correct again
                    if (previous != null)
                    {
                        // Reparsing the previous programme also rewrites its cache entry with
                        // fresh Grade objects.
                        remoteContentService.LoadProgrammeContent(previous);
                        LoadConfigFromJson(previous);
                    }
                }
            }

            return cachedGradeConfigs[programme.Id];
        }

        /// <summary>
        /// Every call starts with new maps and a new config, so data from an earlier load is
        /// dropped. A null programme falls back to the current remote one, whose id keys the cache
        /// entry this call overwrites. The file lists come from contentService rather than from the
        /// programme argument, so the content read is whatever the service holds at call time.
        /// </summary>
        public void LoadConfigFromJson(MelvoRio.CantWaitToLearn.Programme.Model.Programme programme = null)
        {
            buildingsById = new Dictionary<string, Building>();
            lessonsByLessonId = new Dictionary<string, Lesson>();
            gradesConfig = new GradesConfig();

            if (programme == null) programme = remoteContentService.CurrentProgramme;
            cachedGradeConfigs[programme.Id] = new GradesConfig();

            // Names come back without extension. References in the JSON are matched against them
            // ignoring case, and the extension is added back when loading.
            List<string> gradeFiles = contentService.GetAllFileNamesWithoutExtension("content", "grades", "*.json");
            List<string> buildingFiles = contentService.GetAllFileNamesWithoutExtension("content", "buildings", "*.json");
            List<string> lessonFiles = contentService.GetAllFileNamesWithoutExtension("content", "lessons", "*.json");
            List<string> backgroundFiles = contentService.GetAllFileNamesWithoutExtension("content", "backgrounds", "*.json");
            List<string> upgradeFiles = contentService.GetAllFileNamesWithoutExtension("content", "upgrades", "*.json");
            List<string> majorUpgradeFiles = contentService.GetAllFileNamesWithoutExtension("content", "upgrades/majorupgrades", "*.json");
            List<string> minorUpgradeFiles = contentService.GetAllFileNamesWithoutExtension("content", "upgrades/minorupgrades", "*.json");
            List<string> animalFiles = contentService.GetAllFileNamesWithoutExtension("content", "upgrades/animals", "*.json");
            List<string> characterFiles = contentService.GetAllFileNamesWithoutExtension("content", "upgrades/characters", "*.json");

            foreach (string gradeFileName in gradeFiles)
            {
                Grade grade = contentService.LoadJson<Grade>("content", $"grades/{gradeFileName}.json");
                // Kept per grade, so buildings link only within a grade. Lessons chain through all
                // buildings of the grade: the first lesson of a building points back to the last
                // lesson of the building before it.
                Building previousBuilding = null;
                Lesson previousLesson = null;

                for (int i = 0; i < grade.BuildingReferences.Count; i++)
                {
                    // Get building
                    string buildingFileName = buildingFiles.Find(x => x.Equals(grade.BuildingReferences[i], StringComparison.OrdinalIgnoreCase));
                    Building buildingContent = contentService.LoadJson<Building>("content", $"buildings/{buildingFileName}.json");
                    buildingContent.Grade = grade;
                    // Add throws on a repeated building id, and this call is outside any try, so
                    // the exception leaves the whole load.
                    buildingsById.Add(buildingContent.BuildingId, buildingContent);

                    // Get lessons
                    for (int j = 0; j < buildingContent.LessonReferences.Count; j++)
                    {
                        // Case-sensitive, so references without the lowercase word lesson are
                        // skipped without marking the building incomplete.
                        if (buildingContent.LessonReferences[j].Contains("lesson"))
                        {
                            try
                            {
                                // Get lesson
                                string lessonFileName = lessonFiles.Find(x => x.Equals(buildingContent.LessonReferences[j], StringComparison.OrdinalIgnoreCase));

                                // A missing lesson file marks the building incomplete and stops
                                // reading its lessons; lessons read before it stay linked.
                                if (String.IsNullOrEmpty(lessonFileName))
                                {
                                    buildingContent.ContentComplete = false;
                                    break;
                                }
                                else
                                {
                                    Lesson lessonContent = contentService.LoadJson<Lesson>("content", $"lessons/{lessonFileName}.json");
                                    lessonContent.Building = buildingContent;
                                    lessonContent.PreviousLesson = previousLesson;

                                    if (previousLesson != null) previousLesson.NextLesson = lessonContent;

                                    lessonContent.Configuration.ForEach(c => c.Lesson = lessonContent);

                                    // A repeated lesson id throws here and lands in the catch
                                    // below, which also ends this building's lessons.
                                    lessonsByLessonId.Add(lessonContent.LessonId, lessonContent);
                                    buildingContent.Lessons.Add(lessonContent);
                                    previousLesson = lessonContent;
                                }
                            }
                            catch (Exception e)
                            {
                                // Logs no file name, unlike the upgrade failures, so only the
                                // exception message points to the lesson.
                                Debug.Log("FAILED");
                                Debug.Log(e.Message);
                                buildingContent.ContentComplete = false;
                                break;
                            }
                        }
                    }

                    // Get upgrades
                    string upgradesFileName = upgradeFiles.Find(x => x.Equals($"upgrades-{grade.BuildingReferences[i]}", StringComparison.OrdinalIgnoreCase));
                    UpgradeBuilding upgradesBuilding = contentService.LoadJson<UpgradeBuilding>("content", $"upgrades/{upgradesFileName}.json");
                    // Major upgrades are read only when LoadJson hands back an object.
                    if (upgradesBuilding != null)
                    {
                        for (int j = 0; j < upgradesBuilding.MajorUpgradeReferences.Count; j++)
                        {
                            try
                            {
                                // Get Major Upgrade content
                                string majorUpgradeFileName = majorUpgradeFiles.Find(x => x.Equals(upgradesBuilding.MajorUpgradeReferences[j], StringComparison.OrdinalIgnoreCase));

                                if (String.IsNullOrEmpty(majorUpgradeFileName))
                                {
                                    buildingContent.ContentComplete = false;
                                    break;
                                }
                                else
                                {
                                    MajorUpgrade majorUpgradeContent = contentService.LoadJson<MajorUpgrade>("content", $"upgrades/majorupgrades/{majorUpgradeFileName}.json");
                                    majorUpgradeContent.Building = buildingContent;

                                    // Add Minor Upgrade content
                                    for (int k = 0; k < majorUpgradeContent.MinorUpgradeReferences.Count; k++)
                                    {
                                        try
                                        {
                                            string minorUpgradeFileName = minorUpgradeFiles.Find(x => x.Equals(majorUpgradeContent.MinorUpgradeReferences[k], StringComparison.OrdinalIgnoreCase));

                                            // A missing minor upgrade ends only the minor loop;
                                            // the major upgrade still gets its character and
                                            // animal and is added.
                                            if (String.IsNullOrEmpty(minorUpgradeFileName))
                                            {
                                                buildingContent.ContentComplete = false;
                                                break;
                                            }
                                            else
                                            {
                                                MinorUpgrade minorUpgradeContent = contentService.LoadJson<MinorUpgrade>("content", $"upgrades/minorupgrades/{minorUpgradeFileName}.json");
                                                minorUpgradeContent.MajorUpgrade = majorUpgradeContent;
                                                majorUpgradeContent.MinorUpgrades.Add(minorUpgradeContent);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Debug.Log($"[GradeDataProvider] fail read on: {majorUpgradeContent.MinorUpgradeReferences[k]}");
                                            Debug.Log(e.Message);
                                            buildingContent.ContentComplete = false;
                                            break;
                                        }
                                    };

                                    // Add Character content
                                    try
                                    {
                                        string characterFileName = characterFiles.Find(x => x.Equals(majorUpgradeContent.CharacterId, StringComparison.OrdinalIgnoreCase));
                                        string filePath = $"upgrades/characters/{characterFileName}.json";
                                        Character characterContent = contentService.LoadJson<Character>("content", filePath);
                                        majorUpgradeContent.Character = characterContent;
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.Log($"[GradeDataProvider] fail read on: {majorUpgradeContent.CharacterId}");
                                        Debug.Log(e.Message);
                                        buildingContent.ContentComplete = false;
                                        // This break, and the animal one below, leave the major
                                        // upgrade loop, so the current major upgrade is not added
                                        // and later ones are not read.
                                        break;
                                    }

                                    // Add Animal content
                                    try
                                    {
                                        string animalFileName = animalFiles.Find(x => x.Equals(majorUpgradeContent.AnimalId, StringComparison.OrdinalIgnoreCase));
                                        string filePath = $"upgrades/animals/{animalFileName}.json";
                                        // Animals are read as the Character type, the same type
                                        // used for characters above.
                                        Character animalContent = contentService.LoadJson<Character>("content", filePath);
                                        majorUpgradeContent.Animal = animalContent;
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.Log($"[GradeDataProvider] fail read on: {majorUpgradeContent.AnimalId}");
                                        Debug.Log(e.Message);
                                        buildingContent.ContentComplete = false;
                                        break;
                                    }

                                    buildingContent.MajorUpgrades.Add(majorUpgradeContent);
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.Log($"[GradeDataProvider] fail read on: {upgradesBuilding.MajorUpgradeReferences[j]}");
                                Debug.Log(e.Message);
                                buildingContent.ContentComplete = false;
                                break;
                            }
                        };
                    }

                    // Add to grade content
                    buildingContent.PreviousBuilding = previousBuilding;
                    if (previousBuilding != null) previousBuilding.NextBuilding = buildingContent;
                    grade.Buildings.Add(buildingContent);

                    // Get background 
                    string backgroundFileName = backgroundFiles.Find(x => x.Equals($"backgrounds-{grade.GradeId}", StringComparison.OrdinalIgnoreCase));

                    try
                    {
                        GradeBackgrounds gradeBackground = contentService.LoadJson<GradeBackgrounds>("content", $"backgrounds/{backgroundFileName}.json");
                        grade.GradeBackgrounds = gradeBackground;
                    }
                    catch (Exception e)
                    {
                        Debug.Log($"[GradeDataProvider] fail read on: backgrounds/{backgroundFileName}.json");
                        Debug.Log(e.Message);
                        // Unlike the other failures, this one does not mark the building. The
                        // break leaves the building loop, so later buildings of the grade are not
                        // read, while the grade itself is still added.
                        break;
                    }

                    previousBuilding = buildingContent;
                }

                // The same Grade instance goes into both the shared config and the programme's
                // cache entry.
                gradesConfig.Grades.Add(grade);
                cachedGradeConfigs[programme.Id].Grades.Add(grade);
            }
        }
    }
}
