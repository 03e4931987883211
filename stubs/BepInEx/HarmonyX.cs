// Stand-in for the one member of HarmonyX, the Harmony that BepInEx ships, that BetterSummon
// calls and that Lib.Harmony, served in its place, does not have.
namespace HarmonyLib;

public static class HarmonyXExtensions
{
    /// <summary>Removes every patch made under this instance's id, and no other.</summary>
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
