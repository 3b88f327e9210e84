/*
 * Checks the workbench side of the plug-in: the hover hint, the hold-to-toggle on Use, the
 * refusals, and the timed repairs of a switched-on bench. Tests set Plugin's config entries,
 * advance time with World.Run or Engine.RunFrame, and read the bench's ZDO, piece health and
 * MessageHud.s_shown. A fresh install gives radius 20 and interval 0, which repairs once each
 * morning.
 */
using System.Linq;
using AutoBuildingRepair;
using UnityEngine;
using Xunit;

public class WorkbenchTests : HostTest
{
    private const string State = CraftingStationAutoRepair.ZDO_AUTO_REPAIR_KEY;

    private static void Frames(int count)
    {
        // Counts are in frames of World.FrameTime, not seconds.
        for (int i = 0; i < count; i++) Engine.RunFrame(World.FrameTime);
    }

    /// <summary>Sets the world clock, in days: 1.5 is noon of day 1.</summary>
    private static void Clock(double days) => ZNet.instance.m_netTime = days * EnvMan.instance.m_dayLengthSec;

    [Fact]
    public void HoverTextShowsTheStatusOnWorkbenchesOnly()
    {
        Assert.EndsWith("\n[<color=yellow><b>Hold E</b></color>] Auto-Repair: <color=#FF5555>OFF</color>", World.Bench.GetHoverText());
        // Writing the ZDO alone flips the hint, so the hint reads the shared state each time.
        BenchZdo.Set(State, true);
        Assert.EndsWith("] Auto-Repair: <color=#55FF55>ON</color>", World.Bench.GetHoverText());

        // A workbench prefab with a custom display name still gets the hint, while a forge does
        // not.
        Assert.Contains("Auto-Repair", World.AddStation("piece_workbench(Clone)", "$piece_custom", new Vector3(0f, 0f, 3f)).GetHoverText());
        Assert.DoesNotContain("Auto-Repair", World.AddStation("forge(Clone)", "$piece_forge", new Vector3(0f, 0f, 3f)).GetHoverText());
        Plugin.ModEnabled.Value = false;
        Assert.DoesNotContain("Auto-Repair", World.Bench.GetHoverText());
    }

    [Fact]
    public void HoldingUseTogglesOncePerPressAndTellsThePlayer()
    {
        // Two seconds of held Use toggle once: staying held does not flip it back.
        World.Run(2f, "Use");
        Assert.True(BenchZdo.GetBool(State));
        Assert.Equal(World.PlayerID, BenchZdo.GetLong("AutoBuildingRepair_Player"));
        Assert.Equal(20f, BenchZdo.GetFloat("AutoBuildingRepair_Radius"));
        Assert.Equal(new[] { "Center: Workbench Auto-Repair: ENABLED" }, MessageHud.s_shown);

        World.HoldUse();
        Assert.False(BenchZdo.GetBool(State));
        Assert.Equal("Center: Workbench Auto-Repair: DISABLED", MessageHud.s_shown.Last());
    }

    [Fact]
    public void LookingAwayOrDyingRestartsTheCount()
    {
        // Use stays held throughout, but looking away and death each cut the hold, so three runs
        // of 4 frames leave the bench off while 7 unbroken frames after the last cut switch it on.
        ZInput.s_held.Add("Use");
        Frames(4);
        World.Player.m_hovering = null;
        Frames(1);
        World.Player.m_hovering = World.Bench.gameObject;
        Frames(4);
        World.Player.m_dead = true;
        Frames(1);
        World.Player.m_dead = false;
        Frames(4);
        Assert.False(BenchZdo.GetBool(State));
        Frames(3);
        Assert.True(BenchZdo.GetBool(State));
    }

    [Fact]
    public void ToggleIsRefusedForAnotherPlayersIdAndInsideAForeignWard()
    {
        GameObject other = World.Networked("Player(Clone)", new Vector3(1f, 0f, 1f));
        other.AddComponent<Player>().m_playerID = 2002L;
        other.GetComponent<ZNetView>().GetZDO().SetOwner(2L);
        // The RPC carries player 2002's ID, whose object peer 2 owns; the bench must stay off.
        World.Bench.GetComponent<ZNetView>().InvokeRPC("AutoBuildingRepair_SetEnabled", true, 2002L, 20f, 0f, true);
        Assert.False(BenchZdo.GetBool(State));

        // A ward 5 m away blocks the hold without any message.
        World.Networked("guard_stone(Clone)", new Vector3(5f, 0f, 0f)).AddComponent<PrivateArea>();
        World.HoldUse();
        Assert.False(BenchZdo.GetBool(State));
        Assert.Empty(MessageHud.s_shown);
    }

    [Fact]
    public void IntervalRepairFixesDamagedPiecesInTheRadiusAndReportsHowMany()
    {
        Plugin.RepairInterval.Value = 5f;
        Plugin.ShowRepairMessage.Value = true;
        // From the bench, 10 m and 15 m lie inside the 20 m radius and 30 m lies outside.
        WearNTear[] near = { World.AddPiece("wall", new Vector3(10f, 0f, 0f), 40f), World.AddPiece("floor", new Vector3(0f, 0f, -15f), 99f) };
        WearNTear far = World.AddPiece("wall", new Vector3(30f, 0f, 0f), 40f);
        World.HoldUse();
        // 3 s is under the 5 s interval, so nothing is repaired yet; by 5.5 s both near pieces are
        // full.
        World.Run(3f);
        Assert.Equal(40f, World.Health(near[0]));

        World.Run(2.5f);
        Assert.All(near, piece => Assert.Equal(100f, World.Health(piece)));
        Assert.Equal(40f, World.Health(far));
        Assert.Equal("TopLeft: [AutoRepair] Repaired 2 pieces.", MessageHud.s_shown.Last());
    }

