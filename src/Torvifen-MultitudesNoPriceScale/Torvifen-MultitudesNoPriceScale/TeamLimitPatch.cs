/*
 * Lifts the game's soft cap on monster team members with a Harmony prefix on MasterSummon.Perform,
 * which sets its ignoreTeamMemberLimit field to true on the server before each summon. Apply runs
 * once from Awake, does nothing when Lift Monster Limit is off, and resolves the type, method and
 * field by reflection, logging a warning and leaving the game unpatched if any is missing.
 */
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using System;
using System.Reflection;
using UnityEngine.Networking;

namespace GalveBex
{
    internal static class TeamLimitPatch
    {
        const string MasterSummonTypeName = "RoR2.MasterSummon";
        const string PerformMethodName = "Perform";
        const string IgnoreTeamMemberLimitFieldName = "ignoreTeamMemberLimit";

        /// <summary>
        /// Assigned in Apply before the patch is installed, so the prefix always finds it set once
        /// patched.
        /// </summary>
        static FieldInfo ignoreTeamMemberLimit;

        internal static void Apply(ManualLogSource logger)
        {
            if (!MultitudesNoPriceScale.ConfigLiftMonsterLimit.Value)
            {
                logger.LogMessage("The 40 monster limit is left in place. See Normal Scaling Settings.");
                return;
            }

            Type masterSummon = FindType(MasterSummonTypeName);
            if (masterSummon == null)
            {
                logger.LogWarning($"{MasterSummonTypeName} not found.");
                return;
            }

            // Only the parameterless Perform overload is matched, public or not.
            MethodInfo perform = masterSummon.GetMethod(PerformMethodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
            ignoreTeamMemberLimit = AccessTools.Field(masterSummon, IgnoreTeamMemberLimitFieldName);
            if (perform == null || ignoreTeamMemberLimit == null)
            {
                logger.LogWarning($"Could not patch {MasterSummonTypeName}.{PerformMethodName}.");
                return;
            }

            MethodInfo prefix = typeof(TeamLimitPatch).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic);
            if (prefix == null)
            {
                logger.LogWarning("Could not find the team limit prefix.");
                return;
            }

            new Harmony(MultitudesNoPriceScale.GUID).Patch(perform, prefix: new HarmonyMethod(prefix));
            logger.LogMessage("Patched the soft team member limit.");
        }

        /// <summary>
        /// Harmony passes the MasterSummon being performed as __instance; on clients the flag is
        /// left unchanged.
        /// </summary>
        static void Prefix(object __instance)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            ignoreTeamMemberLimit?.SetValue(__instance, true);
        }

        static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null) return type;
            }
            return null;
        }
    }
}
