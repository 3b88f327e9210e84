/*
 * Serves as the BepInEx entry point. It binds the config, builds the layer mask used by the repair
 * sweep and applies every Harmony patch in the assembly. Each frame it drives the auto-repair loop
 * and the settings-menu hotkey. These config values are the local player's settings, sent with
 * toggle and settings calls, and they are the fallbacks when a station's ZDO has no stored values.
 */
using BepInEx;
using HarmonyLib;
using BepInEx.Configuration;
using UnityEngine;

namespace AutoBuildingRepair {
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGUID = "dalnono.AutoBuildingRepair";
        public const string ModName = "AutoBuildingRepair";
        public const string ModVersion = "1.3.1814";

        private Harmony _harmony;
        public static Plugin Instance { get; private set; }

        public static ConfigEntry<bool> ModEnabled;
        public static ConfigEntry<float> RepairRadius;
        public static ConfigEntry<float> RepairInterval;
        public static ConfigEntry<bool>  AllowRepairOther;
        public static ConfigEntry<bool>  ShowRepairMessage;
        public static ConfigEntry<KeyCode> MenuHotkey;

        public static int DestroyMask;

        private void Awake()
        {
            Instance = this;

            // Pieces are searched on these named layers, and the sweep finds only colliders on
            // them.
            DestroyMask = LayerMask.GetMask("piece", "piece_nonsolid", "Default", "Default_small", "static_solid");

            ModEnabled = Config.Bind("1. General", "Mod Enabled", true, "Enable or disable auto repair mod globally.");
            RepairRadius = Config.Bind("2. Repair", "Repair Radius", 20f, "Radius around crafting station to search and repair pieces.");
            // A value of 0 makes stations repair once each morning instead of on a timer.
            RepairInterval = Config.Bind("2. Repair", "Repair Interval (s)", 0f, "Interval in seconds between repairs (0 = morning wake up).");
            AllowRepairOther = Config.Bind("2. Repair", "Allow Repair Other", true, "Allow repairing pieces built by other players.");
            ShowRepairMessage = Config.Bind("3. UI", "Show Notification", false, "Show top-left HUD message when pieces are repaired.");
            MenuHotkey = Config.Bind("3. UI", "Settings Menu Hotkey", KeyCode.F8, "Hotkey to open the in-game settings menu.");
            // The settings menu gets the same ConfigFile so its edits change these entries.
            AutoRepairSettingsMenu.ConfigInstance = Config;

            // The mod GUID is used as the Harmony ID, so UnpatchSelf removes only this mod's
            // patches.
            _harmony = new Harmony(ModGUID);
            _harmony.PatchAll();

            Logger.LogInfo($"[{ModName}] Loaded successfully. Press {MenuHotkey.Value} to configure.");
        }

        private void Update() {
            // The loop also runs on a dedicated server, so stations owned by the server still
            // repair.
            CraftingStationAutoRepair.UpdateAutoRepairLoop();

            // A dedicated server has no local input, so menu handling is skipped there.
            if (ZNet.instance != null && ZNet.instance.IsDedicated()) return;

            // Escape closes the menu only while no key-bind listener is active. The return stops
            // the hotkey from acting in the same frame.
            if (AutoRepairSettingsMenu.IsOpen && Input.GetKeyDown(KeyCode.Escape) && RepairKeyBindListener.ActiveListener == null) {
                AutoRepairSettingsMenu.CloseMenu();
                return;
            }

            if (RepairKeyBindListener.ActiveListener == null && Input.GetKeyDown(MenuHotkey.Value)) {
                AutoRepairSettingsMenu.ToggleSettingsMenu();
            }
        }

        private void OnDestroy()
        {
            if (_harmony != null) _harmony.UnpatchSelf();
        }
    }
}
