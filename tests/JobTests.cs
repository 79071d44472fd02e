/*
 * Each test plays the host through Host: it loads a save of a new playthrough, draws the mod's
 * window with a button pressed, runs frames, and then checks the game's units, party, dialogue
 * controller and blueprint cache. The mod and the game keep static state across tests. For that
 * reason most tests begin with Host.NewSave, and the portrait test relies on what Host's static
 * constructor prepared. Between them, the tests cover portrait installation, Terra's blueprint and
 * kit, the dialogue's routes, the menu, spawning and joining, instant recruitment, area reloads,
 * and recall of a recorded playthrough.
 */
using Kingmaker;
using Kingmaker.Blueprints;
using Kingmaker.Blueprints.Classes;
using Kingmaker.Blueprints.Items;
using Kingmaker.EntitySystem.Entities;
using Kingmaker.Enums;
using Kingmaker.ResourceManagement;
using Kingmaker.UnitLogic.Abilities.Components;
using Kingmaker.UnitLogic.FactLogic;
using UnityEngine;
using UnityModManagerNet;
using Xunit;

namespace TerraCompanion.Tests
{
    public class JobTests
    {
        static T Blueprint<T>(string guid) where T : SimpleBlueprint => ResourcesLibrary.TryGetBlueprint<T>(BlueprintGuid.Parse(guid));

        /// <summary>
        /// Returns the name of the ramp the long hair is drawn with, or null while the view has no
        /// avatar yet. Single throws unless the avatar has exactly one EE_Hair_Long entity.
        /// </summary>
        static string HairRamp(UnitEntityData unit)
        {
            var avatar = unit.View.CharacterAvatar;
            var hair = avatar?.EquipmentEntities.Single(e => e.name == "EE_Hair_Long");
            return hair?.PrimaryRamps[avatar.GetPrimaryRampIndex(hair)].name;
        }

        /// <summary>
        /// Counts by reference, so a fact granted twice counts as 2, which is how the reload test
        /// catches repeat grants.
        /// </summary>
        static int Count(UnitEntityData unit, SimpleBlueprint fact) => unit.Descriptor.Facts.Count(f => f == fact);

        [Fact]
        public void LoadInstallsThePortraitsAndFailsWithoutThem()
        {
            var portraits = CustomPortraitsManager.Instance;
            Assert.True(Host.Mod.Started);
            // The small portrait must be a byte-for-byte copy of the file in the mod's Portraits
            // folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Host.Mod.Path, "Portraits", "Small.png")),
                         File.ReadAllBytes(portraits.GetSmallPortraitPath(Terra.CustomPortraitId)));
            Assert.True(File.Exists(portraits.GetMediumPortraitPath(Terra.CustomPortraitId)));
            // Host wrote this big portrait before the mod loaded, so the mod must leave an
            // existing portrait untouched.
            Assert.Equal("the player's own", File.ReadAllText(Host.Kept));

            // With the small portrait deleted and an entry pointing at an empty temp folder, there
            // is nothing to copy, so Load must return false.
            File.Delete(portraits.GetSmallPortraitPath(Terra.CustomPortraitId));
            Assert.False(Main.Load(new UnityModManager.ModEntry(Directory.CreateTempSubdirectory().FullName)));
        }

