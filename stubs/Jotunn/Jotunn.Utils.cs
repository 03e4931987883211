// Stand-in for Jotunn's network compatibility attribute (not served): it only records what a
// plug-in declares; this host has no server to compare versions with.
using System;

namespace Jotunn.Utils;

public enum CompatibilityLevel
{
    EveryoneMustHaveMod
}

public enum VersionStrictness
{
    Minor
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients,
                                                  VersionStrictness enforceSameVersion) : Attribute
{
    public CompatibilityLevel EnforceModOnClients { get; } = enforceModOnClients;
    public VersionStrictness EnforceSameVersion { get; } = enforceSameVersion;
}
