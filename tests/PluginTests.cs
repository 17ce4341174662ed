/*
 * Tests the plugin through the stubbed game. The Game fixture loads the plugin once and starts a
 * two-player run; the tests then call the hooked game methods and spawns, and check the results
 * and the shared log. xUnit builds a new PluginTests for each test, so the constructor first
 * resets most settings. Settings it leaves alone, such as Lift Monster Limit and the logging
 * switches, keep what the file or an earlier test set. Team lists and the log build up across
 * tests, so counts are taken from what a call added.
 */
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI.MainMenu;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static GalveBex.MultitudesNoPriceScale;

namespace GalveBex.Tests
{
    public class PluginTests : IClassFixture<Game>
    {
        /// <summary>
        /// Setting a Value saves the config file, so whatever a test changes stays until the next
        /// test's constructor resets it. Both player scalings at 0 turn player scaling off, and the
        /// ban list holds only BrotherBody.
        /// </summary>
        public PluginTests(Game game)
        {
            // Reset because one test plays a client with the server turned off.
            NetworkServer.active = true;
            ConfigInteractableScaling.Value = 4f;
            ConfigMonsterScaling.Value = 4;
            ConfigPlayerInteractableScaling.Value = 0f;
            ConfigPlayerMonsterScaling.Value = 0f;
            ConfigBanMonsters.Value = false;
            ConfigBannedMonsters.Value = "BrotherBody";
            ConfigMultiplyBossRewards.Value = true;
            ConfigMultiplyHalcyonRewards.Value = true;
        }

        /// <summary>
        /// Uses a fresh director on each call and returns its credit after the hooked PopulateScene
        /// has run.
        /// </summary>
        static int PopulateScene(int credit)
        {
            var director = new GameObject("SceneDirector").AddComponent<SceneDirector>();
            director.interactableCredit = credit;
            director.PopulateScene();
            return director.interactableCredit;
        }

        [Fact]
        public void LoadBindsTheSettingsInTheConfigFileAndReadsWhatTheUserWrote()
        {
            // ConfigAtLoad was read right after the plugin loaded, before any constructor ran, so
            // it holds the defaults. The exception is the Log Bans line that Game wrote
            // beforehand, saved back as True.
            Assert.Equal(new[] {
                "[Normal Scaling Settings]", "Interactable Scaling = 4", "Monster Scaling = 4", "Lift Monster Limit = True",
                "[Player Scaling Settings]", "Player Interactable Scaling = 0", "Player Monster Scaling = 0",
                "[Ban Settings]", "Ban Monsters = False",
                "Banned Monsters = BrotherBody, ScavLunar1Body, VoidRaidCrabBody, FalseSonBossBody, SolusHeartBody, ProvBody",
                "List Monsters = False", "Always Banned Monsters = KarmaSpireBody",
                "[Reward Scaling Settings]", "Multiply Boss Rewards = True", "Multiply Halcyon Shrine Rewards = True",
                "[Debug Settings]", "Log Every Spawn = False", "Log Routine Bails = False", "Log Bans = True", "Log Duplications = True", "Log Shortfalls = True",
            }, Game.ConfigAtLoad);
            // The constructor never resets this setting, so it still holds the true that Game
            // wrote into the file.
            Assert.True(ConfigLogBans.Value);
            Assert.Contains("Patched the soft team member limit.", Game.Log.ToString());
            Assert.Contains("Halcyon shrine rewards can be multiplied by the monster count", Game.Log.ToString());
        }