        [Fact]
        public void AreaLoadBuildsTerraHerKitAndHerDialogueOnce()
        {
            Host.NewSave();
            var terra = Terra.Blueprint;
            // The scores are in the order Strength, Dexterity, Constitution, Intelligence, Wisdom,
            // Charisma.
            Assert.Equal(new[] { 16, 16, 14, 12, 12, 18 },
                         new[] { terra.Strength, terra.Dexterity, terra.Constitution, terra.Intelligence, terra.Wisdom, terra.Charisma });
            Assert.Equal(Alignment.NeutralGood, terra.Alignment);
            var levels = Assert.Single(terra.Components.OfType<AddClassLevels>());
            Assert.Equal(Terra.MagusGuid, levels.m_CharacterClass.guid.ToString());
            Assert.Equal(3, levels.Levels);
            Assert.Equal(Terra.EldritchScionGuid, Assert.Single(levels.m_Archetypes).guid.ToString());
            var bloodline = Assert.Single(levels.Selections);
            Assert.Equal(Terra.ScionBloodlineSelGuid, bloodline.m_Selection.guid.ToString());
            Assert.Equal(Terra.DraconicRedGuid, Assert.Single(bloodline.m_Features).guid.ToString());
            var ember = Blueprint<BlueprintUnit>(Terra.EmberGuid);
            // Her inventory is Ember's starting inventory followed by the blade, two items given
            // by GUID, and the ribbon, in that order.
            Assert.Equal(ember.m_StartingInventory.Select(r => r.guid.ToString())
                             .Concat(new[] { Kit.BladeGuid, "254755ca73eb52a4d8ab1a663106659b", "bed86e1e082ccac78ba9e28a9673e57a", Kit.RibbonGuid }),
                         terra.m_StartingInventory.Select(r => r.guid.ToString()));

            var bonuses = Blueprint<SimpleBlueprint>("7e44e7777e44e7777e44e7777e44e777") as BlueprintScriptableObject;
            // Each bonus is written as descriptor, value type and value, for example "Dodge Simple
            // 3".
            Assert.Equal(new[] { "Dodge Simple 3", "Deflection Simple 3", "NaturalArmor Rank 0" },
                         bonuses.Components.OfType<AddContextStatBonus>().Select(b => $"{b.Descriptor} {b.Value.ValueType} {b.Value.Value}"));
            // Each ability must have exactly one resource logic that spends one unit. The lambda
            // returns that logic's resource, so the two resources are compared in order against
            // TranceRes and UltimaRes.
            Assert.Equal(new[] { Kit.TranceRes, Kit.UltimaRes }, new[] { Kit.Trance, Kit.Ultima }.Select(a =>
            {
                var logic = Assert.Single(a.Components.OfType<AbilityResourceLogic>());
                Assert.True(logic.m_IsSpendResource);
                Assert.Equal(1, logic.Amount);
                return logic.RequiredResource;
            }));
            // The ribbon must carry the compared item's enchantments plus exactly three more.
            Assert.Equal(Blueprint<BlueprintItem>("1d1c33c50a4414d4db21c632eae60991").m_Enchantments.Length + 3, ((BlueprintItem)Kit.Ribbon).m_Enchantments.Length);
            Assert.Equal(4, ((BlueprintItem)Kit.Blade).m_Enchantments.Length);

            // Each answer routes to its cue, and every path ends after Join.
            var dialogs = Game.Instance.DialogController;
            var routes = new List<string>();
            // For each of answers 0 to 2, the dialogue starts with no speaker, Continue moves past
            // the opening cue, and after the answer is picked every cue is named until Dialog
            // becomes null. Only answer 1 passes through Explain before Join.
            for (int answer = 0; answer < 3; answer++)
            {
                dialogs.StartDialog(Dialogue.Blueprint, null);
                dialogs.Continue();
                dialogs.SelectAnswer(dialogs.Answers[answer]);
                var route = new List<string>();
                for (; dialogs.Dialog != null; dialogs.Continue()) route.Add(dialogs.CurrentCue.name);
                routes.Add(string.Join(" ", route));
            }
            Assert.Equal(new[] { "Terra_C_Join", "Terra_C_Explain Terra_C_Join", "Terra_C_Join" }, routes);

            // An unchanged cache count and the same Terra instance after a reload show that the
            // area load builds its blueprints only once.
            int cached = ResourcesLibrary.BlueprintsCache.Count;
            Game.Instance.ReloadArea();
            Assert.Equal(cached, ResourcesLibrary.BlueprintsCache.Count);
            Assert.Same(terra, Terra.Blueprint);
        }

        [Fact]
        public void MenuShowsWhetherTerraIsInTheRoster()
        {
            // This menu was drawn in Host's static constructor while Game.Instance was still null.
            Assert.Equal("Load a save to use Terra's test tools.", Assert.Single(Host.MenuBeforeSave));
            Host.NewSave();
            Assert.Contains("Terra: not recruited in this playthrough.", Host.Gui());
            // Pressing Recruit only acts, so the following draw is the one that shows the new
            // roster line.
            Host.Gui("Recruit");
            Assert.Contains("Terra: in the roster (level 3).", Host.Gui());
        }

