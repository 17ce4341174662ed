/*
 * Scales a Risk of Rain 2 run up on the server. The scene director gets more interactable credit,
 * and each non-player character a spawn card places is followed by extra copies scattered around
 * it. Boss and Halcyon shrine rewards repeat or grow by the same monster multiple. Everything is
 * driven by BepInEx config entries bound in Awake, which must run before the ban caches and hooks
 * that read them. Ban lists are kept as case-insensitive sets that are rebuilt whenever their
 * config strings change. An optional one-time console listing maps each body's display name to the
 * internal name those lists expect.
 */
using R2API.Utils;
using BepInEx;
using BepInEx.Configuration;
using On.RoR2.UI.MainMenu;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace GalveBex
{
    /// <summary>
    /// R2API is required and Risk of Options is optional; the NetworkCompatibility attribute
    /// requires every player to run this mod at the same version.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(GUID, NAME, MODVERSION)]
    public class MultitudesNoPriceScale : BaseUnityPlugin
    {
        /// <summary>
        /// Set on the first listing attempt, so the character list prints at most once per game
        /// session, whether the main menu or a run start triggered it.
        /// </summary>
        bool monstersLogged = false;
        /// <summary>
        /// Parsed form of the Banned Monsters string; the OrdinalIgnoreCase comparer makes lookups
        /// ignore letter case, so "brotherbody" matches "BrotherBody".
        /// </summary>
        private readonly HashSet<string> bannedCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Parsed form of Always Banned Monsters, also case-insensitive, and consulted even when
        /// Ban Monsters is off.
        /// </summary>
        private readonly HashSet<string> alwaysBannedCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        const string HalcyonShrineTypeName = "RoR2.HalcyoniteShrineInteractable";
        const string QuantityIncreaseFieldName = "quantityIncreaseFromBuyIn";
        /// <summary>
        /// Resolved once by HookHalcyonShrine through reflection, then read and written on each
        /// shrine instance inside the DropRewards hook.
        /// </summary>
        static FieldInfo quantityIncreaseFromBuyIn;

        private void HookMonsterListing()
        {
            // Lists after the original Start so the menu finishes its own setup first; the
            // run-start handler covers the case where the option is turned on after the menu has
            // already appeared.
            MainMenuController.Start += (orig, self) =>
            { orig(self); SafeLogCharacterBodies(); };
            Run.onRunStartGlobal += (run) => SafeLogCharacterBodies();
        }

        void SafeLogCharacterBodies()
        {
            // The option is checked before the flag is set, so a listing skipped because the
            // option was off can still happen at a later trigger once it is turned on.
            if (!ConfigListMonsters.Value || monstersLogged) return;
            // The flag is raised before the attempt, so a listing that throws is not retried on
            // every later run start.
            monstersLogged = true;
            try
            {
                LogCharacterBodies();
            }
            catch (Exception e)
            {
                Logger.LogError($"Could not list monsters: {e}");
            }
        }

        /// <summary>
        /// Prefers the localized name from the body's name token and falls back to the prefab
        /// object's name when the token or its translation is empty or the lookup throws.
        /// </summary>
        string GetBodyDisplayName(CharacterBody body)
        {
            try
            {
                if (!string.IsNullOrEmpty(body.baseNameToken))
                {
                    string localized = Language.GetString(body.baseNameToken);
                    if (!string.IsNullOrEmpty(localized)) return localized;
                }
            }
            catch (Exception) { }
            return body.name;
        }

        void LogCharacterBodies()
        {
            Logger.LogMessage($"----- {NAME} {MODVERSION}: character bodies -----");
            var bodies = new List<CharacterBody>();
            // Null catalog entries are dropped before sorting, so neither the comparer nor the
            // logging loop dereferences them.
            foreach (var body in BodyCatalog.allBodyPrefabBodyBodyComponents)
                if (body != null) bodies.Add(body);
            // Ordinal sort on display names; each comparison localizes both bodies again, because
            // names are not cached between calls.
            bodies.Sort((a, b) => String.Compare(GetBodyDisplayName(a), GetBodyDisplayName(b), StringComparison.Ordinal));
            foreach (var body in bodies)
                Logger.LogMessage($"{GetBodyDisplayName(body)} = {body.gameObject.name}");
            Logger.LogMessage($"----- {NAME} {MODVERSION}: {bodies.Count} bodies -----");
        }

        void HookHalcyonShrine()
        {
            // If the shrine type or its field cannot be resolved, a warning is logged and no
            // DropRewards hook is installed.
            Type shrineType = FindType(HalcyonShrineTypeName);
            if (shrineType == null)
            {
                Logger.LogWarning($"{HalcyonShrineTypeName} not found. Halcyon shrine rewards will not be multiplied.");
                return;
            }

            // AccessTools.Field also finds non-public fields, so the field's visibility does not
            // matter here.
            quantityIncreaseFromBuyIn = HarmonyLib.AccessTools.Field(shrineType, QuantityIncreaseFieldName);
            if (quantityIncreaseFromBuyIn == null)
            {
                Logger.LogWarning($"Could not find {QuantityIncreaseFieldName}. Halcyon shrine rewards will not be multiplied.");
                return;
            }

            On.RoR2.HalcyoniteShrineInteractable.DropRewards += (On.RoR2.HalcyoniteShrineInteractable.orig_DropRewards orig, HalcyoniteShrineInteractable self) =>
            {
                // Only the server multiplies; clients, and servers with the option off, fall
                // through to the unchanged original.
                if (ConfigMultiplyHalcyonRewards.Value && NetworkServer.active)
                {
                    try
                    {
                        // The quantity is scaled in place before the original runs, so the
                        // original drops the larger amount, e.g. a value of 2 with a monster scale
                        // of 4 becomes 8. The cast assumes the field holds an int; any failure is
                        // logged and the original still runs.
                        int baseQuantity = (int)quantityIncreaseFromBuyIn.GetValue(self);
                        quantityIncreaseFromBuyIn.SetValue(self, baseQuantity * GetMonsterScale());
                    }
                    catch (Exception e)
                    {
                        Logger.LogError($"Could not multiply the Halcyon shrine reward: {e}");
                    }
                }
                orig(self);
            };

            Logger.LogMessage("Halcyon shrine rewards can be multiplied by the monster count, see Reward Scaling Settings.");
        }

        /// <summary>
        /// Returns the first type with that full name found in any loaded assembly, or null if none
        /// has it; TeamLimitPatch keeps its own copy of this lookup.
        /// </summary>
        static Type FindType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(name);
                if (type != null) return type;
            }
            return null;
        }

        /// <summary>
        /// GUID also names the Harmony instance that TeamLimitPatch creates.
        /// </summary>
        public const string GUID = "com.Torvifen.MultitudesNoPriceScale";
        public const string NAME = "Multitudes No Price Scale";
        public const string MODVERSION = "1.1.1";

        /// <summary>
        /// Config entries are static so TeamLimitPatch can read them without a plugin instance;
        /// they stay null until Awake binds them.
        /// </summary>
        public static ConfigEntry<float> ConfigInteractableScaling { get; set; }
        public static ConfigEntry<int> ConfigMonsterScaling { get; set; }
        public static ConfigEntry<bool> ConfigLiftMonsterLimit { get; set; }
        public static ConfigEntry<float> ConfigPlayerInteractableScaling { get; set; }
        public static ConfigEntry<float> ConfigPlayerMonsterScaling { get; set; }

        public static ConfigEntry<bool> ConfigBanMonsters { get; set; }
        public static ConfigEntry<string> ConfigBannedMonsters { get; set; }
        public static ConfigEntry<string> ConfigAlwaysBannedMonsters { get; set; }
        public static ConfigEntry<bool> ConfigMultiplyBossRewards { get; set; }
        public static ConfigEntry<bool> ConfigMultiplyHalcyonRewards { get; set; }
        public static ConfigEntry<bool> ConfigListMonsters { get; set; }

        public static ConfigEntry<bool> ConfigLogEverySpawn { get; set; }
        public static ConfigEntry<bool> ConfigLogRoutineBails { get; set; }
        public static ConfigEntry<bool> ConfigLogBans { get; set; }
        public static ConfigEntry<bool> ConfigLogDuplications { get; set; }
        public static ConfigEntry<bool> ConfigLogShortfalls { get; set; }

        /// <summary>
        /// Order matters: bindings come first because the cache rebuilds and every hook read config
        /// values, and the team limit patch comes last. Apply reads Lift Monster Limit only once,
        /// so changing that option later takes effect only after a restart.
        /// </summary>
        public void Awake()
        {
            BindScalingConfig();
            BindBanConfig();
            BindDebugConfig();

            RebuildBanCache();
            RebuildAlwaysBannedCache();

            HookInteractableScaling();
            HookMonsterDuplication();
            HookBossRewards();
            HookMonsterListing();

            TryHookHalcyonShrine();
            SetupOptionsMenu();
            TryApplyTeamLimitPatch();
        }

        /// <summary>
        /// Wrapped so that a reflection or hooking failure only disables Halcyon scaling instead of
        /// aborting the options menu and team limit setup that follow in Awake.
        /// </summary>
        private void TryHookHalcyonShrine()
        {
            try
            {
                HookHalcyonShrine();
            }
            catch (Exception exception)
            {
                Logger.LogError($"Could not hook the Halcyon shrine. Its rewards will not be multiplied: {exception}");
            }
        }

        /// <summary>
        /// Same isolation for the Harmony patch; a failure leaves the game's own team member limit
        /// in effect.
        /// </summary>
        private void TryApplyTeamLimitPatch()
        {
            try
            {
                TeamLimitPatch.Apply(Logger);
            }
            catch (Exception exception)
            {
                Logger.LogError($"Could not apply the team limit patch. The 40 monster limit will still apply: {exception}");
            }
        }

        private void BindScalingConfig()
        {
            ConfigInteractableScaling = Config.Bind(
                "Normal Scaling Settings",
                "Interactable Scaling",
                4f,
                "Multiplies the spawn count of interactables.");

            ConfigMonsterScaling = Config.Bind(
                "Normal Scaling Settings",
                "Monster Scaling",
                4,
                "Multiplies the spawn count of monsters.");

            ConfigLiftMonsterLimit = Config.Bind(
                "Normal Scaling Settings",
                "Lift Monster Limit",
                true,
                "Lifts the game's 40 monster limit, which also lets shrines keep spawning.");

            // A value of zero or below makes GetInteractableScale skip player scaling entirely
            // rather than zeroing the multiplier; the same holds for the monster counterpart
            // below.
            ConfigPlayerInteractableScaling = Config.Bind(
                "Player Scaling Settings",
                "Player Interactable Scaling",
                0f,
                "Multiplies this with the player count before multiplying the interactable multiplier. Set to zero to not scale this by player count.");

            ConfigPlayerMonsterScaling = Config.Bind(
                "Player Scaling Settings",
                "Player Monster Scaling",
                0f,
                "Multiplies this with the player count before multiplying the monster multiplier. Set to zero to not scale this by player count.");
        }

        private void BindBanConfig()
        {
            ConfigBanMonsters = Config.Bind(
                "Ban Settings",
                "Ban Monsters",
                false,
                "Stop duplicating the monsters listed below.");

            // Default entries are internal body names; IsBanned compares them against the spawned
            // body's object name.
            ConfigBannedMonsters = Config.Bind(
                "Ban Settings",
                "Banned Monsters",
                "BrotherBody, ScavLunar1Body, VoidRaidCrabBody, FalseSonBossBody, SolusHeartBody, ProvBody",
                "Comma-separated list of monster names. Must be internal names. (Default: Mithrix, Lunar Scavenger, Voidling, False Son, Solus Heart, Providence)");

            ConfigListMonsters = Config.Bind(
                "Ban Settings",
                "List Monsters",
                false,
                "Prints every monster and its internal name to the console when the game starts, so you can find names to put in the list above.");

            ConfigAlwaysBannedMonsters = Config.Bind(
                "Ban Settings",
                "Always Banned Monsters",
                "KarmaSpireBody",
                "Comma-separated list that is never duplicated, whether or not Ban Monsters is on. (Default: the Mithrix karma spire)");

            ConfigMultiplyBossRewards = Config.Bind(
                "Reward Scaling Settings",
                "Multiply Boss Rewards",
                true,
                "Drops boss rewards once per monster multiple.");

            ConfigMultiplyHalcyonRewards = Config.Bind(
                "Reward Scaling Settings",
                "Multiply Halcyon Shrine Rewards",
                true,
                "Gives Halcyon shrine rewards once per monster multiple.");

            // Rebuilding on change lets edits made mid-run apply without a restart; Ban Monsters
            // itself needs no handler because IsBanned reads it live.
            ConfigBannedMonsters.SettingChanged += OnBannedMonstersChanged;
            ConfigAlwaysBannedMonsters.SettingChanged += OnAlwaysBannedMonstersChanged;
        }

        private void BindDebugConfig()
        {
            ConfigLogEverySpawn = Config.Bind(
                "Debug Settings",
                "Log Every Spawn",
                false,
                "Logs a line for every character the director tries to spawn. Very noisy.");

            ConfigLogRoutineBails = Config.Bind(
                "Debug Settings",
                "Log Routine Bails",
                false,
                "Logs when a spawn is skipped for an everyday reason, such as being one of our own duplicates.");

            ConfigLogBans = Config.Bind(
                "Debug Settings",
                "Log Bans",
                false,
                "Logs when a spawn is skipped because it is on the player team or on the ban list.");

            ConfigLogDuplications = Config.Bind(
                "Debug Settings",
                "Log Duplications",
                true,
                "Logs each time a group of monsters is multiplied.");

            ConfigLogShortfalls = Config.Bind(
                "Debug Settings",
                "Log Shortfalls",
                true,
                "Logs when a group could not be multiplied all the way.");
        }

        /// <summary>
        /// Player scaling multiplies the base instead of replacing it, e.g. base 4 with a player
        /// factor of 0.5 and 2 players gives 4 * (2 * 0.5) = 4.
        /// </summary>
        public float GetInteractableScale()
        {
            float scale = ConfigInteractableScaling.Value;
            if (ConfigPlayerInteractableScaling.Value > 0f)
            {
                scale *= Run.instance.participatingPlayerCount * ConfigPlayerInteractableScaling.Value;
            }
            return scale;
        }

        /// <summary>
        /// Computed as a float and truncated toward zero, e.g. base 4, factor 0.3 and 3 players
        /// give 4 * 0.9 = 3.6, returned as 3. The result is both the total count of each duplicated
        /// monster and the number of boss reward drops.
        /// </summary>
        public int GetMonsterScale()
        {
            float scale = ConfigMonsterScaling.Value;
            if (ConfigPlayerMonsterScaling.Value > 0f)
            {
                scale *= Run.instance.participatingPlayerCount * ConfigPlayerMonsterScaling.Value;
            }
            return (int)scale;
        }

        private void SetupOptionsMenu()
        {
            // Risk of Options is a soft dependency, so menu registration runs only when that
            // plugin is loaded.
            if (!PluginAvailability.RiskOfOptions)
            {
                return;
            }

            ModSettingsManager.SetModDescription("multiply the items and monsters");

            AddOption(ConfigInteractableScaling);
            AddOption(ConfigMonsterScaling);
            AddOption(ConfigLiftMonsterLimit);
            AddOption(ConfigPlayerInteractableScaling);
            AddOption(ConfigPlayerMonsterScaling);
            AddOption(ConfigBanMonsters);
            AddOption(ConfigBannedMonsters);
            AddOption(ConfigAlwaysBannedMonsters);
            AddOption(ConfigMultiplyBossRewards);
            AddOption(ConfigMultiplyHalcyonRewards);
            AddOption(ConfigListMonsters);
            AddOption(ConfigLogEverySpawn);
            AddOption(ConfigLogRoutineBails);
            AddOption(ConfigLogBans);
            AddOption(ConfigLogDuplications);
            AddOption(ConfigLogShortfalls);
        }

        /// <summary>
        /// Chooses the option widget from the entry's runtime type; an entry of any other type
        /// matches no case and gets no widget.
        /// </summary>
        private static void AddOption<T>(ConfigEntry<T> entry)
        {
            switch (entry)
            {
                case ConfigEntry<bool> boolEntry:
                    ModSettingsManager.AddOption(new CheckBoxOption(boolEntry));
                    break;
                case ConfigEntry<float> floatEntry:
                    ModSettingsManager.AddOption(new FloatFieldOption(floatEntry));
                    break;
                case ConfigEntry<int> intEntry:
                    ModSettingsManager.AddOption(new IntFieldOption(intEntry));
                    break;
                case ConfigEntry<string> stringEntry:
                    ModSettingsManager.AddOption(new StringInputFieldOption(stringEntry));
                    break;
            }
        }

        private void HookInteractableScaling()
        {
            On.RoR2.SceneDirector.PopulateScene += (orig, self) =>
            {
                // Clients skip straight to the original without touching the credit.
                if (!NetworkServer.active)
                {
                    orig(self);
                    return;
                }

                Logger.LogDebug($"Interactable count increased by {GetInteractableScale()}");
                Logger.LogDebug($"Monster count increased by {GetMonsterScale()}");

                // Credit is scaled before the original spends it, and the product is truncated,
                // e.g. 220 credit times 4 gives 880, and 101 times 3.5 gives 353.
                self.interactableCredit = (int)(self.interactableCredit * GetInteractableScale());
                orig(self);
            };
        }

        private void HookMonsterDuplication()
        {
            // Uses the global spawn event, so every spawn card spawn on the server passes through
            // the duplication check, including the duplicates this class creates itself.
            SpawnCard.onSpawnedServerGlobal += SpawnCardOnSpawnedServerGlobal;
        }

        private void HookBossRewards()
        {
            On.RoR2.BossGroup.DropRewards += (orig, self) =>
            {
                if (!NetworkServer.active)
                {
                    orig(self);
                    return;
                }

                if (!ConfigMultiplyBossRewards.Value)
                {
                    orig(self);
                    return;
                }

                // The original runs once per monster multiple, e.g. a scale of 4 drops the boss
                // reward four times; a scale of zero or below drops nothing.
                int count = GetMonsterScale();
                for (int i = 1; i <= count; i++)
                {
                    orig(self);
                }
            };
        }

        /// <summary>
        /// Raised while a duplicate is being spawned, so the spawn event that duplicate fires is
        /// recognized and not duplicated again, which would otherwise repeat without end.
        /// </summary>
        bool inSpawn;

        /// <summary>
        /// Runs a fixed series of checks, each returning early: the spawn must succeed, come from a
        /// character card, not be one of our own duplicates, have a master and a resolved body, not
        /// be on the player team and not be banned. Only then does it spawn scale minus one copies
        /// around the original.
        /// </summary>
        private void SpawnCardOnSpawnedServerGlobal(SpawnCard.SpawnResult result)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            string cardName = result.spawnRequest != null && result.spawnRequest.spawnCard != null ? result.spawnRequest.spawnCard.name : "<null>";
            if (ConfigLogEverySpawn.Value)
            {
                Logger.LogDebug($"Spawn check: card='{cardName}' success={result.success}");
            }

            // Non-character cards, such as interactables, are never duplicated here.
            if (!result.success || !(result.spawnRequest.spawnCard is CharacterSpawnCard))
            {
                return;
            }

            if (inSpawn)
            {
                if (ConfigLogRoutineBails.Value) Logger.LogDebug("Spawn check: bailed, this is our own duplicate");
                return;
            }

            if (result.spawnedInstance == null)
            {
                if (ConfigLogRoutineBails.Value) Logger.LogDebug("Spawn check: bailed, spawned instance is null");
                return;
            }

            string spawnedName = result.spawnedInstance.name;
            CharacterMaster master = result.spawnedInstance.GetComponent<CharacterMaster>();
            if (master == null)
            {
                if (ConfigLogRoutineBails.Value) Logger.LogDebug($"Spawn check: bailed, '{spawnedName}' has no CharacterMaster");
                return;
            }

            // A master whose body does not exist yet at this point is skipped, so that spawn is
            // not duplicated.
            if (!master.TryGetBody(out CharacterBody body) || body == null)
            {
                if (ConfigLogRoutineBails.Value) Logger.LogDebug($"Spawn check: bailed, '{spawnedName}' body is not resolved yet");
                return;
            }

            string gameObjectName = body.gameObject.name;

            TeamComponent team = body.GetComponent<TeamComponent>();
            if (team == null)
            {
                if (ConfigLogRoutineBails.Value) Logger.LogDebug($"Spawn check: bailed, '{gameObjectName}' has no TeamComponent");
                return;
            }

            // Player-team spawns are never duplicated.
            if (team.teamIndex == TeamIndex.Player)
            {
                if (ConfigLogBans.Value) Logger.LogDebug($"Spawn check: bailed, '{gameObjectName}' is on the player team");
                return;
            }

            if (IsBanned(gameObjectName))
            {
                return;
            }

            // spawnsDone starts at 1 to count the original, so a scale of 4 runs the loop for i =
            // 1 to 3 and reaches 4 only if all three copies spawn; a scale of 1 or less runs no
            // loop.
            int totalSpawns = GetMonsterScale();
            int spawnsDone = 1;

            // The member count is read only for the log line.
            int memberCount = TeamComponent.GetTeamMembers(TeamIndex.Monster).Count;
            if (ConfigLogDuplications.Value) Logger.LogDebug($"Spawn check: duplicating '{gameObjectName}' to {totalSpawns}, monster team holds {memberCount}");

            Vector3 origin = body.gameObject.transform.position;
            // The request object is shared with the original spawn, so its team limit flag is
            // forced on for the copies and restored in the outer finally, even if the loop throws.
            bool previousIgnoreTeamMemberLimit = result.spawnRequest.ignoreTeamMemberLimit;
            result.spawnRequest.ignoreTeamMemberLimit = true;
            try
            {
                for (int i = 1; i < totalSpawns; i++)
                {
                    // Set for each copy and cleared in finally, so an exception inside DoSpawn
                    // cannot leave later real spawns treated as duplicates.
                    inSpawn = true;

                    GameObject duplicate = null;
                    try
                    {
                        duplicate = SpawnDuplicate(result.spawnRequest.spawnCard, result.spawnRequest, origin);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Something has gone wrong");
                        Debug.LogError(e.ToString());
                    }
                    finally
                    {
                        inSpawn = false;
                    }

                    // A null instance means the card did not place the copy; it counts toward the
                    // shortfall reported below.
                    if (duplicate != null)
                    {
                        spawnsDone++;
                    }
                }
            }
            finally
            {
                result.spawnRequest.ignoreTeamMemberLimit = previousIgnoreTeamMemberLimit;
            }

            if (spawnsDone != totalSpawns && ConfigLogShortfalls.Value) Logger.LogDebug($"Spawn check: '{gameObjectName}' only reached {spawnsDone} of {totalSpawns}; card={result.spawnRequest.spawnCard.name}");
        }

        const float DuplicateMinRadius = 3f;
        const float DuplicateMaxRadius = 14f;

        /// <summary>
        /// Picks a random point on a horizontal ring 3 to 14 units from the original, keeping its
        /// height, with a random yaw, and spawns through the same card and request. Distance is
        /// drawn uniformly, so copies cluster more toward the inner edge than an even spread over
        /// the ring's area would.
        /// </summary>
        private GameObject SpawnDuplicate(SpawnCard card, DirectorSpawnRequest request, Vector3 origin)
        {
            float angle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
            float distance = UnityEngine.Random.Range(DuplicateMinRadius, DuplicateMaxRadius);

            // Cosine and sine of the angle give a unit direction in the XZ plane, e.g. 90 degrees
            // at distance 10 puts the copy 10 units along +Z.
            Vector3 position = origin + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;
            Quaternion rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);

            return card.DoSpawn(position, rotation, request).spawnedInstance;
        }

        private void OnBannedMonstersChanged(object sender, EventArgs args)
        {
            RebuildBanCache();
        }

        private void OnAlwaysBannedMonstersChanged(object sender, EventArgs args)
        {
            RebuildAlwaysBannedCache();
        }

        private void RebuildAlwaysBannedCache()
        {
            alwaysBannedCache.Clear();
            // Splits on commas, trims each piece and drops empty ones, e.g. "A, ,B" yields A and
            // B.
            string[] parts = ConfigAlwaysBannedMonsters.Value.Split(',');
            foreach (string entry in parts)
            {
                string trimmed = entry.Trim();
                if (trimmed.Length > 0)
                {
                    alwaysBannedCache.Add(trimmed);
                }
            }
        }

        private void RebuildBanCache()
        {
            bannedCache.Clear();

            string[] parts = ConfigBannedMonsters.Value.Split(',');
            foreach (string entry in parts)
            {
                string trimmed = entry.Trim();
                if (trimmed.Length > 0)
                {
                    bannedCache.Add(trimmed);
                }
            }
        }

        private bool IsBanned(string spawnedName)
        {
            // Fast exit when neither list can apply; the always-banned set applies regardless of
            // the Ban Monsters toggle.
            if (!ConfigBanMonsters.Value && alwaysBannedCache.Count == 0)
            {
                return false;
            }

            const string CloneSuffix = "(Clone)";

            string name = spawnedName;
            // Unity appends "(Clone)" to instantiated objects, so "BrotherBody(Clone)" is checked
            // as "BrotherBody".
            if (name.EndsWith(CloneSuffix, StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - CloneSuffix.Length);
            }
            name = name.Trim();

            // Always-banned is checked first and ignores the Ban Monsters toggle.
            if (alwaysBannedCache.Contains(name))
            {
                if (ConfigLogBans.Value) Logger.LogDebug($"Spawn check: bailed, '{name}' is always banned");
                return true;
            }

            if (!ConfigBanMonsters.Value)
            {
                return false;
            }

            bool banned = bannedCache.Contains(name);
            if (banned)
            {
                if (ConfigLogBans.Value) Logger.LogDebug($"Spawn check: bailed, '{name}' is banned");
            }
            return banned;
        }
    }

    internal static class PluginAvailability
    {
        /// <summary>
        /// True when the chainloader has loaded a plugin under the same GUID that the soft
        /// dependency attribute names.
        /// </summary>
        public static bool RiskOfOptions => BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions");
    }
}