        [Fact]
        public void RiskOfOptionsShowsEachSettingWithTheControlItsTypeCallsFor()
        {
            Assert.Equal("multiply the items and monsters", ModSettingsManager.Description);
            // Entries are compared by reference, in the order they were added. List Monsters comes
            // after the reward options here, although the file lists it under Ban Settings.
            Assert.Equal(new (Type, object)[] {
                (typeof(FloatFieldOption), ConfigInteractableScaling), (typeof(IntFieldOption), ConfigMonsterScaling),
                (typeof(CheckBoxOption), ConfigLiftMonsterLimit), (typeof(FloatFieldOption), ConfigPlayerInteractableScaling),
                (typeof(FloatFieldOption), ConfigPlayerMonsterScaling), (typeof(CheckBoxOption), ConfigBanMonsters),
                (typeof(StringInputFieldOption), ConfigBannedMonsters), (typeof(StringInputFieldOption), ConfigAlwaysBannedMonsters),
                (typeof(CheckBoxOption), ConfigMultiplyBossRewards), (typeof(CheckBoxOption), ConfigMultiplyHalcyonRewards),
                (typeof(CheckBoxOption), ConfigListMonsters), (typeof(CheckBoxOption), ConfigLogEverySpawn),
                (typeof(CheckBoxOption), ConfigLogRoutineBails), (typeof(CheckBoxOption), ConfigLogBans),
                (typeof(CheckBoxOption), ConfigLogDuplications), (typeof(CheckBoxOption), ConfigLogShortfalls),
            }, ModSettingsManager.Options.Select(option => (option.GetType(), (object)option.Entry)));
        }

        // Interactable scaling, and the player scaling of both multipliers.

        [Fact]
        public void TheSceneDirectorSpendsTheScaledCredit()
        {
            // 100 credit × interactable scaling 4 = 400, since player scaling is off.
            Assert.Equal(400, PopulateScene(100));
            Assert.Contains("SceneDirector: spent 400 interactable credit", Game.Log.ToString());
        }

        [Fact]
        public void PlayerScalingAboveZeroMultipliesByThePlayerCount()
        {
            ConfigInteractableScaling.Value = 2f;
            ConfigPlayerInteractableScaling.Value = 1.5f;
            ConfigMonsterScaling.Value = 2;
            ConfigPlayerMonsterScaling.Value = 1.5f;
            // Both cases come to six times the base: 2 × 1.5 × 2 players gives 600 credit and six
            // Lemurians.
            Assert.Equal(600, PopulateScene(100));
            // Game.Spawn ignores the team limit, so monsters left by earlier tests cannot cap this
            // count.
            Assert.Equal(6, Game.Spawn("LemurianBody").Count);
        }

        [Fact]
        public void AClientsSceneAndSpawnsAreUntouched()
        {
            NetworkServer.active = false;
            // On a client neither the credit nor the spawn is scaled.
            Assert.Equal(100, PopulateScene(100));
            Assert.Single(Game.Spawn("LemurianBody"));
        }

        // Monster duplication and the ban lists.

        [Fact]
        public void AMonsterSpawnIsDuplicatedAroundTheFirstOnce()
        {
            // Turned on so the spawn check of each copy logs why it stops.
            ConfigLogRoutineBails.Value = true;
            var spawned = Game.Spawn("BeetleBody");
            // Monster scaling 4 gives the first Beetle plus three copies.
            Assert.Equal(4, spawned.Count);
            // Game.Spawn places the first Beetle at the origin, so each copy's horizontal distance
            // from it must lie between 3 and 14, give or take 0.001.
            Assert.All(spawned.Skip(1).Select(member => member.gameObject.transform.position),
                position => Assert.InRange(MathF.Sqrt(position.x * position.x + position.z * position.z), 2.999f, 14.001f));
            // The name is the one Instantiate gives the spawned body.
            Assert.Contains("Spawn check: duplicating 'BeetleBody(Clone)' to 4", Game.Log.ToString());
            Assert.Contains("Spawn check: bailed, this is our own duplicate", Game.Log.ToString());
        }

        [Fact]
        public void APlayerTeamSpawnIsNotDuplicated()
        {
            Assert.Single(Game.Spawn("BeetleBody", TeamIndex.Player));
        }

