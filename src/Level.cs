/*
 * Raises a unit to a minimum character level by adding Magus levels, then refreshes features and
 * HP and tops HP up to the new maximum. Nothing changes if the unit already meets the target or
 * the class blueprint cannot be found.
 */
using Kingmaker.Blueprints;
using Kingmaker.Blueprints.Classes;
using Kingmaker.UnitLogic;

namespace TerraCompanion
{
    internal static class Level
    {
        /// <summary>
        /// Level that the caller is expected to pass as target.
        /// </summary>
        internal const int Target = 3;

        internal static void EnsureLevel(Kingmaker.EntitySystem.Entities.UnitEntityData unit, int target)
        {
            var prog = unit?.Descriptor?.Progression;
            if (prog == null) return;
            if (prog.CharacterLevel >= target) return;

            var magus = ResourcesLibrary.TryGetBlueprint<BlueprintCharacterClass>(
                BlueprintGuid.Parse(Terra.MagusGuid));
            if (magus == null) return;

            // Each pass adds one Magus level: a level-1 unit with target 3 takes two passes. The
            // guard stops after 20 attempts in case a call fails to raise CharacterLevel.
            int before = prog.CharacterLevel, guard = 0;
            while (prog.CharacterLevel < target && guard++ < 20) prog.AddClassLevel(magus);

            // Reapply features for the new levels, then recalculate HP.
            prog.ReapplyFeaturesOnLevelUp();
            // HP is recalculated before healing so that HealToFull reads the new maximum.
            prog.RecalculateHP();
            HealToFull(unit);
            Main.Log.Log($"[TerraCompanion] Leveled Terra {before} -> {prog.CharacterLevel}; HP recalculated.");
        }

        // Top the unit's current HP up to its maximum.
        static void HealToFull(Kingmaker.EntitySystem.Entities.UnitEntityData unit)
        {
            try
            {
                var d = unit.Descriptor;
                // Stats is read as a property or, failing that, as a field, all by reflection.
                var stats = d.GetType().GetProperty("Stats")?.GetValue(d) ?? d.GetType().GetField("Stats")?.GetValue(d);
                var hp = stats?.GetType().GetProperty("HitPoints")?.GetValue(stats);
                var max = hp?.GetType().GetProperty("ModifiedValue")?.GetValue(hp);
                var hpLeft = d.GetType().GetProperty("HPLeft");
                // HP is written only when the maximum is a positive int and HPLeft is writable;
                // errors log only the message.
                if (max is int m && m > 0 && hpLeft != null && hpLeft.CanWrite) hpLeft.SetValue(d, m);
            }
            catch (System.Exception e) { Main.Log.Error("[TerraCompanion] heal-to-full failed: " + e.Message); }
        }
    }
}
