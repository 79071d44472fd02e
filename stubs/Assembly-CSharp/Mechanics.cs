// Stand-in for the game's Assembly-CSharp (Kingmaker.*): abilities, buffs, ability resources and the
// components and actions the mod builds for them. They are data here: nothing casts them.
using Kingmaker.Blueprints;
using Kingmaker.ElementsSystem;
using Kingmaker.EntitySystem.Stats;
using Kingmaker.Enums;
using Kingmaker.Localization;
using Kingmaker.UnitLogic.Mechanics;

namespace Kingmaker.Enums
{
    /// <summary>
    /// Only three of the game's nine alignments are defined here.
    /// </summary>
    public enum Alignment { LawfulGood, NeutralGood, ChaoticGood }
    public enum ModifierDescriptor { None, Dodge, Deflection, NaturalArmor }
    public enum AbilityRankType { Default, DamageDiceAlternative, ProjectilesCount }
    public enum ContextRankBaseValueType { CharacterLevel }
    public enum ContextRankProgression { AsIs, OnePlusDivStep }
    public enum ContextValueType { Simple, Rank }
    public enum DurationRate { Rounds }
    public enum DiceType { One }
}

namespace Kingmaker.EntitySystem.Stats
{
    /// <summary>
    /// This enum holds only the six ability scores and AC, while the game's StatType holds many
    /// more stats, such as skills and saves.
    /// </summary>
    public enum StatType { Strength, Dexterity, Constitution, Intelligence, Wisdom, Charisma, AC }
}

namespace Kingmaker.ElementsSystem
{
    public abstract class GameAction { }
    public abstract class Condition { }

    public class ActionList
    {
        public GameAction[] Actions;
    }

    public class ConditionsChecker
    {
        public Condition[] Conditions;
    }
}

namespace Kingmaker.UnitLogic.Abilities.Blueprints
{
    public enum AbilityType { Spell, SpellLike }

    public class BlueprintAbility : BlueprintUnitFact
    {
        public AbilityType Type;
    }

    public class BlueprintAbilityResource : BlueprintScriptableObject
    {
        public LocalizedString LocalizedName;
        public Amount m_MaxAmount;
        public bool m_UseMax;

        public class Amount
        {
            public int BaseValue;
        }
    }
}

namespace Kingmaker.UnitLogic.Buffs.Blueprints
{
    public class BlueprintBuff : BlueprintUnitFact { }
}

namespace Kingmaker.UnitLogic.Abilities.Components
{
    public class AbilityResourceLogic : BlueprintComponent
    {
        public BlueprintAbilityResourceReference m_RequiredResource;
        public bool m_IsSpendResource;
        public int Amount;

        public Abilities.Blueprints.BlueprintAbilityResource RequiredResource => m_RequiredResource?.Get();
    }

    public class AbilityEffectRunAction : BlueprintComponent
    {
        public ActionList Actions;
    }
}

namespace Kingmaker.UnitLogic.Mechanics
{
    public class ContextValue
    {
        public ContextValueType ValueType;
        public AbilityRankType ValueRank;
        public int Value;
    }

    public class ContextDurationValue
    {
        public DurationRate Rate;
        public DiceType DiceType;
        public ContextValue DiceCountValue, BonusValue;
    }
}

namespace Kingmaker.UnitLogic.Mechanics.Components
{
    public class ContextRankConfig : BlueprintComponent
    {
        public AbilityRankType m_Type;
        public ContextRankBaseValueType m_BaseValueType;
        public ContextRankProgression m_Progression;
        public int m_StepLevel, m_Max;
        public bool m_UseMax;
    }
}

namespace Kingmaker.UnitLogic.Mechanics.Actions
{
    public class ContextActionApplyBuff : GameAction
    {
        public BlueprintBuffReference m_Buff;
        public bool UseDurationSeconds, Permanent, ToCaster;
        public ContextDurationValue DurationValue;
    }
}

namespace Kingmaker.UnitLogic.FactLogic
{
    public class AddContextStatBonus : BlueprintComponent
    {
        public StatType Stat;
        public ModifierDescriptor Descriptor;
        public int Multiplier;
        public ContextValue Value;
        public Designers.Mechanics.Facts.Restrictions.RestrictionCalculator Restrictions;
    }
}

namespace Kingmaker.Designers.Mechanics.Facts.Restrictions
{
    public class RestrictionCalculator { }
}
