/*
 * Builds an id-keyed dictionary of colour entries and answers lookups from it: all entries, one
 * entry by id, or the entries in a category. The source is the programme colour list given to
 * AddColors, or the colour bank asset when that list is null or empty. AddColors rebuilds the
 * dictionary at once. The lookups build it lazily: GetAllColors does so when the dictionary is
 * null or empty, and the other two only when it is null.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;

[CreateAssetMenu(fileName = "ColorProvider", menuName = "CWTL/Color/ColorProvider", order = 2)]
public class ColorProvider : ScriptableObject, MelvoRio.CantWaitToLearn.Colors.ColorSelector.IColorProvider
{
    [SerializeField] private ColorBankConfig colorBank;
    [SerializeField] private Dictionary<string, ColorEntryRGBA> colorEntryDictionary;

    private List<ColorReference> programmeColorsList;

    private void GenerateColorDictionary()
    {
        // Each rebuild starts a fresh dictionary, so entries from an earlier source are dropped.
        colorEntryDictionary = new Dictionary<string, ColorEntryRGBA>();

        if (programmeColorsList == null || programmeColorsList.Count == 0)
        {
            colorEntryDictionary = new Dictionary<string, ColorEntryRGBA>();
            if (colorBank == null)
            {
                return;
            }

            foreach (var colorData in colorBank.colors)
            {
                // Dictionary.Add throws an ArgumentException if two bank entries share an id.
                colorEntryDictionary.Add(colorData.id, colorData);
            }

            return;
        }

        foreach (ColorReference color in programmeColorsList)
        {
            ColorEntryRGBA colorDataEntry = new ColorEntryRGBA
            {
                id = color.Id,
                name = color.Name,
                description = color.Description,
                color = color.Color
            };

            // hacky fix for identical coolor Id's
            if (colorEntryDictionary.ContainsKey(colorDataEntry.id))
            {
                // For programme colours, a repeated id overwrites the earlier entry. If two
                // references both have id "x", the second one is kept.
                colorEntryDictionary[colorDataEntry.id] = colorDataEntry;
            }
            else
            {
                colorEntryDictionary.Add(colorDataEntry.id, colorDataEntry);
            }
        }
    }

    public UniTask AddColors(List<ColorReference> programmeColors)
    {
        // Keeps the caller's list reference, so later rebuilds read that same list.
        programmeColorsList = programmeColors;
        GenerateColorDictionary();
        return UniTask.CompletedTask;
    }

    public Dictionary<string, ColorEntryRGBA> GetAllColors()
    {
        // If both sources are empty, every call rebuilds and still returns an empty dictionary.
        if (colorEntryDictionary == null || colorEntryDictionary.Count == 0)
        {
            GenerateColorDictionary();
        }

        return colorEntryDictionary;
    }

    public ColorEntryRGBA GetColorEntryById(string id)
    {
        if (colorEntryDictionary == null)
        {
            GenerateColorDictionary();
        }

        // The null check keeps ContainsKey from throwing; a missing or null id logs a warning and
        // returns null.
        if (id != null && colorEntryDictionary.ContainsKey(id))
        {
            return colorEntryDictionary[id];
        }

        Debug.LogWarning($"Color entry with ID '{id}' not found.");
        return null;
    }

    public List<ColorEntryRGBA> GetColorsByCategory(string category)
    {
        List<ColorEntryRGBA> categoryColors = new List<ColorEntryRGBA>();
        if (colorEntryDictionary == null)
        {
            GenerateColorDictionary();
        }

        foreach (var entry in colorEntryDictionary)
        {
            // Category is matched by exact, case-sensitive equality with the entry's description,
            // so a category "Gradients" only matches entries whose description is exactly
            // "Gradients".
            if (entry.Value.description == category)
            {
                categoryColors.Add(entry.Value);
            }
        }

        return categoryColors;
    }
}
