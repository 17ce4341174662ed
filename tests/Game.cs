// The host's part for the tests: a server with a few monsters, the plugin loaded once for the whole run as BepInEx
// loads it, and a run of two players. The game's state is process-wide, so the tests run one after another.
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalveBex.Tests
{
    public class Game
    {
        public const string ConfigPath = "BepInEx/config/com.Torvifen.MultitudesNoPriceScale.cfg";
        public static readonly StringWriter Log = new StringWriter();
        public static readonly Dictionary<string, CharacterSpawnCard> Cards = new Dictionary<string, CharacterSpawnCard>();
        public static string[] ConfigAtLoad;
        public static Run Run;

        public Game()
        {
            // Console is redirected before the plugin loads, so Logger and Debug output both land
            // in Log, where the tests search it.
            Console.SetOut(Log);
            NetworkServer.active = true;
            foreach (var (bodyName, token, english) in new[] { ("LemurianBody", "LEMURIAN_BODY_NAME", "Lemurian"),
                ("BeetleBody", "BEETLE_BODY_NAME", "Beetle"), ("BrotherBody", "BROTHER_BODY_NAME", "Mithrix"), ("KarmaSpireBody", null, null) })
            {
                var body = new GameObject(bodyName);
                body.AddComponent<CharacterBody>().baseNameToken = token;
                body.AddComponent<TeamComponent>();
                var master = new GameObject(bodyName.Replace("Body", "Master"));
                master.AddComponent<CharacterMaster>().bodyPrefab = body;
                // Unlike the example host, the card name keeps "Body", so "LemurianBody" gives
                // "cscLemurianBody".
                Cards[bodyName] = new CharacterSpawnCard { name = "csc" + bodyName, prefab = master };
                if (token != null) Language.english[token] = english;
            }
            BodyCatalog.SetBodyPrefabs(Cards.Values.Select(card => card.prefab.GetComponent<CharacterMaster>().bodyPrefab).ToArray());

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            // This file is written before the plugin binds, so "Log Bans = true" is read as the
            // user's value. Bind then rewrites the file with every setting.
            File.WriteAllText(ConfigPath, "[Debug Settings]\nLog Bans = true\n");
            Chainloader.PluginInfos["com.rune580.riskofoptions"] = new PluginInfo();
            new GameObject("BepInEx_Manager").AddComponent<MultitudesNoPriceScale>();
            // Only section headers and "key = value" lines are kept, so comments and blank lines
            // do not affect the comparison.
            ConfigAtLoad = File.ReadAllLines(ConfigPath).Where(line => line.StartsWith('[') || line.Contains(" = ")).ToArray();

            Run = new GameObject("Run").AddComponent<Run>();
            Run.participatingPlayerCount = 2;
            Run.Start();
        }

        // Spawns one monster through its card as the director does, and gives what joined the team.
        public static List<TeamComponent> Spawn(string body, TeamIndex? team = null)
        {
            // GetTeamMembers wraps the live list. Taking the count before the spawn and skipping
            // that many afterwards leaves only the new members, since spawns only append.
            var members = TeamComponent.GetTeamMembers(team ?? TeamIndex.Monster);
            int before = members.Count;
            // The limit is ignored so that spawns still land after another test has filled the
            // team to 40.
            Cards[body].DoSpawn(default, default, new DirectorSpawnRequest { spawnCard = Cards[body], teamIndexOverride = team, ignoreTeamMemberLimit = true });
            return members.Skip(before).ToList();
        }
    }
}
