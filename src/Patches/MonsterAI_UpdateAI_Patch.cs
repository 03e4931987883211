using BetterSummon.Game;
using HarmonyLib;

namespace BetterSummon.Patches;

/// <summary>
/// Applique la posture et l'ordre des invocations à chaque mise à jour de l'IA.
/// </summary>
[HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.UpdateAI))]
internal static class MonsterAI_UpdateAI_Patch
{
    static void Prefix(MonsterAI __instance, float dt)
    {
        // Runs before the native AI update, so range and follow changes apply within the same
        // frame.
        if (Plugin.Cfg.Enabled.Value) 
            SummonBehaviour.Tick(__instance, dt);
    }
}
