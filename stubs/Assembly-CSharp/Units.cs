// Stand-in for the game's Assembly-CSharp (Kingmaker.*): the game and its player, units with their
// progression, resources, facts, items and view, and the event bus. A save load and an area load
// are plain calls here, made by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingmaker.Blueprints;
using Kingmaker.Blueprints.Classes;
using Kingmaker.Blueprints.Items;
using Kingmaker.DialogSystem;
using Kingmaker.EntitySystem.Entities;
using Kingmaker.PubSubSystem;
using Kingmaker.UnitLogic;
using Kingmaker.UnitLogic.Abilities.Blueprints;
using Kingmaker.View;
using Kingmaker.Visual.CharacterSystem;
using UnityEngine;

namespace Kingmaker
{
    public class Game
    {
        // Null until a save is loaded.
        public static Game Instance { get; private set; }

        public Player Player { get; private set; }
        public readonly DialogController DialogController = new DialogController();
        // The units in the loaded area: the party and whoever was spawned there.
        public readonly List<UnitEntityData> Units = new List<UnitEntityData>();

        /// <summary>Loads a save of playthrough <paramref name="gameId"/>: a new player whose main
        /// character stands at the origin with no companions, then an area load.</summary>
        public static void LoadSave(string gameId)
        {
            Instance = new Game { Player = new Player(gameId) };
            Instance.Player.MainCharacter = new UnitEntityData(GameData.MainCharacter, new Vector3(0f, 0f, 0f));
            Instance.Player.AddCompanion(Instance.Player.MainCharacter);
            Instance.LoadArea();
        }

        public void ReloadArea()
        {
            EventBus.RaiseEvent<IAreaHandler>(h => h.OnAreaBeginUnloading());
            LoadArea();
        }

        // Only the party comes into the new area, each with a new view that has no avatar yet.
        void LoadArea()
        {
            Units.Clear();
            Units.AddRange(Player.Party);
            foreach (var unit in Units) unit.View = new UnitEntityView();
            EventBus.RaiseEvent<IAreaHandler>(h => h.OnAreaDidLoad());
        }

        public UnitEntityData SpawnUnit(BlueprintUnit blueprint, Vector3 position)
        {
            var unit = new UnitEntityData(blueprint, position);
            Units.Add(unit);
            return unit;
        }

        // One frame: a view gets its avatar on the first frame after it appears.
        public void Tick()
        {
            foreach (var unit in Units.Where(u => u.View.CharacterAvatar == null))
                unit.View.CharacterAvatar = new Character(GameData.Doll());
        }
    }

    public class Player
    {
        public readonly string GameId;
        public UnitEntityData MainCharacter;
        public readonly List<UnitEntityData> Party = new List<UnitEntityData>();
        public readonly List<UnitEntityData> AllCharacters = new List<UnitEntityData>();

        public Player(string gameId)
        {
            GameId = gameId;
        }

        public void AddCompanion(UnitEntityData unit)
        {
            Party.Add(unit);
            AllCharacters.Add(unit);
        }
    }
}

namespace Kingmaker.EntitySystem.Entities
{
    public class UnitEntityData
    {
        public readonly BlueprintUnit Blueprint;
        public Vector3 Position;
        public readonly UnitDescriptor Descriptor = new UnitDescriptor();
        public UnitEntityView View = new UnitEntityView();
        // The blueprint's starting inventory, where its references resolve.
        public readonly List<BlueprintItem> Inventory;

        public UnitEntityData(BlueprintUnit blueprint, Vector3 position)
        {
            Blueprint = blueprint;
            Position = position;
            Inventory = blueprint.m_StartingInventory.Select(r => r.Get()).Where(i => i != null).ToList();
        }

        public string CharacterName => Blueprint.CharacterName;
    }
}

namespace Kingmaker.View
{
    public class UnitEntityView
    {
        public Character CharacterAvatar;
    }
}

