/*
 * Stores the dictionaries of UserSettings in one JSON file under Application.persistentDataPath,
 * with one property per EEnvDict name, and reads them back. Write rewrites the whole file each
 * time. The ENV_CRYPTED dictionary goes out as a single encrypted Base64 string, and the others as
 * plain objects of string values. Read reverses this, and a missing file gives an empty map.
 * CleanSave deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Valbezo.Game
{
    /// <summary>
    /// The save file of UserSettings: a JSON object with one entry per dictionary; the ENV_CRYPTED dictionary
    /// is kept encrypted (EncryptorDecryptor).
    /// </summary>
    public static class UserSettingsSerialization
    {
        private const string FileName = "UserSettings.json";

        private static string SavePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        public static void Write(Dictionary<EEnvDict, Dictionary<string, string>> dictionaries)
        {
            Dictionary<string, object> file = new Dictionary<string, object>();
            foreach (KeyValuePair<EEnvDict, Dictionary<string, string>> pair in dictionaries)
            {
                if (pair.Key == EEnvDict.ENV_CRYPTED)
                {
                    // The dictionary is serialized to JSON first, so Read can deserialize the
                    // decrypted text the same way as a plain entry.
                    file[pair.Key.ToString()] = EncryptorDecryptor.Instance.EncryptAndBase64(JsonSerializer.Serialize(pair.Value));
                }
                else
                {
                    file[pair.Key.ToString()] = pair.Value;
                }
            }
            File.WriteAllText(SavePath, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static Dictionary<EEnvDict, Dictionary<string, string>> Read()
        {
            Dictionary<EEnvDict, Dictionary<string, string>> dictionaries = new Dictionary<EEnvDict, Dictionary<string, string>>();
            if (!File.Exists(SavePath))
            {
                return dictionaries;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(SavePath)))
                {
                    foreach (JsonProperty property in document.RootElement.EnumerateObject())
                    {
                        // A property whose name is not an EEnvDict member throws here; the catch
                        // logs it, and only the dictionaries read before it are returned.
                        EEnvDict dict = (EEnvDict)Enum.Parse(typeof(EEnvDict), property.Name);
                        string json = dict == EEnvDict.ENV_CRYPTED
                            ? EncryptorDecryptor.Instance.DecryptAndBase64(property.Value.GetString())
                            : property.Value.GetRawText();
                        if (json == null)
                        {
                            Debug.LogError("[Save] The " + property.Name + " values of the save cannot be read: left out");
                            continue;
                        }
                        dictionaries[dict] = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure lands here and keeps the dictionaries parsed so far, such as text
                // that is not JSON or an entry whose values are not strings.
                Debug.LogError("[Save] The save file " + SavePath + " is unreadable: " + e.Message);
            }
            return dictionaries;
        }

        public static void CleanSave()
        {
            if (File.Exists(SavePath))
            {
                // Only the file goes; values held by UserSettings stay in memory, and its next
                // Synchronize writes them out again.
                File.Delete(SavePath);
            }
            Debug.Log("[Save] Save file deleted");
        }
    }
}
