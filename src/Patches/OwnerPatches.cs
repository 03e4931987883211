using BetterSummon.Features;
using BetterSummon.Game;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BetterSummon.Patches;

/// <summary>La variante choisie est injectée juste avant l'incantation.</summary>
[HarmonyPatch(typeof(SpawnAbility), nameof(SpawnAbility.Setup))]
internal static class SpawnAbility_Setup_Patch
{
    static void Prefix(SpawnAbility __instance, Character owner, ItemDrop.ItemData item)
    {
        // Only the local player's casts are rewritten, since the selection state is local.
        if (!Plugin.Cfg.Enabled.Value || owner is not Player p || p != Player.m_localPlayer || item == null) return;

        var staff = SummonSelection.CurrentStaff(p);
        if (staff == null) return;

        SummonSelection.OnCast(__instance, p, staff);
    }
}

/// <summary>
/// Chaque humanoïde non joueur est signalé à la sélection dès son éveil.
/// </summary>
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Awake))]
internal static class Humanoid_Awake_Patch
{
    static void Postfix(Humanoid __instance)
    {
        if (Plugin.Cfg.Enabled.Value && __instance is not Player)
            SummonSelection.OnHumanoidAwake(__instance);
    }
}
