using System.IO;
using Kingmaker.ResourceManagement;

namespace TerraCompanion
{
    /// <summary>
    /// Copies Terra's portrait files from the mod folder into the game's custom-portrait folder, at
    /// the paths the handles built in Terra.BuildCustomPortrait point to.
    /// </summary>
    internal static class PortraitInstall
    {
        internal static void Ensure(string modPath)
        {
            var portraits = CustomPortraitsManager.Instance;
            Copy(modPath, "Small.png", portraits.GetSmallPortraitPath(Terra.CustomPortraitId));
            Copy(modPath, "Medium.png", portraits.GetMediumPortraitPath(Terra.CustomPortraitId));
            Copy(modPath, "Big.png", portraits.GetBigPortraitPath(Terra.CustomPortraitId));
        }

        static void Copy(string modPath, string file, string target)
        {
            // A file already there is the player's to keep. A missing source throws, so Main.Load
            // reports the mod as failed.
            if (File.Exists(target)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(Path.Combine(modPath, "Portraits", file), target);
            Main.Log.Log("[TerraCompanion] Installed portrait " + target);
        }
    }
}