namespace Kingmaker.UnitLogic
{
    public class UnitDescriptor
    {
        public readonly UnitProgressionData Progression;
        public readonly UnitAbilityResourceCollection Resources = new UnitAbilityResourceCollection();
        public readonly List<BlueprintUnitFact> Facts = new List<BlueprintUnitFact>();
        public CharacterStats Stats { get; } = new CharacterStats();
        public int HPLeft { get; set; }

        public UnitDescriptor()
        {
            Progression = new UnitProgressionData(this);
        }
    }

    public class CharacterStats
    {
        public ModifiableValue HitPoints { get; } = new ModifiableValue();
    }

    public class ModifiableValue
    {
        public int BaseValue { get; set; }
        // No modifiers are modelled, so the modified value is the base value.
        public int ModifiedValue => BaseValue;
    }

    public class UnitProgressionData
    {
        readonly UnitDescriptor owner;
        // One class a level, in the order they were taken.
        public readonly List<BlueprintCharacterClass> ClassLevels = new List<BlueprintCharacterClass>();

        public UnitProgressionData(UnitDescriptor owner)
        {
            this.owner = owner;
        }

        public int CharacterLevel => ClassLevels.Count;
        public void AddClassLevel(BlueprintCharacterClass characterClass) => ClassLevels.Add(characterClass);
        // Class features are not modelled here, so there is nothing to reapply.
        public void ReapplyFeaturesOnLevelUp() { }
        // Each level gives its class's hit die.
        public void RecalculateHP() => owner.Stats.HitPoints.BaseValue = ClassLevels.Sum(c => c.HitDie);
    }

    public class UnitAbilityResourceCollection
    {
        readonly Dictionary<BlueprintAbilityResource, int> amounts = new Dictionary<BlueprintAbilityResource, int>();

        // A new resource starts full when restoreAmount is set, else empty.
        public void Add(BlueprintAbilityResource resource, bool restoreAmount) =>
            amounts[resource] = restoreAmount ? resource.m_MaxAmount.BaseValue : 0;

        public int GetResourceAmount(BlueprintAbilityResource resource) => amounts.TryGetValue(resource, out var amount) ? amount : 0;
    }

    public static class UnitHelper
    {
        public static void AddFact(UnitDescriptor unit, BlueprintUnitFact fact) => unit.Facts.Add(fact);
        public static bool HasFact(UnitDescriptor unit, BlueprintUnitFact fact) => unit.Facts.Contains(fact);
    }
}

namespace Kingmaker.Visual.CharacterSystem
{
    // A piece of the character's doll (body, hair ...) with the colour ramps it can be drawn with.
    public class EquipmentEntity : ScriptableObject
    {
        public List<Texture2D> PrimaryRamps = new List<Texture2D>();
    }

    public class Character
    {
        public List<EquipmentEntity> EquipmentEntities;
        readonly Dictionary<EquipmentEntity, int> primaryRamps = new Dictionary<EquipmentEntity, int>();

        public Character(List<EquipmentEntity> equipmentEntities)
        {
            EquipmentEntities = equipmentEntities;
        }

        public void SetPrimaryRampIndex(EquipmentEntity entity, int index, bool saved)
        {
            if (index < 0 || index >= entity.PrimaryRamps.Count) throw new ArgumentOutOfRangeException(nameof(index));
            primaryRamps[entity] = index;
        }

        // The ramp an entity is drawn with: the first one until another is selected.
        public int GetPrimaryRampIndex(EquipmentEntity entity) => primaryRamps.TryGetValue(entity, out var index) ? index : 0;
    }
}

namespace Kingmaker.PubSubSystem
{
    public interface IAreaHandler
    {
        void OnAreaBeginUnloading();
        void OnAreaDidLoad();
    }

    public static class EventBus
    {
        static readonly List<object> subscribers = new List<object>();

        public static void Subscribe(object subscriber) => subscribers.Add(subscriber);

        // Calls the action on each subscriber that handles T.
        public static void RaiseEvent<T>(Action<T> action)
        {
            foreach (var handler in subscribers.OfType<T>().ToList()) action(handler);
        }
    }
}
