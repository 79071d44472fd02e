using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingmaker;
using Kingmaker.EntitySystem.Entities;

namespace TerraCompanion
{
    /// <summary>
    /// Remembers the playthroughs in which Terra was recruited, one game id a line in a small file in
    /// the mod folder, so that a reload of such a save can bring her back.
    /// </summary>
    internal static class Persistence
    {
        const string FileName = "TerraRecruited.txt";

        static string file;
        static readonly HashSet<string> recruited = new HashSet<string>();

        internal static void Init(string modPath)
        {
            file = Path.Combine(modPath, FileName);
            recruited.Clear();
            if (File.Exists(file)) recruited.UnionWith(File.ReadAllLines(file).Where(l => l.Length > 0));
        }

        /// <summary>Terra's unit among the current player's characters, matched by her blueprint; null
        /// when no save is loaded or she is not there.</summary>
        internal static UnitEntityData Find()
        {
            return Game.Instance?.Player?.AllCharacters.FirstOrDefault(u => u.Blueprint?.AssetGuid.ToString() == Terra.TerraGuid);
        }

        internal static bool RecruitedHere() => recruited.Contains(Game.Instance.Player.GameId);

        internal static void Record()
        {
            if (recruited.Add(Game.Instance.Player.GameId)) File.WriteAllLines(file, recruited);
        }
    }
}
