/*
 * Builds Terra's kit at runtime: two custom per-day resources, two abilities (Trance and Ultima),
 * and two items (Ribbon and Blade), all registered in the blueprint cache under fixed GUIDs. Each
 * piece starts as a reflective shallow copy of an existing game blueprint, then gets new identity,
 * text and components. The resources must exist before the abilities, because each ability gets a
 * resource-logic component that references its resource's GUID and name. GrantTo runs after Create
 * and adds the two abilities and their resources to a unit that lacks them. Most field writes go
 * through reflection by field name, and failures are either swallowed or logged depending on the
 * helper.
 */
using System;
using System.Linq;
using System.Reflection;
using Kingmaker.Blueprints;
using Kingmaker.Blueprints.JsonSystem;
using Kingmaker.UnitLogic.Abilities.Blueprints;

namespace TerraCompanion
{
    /// <summary>Terra's Esper kit: a Trance (Frightful Aspect clone) and an Ultima (Meteor Swarm clone),
    /// both gated by custom per-day resources, plus her Ribbon and Blade.</summary>
    internal static class Kit
    {
        /// <summary>
        /// These IDs are fixed, so every session registers the kit under the same GUIDs and
        /// Create's cache check can recognise a kit that was already built.
        /// </summary>
        const string TranceAbilityGuid = "7e44e1117e44e1117e44e1117e44e111";
        const string UltimaAbilityGuid = "7e44e2227e44e2227e44e2227e44e222";
        const string TranceResGuid = "7e44e3337e44e3337e44e3337e44e333";
        const string UltimaResGuid = "7e44e4447e44e4447e44e4447e44e444";
        internal const string RibbonGuid = "7e44e5557e44e5557e44e5557e44e555";
        internal const string BladeGuid = "7e44e6667e44e6667e44e6667e44e666";

        /// <summary>
        /// Base blueprints that are cloned or copied from; each is looked up in the cache by GUID
        /// and its clone is skipped with an error log if the lookup fails.
        /// </summary>
        const string FrightfulAspectGuid = "e788b02f8d21014488067bdd3ba7b325";
        const string MeteorSwarmGuid = "5e36df08c71748f7936bce310181fb71";
        const string HelmFearlessGuid = "1d1c33c50a4414d4db21c632eae60991";

        /// <summary>
        /// Enchantment blueprint GUIDs that are appended to the Ribbon's existing list as
        /// references.
        /// </summary>
        const string EnchFatigue = "1382ebea50347a148a62ec06e0fdab96";
        const string EnchParalysis = "cff254a8c1b51d04c957d83baab398bb";
        const string EnchBlindness = "dc6927b978fd07a4dae6bc1bce93d8ef";

        /// <summary>
        /// The scimitar base plus the four enchantments that fully replace the Blade's own
        /// enchantment list.
        /// </summary>
        const string ScimitarBaseGuid = "d33b221de272d494cb443b9ca2035fbb";
        const string EnchPlus5 = "bdba267e951851449af552aa9f9e3992";
        const string EnchKeen = "102a9c8c9b7a75e4fb5844e79deaf4c0";
        const string EnchSpeed = "f1c0c50108025d546b2554674ea1c006";
        const string EnchFlamingBurst = "3f032a3cd54e57649a0cdad0434bf221";

        const string FrightfulAspectBuffGuid = "906262fda0fbda442b27f9b0a04e5aa0";
        const string TranceBuffGuid = "7e44e7777e44e7777e44e7777e44e777";

        /// <summary>
        /// Rank-type enum member names used only as slots: each ContextRankConfig's m_Type must
        /// match the ValueRank of the ContextValue that reads it, so AcRank pairs the buff's config
        /// with the natural-armor bonus and DurRank pairs the ability's config with the duration.
        /// </summary>
        const string AcRank = "DamageDiceAlternative";
        const string DurRank = "ProjectilesCount";


        /// <summary>
        /// Set by Create; they stay null until then, or if a base blueprint is missing, and
        /// Bootstrap treats a null Trance as "kit not built yet".
        /// </summary>
        internal static BlueprintAbility Trance, Ultima;
        internal static BlueprintAbilityResource TranceRes, UltimaRes;
        internal static SimpleBlueprint Ribbon, Blade;

