// Stand-in for Risk of Rain 2 (RoR2), not the game: the types the plugin touches, doing the game's part on what the
// host gives them. Content (bodies, masters, English strings) comes from the host. Spawns go through MasterSummon,
// which holds a team to 40 members, and the hooked methods run through their On.* chain before the game's own part.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral, Player, Monster }

    public class TeamComponent : MonoBehaviour
    {
        static readonly Dictionary<TeamIndex, List<TeamComponent>> members = new Dictionary<TeamIndex, List<TeamComponent>>();
        TeamIndex team = TeamIndex.None;

        public TeamIndex teamIndex
        {
            get => team;
            set
            {
                Members(team).Remove(this);
                Members(value).Add(this);
                team = value;
            }
        }

        static List<TeamComponent> Members(TeamIndex team) => members.TryGetValue(team, out var list) ? list : members[team] = new List<TeamComponent>();

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => Members(teamIndex).AsReadOnly();
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        CharacterBody body;

        public bool TryGetBody(out CharacterBody body) => (body = this.body) != null;

        internal void SpawnBody(Vector3 position, TeamIndex teamIndex)
        {
            GameObject bodyObject = UnityEngine.Object.Instantiate(bodyPrefab);
            bodyObject.transform.position = position;
            bodyObject.GetComponent<TeamComponent>().teamIndex = teamIndex;
            body = bodyObject.GetComponent<CharacterBody>();
        }
    }

    public class MasterSummon
    {
        public const int teamMemberLimit = 40;

        public GameObject masterPrefab;
        public Vector3 position;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CharacterMaster Perform()
        {
            TeamIndex team = teamIndexOverride ?? TeamIndex.Monster;
            if (!ignoreTeamMemberLimit && TeamComponent.GetTeamMembers(team).Count >= teamMemberLimit) return null;
            CharacterMaster master = UnityEngine.Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            master.SpawnBody(position, team);
            return master;
        }
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
    }

    public abstract class SpawnCard : ScriptableObject
    {
        public GameObject prefab;

        public static event Action<SpawnResult> onSpawnedServerGlobal;

        public struct SpawnResult
        {
            public GameObject spawnedInstance;
            public DirectorSpawnRequest spawnRequest;
            public bool success;
        }

        public SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            SpawnResult result = Spawn(position, rotation, spawnRequest);
            onSpawnedServerGlobal?.Invoke(result);
            return result;
        }

        protected abstract SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest);
    }

    public class CharacterSpawnCard : SpawnCard
    {
        protected override SpawnResult Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            CharacterMaster master = new MasterSummon
            {
                masterPrefab = prefab,
                position = position,
                teamIndexOverride = spawnRequest.teamIndexOverride,
                ignoreTeamMemberLimit = spawnRequest.ignoreTeamMemberLimit,
            }.Perform();
            return new SpawnResult { spawnedInstance = master?.gameObject, spawnRequest = spawnRequest, success = master != null };
        }
    }

    public static class BodyCatalog
    {
        static CharacterBody[] bodies = Array.Empty<CharacterBody>();

        public static IEnumerable<CharacterBody> allBodyPrefabBodyBodyComponents => bodies;

        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) => bodies = newBodyPrefabs.Select(p => p.GetComponent<CharacterBody>()).ToArray();
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> english = new Dictionary<string, string>();

        public static string GetString(string token) => english.TryGetValue(token, out string text) ? text : token;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunStartGlobal;

        public int participatingPlayerCount { get; set; }

        public void Start()
        {
            instance = this;
            onRunStartGlobal?.Invoke(this);
        }
    }

    public class SceneDirector : MonoBehaviour
    {
        public int interactableCredit;

        /// <summary>
        /// The game's part in this stub only logs the credit, while the game spends it placing
        /// interactables.
        /// </summary>
        public void PopulateScene() => On.RoR2.SceneDirector.Call(this, self => Debug.Log($"SceneDirector: spent {self.interactableCredit} interactable credit"));
    }

    public class BossGroup : MonoBehaviour
    {
        public int rewardDrops;

        /// <summary>
        /// The game's part in this stub only logs and counts a set in rewardDrops, while the game
        /// drops item pickups.
        /// </summary>
        public void DropRewards() => On.RoR2.BossGroup.Call(this, self => Debug.Log($"BossGroup: dropped boss rewards, set {++self.rewardDrops}"));
    }

    public class HalcyoniteShrineInteractable : MonoBehaviour
    {
        public int quantityIncreaseFromBuyIn;

        public void DropRewards() => On.RoR2.HalcyoniteShrineInteractable.Call(this, self => Debug.Log($"HalcyoniteShrineInteractable: dropped rewards of quantity {self.quantityIncreaseFromBuyIn}"));
    }
}

namespace RoR2.UI.MainMenu
{
    public class MainMenuController : MonoBehaviour
    {
        public void Start() => On.RoR2.UI.MainMenu.MainMenuController.Call(this, self => Debug.Log("MainMenuController: the main menu is open"));
    }
}
