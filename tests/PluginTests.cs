using System;
using System.IO;
using AutoBuildingRepair;
using UnityEngine;
using Xunit;

// The tests share the plug-in's statics and the engine's world, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh install: the plug-in loaded as the loader does it, the world of
/// the example around it, one frame run. Everything is destroyed after.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.ModGUID + ".cfg");
    protected readonly World World;

    protected HostTest()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.Delete(ConfigPath);
        PlayerPrefs.SetString("language", "English");
        MessageHud.s_shown.Clear();
        World.LoadPlugin();
        World = new World();
        World.Run(World.FrameTime);
    }

    protected ZDO BenchZdo => World.Bench.GetComponent<ZNetView>().GetZDO();

    public void Dispose()
    {
        AutoRepairSettingsMenu.CloseMenu();
        ZInput.s_held.Clear();
        foreach (GameObject go in UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None)) UnityEngine.Object.Destroy(go);
    }
}

public class PluginTests : HostTest
{
    [Fact]
    public void LoadsStoredSettingsAndPatchesTheGameUntilDestroyed()
    {
        UnityEngine.Object.Destroy(Plugin.Instance.gameObject);
        Assert.DoesNotContain("Auto-Repair", World.Bench.GetHoverText());

        File.WriteAllText(ConfigPath, "[2. Repair]\nRepair Radius = 35.5\n\n[3. UI]\nSettings Menu Hotkey = F6\n");
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(log);
        Plugin plugin = World.LoadPlugin();
        Console.SetOut(stdout);

        Assert.Contains("[AutoBuildingRepair] Loaded successfully. Press F6 to configure.", log.ToString());
        Assert.Equal(35.5f, Plugin.RepairRadius.Value);
        Assert.Equal(0f, Plugin.RepairInterval.Value);
        Assert.True(Plugin.ModEnabled.Value);
        Assert.NotEqual(0, Plugin.DestroyMask & (1 << LayerMask.NameToLayer("piece")));
        Assert.Contains("Auto-Repair", World.Bench.GetHoverText());

        UnityEngine.Object.Destroy(plugin.gameObject);
        Assert.DoesNotContain("Auto-Repair", World.Bench.GetHoverText());
    }
}
