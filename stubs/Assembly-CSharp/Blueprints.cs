// Stand-in for the game's Assembly-CSharp (Kingmaker.*): blueprints, the blueprint cache keyed by
// GUID, and references that resolve through it. Only the members the mod, the example and the
// tests use, plus the fields the mod reaches by name.
using System;
using System.Collections.Generic;
using Kingmaker.Blueprints.Classes.Selection;
using Kingmaker.Blueprints.Items;
using Kingmaker.EntitySystem.Stats;
using Kingmaker.Enums;
using Kingmaker.Localization;
using Kingmaker.ResourceManagement;
using Kingmaker.UnitLogic.Abilities.Blueprints;

namespace Kingmaker.Blueprints
{
    public struct BlueprintGuid
    {
        Guid guid;

        public static BlueprintGuid Parse(string text) => new BlueprintGuid { guid = Guid.ParseExact(text, "N") };
        public override string ToString() => guid.ToString("N");
    }

    public class SimpleBlueprint
    {
        public string name;
        public BlueprintGuid AssetGuid;
    }

    public class BlueprintScriptableObject : SimpleBlueprint
    {
        public BlueprintComponent[] Components;
    }

    public class BlueprintComponent
    {
        public string name;
    }

    public static class ResourcesLibrary
    {
        public static JsonSystem.BlueprintsCache BlueprintsCache { get; } = GameData.Load();

        public static SimpleBlueprint TryGetBlueprint(BlueprintGuid guid) => BlueprintsCache.Load(guid);
        public static T TryGetBlueprint<T>(BlueprintGuid guid) where T : SimpleBlueprint => TryGetBlueprint(guid) as T;
    }

    public class BlueprintReferenceBase
    {
        public BlueprintGuid guid;

        public void ReadGuidFromGuid(BlueprintGuid guid) => this.guid = guid;
    }

    public class BlueprintReference<T> : BlueprintReferenceBase where T : SimpleBlueprint
    {
        public T Get() => ResourcesLibrary.TryGetBlueprint<T>(guid);
    }

    public class BlueprintUnitReference : BlueprintReference<BlueprintUnit> { }
    public class BlueprintPortraitReference : BlueprintReference<BlueprintPortrait> { }
    public class BlueprintItemReference : BlueprintReference<BlueprintItem> { }
    public class BlueprintItemEnchantmentReference : BlueprintReference<BlueprintItemEnchantment> { }
    public class BlueprintCharacterClassReference : BlueprintReference<Classes.BlueprintCharacterClass> { }
    public class BlueprintArchetypeReference : BlueprintReference<Classes.BlueprintArchetype> { }
    public class BlueprintFeatureReference : BlueprintReference<Classes.BlueprintFeature> { }
    public class BlueprintFeatureSelectionReference : BlueprintReference<BlueprintFeatureSelection> { }
    public class BlueprintAbilityReference : BlueprintReference<BlueprintAbility> { }
    public class BlueprintAbilityResourceReference : BlueprintReference<BlueprintAbilityResource> { }
    public class BlueprintBuffReference : BlueprintReference<UnitLogic.Buffs.Blueprints.BlueprintBuff> { }

    public class BlueprintUnit : BlueprintScriptableObject
    {
        public StringAsset LocalizedName;
        public BlueprintPortraitReference m_Portrait;
        public int Strength, Dexterity, Constitution, Intelligence, Wisdom, Charisma;
        public Alignment Alignment;
        public BlueprintItemReference[] m_StartingInventory;

        public string CharacterName => LocalizedName?.String?.ToString();
    }

    public class BlueprintPortrait : BlueprintScriptableObject
    {
        public PortraitData Data;
    }

    public class PortraitData
    {
        public string m_CustomPortraitId;
        public CustomPortraitHandle SmallPortraitHandle { get; private set; }
        public CustomPortraitHandle HalfPortraitHandle { get; private set; }
        public CustomPortraitHandle FullPortraitHandle { get; private set; }
    }

    public class BlueprintUnitFact : BlueprintScriptableObject
    {
        public LocalizedString m_DisplayName, m_Description;
    }
}

namespace Kingmaker.Blueprints.JsonSystem
{
    public class BlueprintsCache
    {
        readonly Dictionary<BlueprintGuid, SimpleBlueprint> loaded = new Dictionary<BlueprintGuid, SimpleBlueprint>();

        public int Count => loaded.Count;

        // A GUID is registered once; a second blueprint under it throws.
        public void AddCachedBlueprint(BlueprintGuid guid, SimpleBlueprint blueprint) => loaded.Add(guid, blueprint);
        /// <summary>
        /// Only blueprints added through AddCachedBlueprint are found here, and any other GUID
        /// gives null. The game's cache also reads blueprints it has not loaded yet from its
        /// blueprint pack.
        /// </summary>
        public SimpleBlueprint Load(BlueprintGuid guid) => loaded.TryGetValue(guid, out var blueprint) ? blueprint : null;
    }
}

namespace Kingmaker.Blueprints.Items
{
    public class BlueprintItem : BlueprintScriptableObject
    {
        public LocalizedString m_DisplayNameText, m_NonIdentifiedNameText, m_DescriptionText;
        public BlueprintItemEnchantmentReference[] m_Enchantments;
    }

    public class BlueprintItemEnchantment : BlueprintScriptableObject { }
}

namespace Kingmaker.Blueprints.Classes
{
    public class BlueprintCharacterClass : BlueprintScriptableObject
    {
        public int HitDie;
    }

    public class BlueprintArchetype : BlueprintScriptableObject { }
    public class BlueprintFeature : BlueprintUnitFact { }

    public class AddClassLevels : BlueprintComponent
    {
        public BlueprintCharacterClassReference m_CharacterClass;
        public BlueprintArchetypeReference[] m_Archetypes;
        public int Levels;
        public StatType RaceStat, LevelsStat;
        public StatType[] Skills;
        public BlueprintAbilityReference[] m_SelectSpells, m_MemorizeSpells;
        public bool DoNotApplyAutomatically;
        public SelectionEntry[] Selections;
    }

    public class SelectionEntry
    {
        public BlueprintFeatureSelectionReference m_Selection;
        public BlueprintFeatureReference[] m_Features;
    }
}

namespace Kingmaker.Blueprints.Classes.Selection
{
    public class BlueprintFeatureSelection : BlueprintFeature { }
}
