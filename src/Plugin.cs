/*
 * Plugin entry point. It creates the config, applies every Harmony patch in the assembly, and
 * checks the result against PatchTargets.
 */
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Utils;

namespace BetterSummon;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency(Jotunn.Main.ModGuid)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "dalnoro.bettersummon";
    public const string PluginName = "BetterSummon";
    public const string PluginVersion = "1.0.0";
    internal const string ValheimTarget = "1.0.17";

    internal static ManualLogSource Log = null!;
    internal static Config.ModConfig Cfg = null!;

    private Harmony? _harmony;

    private void Awake()
    {
        Log = Logger;
        // Cfg and Log must be set before patching, because the patches read Plugin.Cfg.
        Cfg = new Config.ModConfig(Config);

        _harmony = new Harmony(PluginGuid);
        _harmony.PatchAll(typeof(Plugin).Assembly);

        var patched = _harmony.GetPatchedMethods().ToList();
        var expected = PatchTargets.All.Length;
        foreach (var m in patched)
            Log.LogDebug($"patch : {m.DeclaringType?.Name}.{m.Name}");

        // Fewer patched methods than targets are logged as an error, and PatchTargets.Missing
        // names the missing type and method pairs.
        if (patched.Count < expected)
            Log.LogError($"{PluginName} {PluginVersion} : {patched.Count}/{expected} patches appliqués — " +
                         $"cibles manquantes : {string.Join(", ", PatchTargets.Missing(patched))}");
        else
            Log.LogInfo($"{PluginName} {PluginVersion} chargé " +
                        $"({patched.Count} patches, compilé pour Valheim {ValheimTarget})");
    }

    private void OnDestroy()
    {
        // Removes this plugin's patches when it is destroyed.
        _harmony?.UnpatchSelf();
    }
}