        internal static void Create()
        {
            // If the Trance GUID is already cached, the other five blueprints are fetched instead
            // of rebuilt, so none of these GUIDs gets registered a second time.
            var existing = ResourcesLibrary.TryGetBlueprint(BlueprintGuid.Parse(TranceAbilityGuid)) as BlueprintAbility;
            if (existing != null)
            {
                Trance = existing;
                Ultima = ResourcesLibrary.TryGetBlueprint<BlueprintAbility>(BlueprintGuid.Parse(UltimaAbilityGuid));
                TranceRes = ResourcesLibrary.TryGetBlueprint<BlueprintAbilityResource>(BlueprintGuid.Parse(TranceResGuid));
                UltimaRes = ResourcesLibrary.TryGetBlueprint<BlueprintAbilityResource>(BlueprintGuid.Parse(UltimaResGuid));
                Ribbon = ResourcesLibrary.TryGetBlueprint(BlueprintGuid.Parse(RibbonGuid));
                Blade = ResourcesLibrary.TryGetBlueprint(BlueprintGuid.Parse(BladeGuid));
                return;
            }

            // Resources come first because BuildTrance and CloneAbility read res.name and
            // res.AssetGuid when building their resource logic. Both allow 3 uses per day.
            TranceRes = MakeResource(TranceResGuid, "Terra_TranceResource", "Trance", 3);
            UltimaRes = MakeResource(UltimaResGuid, "Terra_UltimaResource", "Ultima", 3);

            Trance = BuildTrance(TranceRes);
            Ultima = CloneAbility(MeteorSwarmGuid, UltimaAbilityGuid, "Terra_Ultima", "Ultima", "The ultimate magic. Raw arcane force detonates across the battlefield.", UltimaRes);

            Ribbon = CloneRibbon();
            Blade = CloneBlade();

            Main.Log.Log("[TerraCompanion] Registered Terra's kit (Trance, Ultima, Ribbon, Blade).");
        }

        /// <summary>Ensure the (possibly pre-made) character actually grants the kit.</summary>
        internal static void GrantTo(Kingmaker.EntitySystem.Entities.UnitEntityData unit)
        {
            // A null unit or descriptor makes this a silent no-op.
            var d = unit?.Descriptor;
            if (d == null) return;
            try
            {
                // Each ability is granted only if missing, and its resource is added alongside it,
                // so repeated calls do not stack facts; a null ability (failed clone) is skipped.
                if (Trance != null && !Has(d, Trance)) { d.Resources.Add(TranceRes, true); Kingmaker.UnitLogic.UnitHelper.AddFact(d, Trance); }
                if (Ultima != null && !Has(d, Ultima)) { d.Resources.Add(UltimaRes, true); Kingmaker.UnitLogic.UnitHelper.AddFact(d, Ultima); }
                Main.Log.Log("[TerraCompanion] Ensured Terra's Trance + Ultima abilities.");
            }
            catch (Exception e) { Main.Log.Error("[TerraCompanion] grant kit failed: " + e); }
        }

        static bool Has(Kingmaker.UnitLogic.UnitDescriptor d, BlueprintAbility f)
        {
            // Any exception from the fact check counts as "not present", which leads GrantTo to
            // try adding the fact.
            try { return Kingmaker.UnitLogic.UnitHelper.HasFact(d, f); } catch { return false; }
        }

        static BlueprintAbilityResource MakeResource(string guid, string name, string display, int perDay)
        {
            // Built from scratch rather than cloned: name and an empty component array are set
            // directly, and the max-amount object is created reflectively from the field's runtime
            // type.
            var r = new BlueprintAbilityResource();
            r.AssetGuid = BlueprintGuid.Parse(guid);
            Terra.SetField(r, "name", name);
            Terra.SetField(r, "Components", Array.Empty<BlueprintComponent>());
            r.LocalizedName = Terra.MakeString(name + ".Name", display);
            var f = Terra.Field(r, "m_MaxAmount");
            var ra = Activator.CreateInstance(f.FieldType);
            // BaseValue is the per-day count; emptying the class and archetype arrays leaves them
            // present but empty rather than null.
            Set(ra, "BaseValue", perDay);
            foreach (var n in new[] { "m_Class", "m_Archetypes", "m_ClassDiv", "m_ArchetypesDiv" }) EmptyArr(ra, n);
            f.SetValue(r, ra);
            // Try swallows failures, so a missing m_UseMax field does not stop registration.
            Try(r, "m_UseMax", false);
            // Caching under its GUID is what lets the ability's resource reference resolve later.
            ResourcesLibrary.BlueprintsCache.AddCachedBlueprint(r.AssetGuid, r);
            return r;
        }

