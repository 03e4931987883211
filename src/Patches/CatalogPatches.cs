/*
 * Builds the summon catalog once enough of the game has loaded. All three postfixes call TryLog,
 * but ZNetScene.Awake first clears the done flag, so the catalog is rebuilt for each scene. The
 * build happens on whichever hook first sees SummonScanner ready.
 */
using BetterSummon.Features;
using BetterSummon.Game;
using HarmonyLib;

namespace BetterSummon.Patches;

[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
internal static class ZNetScene_Awake_Patch
{
    static void Postfix() { CatalogLogger.Reset(); CatalogLogger.TryLog(); }
}

[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
internal static class ObjectDB_CopyOtherDB_Patch
{
    static void Postfix() => CatalogLogger.TryLog();
}

[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
internal static class ObjectDB_Awake_Patch
{
    static void Postfix() => CatalogLogger.TryLog();
}

internal static class CatalogLogger
{
    private static bool _done;

    public static void Reset() => _done = false;

    public static void TryLog()
    {
        if (_done) return;

        if (!SummonScanner.Ready)
        {
            if (Plugin.Cfg.Debug.Value)
                Plugin.Log.LogDebug($"catalogue en attente : ObjectDB={(ObjectDB.instance ? ObjectDB.instance.m_items.Count.ToString() : "null")} items, " +
                                    $"ZNetScene={(ZNetScene.instance ? "ok" : "null")}");
            return;
        }

        // The flag is set before scanning, so later hooks in the same scene do not scan again.
        _done = true;

        var catalog = SummonScanner.Scan();
        // SummonSelection uses this catalog for staffs and variants.
        SummonSelection.Catalog = catalog;

        if (Plugin.Cfg.LogCatalog.Value)
            Plugin.Log.LogInfo("Catalogue des invocations :\n" + catalog.Report());
    }
}
