/*
 * Wraps Unity's PlayerPrefs with typed accessors keyed by enum members, whose ToString names
 * become the stored keys. Every setter and delete writes to disk at once through Save. Longs are
 * kept as strings, and bools and enums as ints, since PlayerPrefs stores only int, float and
 * string.
 */
using System;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Utils {
    public static class PlayerPrefsUtils {
        public static void Delete(PlayerPrefStrings key) {
            Delete(key.ToString());
        }

        public static void Delete(PlayerPrefBools key) {
            Delete(key.ToString());
        }

        public static void Delete(PlayerPrefInts key) {
            Delete(key.ToString());
        }

        /// <summary>
        /// Accepts any enum, so it can check keys from every key family.
        /// </summary>
        public static bool HasKey(Enum key) {
            return PlayerPrefs.HasKey(key.ToString());
        }

        public static string GetString(PlayerPrefStrings key, string defaultValue = "") {
            return GetString(key.ToString(), defaultValue);
        }

        public static string GetString(string key, string defaultValue = "") {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(PlayerPrefStrings key, string value) {
            SetString(key.ToString(), value);
        }

        public static void SetString(string key, string value) {
            PlayerPrefs.SetString(key.ToString(), value);
            Save();
        }

        public static int GetInt(PlayerPrefInts key, int defaultValue = -1) {
            return PlayerPrefs.GetInt(key.ToString(), defaultValue);
        }

        public static void SetInt(PlayerPrefInts key, int value) {
            PlayerPrefs.SetInt(key.ToString(), value);
            Save();
        }

        public static long GetLong(PlayerPrefInts key, long defaultValue = -1L)
        {
            return GetLong(key.ToString(), defaultValue);
        }

        public static void SetLong(PlayerPrefInts key, long value)
        {
            SetLong(key.ToString(), value);
        }

        public static long GetLong(string key, long defaultValue = -1L)
        {
            // A missing key yields the default's own text, so it parses back to defaultValue; a
            // stored non-numeric string such as "abc" is logged and gives -1, whatever
            // defaultValue is.
            string stringValue = PlayerPrefs.GetString(key.ToString(), defaultValue.ToString());
            try
            {
                long longValue = long.Parse(stringValue);
                return longValue;
            }
            catch (Exception e)
            {
                Debug.LogError(String.Format("[PlayerPrefsUtil] GetLong, couldn't parse the following string to long: '{0}', reason: {1}", stringValue, e));
                return -1L;
            }
        }

        public static void SetLong(string key, long value)
        {
            PlayerPrefs.SetString(key.ToString(), value.ToString());
            Save();
        }

        /// <summary>
        /// SetBool stores 1 or 0; any nonzero int reads as true, and defaultValue applies only when
        /// the key is absent.
        /// </summary>
        public static bool GetBool(PlayerPrefBools key, bool defaultValue = false) {
            return PlayerPrefs.HasKey(key.ToString()) ? PlayerPrefs.GetInt(key.ToString(), defaultValue: 0) != 0 : defaultValue;
        }

        public static void SetBool(PlayerPrefBools key, bool value) {
            PlayerPrefs.SetInt(key.ToString(), value ? 1 : 0);
            Save();
        }

        public static void SetEnum<T>(PlayerPrefEnums key, T value) where T : Enum {
            try {
                // The cast through object unboxes to int, which succeeds only for int-backed
                // enums; otherwise it throws, the error is logged and nothing is written.
                PlayerPrefs.SetInt(key.ToString(), (int)(object)value);
                Save();
            }
            catch (Exception e) {
                Debug.LogError(e);
            }
        }

        public static T GetEnum<T>(PlayerPrefEnums key, T defaultValue = default) where T : Enum {
            try {
                // The stored int is unboxed into T; on a cast failure the error is logged and
                // default(T) is returned, not defaultValue.
                return PlayerPrefs.HasKey(key.ToString())
                           ? (T)(object)PlayerPrefs.GetInt(key.ToString())
                           : defaultValue;
            }
            catch (Exception e) {
                Debug.LogError(e);
                return default;
            }
        }

        private static void Delete(string key) {
            PlayerPrefs.DeleteKey(key);
            Save();
        }

        /// <summary>
        /// Called after each change so that changes reach disk immediately rather than when the
        /// application quits.
        /// </summary>
        private static void Save() {
            PlayerPrefs.Save();
        }
    }
}