        static BlueprintAbility CloneAbility(string baseGuid, string newGuid, string name, string display, string desc, BlueprintAbilityResource res)
        {
            var baseA = ResourcesLibrary.TryGetBlueprint<BlueprintAbility>(BlueprintGuid.Parse(baseGuid));
            if (baseA == null) { Main.Log.Error("[TerraCompanion] base ability missing: " + baseGuid); return null; }
            var a = new BlueprintAbility();
            // Shallow copy: the clone initially shares the base's Components array, which is why
            // it is rebuilt into a new list below instead of being edited in place.
            CopyFields(baseA, a);
            a.AssetGuid = BlueprintGuid.Parse(newGuid);
            Terra.SetField(a, "name", name);
            Try(a, "m_DisplayName", Terra.MakeString(name + ".Name", display));
            Try(a, "m_Description", Terra.MakeString(name + ".Desc", desc));
            // The Type enum value is parsed by name from the field's own enum type, so the ability
            // is marked SpellLike.
            Try(a, "Type", Enum.Parse(Terra.Field(a, "Type").FieldType, "SpellLike"));
            // A null component array is treated as empty; the new array holds the base's
            // components plus one resource-logic component.
            var comps = (((BlueprintComponent[])Terra.GetField(a, "Components")) ?? Array.Empty<BlueprintComponent>()).ToList();
            comps.Add(MakeResourceLogic(res));
            Terra.SetField(a, "Components", comps.ToArray());
            ResourcesLibrary.BlueprintsCache.AddCachedBlueprint(a.AssetGuid, a);
            return a;
        }

        static BlueprintComponent MakeResourceLogic(BlueprintAbilityResource res)
        {
            // Each cast spends exactly 1 unit of the given resource. The two cost-modifier lists
            // are replaced with fresh instances of their declared types, so they are not shared
            // with anything else.
            var rl = new Kingmaker.UnitLogic.Abilities.Components.AbilityResourceLogic();
            Try(rl, "name", "$Terra_ResourceLogic_" + res.name);
            Terra.SetField(rl, "m_RequiredResource", Terra.MakeRef(Terra.Field(rl, "m_RequiredResource").FieldType, res.AssetGuid.ToString()));
            Terra.SetField(rl, "m_IsSpendResource", true);
            Terra.SetField(rl, "Amount", 1);
            EmptyList(rl, "ResourceCostIncreasingFacts");
            EmptyList(rl, "ResourceCostDecreasingFacts");
            return rl;
        }

        /// <summary>The Ribbon: a Helm of the Fearless clone with fatigue, paralysis and blindness enchantments added.</summary>
        static SimpleBlueprint CloneRibbon()
        {
            var baseItem = ResourcesLibrary.TryGetBlueprint(BlueprintGuid.Parse(HelmFearlessGuid));
            if (baseItem == null) { Main.Log.Error("[TerraCompanion] Ribbon base item missing."); return null; }
            // The clone is created from the base's runtime type rather than a fixed class, so
            // CopyFields can transfer every field that type declares.
            var bp = (SimpleBlueprint)Activator.CreateInstance(baseItem.GetType());
            CopyFields(baseItem, bp);
            bp.AssetGuid = BlueprintGuid.Parse(RibbonGuid);
            Terra.SetField(bp, "name", "Terra_Ribbon");
            Try(bp, "m_DisplayNameText", Terra.MakeString("Terra_Ribbon.Name", "Ribbon"));
            Try(bp, "m_NonIdentifiedNameText", Terra.MakeString("Terra_Ribbon.NIName", "Ribbon"));
            Try(bp, "m_DescriptionText", Terra.MakeString("Terra_Ribbon.Desc", "A delicate ribbon that wards its wearer against a host of afflictions."));
            var fE = Terra.Field(bp, "m_Enchantments");
            // New references are appended after the existing ones: a base with 2 enchantments
            // yields a 5-element array, with the added references at indexes 2, 3 and 4. With no
            // existing array, n is 0 and only the three added references remain.
            var have = fE.GetValue(bp) as Array;
            // The array is built with Array.CreateInstance because its element type, a
            // blueprint-reference type, is only known from the field at runtime.
            var et = fE.FieldType.GetElementType();
            var add = new[] { EnchFatigue, EnchParalysis, EnchBlindness };
            int n = have?.Length ?? 0;
            var arr = Array.CreateInstance(et, n + add.Length);
            if (have != null) Array.Copy(have, arr, n);
            for (int i = 0; i < add.Length; i++) arr.SetValue(Terra.MakeRef(et, add[i]), n + i);
            fE.SetValue(bp, arr);
            ResourcesLibrary.BlueprintsCache.AddCachedBlueprint(bp.AssetGuid, bp);
            return bp;
        }

