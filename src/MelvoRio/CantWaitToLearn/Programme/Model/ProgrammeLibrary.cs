using System.Collections.Generic;
using System.Linq;
using static MelvoRio.CantWaitToLearn.RemoteConfiguration.CWTLRemoteConfig;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Programme.Model
{
    /// <summary>
    /// All available programmes that a player can play within the app, configured and ready to start
    /// </summary>
    public class  ProgrammeLibrary 
    {
        /// <summary>
        /// Keeps insertion order and does not reject duplicates, so a repeated Id can appear more
        /// than once here.
        /// </summary>
        public List<Model.Programme> Programmes { get; private set; } = new List<Model.Programme>();
    
        /// <summary>
        /// The currently active programme. Some systems and Views rely on the active programme to do their job.
        /// </summary>
        private Model.Programme currentProgramme;
    
        public IEnumerable<string> ProgrammeIds
        {
            // Evaluated lazily, so each enumeration reflects the list as it is at that moment.
            get { return Programmes.Select(p => p.Id); }        
        }
        
        public IEnumerable<string> ProgrammeLabels
        {
            get { return Programmes.Select(p => p.Label); }        
        }
        
        public Model.Programme CurrentProgramme
        {
            get => currentProgramme;
            // Only SetCurrentProgramme assigns this, and every change is logged with the old and
            // new Id.
            private set
            {
                Debug.Log($"[ProgrammeLibrary] Changing current programme from '{currentProgramme?.Id}' to '{value?.Id}'.");
                currentProgramme = value;
            }
        }

        public bool HasMultipleProgrammesAvailable => Programmes.Count > 1;
        
        public bool HasCurrentProgramme => CurrentProgramme != null;
    
        /// <summary>
        /// Accepts null, which clears the current programme so that HasCurrentProgramme turns
        /// false.
        /// </summary>
        public void SetCurrentProgramme(Model.Programme programme)
        {
            CurrentProgramme = programme;
        }

        /// <summary>
        /// Returns the first match, or null when the id is unknown; with duplicate Ids the earliest
        /// added wins.
        /// </summary>
        public Model.Programme GetProgrammeById(string id)
        {
            return this.Programmes.FirstOrDefault(p => p.Id == id);
        }
        
        /// <summary>
        /// A programme will be available for the user to select in the Programme selection screen.
        /// Can be called multiple times.
        /// </summary>
        public void AddProgrammes(params Model.Programme[] programmeConfigs)
        {
            // Appends without checking for duplicates, so adding the same programme twice lists it
            // twice.
            Programmes.AddRange(programmeConfigs);
        }

        /// <summary>
        /// Removes all programme references from this library.
        ///
        /// Use this method only when resetting the library before re-adding programmes.
        /// </summary>
        public void ClearProgrammes()
        {
            // Leaves CurrentProgramme untouched, so it can still point to a programme that is no
            // longer in the list.
            Programmes.Clear();
        }

    }
}
