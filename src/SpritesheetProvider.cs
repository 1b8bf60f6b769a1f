/*
 * Loads animated spritesheets described in a JSON catalogue and caches them by id. The catalogue
 * is read from content the first time SpritesheetEntryCollection is accessed. GetSpritesheetData
 * finds an entry and loads its numbered sheet images one after another until one is missing. It
 * then copies the frame settings and stores the result in spritesheetDataDict. Reset destroys
 * every cached sprite, clears unmanaged textures and empties both the cache and the catalogue, so
 * the next access reloads everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Programme.Provider;

[Serializable]
public class SpritesheetEntry
{
    public string spritesheetId { get; set; }
    public SpritesheetReference spritesheetReference { get; set; }
}

[Serializable]
public class SpritesheetReference
{
    public string hash;
    public string ext;
    public int frameWidth;
    public int frameHeight;
    public int emptyFrames;
    public int framesPerSecond;

    /// <summary>
    /// Joins hash and ext with nothing between them; GetSpritesheetData builds its numbered file
    /// names the same way, with the index inserted in between.
    /// </summary>
    public string Filename
    {
        get { return hash + ext; }
    }
}

/// <summary>
/// Runtime result for one id: the loaded sheets in file order plus the frame settings copied from
/// its reference.
/// </summary>
[Serializable]
public class SpritesheetData
{
    public string spritesheetId = "";
    public List<Sprite> spritesheets = new List<Sprite>();

    public int frameWidth;
    public int frameHeight;
    public int emptyFrames;
    public int framesPerSecond;
}

public class SpritesheetProvider : ImageProvider, IProgrammeResettableProvider
{
    /// <summary>
    /// Loads the catalogue on first read, and again after Reset has set it to null.
    /// </summary>
    public List<SpritesheetEntry> SpritesheetEntryCollection
    {
        get
        {
            if (spritesheetEntryCollection == null)
            {
                LoadEntryCollection();
            }

            return spritesheetEntryCollection;
        }

        protected set { spritesheetEntryCollection = value; }
    }

    protected Dictionary<string, SpritesheetData> spritesheetDataDict = new Dictionary<string, SpritesheetData>();

    protected List<SpritesheetEntry> spritesheetEntryCollection;

    protected string Path
    {
        get { return "imagecollection/spritesheetscollection.json"; }
    }

    public virtual void LoadEntryCollection()
    {
        spritesheetEntryCollection = contentService.LoadJson<List<SpritesheetEntry>>("content", Path);
    }

    public async UniTask<SpritesheetData> GetSpritesheetData(string spritesheetId)
    {
        // An id that is not in the catalogue returns null before the cache is even checked.
        var spritesheetEntry = SpritesheetEntryCollection.Find(i => i.spritesheetId == spritesheetId);
        if (spritesheetEntry == null)
        {
            return null;
        }

        if (spritesheetDataDict.ContainsKey(spritesheetId))
        {
            return spritesheetDataDict[spritesheetId];
        }

        SpritesheetData newSpritesheetData = new SpritesheetData();
        int i = 0;
        while (true)
        {
            // Example: hash "h" and ext ".png" give h0.png, h1.png and so on. The loop stops at
            // the first name for which GetSprite returns null, so a missing index ends the set,
            // and a missing index 0 caches an empty list.
            var spritesheetFilename = spritesheetEntry.spritesheetReference.hash + i + spritesheetEntry.spritesheetReference.ext;
            Sprite spritesheetSprite = await GetSprite(spritesheetFilename, "spritesheetProvider_texture_" + spritesheetId);
            if (spritesheetSprite == null)
            {
                break;
            }
            
            newSpritesheetData.spritesheets.Add(spritesheetSprite);
            i++;
        }
        
        newSpritesheetData.spritesheetId = spritesheetEntry.spritesheetId;
        newSpritesheetData.frameWidth = spritesheetEntry.spritesheetReference.frameWidth;
        newSpritesheetData.frameHeight = spritesheetEntry.spritesheetReference.frameHeight;
        newSpritesheetData.emptyFrames = spritesheetEntry.spritesheetReference.emptyFrames;
        newSpritesheetData.framesPerSecond = spritesheetEntry.spritesheetReference.framesPerSecond;

        spritesheetDataDict[spritesheetId] = newSpritesheetData;

        return newSpritesheetData;
    }

    public UniTask Reset()
    {
        foreach (SpritesheetData spritesheetData in spritesheetDataDict.Values)
        {
            foreach (var sprite in spritesheetData.spritesheets)
            {
                // Passing true lets DestroyImmediate destroy sprites that are assets as well.
                UnityEngine.Object.DestroyImmediate(sprite, true);
            }
        }
        
        ClearUnmanagedTextures();
        
        spritesheetDataDict.Clear();
        // Setting the property to null makes the next read reload the catalogue.
        SpritesheetEntryCollection = null;
        
        // All the work is done synchronously before an already completed task is returned.
        return UniTask.CompletedTask;
    }
}
