// Stand-in for BepInEx, the plug-in loader that the game runs BetterSummon under (not served):
// the plug-in attributes and BaseUnityPlugin, whose Logger and Config are made from the
// plug-in's own BepInPlugin attribute, as the loader does.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
{
    public string GUID { get; } = GUID;
    public string Name { get; } = Name;
    public string Version { get; } = Version;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency(string DependencyGUID) : Attribute
{
    public string DependencyGUID { get; } = DependencyGUID;
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Logger = new ManualLogSource(info.Name);
        // The loader keeps one file a plug-in, named after its GUID, in its config folder.
        Config = new ConfigFile(Path.Combine("config", info.GUID + ".cfg"));
    }

    protected ManualLogSource Logger { get; }

    public ConfigFile Config { get; }
}
