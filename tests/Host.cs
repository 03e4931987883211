/*
 * Launches the example host as a child process with a fresh working directory holding the plugin's
 * config file. It feeds the host a script of actions on standard input and returns everything the
 * host printed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace BetterSummon.Tests;

/// <summary>Runs the example host on a script of actions, as a player would type them.</summary>
internal static class Host
{
    public static string Run(string actions, string config = "")
    {
        var dir = Directory.CreateTempSubdirectory("bettersummon").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "config"));
        File.WriteAllText(Path.Combine(dir, "config", Plugin.PluginGuid + ".cfg"), config);

        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            WorkingDirectory = dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using var host = Process.Start(start)!;
        // Each "; " becomes a newline, so "equip StaffSkeleton; click" arrives as two input lines.
        // Closing the input next tells the host that no more actions follow.
        host.StandardInput.Write(actions.Replace("; ", "\n") + "\n");
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        Directory.Delete(dir, true);
        return output;
    }
}
