// Stand-in of the phone's IsolatedStorageSettings: a dictionary that Save() writes to a file in the
// app's storage folder and the next launch reads back. The host can point that folder elsewhere.
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        internal static string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IsolatedStore");
        static IsolatedStorageSettings current;
        Dictionary<string, object> values = new Dictionary<string, object>();

        static string FilePath => Path.Combine(Folder, "__ApplicationSettings");

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (current == null)
                {
                    current = new IsolatedStorageSettings();
                    if (File.Exists(FilePath))
                        using (var stream = File.OpenRead(FilePath))
                            current.values = (Dictionary<string, object>)new BinaryFormatter().Deserialize(stream);
                }
                return current;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public void Add(string key, object value) => values.Add(key, value);

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            using (var stream = File.Create(FilePath))
                new BinaryFormatter().Serialize(stream, values);
        }

        /// <summary>A new process reads the file again.</summary>
        internal static void Forget() => current = null;
    }
}
