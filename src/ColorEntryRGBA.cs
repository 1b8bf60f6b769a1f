/*
 * Serializable colour record whose color string has the form "rgba(r, g, b, a)". GetColor turns it
 * into a Unity Color, scaling the red, green and blue channels from 0–255 to 0–1 and keeping alpha
 * as written.
 */
using System;
using System.Globalization;
using UnityEngine;

[Serializable]
public class ColorEntryRGBA
{
    public string id;
    public string name;
    public string description;
    public string color;


    public Color GetColor()
    {
        Color parsedColor = new Color();
        // Remove "rgba(" and ")"
        string cleaned = color.Substring(5, color.Length - 6);
        string[] components = cleaned.Split(',');

        if (components.Length == 4)
        {
            // The numbers are parsed with the invariant culture so the decimal point is read the
            // same way on every device locale; for example, 128 / 255 gives about 0.502.
            float r = float.Parse(components[0].Trim(), CultureInfo.InvariantCulture) / 255;
            float g = float.Parse(components[1].Trim(), CultureInfo.InvariantCulture) / 255;
            float b = float.Parse(components[2].Trim(), CultureInfo.InvariantCulture) / 255;
            float a = float.Parse(components[3].Trim(), CultureInfo.InvariantCulture);

            parsedColor = new Color(r, g, b, a);
        }
        else
        {
            // When there are not exactly four parts, the default Color (0, 0, 0, 0) is returned
            // after logging.
            Debug.LogError("Invalid color format for ID: " + id);
        }

        return parsedColor;
    }
}
