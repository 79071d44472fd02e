using Kingmaker;
using Kingmaker.EntitySystem.Entities;
using UnityEngine;

namespace TerraCompanion
{
    /// <summary>
    /// Brings Terra into the world: she waits beside the main character until he comes close, her
    /// recruit dialogue plays, and when it ends she joins the party. Area loads keep a recruited Terra
    /// whole, and bring her back to a playthrough that recruited her.
    /// </summary>
    internal static class Placement
    {
        // How close the main character must come before her scene starts, in metres.
        const float SceneRange = 5f;

        static UnitEntityData waiting;
        static bool inScene;
        // Set after a recruit or an area load: her hair is recoloured once her avatar exists.
        static UnitEntityData hairPending;

        internal static void OnAreaLoaded()
        {
            // A Terra waiting in the previous area went with it.
            waiting = hairPending = null;
            inScene = false;
            var terra = Persistence.Find();
            if (terra != null)
            {
                Kit.GrantTo(terra);
                Level.EnsureLevel(terra, Level.Target);
                hairPending = terra;
            }
            else if (Persistence.RecruitedHere())
            {
                Main.Log.Log("[TerraCompanion] Terra was recruited in this playthrough but is not in the roster; bringing her back.");
                Recruit(Spawn());
            }
        }

        internal static void OnUpdate()
        {
            var player = Game.Instance?.Player;
            if (player == null) return;
            if (waiting != null)
            {
                var dialogs = Game.Instance.DialogController;
                if (inScene)
                {
                    if (dialogs.Dialog == null) Recruit(waiting);
                }
                else if (dialogs.Dialog == null && Vector3.Distance(player.MainCharacter.Position, waiting.Position) <= SceneRange)
                {
                    inScene = true;
                    dialogs.StartDialog(Dialogue.Blueprint, waiting);
                    Main.Log.Log("[TerraCompanion] Terra's recruit scene started.");
                }
            }
            if (hairPending != null && Hair.ApplyGreen(hairPending)) hairPending = null;
        }

        internal static void DebugSpawnHere()
        {
            if (Persistence.Find() != null) { Main.Log.Log("[TerraCompanion] Terra is already in the roster."); return; }
            if (waiting != null) { Main.Log.Log("[TerraCompanion] Terra is already waiting nearby."); return; }
            waiting = Spawn();
        }

        internal static void DebugRecruitInstant()
        {
            if (Persistence.Find() != null) { Main.Log.Log("[TerraCompanion] Terra is already in the roster."); return; }
            Recruit(waiting ?? Spawn());
        }

        static UnitEntityData Spawn()
        {
            if (Terra.Blueprint == null) { Main.Log.Error("[TerraCompanion] Terra's blueprint is not built; cannot spawn her."); return null; }
            var main = Game.Instance.Player.MainCharacter;
            var unit = Game.Instance.SpawnUnit(Terra.Blueprint, main.Position + new Vector3(2f, 0f, 0f));
            Main.Log.Log("[TerraCompanion] Spawned Terra beside the main character.");
            return unit;
        }

        // Every recruit path ends here, with or without her scene.
        static void Recruit(UnitEntityData unit)
        {
            waiting = null;
            inScene = false;
            if (unit == null) return;
            Game.Instance.Player.AddCompanion(unit);
            Level.EnsureLevel(unit, Level.Target);
            Kit.GrantTo(unit);
            Persistence.Record();
            hairPending = unit;
            Main.Log.Log("[TerraCompanion] Terra joined the party.");
        }
    }
}
