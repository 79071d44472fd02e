/*
 * Builds and registers a new companion unit blueprint by cloning an existing unit blueprint
 * through reflection, then overriding its name, portrait, ability scores, alignment, class-level
 * component and starting inventory. Create drives the whole path: it resolves the base unit,
 * caches a portrait blueprint under its own guid, copies every writable instance field into a
 * fresh BlueprintUnit, swaps out AddClassLevels components for one built by BuildClassLevels,
 * appends gear, and stores the result in Blueprint. Nearly all field access goes through Field,
 * GetField and SetField, which look fields up by name along the type's base chain and throw when a
 * name is missing, so a renamed game field fails at load time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingmaker.Blueprints;
using Kingmaker.Blueprints.Classes;
using Kingmaker.Blueprints.Classes.Selection;
using Kingmaker.Blueprints.JsonSystem;
using Kingmaker.Designers.Mechanics.Facts;
using Kingmaker.Enums;
using Kingmaker.Localization;
using Kingmaker.ResourceManagement;
using Kingmaker.UnitLogic;
using UnityEngine;

namespace TerraCompanion
{
    /// <summary>
    /// Registers the Terra companion unit, built from the Ember companion blueprint,
    /// with a custom portrait, Magus (Eldritch Scion) levels and a Draconic Red bloodline.
    /// </summary>
    static class Terra
    {
        internal const string TerraGuid        = "7e44a0007e44a0007e44a0007e44a000";
        internal const string PortraitGuid     = "7e44b0007e44b0007e44b0007e44b000";
        internal const string CustomPortraitId = "TerraESM";
        internal const string EmberGuid          = "2779754eecffd044fbd4842dba55312c"; // Ember_Companion => base BlueprintUnit
        internal const string MagusGuid          = "45a4607686d96a1498891b3286121780"; // BlueprintCharacterClass
        internal const string EldritchScionGuid  = "d078b2ef073f2814c9e338a789d97b73"; // BlueprintArchetype
        internal const string ScionBloodlineSelGuid   = "94c29f69cdc34594a6a4677441ed7375"; // bloodline selection
        internal const string DraconicRedGuid    = "8c6e5b3cf12f71e43949f52c41ae70a8"; // BlueprintFeature selection entry

        /// <summary>
        /// Set by Create to the cached unit, whether it was newly built or already registered;
        /// stays null if the base unit cannot be resolved.
        /// </summary>
        internal static BlueprintUnit Blueprint;

        internal static void Create()
        {
            BlueprintsCache cache = ResourcesLibrary.BlueprintsCache;
            BlueprintGuid guid = BlueprintGuid.Parse(TerraGuid);

            // Idempotent: if the guid is already registered, reuse it.
            if (ResourcesLibrary.TryGetBlueprint(guid) is BlueprintUnit existing)
            {
                Blueprint = existing;
                return;
            }

            // Everything below depends on this base unit: its field values are cloned and its
            // assembly is used to find game types by name.
            BlueprintUnit baseUnit = ResourcesLibrary.TryGetBlueprint<BlueprintUnit>(BlueprintGuid.Parse(EmberGuid));
            if (baseUnit == null)
            {
                Main.Log.Error("[TerraCompanion] Could not resolve Ember_Companion base; aborting.");
                return;
            }

            // Portrait
            BlueprintPortrait portrait = new BlueprintPortrait();
            SetField(portrait, "name", "TerraESM_Portrait");
            portrait.AssetGuid = BlueprintGuid.Parse(PortraitGuid);
            // Components starts as an empty array rather than null.
            SetField(portrait, "Components", Array.Empty<BlueprintComponent>());
            // Reuses the portrait's Data object if construction already made one, otherwise
            // creates an instance of the field's declared type.
            object portraitData = GetField(portrait, "Data") ?? Activator.CreateInstance(Field(portrait, "Data").FieldType);
            BuildCustomPortrait(portraitData, CustomPortraitId, baseUnit.GetType().Assembly);
            SetField(portrait, "Data", portraitData);
            // Cached before the unit, whose m_Portrait reference points at PortraitGuid.
            cache.AddCachedBlueprint(portrait.AssetGuid, portrait);

            // Unit
            BlueprintUnit terra = new BlueprintUnit();
            // Copies values only, so any reference-typed field on the new unit points at the same
            // object as on the base unit; this is why the name, Components and m_StartingInventory
            // get newly built values below instead of being edited in place.
            foreach (FieldInfo fi in AllFields(baseUnit.GetType()))
                { fi.SetValue(terra, fi.GetValue(baseUnit)); }
            SetField(terra, "name", "Terra_ESM");
            terra.AssetGuid = guid;
            // A fresh instance of the name field's type is created so that setting its String
            // leaves the base unit's object untouched.
            ScriptableObject localized = ScriptableObject.CreateInstance(Field(terra, "LocalizedName").FieldType);
            SetField(localized, "String", MakeString("TerraESM.Name", "Terra"));
            SetField(terra, "LocalizedName", localized);
            SetField(terra, "m_Portrait", MakeRef(Field(terra, "m_Portrait").FieldType, PortraitGuid));

            SetField(terra, "Strength", 16);
            SetField(terra, "Dexterity", 16);
            SetField(terra, "Constitution", 14);
            SetField(terra, "Intelligence", 12);
            SetField(terra, "Wisdom", 12);
            SetField(terra, "Charisma", 18);
            SetField(terra, "Alignment", Alignment.NeutralGood);

            // Drops every component whose runtime type name is AddClassLevels, so the only
            // class-level component left is the one built next.
            List<BlueprintComponent> comps = ((BlueprintComponent[])GetField(terra, "Components")).Where(c => c.GetType().Name != "AddClassLevels").ToList();
            comps.Add(BuildClassLevels());
            SetField(terra, "Components", comps.ToArray());
            // Existing starting items are kept and these four references are appended after them.
            GiveGear(terra, new[] { Kit.BladeGuid, "254755ca73eb52a4d8ab1a663106659b", "becc4c1d40a77814f98c0b175e92d17c", Kit.RibbonGuid });

            cache.AddCachedBlueprint(guid, terra);
            Blueprint = terra;
            Main.Log.Log("[TerraCompanion] Registered Terra (" + TerraGuid + "). Recruit via ToyBox: spawn + add to party.");
        }

        /// <summary>
        /// The component type is found in the assembly of the base unit's blueprint type; this
        /// resolves the base unit again, so it relies on Create having already checked that it
        /// exists.
        /// </summary>
        static BlueprintComponent BuildClassLevels()
        {
            Type compType = ResourcesLibrary.TryGetBlueprint<BlueprintUnit>(BlueprintGuid.Parse(EmberGuid)).GetType().Assembly.GetType("Kingmaker.Blueprints.Classes.AddClassLevels");
            BlueprintComponent comp = (BlueprintComponent)Activator.CreateInstance(compType);
            SetField(comp, "name", "Terra_MagusLevels");
            SetField(comp, "m_CharacterClass", MakeRef(Field(comp, "m_CharacterClass").FieldType, MagusGuid));
            FieldInfo archF = Field(comp, "m_Archetypes");
            // One-element array of the field's element type, holding the single archetype
            // reference.
            Array arch = Array.CreateInstance(archF.FieldType.GetElementType(), 1);
            arch.SetValue(MakeRef(archF.FieldType.GetElementType(), EldritchScionGuid), 0);
            archF.SetValue(comp, arch);
            SetField(comp, "Levels", Level.Target);
            Type statType = Field(comp, "RaceStat").FieldType;
            // Parsed by name because the stat enum type is only known through reflection;
            // Enum.Parse throws if no member is named Charisma.
            SetField(comp, "RaceStat", Enum.Parse(statType, "Charisma"));
            SetField(comp, "LevelsStat", Enum.Parse(statType, "Charisma"));
            SetEmptyArray(comp, "Skills");              // do NOT copy Ember's skills
            SetEmptyArray(comp, "m_SelectSpells");
            SetEmptyArray(comp, "m_MemorizeSpells");
            SetField(comp, "DoNotApplyAutomatically", false);
            // One selection entry: the bloodline pick built by BuildBloodlineSelection.
            Array sels = Array.CreateInstance(Field(comp, "Selections").FieldType.GetElementType(), 1);
            sels.SetValue(BuildBloodlineSelection(compType.Assembly), 0);
            SetField(comp, "Selections", sels);
            return comp;
        }


        /// <summary>
        /// Points the portrait data at a custom portrait id and builds the three size handles from
        /// the paths the game's portrait manager returns for that id.
        /// </summary>
        static void BuildCustomPortrait(object data, string id, Assembly gameAsm)
        {
            SetField(data, "m_CustomPortraitId", id);
            Type mgrType = gameAsm.GetTypes().First(t => t.Name == "CustomPortraitsManager");
            object mgr = mgrType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            object storage = mgrType.GetProperty("Storage", BindingFlags.Public | BindingFlags.Instance).GetValue(mgr);
            Type handleType = gameAsm.GetType("Kingmaker.ResourceManagement.CustomPortraitHandle");
            // The size enum type is taken from the second parameter of the handle type's first
            // constructor, so this depends on the order of that type's constructors.
            Type ptEnum = handleType.GetConstructors()[0].GetParameters()[1].ParameterType;

            // Asks the manager for a path through the named getter, picks the first enum value
            // whose name contains enumHint in any case, and constructs a handle from the path,
            // that value and the manager's storage; First throws if no enum value matches the
            // hint.
            object Hnd(string getterName, string enumHint)
            {
                string path = (string)mgrType.GetMethod(getterName).Invoke(mgr, new object[] { id });
                object pt = ptEnum.GetEnumValues().Cast<object>().First(v => v.ToString().IndexOf(enumHint, StringComparison.OrdinalIgnoreCase) >= 0);
                return Activator.CreateInstance(handleType, path, pt, storage);
            }
            // These are the backing fields behind the SmallPortraitHandle, HalfPortraitHandle and
            // FullPortraitHandle auto-properties, written directly by name.
            SetField(data, "<SmallPortraitHandle>k__BackingField", Hnd("GetSmallPortraitPath", "Small"));
            SetField(data, "<HalfPortraitHandle>k__BackingField", Hnd("GetMediumPortraitPath", "Half"));
            SetField(data, "<FullPortraitHandle>k__BackingField", Hnd("GetBigPortraitPath", "Full"));
        }
        /// <summary>
        /// Builds one selection entry that ties the bloodline selection to a single preset feature,
        /// both held as references made by MakeRef.
        /// </summary>
        static object BuildBloodlineSelection(Assembly gameAsm)
        {
            Type selType = gameAsm.GetType("Kingmaker.Blueprints.Classes.SelectionEntry");
            object se = Activator.CreateInstance(selType);
            SetField(se, "m_Selection", MakeRef(Field(se, "m_Selection").FieldType, ScionBloodlineSelGuid));
            FieldInfo featsF = Field(se, "m_Features");
            Array feats = Array.CreateInstance(featsF.FieldType.GetElementType(), 1);
            feats.SetValue(MakeRef(featsF.FieldType.GetElementType(), DraconicRedGuid), 0);
            SetField(se, "m_Features", feats);
            return se;
        }
        /// <summary>
        /// Builds a new array sized old length plus new count, copies the existing entries first,
        /// then fills the tail; for example 2 existing items plus 4 guids gives 6 slots with the
        /// guids at indices 2 to 5. Throws if m_StartingInventory is null.
        /// </summary>
        static void GiveGear(BlueprintUnit terra, string[] itemGuids)
        {
            Array inv = (Array)GetField(terra, "m_StartingInventory");
            Type itemT = inv.GetType().GetElementType();
            Array merged = Array.CreateInstance(itemT, inv.Length + itemGuids.Length);
            Array.Copy(inv, merged, inv.Length);
            for (int i = 0; i < itemGuids.Length; i++)
                { merged.SetValue(MakeRef(itemT, itemGuids[i]), inv.Length + i); }
            SetField(terra, "m_StartingInventory", merged);
        }

        /// <summary>
        /// Writes the text into the current localization pack only when one is loaded, and returns
        /// a string that refers to it solely by key.
        /// </summary>
        internal static LocalizedString MakeString(string key, string value)
        {
            LocalizationManager.CurrentPack?.PutString(key, value);
            LocalizedString ls = new LocalizedString();
            SetField(ls, "m_Key", key);
            return ls;
        }
        /// <summary>
        /// Makes a blueprint reference of any reference type by creating it with its parameterless
        /// constructor and calling its ReadGuidFromGuid method reflectively; fails if the type
        /// lacks either.
        /// </summary>
        internal static object MakeRef(Type refType, string guid)
        {
            object r = Activator.CreateInstance(refType);
            refType.GetMethod("ReadGuidFromGuid").Invoke(r, new object[] { BlueprintGuid.Parse(guid) });
            return r;
        }
        /// <summary>
        /// Walks from t up to but not including object, yielding each declared instance field,
        /// public or not, while skipping const and readonly fields.
        /// </summary>
        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) { yield return f; }
            }
        }
        /// <summary>
        /// Returns the first field with that exact name, searching the runtime type first and then
        /// each base type, so a field on a subclass hides a same-named base field; throws rather
        /// than returning null.
        /// </summary>
        internal static FieldInfo Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (f != null) { return f; }
            }
            throw new Exception("No field '" + name + "' on " + o.GetType().FullName);
        }
        internal static void SetField(object o, string name, object value) { Field(o, name).SetValue(o, value); }
        internal static object GetField(object o, string name) { return Field(o, name).GetValue(o); }
        /// <summary>
        /// Replaces an array field with a zero-length array of its element type, so the field is
        /// empty rather than null.
        /// </summary>
        static void SetEmptyArray(object o, string name)
        {
            FieldInfo f = Field(o, name);
            f.SetValue(o, Array.CreateInstance(f.FieldType.GetElementType(), 0));
        }
    }
}
