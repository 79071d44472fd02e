/*
 * Draws a mod-settings panel that reports whether Terra is in the loaded save, and offers two test
 * buttons that call Placement's spawn and instant-recruit helpers.
 */
using UnityEngine;
using UnityModManagerNet;
using Kingmaker;
namespace TerraCompanion
{
    internal static class DebugMenu
    {
        internal static void OnGui(UnityModManager.ModEntry modEntry)
        {
            // Without a loaded player there is no roster to search, so the panel shows only a hint
            // and returns before Persistence.Find is called.
            bool inGame = Game.Instance?.Player != null;
            if (!inGame)
            {
                GUILayout.Label("Load a save to use Terra's test tools.");
                return;
            }
            var terra = Persistence.Find();
            if (terra != null)
            {
                // A missing descriptor or progression shows level 0 instead of throwing.
                GUILayout.Label($"Terra: in the roster (level {terra.Descriptor?.Progression?.CharacterLevel ?? 0}).");
            }
            else
            {
                GUILayout.Label("Terra: not recruited in this playthrough.");
            }

            GUILayout.Space(6f);
            GUILayout.Label("Test tools (work in any area):");
            if (GUILayout.Button("Spawn Terra beside me (full recruit scene)", GUILayout.Width(320f))) Placement.DebugSpawnHere();
            if (GUILayout.Button("Recruit Terra instantly (skip scene)", GUILayout.Width(320f))) Placement.DebugRecruitInstant();
        }
    }
}
