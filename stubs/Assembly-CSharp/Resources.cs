// Stand-in for the game's Assembly-CSharp (Kingmaker.*): the localization pack and the custom
// portrait folder.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Kingmaker.Localization
{
    public class LocalizedString
    {
        public string m_Key;

        // The text the current pack holds for the key; the key itself where it holds none.
        public override string ToString() => LocalizationManager.CurrentPack?.GetText(m_Key) ?? m_Key;
    }

    public class LocalizationPack
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void PutString(string key, string value) => strings[key] = value;
        public string GetText(string key) => key != null && strings.TryGetValue(key, out var text) ? text : null;
    }

    public static class LocalizationManager
    {
        // The pack of the language the game loaded at start.
        public static LocalizationPack CurrentPack { get; } = new LocalizationPack();
    }

    // A shared name asset: the game keeps unit names in these.
    public class StringAsset : ScriptableObject
    {
        public LocalizedString String;
    }
}

namespace Kingmaker.ResourceManagement
{
    public enum PortraitType { Small, Half, Full }

    public class CustomPortraitHandle
    {
        public readonly string Path, Storage;
        public readonly PortraitType Type;

        public CustomPortraitHandle(string path, PortraitType type, string storage)
        {
            Path = path; Type = type; Storage = storage;
        }
    }

    public class CustomPortraitsManager
    {
        public static CustomPortraitsManager Instance { get; } = new CustomPortraitsManager();

        // The game's custom-portrait folder, one subfolder an id: the folder GAME_PORTRAITS names,
        // else "Portraits" under the system temp.
        public string Storage { get; } = Environment.GetEnvironmentVariable("GAME_PORTRAITS") ?? Path.Combine(Path.GetTempPath(), "Portraits");

        public string GetSmallPortraitPath(string id) => Path.Combine(Storage, id, "Small.png");
        public string GetMediumPortraitPath(string id) => Path.Combine(Storage, id, "Medium.png");
        public string GetBigPortraitPath(string id) => Path.Combine(Storage, id, "Big.png");
    }
}
