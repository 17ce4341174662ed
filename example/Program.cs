// The host's part and no more: loads the plugin as BepInEx does, shows the Risk of Options menu, then plays one stage.
// Arguments: the player count (1 when none), then the body names of the monsters to spawn.
using BepInEx;
using BepInEx.Bootstrap;
using GalveBex;
using RiskOfOptions;
using RoR2;
using RoR2.UI.MainMenu;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

// The count must be a whole number, as int.Parse throws on anything else. It reaches the run
// before the run starts.
int players = args.Length > 0 ? int.Parse(args[0]) : 1;
// Each argument after the first is a body name, and with none, three default monsters are used. A
// name that is not among the cards below makes the spawn loop throw.
string[] monsters = args.Length > 1 ? args[1..] : new[] { "LemurianBody", "BeetleBody", "BrotherBody" };

// This host is the server, and the game's content is a few monsters with their English names.
NetworkServer.active = true;
var cards = new Dictionary<string, CharacterSpawnCard>();
// Each body gets a master named by swapping Body for Master (LemurianBody gives LemurianMaster)
// and a card such as cscLemurian. KarmaSpireBody has no name token, so it gets no English name.
foreach (var (bodyName, token, english) in new[] { ("LemurianBody", "LEMURIAN_BODY_NAME", "Lemurian"), ("BeetleBody", "BEETLE_BODY_NAME", "Beetle"),
    ("GolemBody", "GOLEM_BODY_NAME", "Stone Golem"), ("BrotherBody", "BROTHER_BODY_NAME", "Mithrix"), ("KarmaSpireBody", null, null) })
{
    var body = new GameObject(bodyName);
    body.AddComponent<CharacterBody>().baseNameToken = token;
    body.AddComponent<TeamComponent>();
    var master = new GameObject(bodyName.Replace("Body", "Master"));
    master.AddComponent<CharacterMaster>().bodyPrefab = body;
    cards[bodyName] = new CharacterSpawnCard { name = "csc" + bodyName.Replace("Body", ""), prefab = master };
    if (token != null) Language.english[token] = english;
}
// The catalog holds exactly the five bodies above, one per card.
BodyCatalog.SetBodyPrefabs(cards.Values.Select(card => card.prefab.GetComponent<CharacterMaster>().bodyPrefab).ToArray());

// Risk of Options is listed as loaded before the plugin is added, because adding the component
// runs the plugin's Awake at once.
Chainloader.PluginInfos["com.rune580.riskofoptions"] = new PluginInfo();
new GameObject("BepInEx_Manager").AddComponent<MultitudesNoPriceScale>();

Console.WriteLine($"\nRisk of Options: {ModSettingsManager.Description}");
// Each option prints as its control type, then its entry's section, key and current value.
foreach (var option in ModSettingsManager.Options) Console.WriteLine($"  {option}");

Console.WriteLine();
new GameObject("MainMenu").AddComponent<MainMenuController>().Start();
var run = new GameObject("Run").AddComponent<Run>();
run.participatingPlayerCount = players;
// The player count is set before Start, so anything handling onRunStartGlobal sees it.
run.Start();
Console.WriteLine($"Run started with {players} player(s)");

var director = new GameObject("SceneDirector").AddComponent<SceneDirector>();
director.interactableCredit = 200;
director.PopulateScene();
// The gap between the two numbers is what the plugin's PopulateScene hook did to the credit.
Console.WriteLine($"Interactable credit: 200 before, {director.interactableCredit} after");

// KarmaSpireBody is always spawned last. No request here ignores the team limit, so each spawn is
// subject to it.
foreach (string monster in monsters.Append("KarmaSpireBody"))
    cards[monster].DoSpawn(new Vector3(10f, 0f, 10f), default, new DirectorSpawnRequest { spawnCard = cards[monster] });
var ally = cards["BeetleBody"];
// The ally joins the Player team through teamIndexOverride, so it is kept out of the Monster count
// below.
ally.DoSpawn(default, default, new DirectorSpawnRequest { spawnCard = ally, teamIndexOverride = TeamIndex.Player });
// Spawned bodies take their prefab's name plus (Clone), such as BeetleBody(Clone), so all copies
// of one monster fall into one group.
foreach (var group in TeamComponent.GetTeamMembers(TeamIndex.Monster).GroupBy(member => member.name))
    Console.WriteLine($"Monster team: {group.Count()} x {group.Key}");
Console.WriteLine($"Player team: {TeamComponent.GetTeamMembers(TeamIndex.Player).Count} ally");

var lemurian = cards["LemurianBody"].prefab;
while (TeamComponent.GetTeamMembers(TeamIndex.Monster).Count < MasterSummon.teamMemberLimit) new MasterSummon { masterPrefab = lemurian }.Perform();
// This summon comes once the team is at the limit; null means MasterSummon refused it.
bool summoned = new MasterSummon { masterPrefab = lemurian }.Perform() != null;
Console.WriteLine($"Monster team filled to {MasterSummon.teamMemberLimit}; the next summon {(summoned ? "went through" : "was refused")}, the team holds {TeamComponent.GetTeamMembers(TeamIndex.Monster).Count}");

var boss = new GameObject("BossGroup").AddComponent<BossGroup>();
// Each set of boss rewards the hooked call drops adds one to rewardDrops.
boss.DropRewards();
Console.WriteLine($"Boss reward drops: {boss.rewardDrops}");

var shrine = new GameObject("HalcyoniteShrine").AddComponent<HalcyoniteShrineInteractable>();
// The shrine starts at 2, so the printed value shows what the hook changed.
shrine.quantityIncreaseFromBuyIn = 2;
shrine.DropRewards();
Console.WriteLine($"Halcyon shrine quantity: 2 before, {shrine.quantityIncreaseFromBuyIn} after");