    [Fact]
    public void RepairSkipsFullPiecesAndOthersPiecesWhenNotAllowed()
    {
        Plugin.RepairInterval.Value = 1f;
        Plugin.ShowRepairMessage.Value = true;
        Plugin.AllowRepairOther.Value = false;
        WearNTear mine = World.AddPiece("wall", new Vector3(3f, 0f, 0f), 50f);
        WearNTear others = World.AddPiece("wall", new Vector3(4f, 0f, 0f), 50f, 2002L);
        // The full piece is not counted and the 2002-owned piece is skipped, so the count is 1.
        World.AddPiece("wall", new Vector3(5f, 0f, 0f), 100f);
        World.HoldUse();
        World.Run(1.5f);
        Assert.Equal(100f, World.Health(mine));
        Assert.Equal(50f, World.Health(others));
        Assert.Equal("TopLeft: [AutoRepair] Repaired 1 pieces.", MessageHud.s_shown.Last());
    }

    [Fact]
    public void MorningRepairRunsOnceOnEachLaterDay()
    {
        WearNTear piece = World.AddPiece("wall", new Vector3(3f, 0f, 0f), 50f);
        World.HoldUse();
        void HealthAt(double days, float health)
        {
            Clock(days);
            World.Run(1f);
            Assert.Equal(health, World.Health(piece));
        }

        // With interval 0: at 1.1 that day's repair has not run, at 1.3 it has; after re-damage,
        // 1.6 is the same day so nothing runs, and 2.4 brings the next day's repair.
        HealthAt(1.1, 50f);
        HealthAt(1.3, 100f);
        piece.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_health, 50f);
        HealthAt(1.6, 50f);
        HealthAt(2.4, 100f);
    }

    [Fact]
    public void FutureLastRepairTimeIsResetInsteadOfRepairing()
    {
        Plugin.RepairInterval.Value = 1f;
        WearNTear piece = World.AddPiece("wall", new Vector3(3f, 0f, 0f), 50f);
        World.HoldUse();
        // Sets the last repair 3,600,000 ms, one hour, ahead of now.
        BenchZdo.Set("AutoBuildingRepair_LastRepairMs", (long)(ZNet.instance.GetTimeSeconds() * 1000.0) + 3_600_000L);
        World.Run(0.5f);
        // The first run only pulls that time back to now or earlier; the 1 s interval then repairs
        // within the next 1.5 s.
        Assert.Equal(50f, World.Health(piece));
        Assert.True(BenchZdo.GetLong("AutoBuildingRepair_LastRepairMs") <= ZNet.instance.GetTimeSeconds() * 1000.0);

        World.Run(1.5f);
        Assert.Equal(100f, World.Health(piece));
    }

    [Fact]
    public void DedicatedServerAdoptsItsOwnSettingsAndRepairs()
    {
        // No player enables it: the ZDO is set directly, and the server writes its own interval,
        // 1, before repairing.
        ZNet.instance.m_dedicated = true;
        Object.Destroy(World.Player.gameObject);
        Plugin.RepairInterval.Value = 1f;
        WearNTear piece = World.AddPiece("wall", new Vector3(3f, 0f, 0f), 50f);
        BenchZdo.Set(State, true);
        World.Run(2f);
        Assert.Equal(1f, BenchZdo.GetFloat("AutoBuildingRepair_Interval"));
        Assert.Equal(100f, World.Health(piece));
    }

    [Fact]
    public void EnablersSettingsReachTheBenchAndInvalidOnesAreNotStored()
    {
        World.HoldUse();
        Plugin.RepairRadius.Value = 30f;
        Plugin.AllowRepairOther.Value = false;
        World.Run(2.5f);
        Assert.Equal(30f, BenchZdo.GetFloat("AutoBuildingRepair_Radius"));
        // The default is true, so only a stored false passes.
        Assert.False(BenchZdo.GetBool("AutoBuildingRepair_Other", true));

        // A negative radius and a NaN interval are not stored; the -1 default shows that 0 is a
        // stored interval.
        Plugin.RepairRadius.Value = -1f;
        Plugin.RepairInterval.Value = float.NaN;
        World.Run(2.5f);
        Assert.Equal(30f, BenchZdo.GetFloat("AutoBuildingRepair_Radius"));
        Assert.Equal(0f, BenchZdo.GetFloat("AutoBuildingRepair_Interval", -1f));
    }

    [Fact]
    public void WithoutAHudMessagesReachThePlayerDirectly()
    {
        // Without the HUD, the toggle message is still expected once, with the same Center prefix.
        Object.Destroy(MessageHud.instance.gameObject);
        World.HoldUse();
        Assert.Equal(new[] { "Center: Workbench Auto-Repair: ENABLED" }, MessageHud.s_shown);
    }
}
