/*
 * Recolours a unit's hair by finding the hair equipment entity on its character doll, making sure
 * that entity's primary ramp list holds a generated green gradient, and selecting that ramp.
 * ApplyGreen returns false and stops, usually with a log line, when the avatar, doll, hair entity
 * or ramp list is missing or the append throws. The ramp is found again by texture name, so
 * repeated calls reuse the one added earlier instead of adding another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Kingmaker.Visual.CharacterSystem;
using Kingmaker.EntitySystem.Entities;

namespace TerraCompanion
{
    /// <summary>
    /// Recolours Terra's hair green by appending a generated dark-to-green ramp to the hair
    /// equipment entity's PrimaryRamps (once) and selecting it.
    /// </summary>
    internal static class Hair
    {
        /// <summary>
        /// This name both labels the generated texture and is how an earlier injection is
        /// recognised in the ramp list.
        /// </summary>
        private const string RampName = "TerraGreenRamp";
        internal static bool ApplyGreen(UnitEntityData unit)
        {
            Character avatar = unit?.View?.CharacterAvatar;
            if (avatar == null) return false;

            List<EquipmentEntity> doll = avatar.EquipmentEntities;
            if (doll == null || doll.Count == 0) return false;

            // The hair entity: its name contains "Hair"; "Facial" and "Eyebrow" entities are excluded.
            EquipmentEntity hair = doll.FirstOrDefault(e => e != null && e.name != null
                                                            && e.name.IndexOf("Hair", StringComparison.OrdinalIgnoreCase) >= 0
                                                            && e.name.IndexOf("Facial", StringComparison.OrdinalIgnoreCase) < 0
                                                            && e.name.IndexOf("Eyebrow", StringComparison.OrdinalIgnoreCase) < 0);
            // Logging every doll entity name shows which names the filter above rejected.
            if (hair == null) { Main.Log.Log("[TerraCompanion] Hair EE not found. Doll: " + string.Join(", ", doll.Select(e => e?.name))); return false; }

            IList ramps = hair.PrimaryRamps;
            if (ramps == null) { Main.Log.Log("[TerraCompanion] Hair '" + hair.name + "' PrimaryRamps is not a writable list."); return false; }

            // A previously added green ramp is looked up by name; the index stays -1 if none is
            // found.
            int greenIdx = -1;
            for (int i = 0; i < ramps.Count; i++)
                if (ramps[i] is Texture t && t.name == RampName) { greenIdx = i; break; }
            if (greenIdx < 0)
            {
                // The new ramp copies the size of the first existing ramp. If the list is empty or
                // its first item isn't a Texture, it falls back to 128 by 8.
                Texture existing = ramps.Count > 0 ? ramps[0] as Texture : null;
                int w = existing != null ? existing.width : 128, h = existing != null ? existing.height : 8;
                Texture2D green = MakeGreenRamp(w, h);
                try { ramps.Add(green); }
                catch (Exception e) { Main.Log.Error("[TerraCompanion] could not append ramp: " + e); return false; }
                // The ramp is appended at the end, so its index is the new count minus one.
                greenIdx = ramps.Count - 1;
            }

            avatar.SetPrimaryRampIndex(hair, greenIdx, true);
            Main.Log.Log($"[TerraCompanion] Injected green hair ramp on '{hair.name}' at index {greenIdx}.");
            return true;
        }

        /// <summary>
        /// Each column gets one colour from a two-segment gradient running dark to mid to light.
        /// With w=128, x=0 gives a=0 (dark), x=127 gives a=1 (light), and x=64 gives a≈0.504, just
        /// past mid. With w=1 the only column is dark.
        /// </summary>
        private static Texture2D MakeGreenRamp(int w, int h)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = RampName, wrapMode = TextureWrapMode.Clamp };
            var cDark  = new Color(0.03f, 0.14f, 0.04f);
            var cMid   = new Color(0.10f, 0.45f, 0.12f);
            var cLight = new Color(0.38f, 0.95f, 0.35f);
            for (int x = 0; x < w; x++)
            {
                float a = w > 1 ? (float)x / (w - 1) : 0f;
                var col = a < 0.5f ? Color.Lerp(cDark, cMid, a * 2f) : Color.Lerp(cMid, cLight, (a - 0.5f) * 2f);
                for (int y = 0; y < h; y++) tex.SetPixel(x, y, col);
            }
            // Apply uploads the pixels written by SetPixel; without it the texture would not show
            // the gradient.
            tex.Apply();
            return tex;
        }
    }
}
