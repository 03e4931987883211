// Stand-in for BepInEx's logging (not served): a log source prints each line to the console
// with its level and source name.
using System;

namespace BepInEx.Logging;

public class ManualLogSource(string sourceName)
{
    public string SourceName { get; } = sourceName;

    public void LogDebug(object data) => Log("Debug", data);

    public void LogInfo(object data) => Log("Info", data);

    public void LogWarning(object data) => Log("Warning", data);

    public void LogError(object data) => Log("Error", data);

    private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
}