        /// <summary>The Blade: a scimitar clone whose enchantments are replaced by +5, Keen, Speed and Flaming Burst.</summary>
        static SimpleBlueprint CloneBlade()
        {
            var baseItem = ResourcesLibrary.TryGetBlueprint(BlueprintGuid.Parse(ScimitarBaseGuid));
            if (baseItem == null) { Main.Log.Error("[TerraCompanion] Blade base item missing."); return null; }
            var bp = (SimpleBlueprint)Activator.CreateInstance(baseItem.GetType());
            CopyFields(baseItem, bp);
            bp.AssetGuid = BlueprintGuid.Parse(BladeGuid);
            Terra.SetField(bp, "name", "Terra_Enhancer");
            Try(bp, "m_DisplayNameText", Terra.MakeString("Terra_Enhancer.Name", "Enhancer"));
            Try(bp, "m_NonIdentifiedNameText", Terra.MakeString("Terra_Enhancer.NIName", "Runed Scimitar"));
            Try(bp, "m_DescriptionText", Terra.MakeString("Terra_Enhancer.Desc", "Terra's blade. The steel drinks her Esper fire and gives it back in a searing arc. Keen, quick, and always burning."));
            // Unlike the Ribbon, the base's enchantments are discarded: the result always holds
            // exactly these four references.
            var fE = Terra.Field(bp, "m_Enchantments");
            var et = fE.FieldType.GetElementType();
            var add = new[] { EnchPlus5, EnchKeen, EnchSpeed, EnchFlamingBurst };
            var arr = Array.CreateInstance(et, add.Length);
            for (int i = 0; i < add.Length; i++) arr.SetValue(Terra.MakeRef(et, add[i]), i);
            fE.SetValue(bp, arr);
            ResourcesLibrary.BlueprintsCache.AddCachedBlueprint(bp.AssetGuid, bp);
            return bp;
        }

