/*
 * Drives the settings menu as a player would, through host key presses, button onClick calls and
 * field onEndEdit calls, then checks the built UI objects and the plug-in's config entries.
 * Objects are found by name and path under the canvas, so renaming one breaks these lookups. Each
 * test starts from HostTest's fresh install, with default settings, English and the menu closed.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using AutoBuildingRepair;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests : HostTest
{
    private static Transform Canvas => GameObject.Find("AutoRepairSettingsCanvas").transform;
    private static Transform Panel => Canvas.Find("Background");

    /// <summary>
    /// Row names use a key, not the shown label: the radius row is Row_Repair Radius while its
    /// label reads Repair Radius (m).
    /// </summary>
    private static Transform Row(string key) => Panel.Find("ScrollArea/Viewport/Content/Row_" + key);
    private static InputField Field(string key) => Row(key).Find("InputContainer/InputBg").GetComponent<InputField>();
    private static string Label(Transform button) => button.Find("Txt").GetComponent<Text>().text;
    private static void Click(Transform button) => button.GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void HotkeyOpensTheMenuWithItsSixRowsAndClosesIt()
    {
        World.Press(KeyCode.F8);
        Transform content = Panel.Find("ScrollArea/Viewport/Content");
        string[] labels = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).Find("Label").GetComponent<Text>().text).ToArray();
        Assert.Equal(new[] { "Mod Enabled", "Repair Radius (m)", "Repair Interval (0 = Morning)", "Repair Other Players' Pieces", "HUD Notifications", "Settings Menu Hotkey" }, labels);
        // Opening while the menu is already open must not build a second canvas.
        AutoRepairSettingsMenu.OpenMenu();
        Assert.Single(Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None), go => go.name == "AutoRepairSettingsCanvas");

        // The hotkey toggles the menu and Escape also closes it; on a dedicated server the hotkey
        // opens nothing.
        World.Press(KeyCode.F8);
        Assert.Null(GameObject.Find("AutoRepairSettingsCanvas"));
        World.Press(KeyCode.F8);
        World.Press(KeyCode.Escape);
        Assert.False(AutoRepairSettingsMenu.IsOpen);
        ZNet.instance.m_dedicated = true;
        World.Press(KeyCode.F8);
        Assert.False(AutoRepairSettingsMenu.IsOpen);
    }

    [Fact]
    public void RowsEditTheirSettingsAndCloseAndSaveKeepsThem()
    {
        World.Press(KeyCode.F8);
        Transform toggle = Row("Mod Enabled").Find("ToggleBtn");
        // ModEnabled starts true in a fresh config, so one click turns it off, and the label and
        // colour follow.
        Click(toggle);
        Assert.False(Plugin.ModEnabled.Value);
        Assert.Equal("DISABLED", Label(toggle));
        Assert.Equal(new Color(0.6f, 0.2f, 0.2f, 1f), toggle.GetComponent<Image>().color);

        InputField radius = Field("Repair Radius");
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE the comma is the decimal separator, so parsing with the current culture
        // would read 2.5 as 25 or reject it; the field must accept a dot or a comma and write back
        // text that parses to the same value.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            radius.onEndEdit.Invoke("2.5");
            Assert.Equal(2.5f, Plugin.RepairRadius.Value);
            radius.onEndEdit.Invoke(radius.text);
            Assert.Equal(2.5f, Plugin.RepairRadius.Value);
            radius.onEndEdit.Invoke("2,5");
            Assert.Equal(2.5f, Plugin.RepairRadius.Value);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // The up stepper adds 1: 2.5 becomes 3.5, written back with a dot.
        Click(Row("Repair Radius").Find("InputContainer/StepperCol/UpBtn"));
        Assert.Equal(3.5f, Plugin.RepairRadius.Value);
        Assert.Equal("3.5", radius.text);
        Click(Row("Repair Interval (s)").Find("InputContainer/StepperCol/UpBtn"));
        // Stepping up first moves the interval off its default, so the reset is seen returning it
        // to 0.
        Click(Row("Repair Interval (s)").Find("ResetBtn"));
        Assert.Equal(0f, Plugin.RepairInterval.Value);
        Assert.Equal("0", Field("Repair Interval (s)").text);

        Click(Panel.Find("CloseBtn"));
        Assert.False(AutoRepairSettingsMenu.IsOpen);
        // Reloading reads the config file, so these asserts prove the edits were saved.
        Object.Destroy(Plugin.Instance.gameObject);
        World.LoadPlugin();
        Assert.False(Plugin.ModEnabled.Value);
        Assert.Equal(3.5f, Plugin.RepairRadius.Value);
    }

    [Fact]
    public void NumberFieldsClampAtZeroAndKeepTheValueOnJunk()
    {
        World.Press(KeyCode.F8);
        InputField radius = Field("Repair Radius");
        // Junk keeps the current value, the default 20, and rewrites the field with it.
        foreach (string junk in new[] { "", "abc" })
        {
            radius.onEndEdit.Invoke(junk);
            Assert.Equal(20f, Plugin.RepairRadius.Value);
            Assert.Equal("20", radius.text);
        }
        // Negative input clamps to 0, and the down stepper stays at 0.
        radius.onEndEdit.Invoke("-3");
        Assert.Equal(0f, Plugin.RepairRadius.Value);
        Click(Row("Repair Radius").Find("InputContainer/StepperCol/DownBtn"));
        Assert.Equal(0f, Plugin.RepairRadius.Value);
    }

    [Fact]
    public void TooltipShowsWhileHoveringAndStaysInsideTheCanvas()
    {
        World.Press(KeyCode.F8);
        Transform tooltip = Canvas.Find("TooltipPanel");
        Row("Mod Enabled").GetComponent<RepairTooltipTrigger>().OnPointerEnter(new PointerEventData());
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Equal("Enable or disable auto repair mod globally.", tooltip.Find("TooltipText").GetComponent<Text>().text);

        // Pointer at the bottom edge, far right: the tooltip, positioned during a frame, is
        // expected to be pulled back inside the canvas.
        Input.mousePosition = new Vector3(1920f, 0f, 0f);
        Engine.RunFrame(World.FrameTime);
        Assert.Equal(new Vector2(600f, -465f), tooltip.GetComponent<RectTransform>().anchoredPosition);
        Row("Mod Enabled").GetComponent<RepairTooltipTrigger>().OnPointerExit(new PointerEventData());
        Assert.False(tooltip.gameObject.activeSelf);
    }

    [Fact]
    public void ClickedHotkeyButtonTakesTheNextKeyAndSavesIt()
    {
        World.Press(KeyCode.F8);
        Transform button = Row("Settings Menu Hotkey").Find("KeybindBtn");
        Click(button);
        Assert.Equal("[ PRESS ANY KEY ]", Label(button));
        World.Press(KeyCode.F9);
        Assert.Equal(KeyCode.F9, Plugin.MenuHotkey.Value);
        Assert.Equal("F9", Label(button));
        // The new key is saved to disk at once, not on close.
        Assert.Contains("Settings Menu Hotkey = F9", File.ReadAllText(ConfigPath));

        World.Press(KeyCode.F9);
        Assert.False(AutoRepairSettingsMenu.IsOpen);
        World.Press(KeyCode.F9);
        Assert.True(AutoRepairSettingsMenu.IsOpen);
    }

    [Fact]
    public void RebindingIgnoresEarlyKeysAndEscapeOrClosingCancelsIt()
    {
        World.Press(KeyCode.F8);
        Transform button = Row("Settings Menu Hotkey").Find("KeybindBtn");
        Click(button);
        // A key 0.05 s after the click is ignored, so it is not taken as the binding.
        Engine.RunFrame(0.05f, KeyCode.G);
        Assert.Equal("[ PRESS ANY KEY ]", Label(button));
        // Escape cancels the capture, keeping F8, and does not close the menu.
        World.Press(KeyCode.Escape);
        Assert.Equal(KeyCode.F8, Plugin.MenuHotkey.Value);
        Assert.Equal("F8", Label(button));
        Assert.True(AutoRepairSettingsMenu.IsOpen);

        Click(button);
        // Closing mid-capture must clear the listener, so the next F8 opens the menu instead of
        // being captured.
        AutoRepairSettingsMenu.CloseMenu();
        Assert.Null(RepairKeyBindListener.ActiveListener);
        World.Press(KeyCode.F8);
        Assert.True(AutoRepairSettingsMenu.IsOpen);
    }

    [Fact]
    public void TextFollowsTheLanguageInPlayerPrefs()
    {
        // Mixed case: the language name is matched regardless of case, and it reaches the bench
        // hover text and the centre message too.
        PlayerPrefs.SetString("language", "rUSSIAN");
        World.Press(KeyCode.F8);
        Assert.Equal("НАСТРОЙКИ АВТОПОЧИНКИ", Panel.Find("Header").GetComponent<Text>().text);
        Assert.Contains("Зажать E", World.Bench.GetHoverText());
        World.HoldUse();
        Assert.Equal("Center: Автопочинка верстака: ВКЛЮЧЕНА", MessageHud.s_shown.Last());

        // German gives the English hint again without reopening anything, so the language is read
        // on each call.
        PlayerPrefs.SetString("language", "German");
        Assert.Contains("Hold E", World.Bench.GetHoverText());
    }
}
