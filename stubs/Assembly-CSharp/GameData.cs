// Stand-in for the game's data: the base blueprints the mod builds on (under the GUIDs it names),
// in their plainest form, the main character's blueprint, and the doll every avatar is drawn with.
using System.Collections.Generic;
using System.Linq;
using Kingmaker.Blueprints;
using Kingmaker.Blueprints.Classes;
using Kingmaker.Blueprints.Items;
using Kingmaker.Blueprints.JsonSystem;
using Kingmaker.ElementsSystem;
using Kingmaker.Enums;
using Kingmaker.Localization;
using Kingmaker.UnitLogic.Abilities.Blueprints;
using Kingmaker.UnitLogic.Abilities.Components;
using Kingmaker.UnitLogic.Buffs.Blueprints;
using Kingmaker.Visual.CharacterSystem;
using UnityEngine;

namespace Kingmaker
{
    static class GameData
    {
        const string Ember = "2779754eecffd044fbd4842dba55312c";
        const string MagusClass = "45a4607686d96a1498891b3286121780";
        const string FrightfulAspect = "e788b02f8d21014488067bdd3ba7b325";
        const string FrightfulAspectBuff = "906262fda0fbda442b27f9b0a04e5aa0";
        const string MeteorSwarm = "5e36df08c71748f7936bce310181fb71";
        const string HelmOfTheFearless = "1d1c33c50a4414d4db21c632eae60991";
        const string Scimitar = "d33b221de272d494cb443b9ca2035fbb";
        // The helm's own enchantment: only referenced, never loaded.
        const string HelmEnchantment = "5c7a8f4e9b1d2c3e4f5a6b7c8d9e0f1a";

        internal static readonly BlueprintUnit MainCharacter = new BlueprintUnit
        {
            name = "MainCharacter",
            LocalizedName = new StringAsset { String = Text("MainCharacter.Name", "Player") },
            Components = new BlueprintComponent[0],
            m_StartingInventory = new BlueprintItemReference[0],
        };

        static readonly EquipmentEntity[] doll =
        {
            Entity("EE_Body", Ramp("Skin", new Color(0.90f, 0.72f, 0.60f))),
            Entity("EE_FacialHair_Stubble", Ramp("HairBrown", new Color(0.35f, 0.22f, 0.12f))),
            Entity("EE_Hair_Long", Ramp("HairBrown", new Color(0.35f, 0.22f, 0.12f)), Ramp("HairBlack", new Color(0.05f, 0.05f, 0.05f))),
        };

        // A new avatar's doll: the same shared entities, as the game's assets are.
        internal static List<EquipmentEntity> Doll() => doll.ToList();

        internal static BlueprintsCache Load()
        {
            var cache = new BlueprintsCache();
            void Add(SimpleBlueprint blueprint, string guid, string name)
            {
                blueprint.name = name;
                blueprint.AssetGuid = BlueprintGuid.Parse(guid);
                cache.AddCachedBlueprint(blueprint.AssetGuid, blueprint);
            }

            Add(new BlueprintCharacterClass { HitDie = 8, Components = new BlueprintComponent[0] }, MagusClass, "MagusClass");
            Add(new BlueprintBuff { m_DisplayName = Text("FrightfulAspectBuff.Name", "Frightful Aspect"), Components = new BlueprintComponent[0] },
                FrightfulAspectBuff, "FrightfulAspectBuff");
            Add(new BlueprintAbility { m_DisplayName = Text("FrightfulAspect.Name", "Frightful Aspect"), Components = new BlueprintComponent[] { RunAction() } },
                FrightfulAspect, "FrightfulAspect");
            Add(new BlueprintAbility { m_DisplayName = Text("MeteorSwarm.Name", "Meteor Swarm"), Components = new BlueprintComponent[] { RunAction() } },
                MeteorSwarm, "MeteorSwarm");
            Add(new BlueprintItem
            {
                m_DisplayNameText = Text("HelmOfTheFearless.Name", "Helm of the Fearless"),
                Components = new BlueprintComponent[0],
                m_Enchantments = new[] { Ref<BlueprintItemEnchantmentReference>(HelmEnchantment) },
            }, HelmOfTheFearless, "HelmOfTheFearless");
            Add(new BlueprintItem
            {
                m_DisplayNameText = Text("Scimitar.Name", "Scimitar"),
                Components = new BlueprintComponent[0],
                m_Enchantments = new BlueprintItemEnchantmentReference[0],
            }, Scimitar, "Scimitar");
            Add(new BlueprintUnit
            {
                LocalizedName = new StringAsset { String = Text("Ember.Name", "Ember") },
                Strength = 10, Dexterity = 12, Constitution = 12, Intelligence = 14, Wisdom = 16, Charisma = 16,
                Alignment = Alignment.ChaoticGood,
                Components = new BlueprintComponent[] { new AddClassLevels { name = "Ember_ClassLevels", Levels = 1 } },
                m_StartingInventory = new[] { Ref<BlueprintItemReference>(Scimitar) },
            }, Ember, "Ember_Companion");
            return cache;
        }

        static AbilityEffectRunAction RunAction() =>
            new AbilityEffectRunAction { name = "RunAction", Actions = new ActionList { Actions = new GameAction[0] } };

        static T Ref<T>(string guid) where T : BlueprintReferenceBase, new()
        {
            var reference = new T();
            reference.ReadGuidFromGuid(BlueprintGuid.Parse(guid));
            return reference;
        }

        static LocalizedString Text(string key, string text)
        {
            LocalizationManager.CurrentPack.PutString(key, text);
            return new LocalizedString { m_Key = key };
        }

        static EquipmentEntity Entity(string name, params Texture2D[] ramps) =>
            new EquipmentEntity { name = name, PrimaryRamps = ramps.ToList() };

        static Texture2D Ramp(string name, Color color)
        {
            var ramp = new Texture2D(128, 8, TextureFormat.RGBA32, false) { name = name };
            for (int x = 0; x < ramp.width; x++)
                for (int y = 0; y < ramp.height; y++) ramp.SetPixel(x, y, color);
            return ramp;
        }
    }
}