        static BlueprintAbility BuildTrance(BlueprintAbilityResource res)
        {
            var asm = typeof(BlueprintAbility).Assembly;

            // The buff: a copy of Frightful Aspect's buff carrying Terra's AC bonuses.
            var baseBuff = ResourcesLibrary.TryGetBlueprint(BlueprintGuid.Parse(FrightfulAspectBuffGuid));
            if (baseBuff == null) { Main.Log.Error("[TerraCompanion] Trance base buff missing."); return null; }
            // The buff is cloned and cached first because the ability's apply-buff action refers
            // to TranceBuffGuid.
            var buff = (SimpleBlueprint)Activator.CreateInstance(baseBuff.GetType());
            CopyFields(baseBuff, buff);
            buff.AssetGuid = BlueprintGuid.Parse(TranceBuffGuid);
            Terra.SetField(buff, "name", "Terra_TranceBuff");
            Try(buff, "m_DisplayName", Terra.MakeString("Terra_TranceBuff.Name", "Trance (Esper Form)"));
            Try(buff, "m_Description", Terra.MakeString("Terra_TranceBuff.Desc", "Esper power floods Terra: greatly heightened defenses and raw magic."));
            // Copying into a new list keeps the base buff's own component array unchanged.
            var bcomps = ((BlueprintComponent[])(Terra.GetField(buff, "Components") ?? Array.Empty<BlueprintComponent>())).ToList();

            // ContextRankConfig: DamageDiceAlternative = 1 + characterLevel/4, at most 6.
            var rankAc = Instantiate("Kingmaker.UnitLogic.Mechanics.Components.ContextRankConfig", asm);
            // Under the formula stated above, a level-10 character gets rank 1 + 10/4 = 3, and a
            // level-24 character's 7 is capped to 6.
            SetEnum(rankAc, "m_Type", AcRank);
            SetEnum(rankAc, "m_BaseValueType", "CharacterLevel");
            SetEnum(rankAc, "m_Progression", "OnePlusDivStep");
            Terra.SetField(rankAc, "m_StepLevel", 4);
            Terra.SetField(rankAc, "m_UseMax", true);
            Terra.SetField(rankAc, "m_Max", 6);
            // TryEmptyArr ignores fields that are missing or not arrays, so this list can name
            // fields that a given game build may not declare.
            foreach (var n in new[] { "m_Class", "m_AdditionalArchetypes", "m_FeatureList", "m_CustomProgression", "m_CustomPropertyList", "m_ItemsTypes", "m_ArmorTypes" }) TryEmptyArr(rankAc, n);

            // Flat Dodge + Deflection AC bonuses, Natural-Armor AC scaled by the rank.
            bcomps.Add((BlueprintComponent)rankAc);
            // Dodge and Deflection are flat +3 each; the natural-armor bonus has no simple value
            // and reads the AcRank rank, so it depends on the config added just before it in the
            // same component list.
            bcomps.Add((BlueprintComponent)MakeAcBonus(asm, "Dodge", 3));
            bcomps.Add((BlueprintComponent)MakeAcBonus(asm, "Deflection", 3));
            bcomps.Add((BlueprintComponent)MakeAcBonus(asm, "NaturalArmor", 0, rankType: AcRank));
            Terra.SetField(buff, "Components", bcomps.ToArray());
            ResourcesLibrary.BlueprintsCache.AddCachedBlueprint(buff.AssetGuid, buff);

            // The ability: Frightful Aspect clone -> apply the buff to the caster for a number of rounds based on character level.
            var baseA = ResourcesLibrary.TryGetBlueprint<BlueprintAbility>(BlueprintGuid.Parse(FrightfulAspectGuid));
            if (baseA == null) { Main.Log.Error("[TerraCompanion] Trance base ability missing."); return null; }
            var a = new BlueprintAbility();
            CopyFields(baseA, a);
            a.AssetGuid = BlueprintGuid.Parse(TranceAbilityGuid);
            Terra.SetField(a, "name", "Terra_Trance");
            Try(a, "m_DisplayName", Terra.MakeString("Terra_Trance.Name", "Trance (Esper Form)"));
            Try(a, "m_Description", Terra.MakeString("Terra_Trance.Desc", "Terra unleashes her Esper heritage, surging with defense and power for a time."));
            Try(a, "Type", Enum.Parse(Terra.Field(a, "Type").FieldType, "SpellLike"));

            // duration: DurationRate.Rounds, DiceType.One, DiceCount = Bonus = character level.
            var dur = Activator.CreateInstance(asm.GetType("Kingmaker.UnitLogic.Mechanics.ContextDurationValue"));
            SetEnum(dur, "Rate", "Rounds");
            SetEnum(dur, "DiceType", "One");
            Terra.SetField(dur, "DiceCountValue", RankVal(asm, DurRank));
            Terra.SetField(dur, "BonusValue", RankVal(asm, DurRank));

            var act = Instantiate("Kingmaker.UnitLogic.Mechanics.Actions.ContextActionApplyBuff", asm);
            Terra.SetField(act, "m_Buff", Terra.MakeRef(Terra.Field(act, "m_Buff").FieldType, TranceBuffGuid));
            Terra.SetField(act, "UseDurationSeconds", false);
            Terra.SetField(act, "DurationValue", dur);
            Terra.SetField(act, "Permanent", false);
            // ToCaster applies the buff to the caster rather than the ability's target.
            Terra.SetField(act, "ToCaster", true);

            var run = Instantiate("Kingmaker.UnitLogic.Abilities.Components.AbilityEffectRunAction", asm);
            var actionList = new Kingmaker.ElementsSystem.ActionList();
            // The ActionList holds the single apply-buff action; the run-action component is what
            // executes it when the ability resolves.
            Terra.SetField(actionList, "Actions", new[] { (Kingmaker.ElementsSystem.GameAction)act });
            Terra.SetField(run, "Actions", actionList);

            // AsIs passes character level through unchanged as the DurRank rank that the duration
            // reads; this config sits on the ability, where the duration is calculated.
            var dPerLvl = Instantiate("Kingmaker.UnitLogic.Mechanics.Components.ContextRankConfig", asm);
            SetEnum(dPerLvl, "m_Type", DurRank);
            SetEnum(dPerLvl, "m_BaseValueType", "CharacterLevel");
            SetEnum(dPerLvl, "m_Progression", "AsIs");
            foreach (var n in new[] { "m_Class", "m_AdditionalArchetypes", "m_FeatureList", "m_CustomProgression", "m_CustomPropertyList", "m_ItemsTypes", "m_ArmorTypes" }) TryEmptyArr(dPerLvl, n);

            // Any run-action inherited from the base ability is removed by type name, so only the
            // new buff application runs on cast.
            var comps = ((BlueprintComponent[])(Terra.GetField(a, "Components") ?? Array.Empty<BlueprintComponent>())).Where(c => c.GetType().Name != "AbilityEffectRunAction").ToList();
            comps.Add((BlueprintComponent)run);
            comps.Add((BlueprintComponent)dPerLvl);
            comps.Add(MakeResourceLogic(res));
            Terra.SetField(a, "Components", comps.ToArray());
            ResourcesLibrary.BlueprintsCache.AddCachedBlueprint(a.AssetGuid, a);
            return a;
        }

