/*
 * Mod entry point and area hook: Load wires logging, portrait and persistence setup, the
 * area-event subscriber, per-frame placement updates and a debug GUI, and reports failure to the
 * mod manager by returning false. On every area load, Bootstrap builds the kit, the character and
 * the dialogue once each, then hands off to placement.
 */
using System;
using UnityModManagerNet;
using Kingmaker.PubSubSystem;

namespace TerraCompanion
{
    public static class Main
    {
        public static UnityModManager.ModEntry.ModLogger Log;

        public static bool Load(UnityModManager.ModEntry modEntry)
        {
            // The logger is set first, outside the try, so the catch below can use it.
            Log = modEntry.Logger;
            try
            {
                PortraitInstall.Ensure(modEntry.Path);
                Persistence.Init(modEntry.Path);
                // Setup runs in this order and stops at the first exception, so a failure here
                // leaves the later hooks unregistered.
                EventBus.Subscribe(new Bootstrap());
                modEntry.OnUpdate = (m, dt) => Placement.OnUpdate();
                modEntry.OnGUI = DebugMenu.OnGui;
                Log.Log("[TerraCompanion] loaded; area handler + proximity recruiter active.");
            }
            catch (Exception e) { Log.Error("[TerraCompanion] load failed: " + e); return false; }
            return true;
        }
    }

    internal sealed class Bootstrap : IAreaHandler
    {
        public void OnAreaBeginUnloading() { }

        public void OnAreaDidLoad()
        {
            try
            {
                // Each creator runs only while its blueprint is still null, so repeated area loads
                // rebuild only what is missing; placement runs on every load.
                if (Kit.Trance == null) Kit.Create();            // kit + custom resources + equipment
                if (Terra.Blueprint == null) Terra.Create();     // character
                if (Dialogue.Blueprint == null) Dialogue.Create(); // recruitment dialogue
                Placement.OnAreaLoaded();
            }
            catch (Exception e) { Main.Log.Error("[TerraCompanion] bootstrap failed: " + e); }
        }
    }
}
