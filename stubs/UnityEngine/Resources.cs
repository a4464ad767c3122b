// Stand-in for UnityEngine.Resources (Unity 4 API): assets are files under the game's
// src/Assets/Resources/, copied next to the build output as Resources/. A path names a file without its
// extension. A text file is a TextAsset; a .json file whose "$type" names a ScriptableObject class is
// read into a new instance of it (a string given for an asset-typed field is the Resources path of that asset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static string Folder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (!_loaded.TryGetValue(path, out asset) || Object.IsNull(asset))
            {
                asset = ReadAsset(path);
                if (asset == null)
                {
                    return null;
                }
                _loaded[path] = asset;
            }
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (Object o in Object._allObjects)
            {
                if (type.IsInstanceOfType(o) && !o._destroyed)
                {
                    found.Add(o);
                }
            }
            return Object.ToTypedArray(found, type);
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(_loaded))
            {
                // Unity refuses GameObjects and Components here. This stub accepts any object and
                // only drops it from the load cache, so the next Load reads the file again into a
                // new object.
                if (pair.Value == (object)assetToUnload)
                {
                    _loaded.Remove(pair.Key);
                }
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unlike Unity, nothing is unloaded, and the operation returned is already done.
            AsyncOperation done = new AsyncOperation();
            done._isDone = true;
            return done;
        }

        private static Object ReadAsset(string path)
        {
            string file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            string text = File.ReadAllText(file);
            Object asset = null;
            if (Path.GetExtension(file) == ".json")
            {
                asset = ReadScriptableObject(text);
            }
            if (asset == null)
            {
                // Any file other than a ScriptableObject .json becomes a TextAsset of its text,
                // images and sounds included, while Unity imports those as textures, audio clips
                // and so on.
                TextAsset textAsset = new TextAsset();
                textAsset._text = text;
                asset = textAsset;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(Folder, path.Replace('\\', '/'));
            string directory = Path.GetDirectoryName(full);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            string wanted = Path.GetFileName(full);
            foreach (string file in Directory.GetFiles(directory))
            {
                if (Path.GetFileNameWithoutExtension(file) == wanted && Path.GetExtension(file) != ".cs")
                {
                    return file;
                }
            }
            return null;
        }

        private static Object ReadScriptableObject(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                JsonElement root = document.RootElement;
                JsonElement typeName;
                if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("$type", out typeName))
                {
                    return null;
                }
                Type type = FindType(typeName.GetString());
                if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    Debug.LogError("[Resources] no ScriptableObject class named " + typeName.GetString());
                    return null;
                }
                return (Object)ReadValue(root, type);
            }
        }

        private static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        private static object ReadValue(JsonElement json, Type type)
        {
            if (json.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type) && json.ValueKind == JsonValueKind.String)
            {
                return Load(json.GetString(), type);
            }
            if (type == typeof(string))
            {
                return json.GetString();
            }
            if (type == typeof(bool))
            {
                return json.GetBoolean();
            }
            if (type.IsEnum)
            {
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt32());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(json.GetDouble(), type);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, json.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in json.EnumerateArray())
                {
                    array.SetValue(ReadValue(item, element), i++);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (JsonElement item in json.EnumerateArray())
                {
                    list.Add(ReadValue(item, element));
                }
                return list;
            }
            object value = Activator.CreateInstance(type, true);
            foreach (FieldInfo field in SceneCloner.SerializedFields(type))
            {
                JsonElement fieldJson;
                if (json.TryGetProperty(field.Name, out fieldJson))
                {
                    field.SetValue(value, ReadValue(fieldJson, field.FieldType));
                }
            }
            return value;
        }
    }
}
