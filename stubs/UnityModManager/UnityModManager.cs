// Stand-in for Unity Mod Manager (UnityModManagerNet): the mod entry a mod is handed, its logger
// (to the console), and the loader that reads a mod folder's Info.json and calls its entry method.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace UnityModManagerNet
{
    public class UnityModManager
    {
        [DataContract]
        public class ModInfo
        {
            [DataMember] public string Id;
            [DataMember] public string DisplayName;
            [DataMember] public string Version;
            [DataMember] public string AssemblyName;
            [DataMember] public string EntryMethod;
        }

        public class ModEntry
        {
            public readonly string Path;
            public readonly ModLogger Logger = new ModLogger();
            public Action<ModEntry, float> OnUpdate;
            public Action<ModEntry> OnGUI;
            // What the entry method returned.
            public bool Started;

            public ModEntry(string path)
            {
                Path = path;
            }

            public class ModLogger
            {
                public void Log(string text) => Console.WriteLine(text);
                public void Error(string text) => Console.WriteLine("[Error] " + text);
            }
        }

        /// <summary>Loads the mod in <paramref name="folder"/> as the mod manager does: Info.json names
        /// the assembly and the entry method ("Namespace.Type.Method"), which gets a new entry.</summary>
        public static ModEntry LoadMod(string folder)
        {
            ModInfo info;
            using (var json = File.OpenRead(System.IO.Path.Combine(folder, "Info.json")))
                info = (ModInfo)new DataContractJsonSerializer(typeof(ModInfo)).ReadObject(json);
            Assembly assembly = Assembly.LoadFrom(System.IO.Path.Combine(folder, info.AssemblyName));
            int dot = info.EntryMethod.LastIndexOf('.');
            MethodInfo entryMethod = assembly.GetType(info.EntryMethod.Substring(0, dot), true)
                .GetMethod(info.EntryMethod.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            var entry = new ModEntry(folder);
            entry.Started = (bool)entryMethod.Invoke(null, new object[] { entry });
            return entry;
        }
    }
}
