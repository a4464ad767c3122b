/*
 * Keeps the player's named values as text, in one dictionary per EEnvDict, behind the lazily
 * created Instance. Each typed SetStoredValue turns its value into text and stores it through Set.
 * Each GetStoredValue finds that text through TryGet and parses it back, so a write and a later
 * read must use the same dictionary, key and type. Nothing reaches the disk until Synchronize
 * hands every dictionary to UserSettingsSerialization.Write. Restore replaces them all with what
 * Read returns, dropping values set since the last Synchronize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Valbezo.Game
{
    /// <summary>
    /// The player's save: named values in dictionaries (EEnvDict), kept as text. Synchronize() writes them to
    /// a file under Application.persistentDataPath (UserSettingsSerialization), Restore() reads them back.
    /// </summary>
    public class UserSettings
    {
        // Where the in-game statistics are kept (the stats menu reads them there too).
        public static readonly EEnvDict SAVE_ENV = EEnvDict.ENV_GLOBAL;

        private static UserSettings _instance;

        /// <summary>
        /// Created empty, so before Restore every GetStoredValue answers false; an inner dictionary
        /// appears on the first Set into its EEnvDict.
        /// </summary>
        private Dictionary<EEnvDict, Dictionary<string, string>> _dictionaries = new Dictionary<EEnvDict, Dictionary<string, string>>();

        public static UserSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserSettings();
                }
                return _instance;
            }
        }

        public bool GetStoredValue(EEnvDict dict, string key, out int value)
        {
            string text;
            // The out value is 0 and the result false when the key is missing or its text is not
            // an integer.
            value = 0;
            return TryGet(dict, key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public bool GetStoredValue(EEnvDict dict, string key, out bool value)
        {
            string text;
            value = false;
            // bool.ToString writes "True" or "False", which bool.TryParse reads back regardless of
            // case.
            return TryGet(dict, key, out text) && bool.TryParse(text, out value);
        }

        public bool GetStoredValue(EEnvDict dict, string key, out float value)
        {
            string text;
            value = 0f;
            // Invariant culture on both the write and the read keeps '.' as the decimal point, so
            // a save written under one locale reads the same under another.
            return TryGet(dict, key, out text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public bool GetStoredValue(EEnvDict dict, string key, out string value)
        {
            return TryGet(dict, key, out value);
        }

        /// <summary>
        /// Unlike the other overloads, value keeps what it held when the key is missing or
        /// malformed, since it is only assigned after all three parts parse.
        /// </summary>
        public bool GetStoredValue(EEnvDict dict, string key, ref Vector3 value)
        {
            string text;
            if (!TryGet(dict, key, out text))
            {
                return false;
            }
            // SetStoredValue writes the text as "x;y;z", so (1, 2.5, -3) becomes "1;2.5;-3"; any
            // other number of parts fails.
            string[] parts = text.Split(';');
            float x, y, z;
            if (parts.Length != 3
                || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
            {
                return false;
            }
            value = new Vector3(x, y, z);
            return true;
        }

        public void SetStoredValue(EEnvDict dict, string key, int value)
        {
            Set(dict, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetStoredValue(EEnvDict dict, string key, bool value)
        {
            Set(dict, key, value.ToString());
        }

        public void SetStoredValue(EEnvDict dict, string key, float value)
        {
            // The "R" format writes text that float.TryParse reads back to the same value.
            Set(dict, key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void SetStoredValue(EEnvDict dict, string key, string value)
        {
            Set(dict, key, value);
        }

        public void SetStoredValue(EEnvDict dict, string key, Vector3 value)
        {
            Set(dict, key, string.Join(";", value.x.ToString("R", CultureInfo.InvariantCulture),
                value.y.ToString("R", CultureInfo.InvariantCulture), value.z.ToString("R", CultureInfo.InvariantCulture)));
        }

        public void Synchronize()
        {
            UserSettingsSerialization.Write(_dictionaries);
            Debug.Log("[Save] Synchronized");
        }

        public void Restore()
        {
            // On a missing or unreadable file, Read gives an empty or partial map, and that is
            // what the game then holds.
            _dictionaries = UserSettingsSerialization.Read();
            Debug.Log("[Save] Restored");
        }

        private bool TryGet(EEnvDict dict, string key, out string value)
        {
            Dictionary<string, string> values;
            value = null;
            return _dictionaries.TryGetValue(dict, out values) && values.TryGetValue(key, out value);
        }

        private void Set(EEnvDict dict, string key, string value)
        {
            Dictionary<string, string> values;
            if (!_dictionaries.TryGetValue(dict, out values))
            {
                values = new Dictionary<string, string>();
                _dictionaries[dict] = values;
            }
            values[key] = value;
        }
    }
}
