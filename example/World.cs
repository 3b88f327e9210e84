// The host's part, which the game and its mod loader do around the plug-in: add the Plugin as the
// loader does, build a small world from the stand-ins, run frames, press keys.
using AutoBuildingRepair;
using UnityEngine;

public class World
{
    public const long PlayerID = 1001L;
    public const float FrameTime = 0.1f;

    public readonly Player Player;
    public readonly CraftingStation Bench;

    /// <summary>As the loader does: a GameObject of its own, with the Plugin added to it.</summary>
    public static Plugin LoadPlugin()
    {
        GameObject manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        return manager.AddComponent<Plugin>();
    }

    /// <summary>The session, the day cycle, the HUD, the local player and a workbench beside them.</summary>
    public World()
    {
        new GameObject("_NetScene").AddComponent<ZNet>();
        new GameObject("_Environment").AddComponent<EnvMan>();
        new GameObject("Hud").AddComponent<MessageHud>();
        ZNet.instance.m_netTime = 600.0;

        GameObject player = Networked("Player(Clone)", new Vector3(0f, 0f, 0f));
        Player = player.AddComponent<Player>();
        Player.m_playerID = PlayerID;
        Player.m_localPlayer = Player;

        Bench = AddStation("piece_workbench(Clone)", "$piece_workbench", new Vector3(1f, 0f, 0f));
        Player.m_hovering = Bench.gameObject;
    }

    public CraftingStation AddStation(string prefab, string token, Vector3 position)
    {
        GameObject go = Networked(prefab, position);
        go.AddComponent<Piece>().m_creator = PlayerID;
        CraftingStation station = go.AddComponent<CraftingStation>();
        station.m_name = token;
        return station;
    }

    /// <summary>A building piece with a collider on the piece layer and the given health out of 100.</summary>
    public WearNTear AddPiece(string prefab, Vector3 position, float health, long creator = PlayerID)
    {
        GameObject go = Networked(prefab, position);
        go.layer = LayerMask.NameToLayer("piece");
        go.AddComponent<Piece>().m_creator = creator;
        go.AddComponent<Collider>();
        WearNTear wear = go.AddComponent<WearNTear>();
        go.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_health, health);
        return wear;
    }

    public static GameObject Networked(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        return go;
    }

    public static float Health(WearNTear piece) => piece.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_health, piece.m_health);

    /// <summary>Runs frames for the given seconds of game time, with these buttons held.</summary>
    public static void Run(float seconds, params string[] heldButtons)
    {
        ZInput.s_held.UnionWith(heldButtons);
        for (float t = 0f; t < seconds - 0.001f; t += FrameTime) Engine.RunFrame(FrameTime);
        ZInput.s_held.ExceptWith(heldButtons);
        Engine.RunFrame(FrameTime);
    }

    public static void Press(KeyCode key) => Engine.RunFrame(FrameTime, key);

    /// <summary>Holds Use on whatever the player looks at, long enough to toggle a workbench.</summary>
    public static void HoldUse() => Run(0.8f, "Use");
}
