/*
 * Lets a player switch timed automatic repair on or off for each workbench by holding the use key,
 * and carries out that repair on the peer that owns the station. A 0.6 s hold on a workbench
 * within reach sends a toggle RPC. The owning peer checks the caller, then stores the on/off flag,
 * the enabling player's ID and that player's radius, interval and allow-other settings in the
 * station's ZDO. UpdateAutoRepairLoop is polled every frame. It pushes config changes from the
 * enabling player through a settings RPC, and on the owning peer it calls PerformStationRepair
 * after each interval or once per morning. The overlap buffer, the processed-piece set and the
 * hold state are static and shared by all stations.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

namespace AutoBuildingRepair {
    public static class CraftingStationAutoRepair {
        /// <summary>
        /// Public on/off flag in the station ZDO. The hover text, the hold toggle and the repair
        /// loop all read it, so every client sees the same state.
        /// </summary>
        public const string ZDO_AUTO_REPAIR_KEY = "VPO_AutoRepair_State";
        /// <summary>
        /// Network time of the last repair in milliseconds, used by interval mode.
        /// </summary>
        private const string LastRepairKey = "AutoBuildingRepair_LastRepairMs";
        /// <summary>
        /// Day whose morning was last counted as handled, used by wake-up mode.
        /// </summary>
        private const string LastDayKey = "AutoBuildingRepair_LastDay";
        private const string ToggleRpc = "AutoBuildingRepair_SetEnabled";
        private const string ToggleResultRpc = "AutoBuildingRepair_SetEnabledResult";
        private const string SettingsRpc = "AutoBuildingRepair_Settings";
        private const string RadiusKey = "AutoBuildingRepair_Radius";
        private const string IntervalKey = "AutoBuildingRepair_Interval";
        private const string OtherKey = "AutoBuildingRepair_Other";
        private const string PlayerKey = "AutoBuildingRepair_Player";
        /// <summary>
        /// Time.time at which the loop may next compare and push settings, which gives each station
        /// a push check about every 2 s.
        /// </summary>
        private static float _nextSettingsSync;
        /// <summary>
        /// Reflective handle to CraftingStation's static station list. If the field is not found
        /// this is null, and the repair loop then does nothing.
        /// </summary>
        private static readonly FieldInfo _allStationsField = AccessTools.Field(typeof(CraftingStation), "m_allStations");

        /// <summary>
        /// Grown by doubling in PerformStationRepair whenever a sweep fills it, and never shrunk.
        /// </summary>
        private static Collider[] _overlapBuffer = new Collider[1024];
        /// <summary>
        /// One piece can own several colliders, so this set stops a piece being checked or repaired
        /// twice in one sweep.
        /// </summary>
        private static readonly HashSet<Piece> _processedPieces = new HashSet<Piece>(512);
        /// <summary>
        /// Time.time gate that limits the loop to one pass per 0.25 s.
        /// </summary>
        private static float _nextLoopCheckTime = 0f;

        private const float HOLD_REQUIRED_TIME = 0.6f;
        /// <summary>
        /// Hold state belongs to the local player only, because the Update patch exits for every
        /// other Player.
        /// </summary>
        private static float _holdTimer = 0f;
        private static bool _holdExecuted = false;
        private static CraftingStation _heldStation;

        [HarmonyPatch(typeof(CraftingStation), "Start")]
        public static class CraftingStation_Start_Patch {
            /// <summary>
            /// Registers the three RPC handlers on workbench instances only, so other crafting
            /// stations never answer these calls.
            /// </summary>
            public static void Postfix(CraftingStation __instance) {
                if (!IsWorkbench(__instance)) return;

                ZNetView nview = __instance.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                // Every peer gets the handler but only the owner acts. The claimed playerId must
                // belong to a player whose ZDO the sender owns, and that player must be within use
                // distance of the station. The ZDO is written only when the state really changes.
                nview.Register<bool, long, float, float, bool>(
                    ToggleRpc,
                    delegate (long sender, bool enabled, long playerId, float radius, float interval, bool other) {
                        if (!Plugin.ModEnabled.Value || !nview.IsValid() || !nview.IsOwner()) {
                            return;
                        }

                        Player caller = Player.GetPlayer(playerId);
                        ZNetView callerView = caller != null ? caller.GetComponent<ZNetView>() : null;
                        if (callerView == null || !callerView.IsValid() || callerView.GetZDO().GetOwner() != sender || !__instance.InUseDistance(caller)) {
                            return;
                        }

                        ZDO zdo = nview.GetZDO();
                        if (zdo.GetBool(ZDO_AUTO_REPAIR_KEY, false) != enabled) {
                            zdo.Set(ZDO_AUTO_REPAIR_KEY, enabled);
                            if (enabled) {
                                zdo.Set(PlayerKey, playerId);
                                // On enable, the stored settings come from the enabling player's
                                // config as sent with the call.
                                SaveSettings(zdo, radius, interval, other);
                                if (ZNet.instance != null) {
                                    // Both timers restart at enable, so interval mode waits one
                                    // full interval before the first repair. For example, 3600.5 s
                                    // is stored as 3600500 ms.
                                    zdo.Set(LastRepairKey, (long)(ZNet.instance.GetTimeSeconds() * 1000.0));
                                    if (EnvMan.instance != null) {
                                        // Storing the last morning day means enabling during day d
                                        // waits for the morning of d+1. Enabling at night before
                                        // day d's morning stores d-1, so that coming morning
                                        // already counts.
                                        zdo.Set(LastDayKey, LastMorningDay());
                                    }
                                }
                            }
                        }

                        // The reply goes back to the requester even when the state was already as
                        // asked.
                        nview.InvokeRPC(sender, ToggleResultRpc, enabled);
                    }
                );
                nview.Register<long, float, float, bool>(
                    SettingsRpc,
                    delegate (long sender, long playerId, float radius, float interval, bool other) {
                        // Only the player recorded as having enabled the station may change its
                        // settings. The values still pass the checks in SaveSettings.
                        if (!nview.IsValid() || !nview.IsOwner() || nview.GetZDO().GetLong(PlayerKey, 0L) != playerId) {
                            return;
                        }

                        Player caller = Player.GetPlayer(playerId);
                        ZNetView callerView = caller != null ? caller.GetComponent<ZNetView>() : null;
                        if (callerView != null && callerView.IsValid() && callerView.GetZDO().GetOwner() == sender) {
                            SaveSettings(nview.GetZDO(), radius, interval, other);
                        }
                    }
                );
                nview.Register<bool>(
                    ToggleResultRpc,
                    delegate (long sender, bool enabled) {
                        // Accepting the reply only from the ZDO owner ignores any copy sent by a
                        // non-owning peer.
                        if (nview.IsValid() && sender == nview.GetZDO().GetOwner() && Player.m_localPlayer != null) {
                            ShowToggleMessage(enabled);
                        }
                    }
                );
            }
        }

        [HarmonyPatch(typeof(CraftingStation), "GetHoverText")]
        public static class CraftingStation_GetHoverText_Patch {
            public static void Postfix(CraftingStation __instance, ref string __result) {
                if (!Plugin.ModEnabled.Value) return;
                if (!IsWorkbench(__instance)) return;

                ZNetView nview = __instance.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                // The status is read from the synced ZDO, so every client shows the same ON or
                // OFF.
                string status = nview.GetZDO().GetBool(ZDO_AUTO_REPAIR_KEY, false) 
                    ? LocalizationHelper.T("<color=#55FF55>ON</color>", "<color=#55FF55>ВКЛ</color>", "<color=#55FF55>УВІМК</color>", "<color=#55FF55>ACT</color>") 
                    : LocalizationHelper.T("<color=#FF5555>OFF</color>", "<color=#FF5555>ВЫКЛ</color>", "<color=#FF5555>ВИМК</color>", "<color=#FF5555>DESACT</color>");

                string hoverMenuText = LocalizationHelper.T(
                    "\n[<color=yellow><b>Hold $KEY_Use</b></color>] Auto-Repair: {0}",
                    "\n[<color=yellow><b>Зажать $KEY_Use</b></color>] Автопочинка: {0}",
                    "\n[<color=yellow><b>Затиснути $KEY_Use</b></color>] Автопочинка: {0}",
                    "\n[<color=yellow><b>Mantener $KEY_Use</b></color>] Autorreparación: {0}"
                );

                // Localize runs after Format so that the $KEY_Use token inside the text gets
                // expanded.
                __result += Localization.instance.Localize(string.Format(hoverMenuText, status));
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        public static class Player_HoldE_Interaction_Patch {
            public static void Postfix(Player __instance) {
                if (__instance != Player.m_localPlayer || !Plugin.ModEnabled.Value) return;

                // Releasing the key clears all hold state, so one continuous press toggles the
                // station at most once.
                if (!(ZInput.GetButton("Use") || ZInput.GetButton("JoyUse"))) {
                    _holdTimer = 0f;
                    _holdExecuted = false;
                    _heldStation = null;
                    return;
                }

                GameObject hoverObj = __instance.GetHoverObject();
                CraftingStation station = hoverObj != null ? hoverObj.GetComponentInParent<CraftingStation>() : null;

                // Switching the hovered station mid-press restarts the count instead of
                // carrying over elapsed time from a different station.
                if (_heldStation != station) {
                    _heldStation = station;
                    _holdTimer = 0f;
                    _holdExecuted = false;
                }

                // A null station fails IsWorkbench here. Moving out of range or dying restarts the
                // count but keeps _holdExecuted, so a press that already fired stays used up.
                if (!IsWorkbench(station) || !station.InUseDistance(__instance) || __instance.IsDead()) {
                    _holdTimer = 0f;
                    return;
                }

                ZNetView nview = station.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                // The count adds up frame time. At 60 fps the 0.6 s threshold is reached after
                // about 36 frames.
                _holdTimer += Time.deltaTime;
                if (_holdTimer >= HOLD_REQUIRED_TIME && !_holdExecuted) {
                    // The press is marked as used before the ward check, so a denied press does
                    // not retry every frame until the key is released.
                    _holdExecuted = true;
                    if (!PrivateArea.CheckAccess(station.transform.position, 0f, true, false)) {
                        return;
                    }
                    ToggleStationAutoRepair(station, nview);
                }
            }

            private static void ToggleStationAutoRepair(CraftingStation station, ZNetView nview) {
                // The target state is the inverse of the state this client currently sees. The
                // local config values travel with the request.
                bool newState = !nview.GetZDO().GetBool(ZDO_AUTO_REPAIR_KEY, false);
                nview.InvokeRPC(
                    ToggleRpc,
                    newState,
                    Player.m_localPlayer.GetPlayerID(),
                    Plugin.RepairRadius.Value,
                    Plugin.RepairInterval.Value,
                    Plugin.AllowRepairOther.Value
                );
            }
        }

        /// <summary>
        /// A station counts as a workbench if its name token matches, or if its prefab name matches
        /// ignoring case.
        /// </summary>
        public static bool IsWorkbench(CraftingStation station) {
            if (station == null) return false;
            if (station.m_name == "$piece_workbench") return true;
            
            string prefabName = Utils.GetPrefabName(station.gameObject);
            return prefabName.Equals("piece_workbench", StringComparison.OrdinalIgnoreCase);
        }

        private static List<CraftingStation> GetStationList() {
            if (_allStationsField != null) {
                return _allStationsField.GetValue(null) as List<CraftingStation>;
            }
            return null;
        }

        /// <summary>
        /// MessageHud is preferred. Otherwise Player.Message is found by reflection: the first two
        /// arguments get the type and text, and each further argument gets its declared default or
        /// null.
        /// </summary>
        public static void ShowPlayerMessage(MessageHud.MessageType type, string message) {
            if (MessageHud.instance != null) {
                MessageHud.instance.ShowMessage(type, message, 0, null, false, true);
                return;
            }

            if (Player.m_localPlayer != null) {
                MethodInfo messageMethod = AccessTools.Method(typeof(Player), "Message", null, null);
                if (messageMethod != null) {
                    ParameterInfo[] parameters = messageMethod.GetParameters();
                    object[] arguments = new object[parameters.Length];
                    if (parameters.Length > 0) arguments[0] = type;
                    if (parameters.Length > 1) arguments[1] = message;
                    for (int i = 2; i < parameters.Length; i++) {
                        arguments[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
                    }
                    messageMethod.Invoke(Player.m_localPlayer, arguments);
                }
            }
        }

        public static void UpdateAutoRepairLoop() {
            if (!Plugin.ModEnabled.Value) return;
            // EnvMan is needed for the day-based timing, so the loop waits until both singletons
            // exist.
            if (ZNet.instance == null || EnvMan.instance == null) return;

            if (Time.time < _nextLoopCheckTime) return;
            _nextLoopCheckTime = Time.time + 0.25f;

            List<CraftingStation> allStations = GetStationList();
            if (allStations == null) return;

            long currentTotalMs = (long)(ZNet.instance.GetTimeSeconds() * 1000.0);
            int currentDay = EnvMan.instance.GetDay(ZNet.instance.GetTimeSeconds());
            bool isDay = EnvMan.IsDay();
            // One flag per pass decides whether settings are compared for every station in this
            // pass.
            bool settingsTick = Time.time >= _nextSettingsSync;
            if (settingsTick) {
                _nextSettingsSync = Time.time + 2f;
            }

            for (int i = 0; i < allStations.Count; i++) {
                CraftingStation station = allStations[i];
                if (!IsWorkbench(station)) continue;
                
                ZNetView nview = station.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) continue;
                ZDO zdo = nview.GetZDO();
                if (!zdo.GetBool(ZDO_AUTO_REPAIR_KEY, false)) continue;

                // A station that is enabled but has no stored interval (read as -1) is filled in
                // by its owner from the local config. Its player becomes the piece creator, which
                // marks who may send settings.
                if (nview.IsOwner() && zdo.GetFloat(IntervalKey, -1f) < 0f) {
                    SaveSettings(zdo, Plugin.RepairRadius.Value, Plugin.RepairInterval.Value, Plugin.AllowRepairOther.Value);
                    Piece piece = station.GetComponent<Piece>();
                    if (piece != null) {
                        zdo.Set(PlayerKey, piece.GetCreator());
                    }
                }

                Player localPlayer = Player.m_localPlayer;
                // Only the client of the player stored in PlayerKey sends settings, and only when
                // a stored value differs from that client's config.
                if (settingsTick && localPlayer != null && zdo.GetLong(PlayerKey, 0L) == localPlayer.GetPlayerID() && (zdo.GetFloat(RadiusKey, -1f) != Plugin.RepairRadius.Value || zdo.GetFloat(IntervalKey, -1f) != Plugin.RepairInterval.Value || zdo.GetBool(OtherKey, false) != Plugin.AllowRepairOther.Value)) {
                    nview.InvokeRPC(SettingsRpc, localPlayer.GetPlayerID(), Plugin.RepairRadius.Value, Plugin.RepairInterval.Value, Plugin.AllowRepairOther.Value);
                }

                // Repair timing and the repair itself run only on the owning peer, so one station
                // is not repaired by several clients.
                if (!nview.IsOwner()) continue;

                float intervalSeconds = zdo.GetFloat(IntervalKey, Plugin.RepairInterval.Value);
                // A stored interval of 0 selects wake-up mode, and any positive value selects
                // interval mode.
                if (float.IsNaN(intervalSeconds) || float.IsInfinity(intervalSeconds)) continue;
                
                if (intervalSeconds > 0f) {
                    long lastRepairMs = zdo.GetLong(LastRepairKey, -1L);
                    // A missing timestamp, or one later than now, is reset to now, and this
                    // station is skipped for the pass.
                    if (lastRepairMs < 0L || lastRepairMs > currentTotalMs) {
                        zdo.Set(LastRepairKey, currentTotalMs);
                        continue;
                    }
                    
                    double elapsedMs = currentTotalMs - lastRepairMs;
                    // Intervals are clamped to at least one second. For example, 0.2 s becomes
                    // 1000 ms.
                    double intervalMs = Math.Max(1000.0, intervalSeconds * 1000.0);

                    // Example: last repair at 10000 ms, now 70500 ms, interval 60 s. The elapsed
                    // 60500 ms is at least 60000 ms, so the station repairs now.
                    if (elapsedMs >= intervalMs) {
                        zdo.Set(LastRepairKey, currentTotalMs);
                        // The day marker is kept current here too, so switching to wake-up mode
                        // later does not fire at once.
                        zdo.Set(LastDayKey, LastMorningDay());
                        PerformStationRepair(station, false);
                    }
                } else {
                    int lastRepairDay = zdo.GetInt(LastDayKey, int.MinValue);
                    // A missing day, or a day later than the current one, is reset and skipped.
                    if (lastRepairDay == int.MinValue || lastRepairDay > currentDay) {
                        zdo.Set(LastDayKey, LastMorningDay());
                        continue;
                    }

                    // Example: last repair day 5, current day 6 in daylight. The repair runs and
                    // the marker becomes 6. At night on day 6 nothing happens until isDay is true.
                    bool wakeUpRepairDue = isDay && currentDay > lastRepairDay;
                    
                    if (wakeUpRepairDue) {
                        zdo.Set(LastRepairKey, currentTotalMs);
                        zdo.Set(LastDayKey, LastMorningDay());
                        PerformStationRepair(station, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the day whose morning has most recently begun. Any time before day d's morning
        /// start still belongs to day d-1.
        /// </summary>
        private static int LastMorningDay() {
            double time = ZNet.instance.GetTimeSeconds();
            int day = EnvMan.instance.GetDay(time);
            return time < EnvMan.instance.GetMorningStartSec(day) ? day - 1 : day;
        }

        // Reject invalid values before persisting them: a bad value here would otherwise be
        // re-read every tick and permanently derail this station's repair cycle.
        private static void SaveSettings(ZDO zdo, float radius, float interval, bool other) {
            // A zero interval is accepted because it selects wake-up mode, while a zero radius is
            // rejected.
            if (float.IsNaN(radius) || float.IsInfinity(radius) || radius <= 0f || float.IsNaN(interval) || float.IsInfinity(interval) || interval < 0f) {
                return;
            }

            zdo.Set(RadiusKey, radius);
            zdo.Set(IntervalKey, interval);
            zdo.Set(OtherKey, other);
        }

        private static void ShowToggleMessage(bool enabled) {
            string msg = enabled 
                ? LocalizationHelper.T("Workbench Auto-Repair: ENABLED", "Автопочинка верстака: ВКЛЮЧЕНА", "Автопочинка верстака: УВІМКНЕНА", "Autorreparación del banco: ACTIVADA")
                : LocalizationHelper.T("Workbench Auto-Repair: DISABLED", "Автопочинка верстака: ВЫКЛЮЧЕНА", "Автопочинка верстака: ВИМКНЕНА", "Autorreparación del banco: DESACTIVADA");
                
            ShowPlayerMessage(MessageHud.MessageType.Center, msg);
        }

        /// <summary>
        /// Sweeps a sphere of the stored radius with the configured layer mask and repairs each
        /// damaged piece at most once. Returns the number of pieces repaired.
        /// </summary>
        private static int PerformStationRepair(CraftingStation station, bool suppressMessage) {
            ZDO zdo = station.GetComponent<ZNetView>().GetZDO();
            float radius = zdo.GetFloat(RadiusKey, Plugin.RepairRadius.Value);
            if (float.IsNaN(radius) || float.IsInfinity(radius) || radius <= 0f) {
                return 0;
            }

            int hitCount = Physics.OverlapSphereNonAlloc(station.transform.position, radius, _overlapBuffer, Plugin.DestroyMask);
            // A full buffer may mean hits were cut off, so the buffer is doubled and the query
            // rerun until the result fits. For example, 1024 hits leads to a rerun with 2048
            // slots.
            while (hitCount == _overlapBuffer.Length) {
                Array.Resize(ref _overlapBuffer, _overlapBuffer.Length * 2);
                hitCount = Physics.OverlapSphereNonAlloc(station.transform.position, radius, _overlapBuffer, Plugin.DestroyMask);
            }
            if (hitCount == 0) return 0;

            int repairedPieces = 0;
            _processedPieces.Clear();
            bool allowOther = zdo.GetBool(OtherKey, Plugin.AllowRepairOther.Value);
            Piece stationPiece = station.GetComponent<Piece>();
            // Ownership is judged by the stored player ID. It falls back to the station piece's
            // creator, then to 0.
            long stationCreator = zdo.GetLong(PlayerKey, stationPiece != null ? stationPiece.GetCreator() : 0L);

            for (int i = 0; i < hitCount; i++) {
                Collider collider = _overlapBuffer[i];
                if (collider == null) continue;

                Piece piece = collider.GetComponentInParent<Piece>();
                if (piece == null || !_processedPieces.Add(piece)) continue;

                if (!allowOther) {
                    // With allow-other off, a station whose creator is 0 repairs nothing.
                    if (stationCreator == 0L || piece.GetCreator() != stationCreator) continue;
                }

                WearNTear wnt = piece.GetComponent<WearNTear>();
                if (wnt == null) continue;

                ZNetView pieceNview = wnt.GetComponent<ZNetView>();
                // Pieces with no network owner are skipped.
                if (pieceNview == null || !pieceNview.IsValid() || !pieceNview.HasOwner()) continue;

                // Health is read from the ZDO, defaulting to full. A 0.05 tolerance means, for
                // example, that 399.96 of 400 is left alone.
                float health = pieceNview.GetZDO().GetFloat(ZDOVars.s_health, wnt.m_health);
                if (health >= wnt.m_health - 0.05f) continue;

                // Only pieces for which Repair returns true are counted.
                if (!wnt.Repair()) continue;
                repairedPieces++;
            }

            if (!suppressMessage && repairedPieces > 0 && Plugin.ShowRepairMessage.Value && Player.m_localPlayer != null) {
                // The notice is shown only to a local player standing inside the repair radius.
                if (Vector3.Distance(station.transform.position, Player.m_localPlayer.transform.position) <= radius) {
                    string msg = string.Format(
                        LocalizationHelper.T("[AutoRepair] Repaired {0} pieces.", "[Автопочинка] Верстак починил {0} деталей.", "[Автопочинка] Верстак полагодив {0} деталей.", "[Autorreparación] Banco reparó {0} piezas."),
                        repairedPieces
                    );
                    ShowPlayerMessage(MessageHud.MessageType.TopLeft, msg);
                }
            }
            
            return repairedPieces;
        }
    }
}
