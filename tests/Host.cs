using Kingmaker;
using Kingmaker.ResourceManagement;
using UnityEngine;
using UnityModManagerNet;

// The mod and the game share static state, as in one game session: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TerraCompanion.Tests
{
    /// <summary>Plays the hosts' part as the example does: the mod folder is the test output folder,
    /// loaded once through its Info.json; the game's portrait folder is a new temp folder.</summary>
    static class Host
    {
        // A portrait the player already had in the game's folder.
        internal static readonly string Kept;
        internal static readonly UnityModManager.ModEntry Mod;
        // The mod's window, drawn before any save was loaded.
        internal static readonly List<string> MenuBeforeSave;

        static Host()
        {
            Environment.SetEnvironmentVariable("GAME_PORTRAITS", Directory.CreateTempSubdirectory().FullName);
            Kept = CustomPortraitsManager.Instance.GetBigPortraitPath(Terra.CustomPortraitId);
            Directory.CreateDirectory(Path.GetDirectoryName(Kept));
            File.WriteAllText(Kept, "the player's own");
            File.Delete(Path.Combine(AppContext.BaseDirectory, "TerraRecruited.txt"));
            Mod = UnityModManager.LoadMod(AppContext.BaseDirectory);
            MenuBeforeSave = Gui();
        }

        /// <summary>Loads a save of a new playthrough, with its area.</summary>
        internal static string NewSave()
        {
            string id = Guid.NewGuid().ToString("N");
            Game.LoadSave(id);
            return id;
        }

        /// <summary>Draws the mod's window, pressing the button whose caption starts with
        /// <paramref name="press"/>, and gives back its lines.</summary>
        internal static List<string> Gui(string press = null)
        {
            GUILayout.Drawn.Clear();
            GUILayout.Press = press;
            Mod.OnGUI(Mod);
            GUILayout.Press = null;
            return GUILayout.Drawn.ToList();
        }

        internal static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Game.Instance?.Tick();
                Mod.OnUpdate(Mod, 1f / 60f);
            }
        }
    }
}
