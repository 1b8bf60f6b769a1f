/*
 * A read-only Json.NET converter that turns an HTML colour string such as "#FF0000" into a Unity
 * Color. A null or blank string gives white, and a string that fails to parse logs an error;
 * writing throws NotSupportedException.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public class StringColorConverter : JsonConverter
    {
        public override bool CanWrite => false;

    
        /// <summary>
        /// Matches string-typed members, while ReadJson returns a Color.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, [CanBeNull] object existingValue,
            JsonSerializer serializer)
        {
            var raw = (string) reader.Value;
            var color = Color.white;

            // Parsing is skipped for null or whitespace input, so the white default is returned
            // without an error.
            if (!string.IsNullOrWhiteSpace(raw) && !ColorUtility.TryParseHtmlString(raw, out color))
            {
                Debug.LogError($"[{GetType().Name}] Invalid format for HTML Color string: '{raw}'");
            }

            return color;
        }

        public override void WriteJson(JsonWriter writer, [CanBeNull] object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