        [Fact]
        public void SpawnedTerraJoinsAfterHerSceneWhenTheMainCharacterComesNear()
        {
            Host.NewSave();
            var game = Game.Instance;
            Host.Gui("Spawn");
            var terra = game.Units.Single(u => u.Blueprint == Terra.Blueprint);
            Assert.DoesNotContain(terra, game.Player.Party);

            // The scene must not start with the main character at (20, 0, 0). At 4 units from
            // Terra, it must start on the next frame.
            game.Player.MainCharacter.Position = new Vector3(20f, 0f, 0f);
            Host.Frames();
            Assert.Null(game.DialogController.Dialog);
            game.Player.MainCharacter.Position = terra.Position + new Vector3(0f, 0f, 4f);
            Host.Frames();
            Assert.Same(Dialogue.Blueprint, game.DialogController.Dialog);
            Assert.Same(terra, game.DialogController.Speaker);

            game.DialogController.Continue();
            game.DialogController.SelectAnswer(game.DialogController.Answers[0]);
            game.DialogController.Continue();
            // The dialogue ending does not add her to the party by itself; she joins on the
            // following frame.
            Assert.DoesNotContain(terra, game.Player.Party);
            Host.Frames();
            Assert.Contains(terra, game.Player.Party);
            Assert.Equal(3, terra.Descriptor.Progression.CharacterLevel);
            // Full health means HPLeft equals the hit-point value after the level-ups.
            Assert.Equal(terra.Descriptor.Stats.HitPoints.ModifiedValue, terra.Descriptor.HPLeft);
            Assert.Equal(1, Count(terra, Kit.Trance));
            Assert.Equal(1, Count(terra, Kit.Ultima));
            Assert.Equal(3, terra.Descriptor.Resources.GetResourceAmount(Kit.TranceRes));
            Assert.Equal(3, terra.Descriptor.Resources.GetResourceAmount(Kit.UltimaRes));
            Assert.Equal("TerraGreenRamp", HairRamp(terra));
        }

        [Fact]
        public void SpawnIsRefusedWhileTerraWaitsOrIsInTheRosterAndAWaitingTerraStaysInHerArea()
        {
            Host.NewSave();
            var game = Game.Instance;
            Host.Gui("Spawn");
            // The second Spawn is refused because the first Terra is still waiting.
            Host.Gui("Spawn");
            Assert.Single(game.Units, u => u.Blueprint == Terra.Blueprint);

            // A reload brings only the party into the new area, so the waiting Terra is gone and
            // no scene starts.
            game.ReloadArea();
            Host.Frames();
            Assert.Null(game.DialogController.Dialog);
            Assert.DoesNotContain(game.Units, u => u.Blueprint == Terra.Blueprint);

            Host.Gui("Recruit");
            // Once she is in the roster, both Spawn and the second Recruit must be refused.
            Host.Gui("Spawn");
            Host.Gui("Recruit");
            Assert.Single(game.Units, u => u.Blueprint == Terra.Blueprint);
        }

        [Fact]
        public void InstantRecruitSkipsTheSceneAndRetriesHerHairUntilHerAvatarExists()
        {
            Host.NewSave();
            var game = Game.Instance;
            Host.Gui("Recruit");
            var terra = Persistence.Find();
            Assert.Contains(terra, game.Player.Party);
            Assert.Null(game.DialogController.Dialog);
            Assert.Equal(3, terra.Descriptor.Progression.CharacterLevel);
            Assert.Equal(1, Count(terra, Kit.Trance));

            // OnUpdate runs alone, without a Tick, so no avatar exists yet and the hair cannot be
            // set. Frames ticks first, which creates the avatar, and then the mod's update colours
            // the hair.
            Host.Mod.OnUpdate(Host.Mod, 1f / 60f);
            Assert.Null(HairRamp(terra));
            Host.Frames();
            Assert.Equal("TerraGreenRamp", HairRamp(terra));
        }

        [Fact]
        public void AreaLoadKeepsTerrasKitLevelAndHairWithoutSecondCopies()
        {
            Host.NewSave();
            Host.Gui("Recruit");
            Host.Frames();
            var terra = Persistence.Find();
            var hair = terra.View.CharacterAvatar.EquipmentEntities.Single(e => e.name == "EE_Hair_Long");
            // If the ramp count stays the same after the reload, the green ramp was not added to
            // the hair a second time.
            int ramps = hair.PrimaryRamps.Count;

            Game.Instance.ReloadArea();
            Host.Frames();
            Assert.Equal(1, Count(terra, Kit.Trance));
            Assert.Equal(1, Count(terra, Kit.Ultima));
            Assert.Equal(3, terra.Descriptor.Progression.CharacterLevel);
            Assert.Equal("TerraGreenRamp", HairRamp(terra));
            Assert.Equal(ramps, hair.PrimaryRamps.Count);
        }

        [Fact]
        public void ARecordedPlaythroughGetsTerraBackAfterALoadAndANewInit()
        {
            string id = Host.NewSave();
            Host.Gui("Recruit");

            // Loading the same playthrough again brings her back without any button being pressed.
            Game.LoadSave(id);
            var terra = Persistence.Find();
            Assert.Contains(terra, Game.Instance.Player.Party);
            Assert.Equal(3, terra.Descriptor.Progression.CharacterLevel);

            // After Init runs again on the mod folder, this playthrough still finds her, while a
            // new playthrough has no Terra.
            Persistence.Init(Host.Mod.Path);
            Game.LoadSave(id);
            Assert.NotNull(Persistence.Find());
            Host.NewSave();
            Assert.Null(Persistence.Find());
        }
    }
}
