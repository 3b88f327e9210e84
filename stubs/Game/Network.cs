// Stand-in for the game's networking: ZDO (a networked object's values and owner), ZNetView (its
// view, with RPCs) and ZNet (the session and the world clock). One process: this peer is the
// server and owns what it creates, and an RPC runs the handler registered on the same view, with
// this peer as the sender.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    private long m_owner;

    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;

    public void Set(string name, object value) => m_values[name] = value;

    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => Get(name, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);

    private T Get<T>(string name, T defaultValue) => m_values.TryGetValue(name, out object value) && value is T typed ? typed : defaultValue;
}

public static class ZDOVars
{
    public static readonly string s_health = "health";
}

public class ZNetView : MonoBehaviour
{
    private readonly Dictionary<string, Delegate> m_rpcs = new Dictionary<string, Delegate>();
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = new ZDO();
        m_zdo.SetOwner(ZNet.LocalPeerID);
    }

    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo.GetOwner() == ZNet.LocalPeerID;
    public bool HasOwner() => m_zdo.GetOwner() != 0L;
    public ZDO GetZDO() => m_zdo;

    public void Register<T>(string name, Action<long, T> f) => m_rpcs[name] = f;
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) => m_rpcs[name] = f;
    public void Register<T, U, V, B, K>(string name, Action<long, T, U, V, B, K> f) => m_rpcs[name] = f;

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(ZNet.LocalPeerID, method, parameters);

    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (m_rpcs.TryGetValue(method, out Delegate f))
        {
            f.DynamicInvoke(new object[] { ZNet.LocalPeerID }.Concat(parameters).ToArray());
        }
    }
}

public class ZNet : MonoBehaviour
{
    public const long LocalPeerID = 1L;
    public static ZNet instance;

    /// <summary>World time in seconds; the frames advance it and the host may move it on.</summary>
    public double m_netTime;
    public bool m_dedicated;

    private void Awake() => instance = this;
    private void OnDestroy() => instance = instance == this ? null : instance;
    private void Update() => m_netTime += Time.deltaTime;

    public bool IsDedicated() => m_dedicated;
    public double GetTimeSeconds() => m_netTime;
}
