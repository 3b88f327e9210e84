// The start: loads the plug-in as the mod loader would, builds a small world and plays a short
// session, printing what the player would see.
using System;
using System.IO;
using AutoBuildingRepair;
using UnityEngine;
using UnityEngine.UI;

// A fresh install, so that every run shows the same.
string configPath = Path.Combine("BepInEx", "config", Plugin.ModGUID + ".cfg");
// The config file is read when the Plugin is constructed, so it must be gone before LoadPlugin or
// the values a previous run saved would be bound instead of the defaults.
if (File.Exists(configPath)) File.Delete(configPath);
World.LoadPlugin();
World world = new World();
WearNTear[] pieces =
{
    world.AddPiece("wood_wall(Clone)", new Vector3(3f, 0f, 0f), 40f),
    world.AddPiece("wood_floor(Clone)", new Vector3(0f, 0f, 5f), 75f),
    world.AddPiece("stone_wall(Clone)", new Vector3(-8f, 0f, 2f), 10f),
    world.AddPiece("far_wall(Clone)", new Vector3(40f, 0f, 0f), 20f),
};
// Counts the HUD messages already printed, so each ShowMessages call prints only those added since
// the last call.
int seen = 0;
// Run gives one frame inside its loop and one more after it, so every behaviour has had its Start
// by now.
World.Run(World.FrameTime);

Console.WriteLine("\nThe player looks at the workbench:\n" + world.Bench.GetHoverText());
Console.WriteLine("\nThe player holds E on it:");
// About eight frames with Use held, then one with it released.
World.HoldUse();
ShowMessages();
Console.WriteLine(world.Bench.GetHoverText());

Console.WriteLine($"\nThe player presses {Plugin.MenuHotkey.Value}:");
World.Press(Plugin.MenuHotkey.Value);
// GameObject.Find skips inactive objects, so this needs the settings canvas to be active after the
// key press; otherwise it gives null and .transform throws.
Transform panel = GameObject.Find("AutoRepairSettingsCanvas").transform.Find("Background");
Transform content = panel.Find("ScrollArea/Viewport/Content");
for (int i = 0; i < content.childCount; i++)
{
    Transform row = content.GetChild(i);
    // A row shows its value in one of three controls; the ?? chain takes the first that exists,
    // and a row with none of them throws at the last Find.
    string value = row.Find("ToggleBtn/Txt")?.GetComponent<Text>().text
        ?? row.Find("KeybindBtn/Txt")?.GetComponent<Text>().text
        ?? row.Find("InputContainer/InputBg").GetComponent<InputField>().text;
    Console.WriteLine($"  {row.Find("Label").GetComponent<Text>().text,-32} {value}");
}

Console.WriteLine("\nThe player types 5 as the interval, turns HUD notifications on and clicks CLOSE & SAVE.");
InputField interval = content.Find("Row_Repair Interval (s)/InputContainer/InputBg").GetComponent<InputField>();
interval.text = "5";
// Setting text alone does not end the edit, so onEndEdit is raised by hand, as the field would do
// on losing focus.
interval.onEndEdit.Invoke(interval.text);
content.Find("Row_Show Notification/ToggleBtn").GetComponent<Button>().onClick.Invoke();
panel.Find("CloseBtn").GetComponent<Button>().onClick.Invoke();
Console.WriteLine($"Menu open: {AutoRepairSettingsMenu.IsOpen}");

Console.WriteLine("\nTen seconds later:");
World.Run(10f);
ShowMessages();
foreach (WearNTear piece in pieces)
{
    Console.WriteLine($"  {piece.gameObject.name,-18} health {World.Health(piece)}");
}

void ShowMessages()
{
    // Advances the shared counter, so a message is never printed twice.
    for (; seen < MessageHud.s_shown.Count; seen++) Console.WriteLine("[HUD] " + MessageHud.s_shown[seen]);
}
