/*
 * Saves and loads objects as JSON text through Unity's JsonUtility, optionally passing the text
 * through AesManager. It also provides wrapper classes for lists and dictionaries, which
 * JsonUtility cannot write on their own. Read and write failures are logged rather than thrown,
 * and the JSON text is logged on each save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Delta.Utility
{
    public static class JsonUtilityExtensions
    {
        public static void SaveToJson<T>(T data, string filePath, bool encrypt = false)
        {
            string json = encrypt ? AesManager.Encrypt(JsonUtility.ToJson(data)) : JsonUtility.ToJson(data);
            Debug.Log("JsonDataManager.SaveToJson: Save Json Data - " + json);

            // A blank path ends the save after the JSON has been built and logged, so nothing is
            // written.
            if (string.IsNullOrWhiteSpace(filePath)) return;

            var directoryName = Path.GetDirectoryName(filePath);
            // Creates missing parent folders so the writer can open the file.
            if (directoryName != null && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            // The false argument overwrites any existing file instead of appending.
            using (StreamWriter streamWriter = new StreamWriter(filePath, false))
            {
                try
                {
                    streamWriter.Write(json);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        public static void SaveToJson<TKey, TValue>(Dictionary<TKey, TValue> data, string filePath)
        {
            // Wraps the dictionary so its OnBeforeSerialize turns it into key and value lists;
            // this overload writes plain text and does not create folders.
            var json = JsonUtility.ToJson(new Serialization<TKey, TValue>(data));
            Debug.Log("JsonDataManager.SaveToJson: Save Json Data - " + json);

            using (StreamWriter streamWriter = new StreamWriter(filePath, false))
            {
                try
                {
                    streamWriter.Write(json);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        public static T LoadFromJsonData<T>(string filePath, bool decrypt = false) where T : new()
        {
            // A nonexistent file yields a fresh new T(), while a read or parse error below yields
            // default(T), which is null for reference types.
            if (!File.Exists(filePath)) return new T();

            T data = default(T);
            try
            {
                using (FileStream backupFileStream = new FileStream(filePath, FileMode.Open))
                using (StreamReader backupReader = new StreamReader(backupFileStream))
                {
                    // The decrypt flag must match the encrypt flag used when the file was saved.
                    var str = decrypt ? AesManager.Decrypt(backupReader.ReadToEnd()) : backupReader.ReadToEnd();
                    Debug.Log("JsonDataManager.LoadFromJsonData: StreamReader Read - " + str);
                    data = JsonUtility.FromJson<T>(str);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return data;
        }

        [Serializable]
        public class Serialization<T>
        {
            /// <summary>
            /// JsonUtility needs an object at the top level, so a list is stored in this field
            /// instead.
            /// </summary>
            [SerializeField]
            List<T> target;
            public List<T> ToList() { return target; }

            public Serialization(List<T> target)
            {
                this.target = target;
            }
        }

        [Serializable]
        public class Serialization<TKey, TValue> : ISerializationCallbackReceiver //Serialize to a dictionary
        {
            [SerializeField]
            List<TKey> keys;
            [SerializeField]
            List<TValue> values;
            public Dictionary<TKey, TValue> Target;
            public Dictionary<TKey, TValue> ToDictionary() { return Target; }

            public Serialization(Dictionary<TKey, TValue> target)
            {
                Target = target;
            }

            public Serialization()
            {
                Target = new Dictionary<TKey, TValue>();
            }

            public void OnBeforeSerialize()
            {
                // Keys and values are copied in the same enumeration order, so the two lists pair
                // by index.
                keys = new List<TKey>(Target.Keys);
                values = new List<TValue>(Target.Values);
            }

            public void OnAfterDeserialize()
            {
                // Mismatched lengths are cut to the shorter list: keys a, b, c with values 1, 2
                // give { a: 1, b: 2 }. A repeated key makes Add throw.
                var count = Math.Min(keys.Count, values.Count);
                Target = new Dictionary<TKey, TValue>(count);
                for (var i = 0; i < count; ++i)
                {
                    Target.Add(keys[i], values[i]);
                }
            }
        }
    }
}
