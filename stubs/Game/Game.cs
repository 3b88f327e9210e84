// Stand-in for the game's own classes that the plug-in calls: the day cycle, the player, the HUD,
// crafting stations, building pieces and their wear, wards, input bindings and localization.
// Each does the least the plug-in and its host need.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>Days of a fixed length: morning at a quarter of the day, evening at three quarters.</summary>
public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public double m_dayLengthSec = 1200.0;

    private void Awake() => instance = this;
    private void OnDestroy() => instance = instance == this ? null : instance;

    public int GetDay(double time) => (int)(time / m_dayLengthSec);
    public double GetMorningStartSec(int day) => (day + 0.25) * m_dayLengthSec;

    public static bool IsDay()
    {
        double dayFraction = ZNet.instance.GetTimeSeconds() / instance.m_dayLengthSec % 1.0;
        return dayFraction >= 0.25 && dayFraction < 0.75;
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public long m_playerID;
    public GameObject m_hovering;
    public bool m_dead;

    private void Awake() => s_players.Add(this);

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }

    public static Player GetPlayer(long playerID) => s_players.Find(p => p.m_playerID == playerID);
    public long GetPlayerID() => m_playerID;
    public GameObject GetHoverObject() => m_hovering;
    public bool IsDead() => m_dead;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, object icon = null) => MessageHud.Show(type, msg);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    /// <summary>What the player has been shown, as "Type: text", oldest first.</summary>
    public static readonly List<string> s_shown = new List<string>();

    private void Awake() => instance = this;
    private void OnDestroy() => instance = instance == this ? null : instance;

    public void ShowMessage(MessageType type, string text, int amount = 0, object icon = null, bool queued = false, bool force = true) => Show(type, text);

    internal static void Show(MessageType type, string text) => s_shown.Add(type + ": " + text);
}

public class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public float m_useDistance = 2f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => m_allStations.Add(this);

    private void OnDestroy() => m_allStations.Remove(this);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");

    public bool InUseDistance(Player player) => Vector3.Distance(player.transform.position, transform.position) < m_useDistance;
}

public class Piece : MonoBehaviour
{
    public long m_creator;

    public long GetCreator() => m_creator;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;

    /// <summary>Raises the health in the piece's ZDO to full; false when it was full already.</summary>
    public bool Repair()
    {
        ZDO zdo = GetComponent<ZNetView>().GetZDO();
        if (zdo.GetFloat(ZDOVars.s_health, m_health) >= m_health) return false;
        zdo.Set(ZDOVars.s_health, m_health);
        return true;
    }
}

/// <summary>A ward: inside its radius only the permitted players have access.</summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public float m_radius = 10f;
    public List<long> m_permitted = new List<long>();

    private void Awake() => s_allAreas.Add(this);
    private void OnDestroy() => s_allAreas.Remove(this);

    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long playerID = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        return s_allAreas.TrueForAll(a => Vector3.Distance(point, a.transform.position) > a.m_radius + radius || a.m_permitted.Contains(playerID));
    }
}

public static class ZInput
{
    /// <summary>The buttons the host holds down, by name.</summary>
    public static readonly HashSet<string> s_held = new HashSet<string>();
    private static readonly Dictionary<string, KeyCode> s_bindings = new Dictionary<string, KeyCode> { { "Use", KeyCode.E } };

    public static bool GetButton(string name) => s_held.Contains(name);
    public static string GetBoundKeyString(string name) => s_bindings.TryGetValue(name, out KeyCode key) ? key.ToString() : name;
}

/// <summary>Expands $KEY_name to the key bound to that button, and $word from a few known words.</summary>
public class Localization
{
    public static Localization instance { get; } = new Localization();

    private readonly Dictionary<string, string> m_words = new Dictionary<string, string> { { "piece_workbench", "Workbench" }, { "piece_use", "Use" } };

    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(KEY_)?(\w+)", m => m.Groups[1].Success ? ZInput.GetBoundKeyString(m.Groups[2].Value) : m_words.TryGetValue(m.Groups[2].Value, out string word) ? word : m.Value);
    }
}

public static class Utils
{
    /// <summary>The object's name without a suffix such as "(Clone)".</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int paren = name.IndexOf('(');
        return (paren < 0 ? name : name.Substring(0, paren)).Trim();
    }
}
