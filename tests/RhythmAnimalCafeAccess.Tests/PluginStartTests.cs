/*
 * With SpeakPageNames configured, showing a HidableUIGroup speaks its object name. After the
 * BepInEx manager object is destroyed, no Harmony patches remain under the plugin's id, and the
 * output reports that Tolk unloaded.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using Xunit;

namespace RhythmAnimalCafeAccess.Tests;

public class PluginStartTests
{
    [Fact]
    public void PatchesAreLiveWhileLoadedAndGoneAfterShutdown()
    {
        using var host = new PluginHost("[Diagnostics]\nSpeakPageNames = true\n");
        var root = PluginHost.Scene("Start");
        var group = PluginHost.Add<HidableUIGroup>(root, "Options Group");
        PluginHost.Load(root);
        host.Clear();

        group.Show();
        Assert.Equal("Options Group", host.Last);

        UnityEngine.Object.Destroy(Chainloader.ManagerObject);
        Assert.False(Harmony.HasAnyPatches("rhythmanimalcafe.accessibility"));
        Assert.Contains("Tolk unloaded.", host.Output);
    }
}
