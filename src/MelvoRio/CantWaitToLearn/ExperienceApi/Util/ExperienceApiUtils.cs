/*
 * Helps build TinCan statement parts: an en-US language map, absolute URI strings resolved against
 * ExperienceApiConfig.BASE_URI, and Extensions objects whose keys pass through that resolution.
 * ConstructExtensions starts from an empty JObject, while AddFieldsToExtensions extends an
 * existing Extensions. Both return a new Extensions. GetReadableStatement renders a statement as a
 * single short line.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TinCan;
using UnityEngine;
using MelvoRio.CantWaitToLearn.ExperienceApi.Model;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Util
{
    public static class ExperienceApiUtils
    {
        public static LanguageMap ConstructEnglishLanguageMap(string text)
        {
            var maps = new LanguageMap();
            // we are only supporting english language for now
            maps.Add("en-US", text);
            return maps;
        }

        public static string ConstructUriString(string relativeUri)
        {
            var constructedUri = new Uri(ExperienceApiConfig.BASE_URI, relativeUri);
            return constructedUri.ToString();
        }

        /// <summary>
        /// Same resolution as ConstructUriString: a relative string lands under BASE_URI, and an
        /// already absolute string is returned unchanged.
        /// </summary>
        public static string ConstructUri(string relativeUri)
        {
            var constructedUri = new Uri(ExperienceApiConfig.BASE_URI, relativeUri);
            return constructedUri.ToString();
        }
        
        public static Extensions ConstructExtensions(Dictionary<string, JToken> fields)
        {
            var obj = new JObject();

            foreach (var field in fields)
            {
                var key = ConstructUri(field.Key);
                // JObject.Add throws if the key is already present. A dictionary holding both a
                // short key and its absolute form, such as "context-extensions/age" and
                // ContextExtensions.AGE, fails here.
                obj.Add(key, field.Value);
            }

            return new Extensions(obj);
        }

        public static Extensions AddFieldsToExtensions(Extensions extensions, Dictionary<string, JToken> fields)
        {
            var extensionsJObject = extensions.ToJObject();

            foreach (var field in fields)
            {
                var key = ConstructUri(field.Key);
                // Existing extension keys are not overwritten; a field that repeats one makes Add
                // throw.
                extensionsJObject.Add(key, field.Value);
            }

            return new Extensions(extensionsJObject);
        }

        // for debugging purposes
        public static string GetReadableStatement(Statement statement)
        {
            var statementJObject = statement.ToJObject();
            try
            {
                // A missing actor, verb, display or object makes the next index run on null and
                // throw, so the catch returns the whole JSON instead. A display without "en-US"
                // only yields an empty verb.
                var actorName = $"{statementJObject["actor"]["name"]}";
                var verb = $"{statementJObject["verb"]["display"]["en-US"]}";
                var objectId = $"{statementJObject["object"]["id"]}";

                return string.Join(" ", actorName, verb, objectId);
            }
            catch (Exception)
            {
                return statementJObject.ToString();
            }
        }
    }
}