        [Fact]
        public void AlwaysBannedMonstersAreNeverDuplicatedAndBannedOnesOnlyWhileBanning()
        {
            // KarmaSpireBody is on the default always-banned list, so it stays single even while
            // banning is off.
            Assert.Single(Game.Spawn("KarmaSpireBody"));
            // BrotherBody is on the banned list, but with banning off it is still duplicated to 4.
            Assert.Equal(4, Game.Spawn("BrotherBody").Count);
            ConfigBanMonsters.Value = true;
            Assert.Single(Game.Spawn("BrotherBody"));
        }

        [Fact]
        public void AChangeToBannedMonstersHoldsAtOnceIgnoringCaseAndSpaces()
        {
            ConfigBanMonsters.Value = true;
            // Lower case and the spaces around the comma still ban the Beetle. BrotherBody has
            // dropped off the list, so it is duplicated again.
            ConfigBannedMonsters.Value = " beetlebody ,LemurianBody";
            Assert.Single(Game.Spawn("BeetleBody"));
            Assert.Equal(4, Game.Spawn("BrotherBody").Count);
        }

        // Rewards.

        [Fact]
        public void BossRewardsDropOncePerMonsterMultipleWhileMultiplied()
        {
            var boss = new GameObject("BossGroup").AddComponent<BossGroup>();
            boss.DropRewards();
            // One set times monster scaling 4; with multiplying off, the next call adds just one
            // set, giving 5.
            Assert.Equal(4, boss.rewardDrops);
            ConfigMultiplyBossRewards.Value = false;
            boss.DropRewards();
            Assert.Equal(5, boss.rewardDrops);
        }

        [Fact]
        public void TheHalcyonShrineDropsItsQuantityTimesTheMonsterScale()
        {
            var shrine = new GameObject("HalcyoniteShrine").AddComponent<HalcyoniteShrineInteractable>();
            // Quantity 3 × monster scaling 4 = 12.
            shrine.quantityIncreaseFromBuyIn = 3;
            shrine.DropRewards();
            Assert.Contains("HalcyoniteShrineInteractable: dropped rewards of quantity 12", Game.Log.ToString());
        }

        // The team limit and the monster list.

        [Fact]
        public void ASummonOntoAFullMonsterTeamGoesThrough()
        {
            // Earlier tests' monsters count toward the 40 as well. The next summon succeeds
            // because Lift Monster Limit keeps its default of True.
            GameObject master = Game.Cards["LemurianBody"].prefab;
            while (TeamComponent.GetTeamMembers(TeamIndex.Monster).Count < MasterSummon.teamMemberLimit) new MasterSummon { masterPrefab = master }.Perform();
            Assert.NotNull(new MasterSummon { masterPrefab = master }.Perform());
        }

        [Fact]
        public void ListMonstersLogsEveryBodyByDisplayNameOncePerGame()
        {
            // Both the main menu start and the run start are called, to show the list is still
            // logged only once.
            ConfigListMonsters.Value = true;
            new GameObject("MainMenu").AddComponent<MainMenuController>().Start();
            Game.Run.Start();
            string source = "[Message:Multitudes No Price Scale] ";
            string header = source + "----- Multitudes No Price Scale 1.1.1: character bodies -----";
            // Lines are sorted by display name. KarmaSpireBody has no name token, so it is listed
            // under its body name; the footer counts every body in the catalog.
            Assert.Contains(string.Join(Environment.NewLine, header, source + "Beetle = BeetleBody", source + "KarmaSpireBody = KarmaSpireBody",
                source + "Lemurian = LemurianBody", source + "Mithrix = BrotherBody", source + "----- Multitudes No Price Scale 1.1.1: 4 bodies -----"), Game.Log.ToString());
            // Splitting on the header gives one piece more than the number of headers, so this
            // checks that the whole log holds exactly one.
            Assert.Single(Game.Log.ToString().Split(header).Skip(1));
        }
    }
}