        static object MakeAcBonus(Assembly asm, string descriptor, int simple = 0, string rankType = null)
        {
            // Builds one AC bonus component: Multiplier 1 times a ContextValue that is either a
            // fixed number or a rank read.
            var ac = Activator.CreateInstance(asm.GetType("Kingmaker.UnitLogic.FactLogic.AddContextStatBonus"));
            SetEnum(ac, "Stat", "AC");
            SetEnum(ac, "Descriptor", descriptor);
            Terra.SetField(ac, "Multiplier", 1);
            var cv = Activator.CreateInstance(asm.GetType("Kingmaker.UnitLogic.Mechanics.ContextValue"));
            // A non-null rankType wins and the simple value is ignored; with no rankType, the
            // simple value is used, and it defaults to 0.
            if (rankType != null) { SetEnum(cv, "ValueType", "Rank"); SetEnum(cv, "ValueRank", rankType); }
            else { SetEnum(cv, "ValueType", "Simple"); Terra.SetField(cv, "Value", simple); }
            Terra.SetField(ac, "Value", cv);
            // Restrictions gets an empty calculator through Try, so a missing field is ignored.
            Try(ac, "Restrictions", Activator.CreateInstance(asm.GetType("Kingmaker.Designers.Mechanics.Facts.Restrictions.RestrictionCalculator")));
            return ac;
        }

        static object RankVal(Assembly asm, string rankType)
        {
            // A ContextValue that reads the named rank, used for both halves of the Trance
            // duration.
            var cv = Activator.CreateInstance(asm.GetType("Kingmaker.UnitLogic.Mechanics.ContextValue"));
            SetEnum(cv, "ValueType", "Rank");
            SetEnum(cv, "ValueRank", rankType);
            return cv;
        }

        static void SetEnum(object o, string field, string name)
        {
            // Enum.Parse throws on an unknown member name, and unlike Try this helper does not
            // catch it, so the error reaches Create's caller.
            var f = Terra.Field(o, field);
            Terra.SetField(o, field, Enum.Parse(f.FieldType, name));
        }

        static void TryEmptyArr(object o, string field)
        {
            try
            {
                var f = Terra.Field(o, field);
                f.SetValue(o, Array.CreateInstance(f.FieldType.GetElementType(), 0));
            }
            catch { }
        }

        static void CopyFields(object src, object dst)
        {
            // The walk climbs the type hierarchy and uses DeclaredOnly at each level, so private
            // fields of base classes are copied too and none is visited twice.
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(dst, f.GetValue(src));
        }

        static void Set(object o, string field, object val) => Terra.SetField(o, field, val);
        /// <summary>
        /// Best-effort write: any exception, for example a field absent from this game build, is
        /// discarded.
        /// </summary>
        static void Try(object o, string field, object val) { try { Terra.SetField(o, field, val); } catch { } }

        static void EmptyArr(object o, string field)
        {
            try
            {
                var f = Terra.Field(o, field);
                f.SetValue(o, Array.CreateInstance(f.FieldType.GetElementType(), 0));
            }
            catch { }
        }

        static void EmptyList(object o, string field)
        {
            try
            {
                var f = Terra.Field(o, field);
                // Replaces the field with a new default instance of its declared type.
                f.SetValue(o, Activator.CreateInstance(f.FieldType));
            }
            catch { }
        }

        /// <summary>
        /// A new instance of the type with this full name in the given assembly.
        /// </summary>
        static object Instantiate(string typeName, Assembly asm) => Activator.CreateInstance(asm.GetType(typeName));
    }
}
