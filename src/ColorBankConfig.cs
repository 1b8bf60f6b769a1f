/*
 * Editor-side colour bank asset holding a list of colour entries, which its context menu command
 * replaces with the entries parsed from a JSON text asset named "colors" in a Resources folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "ColorBank", menuName = "CWTL/Color/ColorBank", order = 1)]
public class ColorBankConfig : ScriptableObject
{
    public List<ColorEntryRGBA> colors;

    [ContextMenu("Load From JSON")]
    public void LoadFromJSON()
    {
        TextAsset colorJson = Resources.Load<TextAsset>("colors");
        if (colorJson == null)
        {
            Debug.LogError("Failed to load colors JSON file from Resources folder.");
            return;
        }

        // JsonUtility cannot read a bare top-level array, so the JSON is read into the
        // ColorListData wrapper and its colors list is taken.
        var colorData = JsonUtility.FromJson<ColorListData>(colorJson.text);
        // Replaces the whole list, so any entries added by hand are lost.
        colors = colorData.colors;
    }

    [Serializable]
    private class ColorListData
    {
        public List<ColorEntryRGBA> colors;
    }
}
