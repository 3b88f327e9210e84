/*
 * Builds, on demand, a screen-space overlay window for editing six plugin config entries and tears
 * it down again. OpenMenu creates the canvas, a centred panel, a scrolling list of rows and a
 * close button; GenerateConfigRows hands each entry to AddConfigRow, which chooses an editor by
 * the entry's setting type and adds a reset button. Each editor writes straight into its entry and
 * returns a refresh action that re-reads the entry, which the reset button calls after restoring
 * the default. The canvas, tooltip panel and tooltip text are held in static fields shared by all
 * methods, so only one menu exists at a time and the tooltip calls do nothing until a menu has
 * been opened. Only the close button saves the ConfigFile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BepInEx.Configuration;

namespace AutoBuildingRepair
{
    public static class AutoRepairSettingsMenu
    {
        /// <summary>
        /// Must be set before the close button is pressed for changes to be saved; when it is null
        /// the button only closes the window.
        /// </summary>
        public static ConfigFile ConfigInstance;
        /// <summary>
        /// Root of the whole window; a non-null value is what marks the menu as open.
        /// </summary>
        private static GameObject _settingsCanvas;
        /// <summary>
        /// Tooltip panel and its text are created by each OpenMenu and sit under the canvas, so
        /// they are destroyed with it.
        /// </summary>
        private static GameObject _tooltipGO;
        private static Text _tooltipText;
        
        /// <summary>
        /// Holds the refresh action of each row that has an editor; cleared at the start of every
        /// OpenMenu so actions from an earlier window are dropped.
        /// </summary>
        private static readonly List<Action> _uiRefreshCallbacks = new List<Action>();

        public static bool IsOpen => _settingsCanvas != null;

        public static void ToggleSettingsMenu()
        {
            if (_settingsCanvas == null)
            {
                OpenMenu();
            }
            else
            {
                CloseMenu();
            }
        }

        public static void OpenMenu()
        {
            // Guard keeps a second call from building a duplicate window over the first one.
            if (_settingsCanvas != null) return;
            _uiRefreshCallbacks.Clear();

            _settingsCanvas = new GameObject("AutoRepairSettingsCanvas");
            _settingsCanvas.layer = 5; // UI Layer
            // The canvas survives scene loads, so it disappears only through CloseMenu's explicit
            // Destroy.
            UnityEngine.Object.DontDestroyOnLoad(_settingsCanvas);

            // Root Canvas setup
            Canvas canvas = _settingsCanvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws the window above overlay canvases that use a lower order.
            canvas.sortingOrder = 10000;
            _settingsCanvas.AddComponent<CanvasScaler>();
            _settingsCanvas.AddComponent<GraphicRaycaster>();

            // Modal Window background
            GameObject panel = MakeRect("Background", _settingsCanvas.transform, new Color(0.06f, 0.06f, 0.07f, 0.98f));
            // Both anchors at the centre make the panel a fixed 680 by 430 box centred on the
            // canvas.
            SetRect(panel, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(680, 430), Vector2.zero);
            
            // Add custom outline border to panel
            Outline panelOutline = panel.AddComponent<Outline>();
            panelOutline.effectColor = new Color(0.3f, 0.3f, 0.3f, 1f);
            panelOutline.effectDistance = new Vector2(2, -2);

            // Header Title
            string title = LocalizationHelper.T("AUTO REPAIR CONFIGURATION", "НАСТРОЙКИ АВТОПОЧИНКИ", "НАЛАШТУВАННЯ АВТОПОЧИНКИ", "CONFIGURACIÓN DE AUTORREPARACIÓN");
            Text header = MakeText("Header", panel.transform, title, 20, new Color(1, 0.72f, 0.15f), FontStyle.Bold);
            // Anchored to the top 12% of the panel and shifted 4 units down from that band.
            SetRect(header.gameObject, new Vector2(0, 0.88f), new Vector2(1, 1), Vector2.zero, new Vector2(0, -4));

            // Scroll View Area (semi-transparent dark background)
            GameObject scrollArea = MakeRect("ScrollArea", panel.transform, new Color(0f, 0f, 0f, 0.5f));
            // Occupies 3% to 97% of the panel width and 16% to 88% of its height, leaving the top
            // band for the header and the bottom band for the close button.
            SetRect(scrollArea, new Vector2(0.03f, 0.16f), new Vector2(0.97f, 0.88f), Vector2.zero, Vector2.zero);

            GameObject viewport = MakeRect("Viewport", scrollArea.transform, Color.clear);
            SetRect(viewport, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // Clips rows that scroll outside the viewport.
            viewport.AddComponent<RectMask2D>();

            GameObject content = MakeRect("Content", viewport.transform, Color.clear);
            RectTransform contentRect = content.GetComponent<RectTransform>();
            // Content stretches across the viewport width and hangs from its top edge with a top
            // pivot, so when the fitter grows its height the list extends downward and scrolling
            // starts at the first row.
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = new Vector2(1f, 1f);
            contentRect.pivot = new Vector2(0.5f, 1f);
            contentRect.sizeDelta = Vector2.zero;

            VerticalLayoutGroup layout = content.AddComponent<VerticalLayoutGroup>();
            layout.childControlHeight = true;
            layout.childControlWidth = true;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = true;
            layout.spacing = 5f;
            layout.padding = new RectOffset(10, 10, 6, 6);

            ContentSizeFitter fitter = content.AddComponent<ContentSizeFitter>();
            // Height follows the layout's preferred height: padding 6 + 6, six rows of 44 and five
            // gaps of 5 give 301, just under the scroll area's 0.72 × 430 = 309.6, so the list
            // fits without scrolling.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            ScrollRect scrollRect = scrollArea.AddComponent<ScrollRect>();
            scrollRect.content = contentRect;
            scrollRect.viewport = viewport.GetComponent<RectTransform>();
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.scrollSensitivity = 40f;

            // Rows are built before the tooltip, so the tooltip panel ends up a later child of the
            // canvas and draws above the panel.
            GenerateConfigRows(content.transform);

            // Close Button
            GameObject btnGO = MakeRect("CloseBtn", panel.transform, new Color(0.75f, 0.2f, 0.2f, 1f));
            // Anchored at the bottom centre, 280 by 40 and centred 32 up, so it spans 12 to 52
            // from the bottom, below the scroll area's lower edge at 0.16 × 430 = 68.8.
            SetRect(btnGO, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(280, 40), new Vector2(0, 32));
            string closeTxt = LocalizationHelper.T("CLOSE & SAVE", "ЗАКРЫТЬ И СОХРАНИТЬ", "ЗАКРИТИ ТА ЗБЕРЕГТИ", "CERRAR Y GUARDAR");
            MakeText("CloseTxt", btnGO.transform, closeTxt, 15, Color.white, FontStyle.Bold);
            Button btn = btnGO.AddComponent<Button>();
            // Save runs before CloseMenu; closing by any other path leaves the entries changed in
            // memory without this Save call.
            btn.onClick.AddListener(() => { ConfigInstance?.Save(); CloseMenu(); });

            // Create Tooltip UI
            CreateTooltipUI(_settingsCanvas.transform);
        }

        /// <summary>
        /// Removes the window; calling it when no menu is open only hides the tooltip, which is
        /// already gone.
        /// </summary>
        public static void CloseMenu()
        {
            HideTooltip();
            if (_settingsCanvas != null)
            {
                // Destroy takes effect later in the frame, so the field is cleared right away to
                // make IsOpen false and let OpenMenu build again at once.
                UnityEngine.Object.Destroy(_settingsCanvas);
                _settingsCanvas = null;
            }
        }

        /// <summary>
        /// Rows appear in call order, top to bottom, because the vertical layout stacks children in
        /// sibling order.
        /// </summary>
        private static void GenerateConfigRows(Transform parent)
        {
            // Row 1: Mod Enabled Toggle
            AddConfigRow(parent, Plugin.ModEnabled,
                LocalizationHelper.T("Mod Enabled", "Включение мода", "Увімкнення моду", "Mod Habilitado"),
                LocalizationHelper.T("Enable or disable auto repair mod globally.", "Глобальное включение или выключение мода автопочинки.", "Глобальне увімкнення або вимкнення моду автопочинки.", "Habilita o deshabilita el mod de autorreparación globalmente."));

            // Row 2: Repair Radius
            AddConfigRow(parent, Plugin.RepairRadius,
                LocalizationHelper.T("Repair Radius (m)", "Радиус починки (м)", "Радіус починки (м)", "Radio de Reparación (m)"),
                LocalizationHelper.T("Radius around crafting station to search and repair pieces.", "Радиус вокруг верстака для поиска и починки построек.", "Радіус навколо верстака для пошуку та лагодження споруд.", "Radio alrededor del banco de trabajo para buscar y reparar piezas."));

            // Row 3: Repair Interval (0 = Morning only)
            AddConfigRow(parent, Plugin.RepairInterval,
                LocalizationHelper.T("Repair Interval (0 = Morning)", "Интервал починки (0 = Утром)", "Інтервал починки (0 = Вранці)", "Intervalo (0 = Mañana)"),
                LocalizationHelper.T("Interval in seconds between repairs. Set to 0 to repair only in the morning (at dawn).", "Интервал в секундах между циклами автопочинки. Установите 0 для починки только на рассвете (каждое игровое утро).", "Інтервал у секундах між циклами автопочинки. Встановіть 0 для лагодження лише на світанку (щоранку).", "Intervalo en segundos. Establece en 0 para reparar solo al amanecer."));

            // Row 4: Repair Others
            AddConfigRow(parent, Plugin.AllowRepairOther,
                LocalizationHelper.T("Repair Other Players' Pieces", "Чинить чужие постройки", "Лагодити чужі споруди", "Reparar Piezas Ajenas"),
                LocalizationHelper.T("Allow repairing pieces built by other players.", "Разрешить верстаку чинить постройки других игроков.", "Дозволити верстаку лагодити споруди інших гравців.", "Permitir reparar piezas construidas por otros jugadores."));

            // Row 5: HUD Messages
            AddConfigRow(parent, Plugin.ShowRepairMessage,
                LocalizationHelper.T("HUD Notifications", "Уведомления на экране", "Сповіщення на екрані", "Notificaciones en Pantalla"),
                LocalizationHelper.T("Show top-left HUD message when pieces are repaired.", "Показывать уведомление в углу экрана при починке построек.", "Показувати сповіщення в кутку екрана під час лагодження споруд.", "Mostrar mensaje en la interfaz cuando se reparen piezas."));

            // Row 6: Settings Hotkey
            AddConfigRow(parent, Plugin.MenuHotkey,
                LocalizationHelper.T("Settings Menu Hotkey", "Горячая клавиша меню", "Гаряча клавіша меню", "Tecla de Menú de Ajustes"),
                LocalizationHelper.T("Hotkey to open this settings menu. Click to rebind.", "Горячая клавиша для открытия данного меню настроек. Нажмите для смены.", "Гаряча клавіша для відкриття цього меню налаштувань. Натисніть для зміни.", "Tecla rápida para abrir este menú de configuración. Haz clic para reasignar."));
        }

        /// <summary>
        /// Lays out one row as label, editor and reset button from left to right, and registers the
        /// editor's refresh action.
        /// </summary>
        private static void AddConfigRow(Transform parent, ConfigEntryBase entry, string localizedLabel, string localizedTooltip)
        {
            // The row is named after the entry's key, so each row can be told apart in the
            // hierarchy.
            GameObject row = MakeRect("Row_" + entry.Definition.Key, parent, new Color(1, 1, 1, 0.06f));
            LayoutElement le = row.AddComponent<LayoutElement>();
            // 44 high; with 5 padding top and bottom and forced height expansion, children get 34,
            // matching the reset button's 34.
            le.minHeight = 44; le.preferredHeight = 44;

            // An empty description adds no hover trigger to the row.
            if (!string.IsNullOrEmpty(localizedTooltip))
            {
                RepairTooltipTrigger trigger = row.AddComponent<RepairTooltipTrigger>();
                trigger.Description = localizedTooltip;
            }

            HorizontalLayoutGroup layout = row.AddComponent<HorizontalLayoutGroup>();
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = true;
            layout.spacing = 10f;
            // Worked width: content is 0.94 × 680 = 639.2 wide, 619.2 after its 20 of padding; the
            // row's 30 padding, two 10 gaps, the 180 editor and the 34 reset button leave 355.2
            // for the label.
            layout.padding = new RectOffset(15, 15, 5, 5);

            Text label = MakeText("Label", row.transform, localizedLabel, 15, Color.white);
            label.alignment = TextAnchor.MiddleLeft;
            // Flexible width lets the label take whatever width the fixed-size editor and reset
            // button leave.
            label.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;

            Action refreshAction = null;

            // The cast below holds because the SettingType check has already matched bool.
            if (entry.SettingType == typeof(bool))
            {
                refreshAction = CreateBoolToggle(row.transform, (ConfigEntry<bool>)entry);
            }
            else if (entry.SettingType == typeof(KeyCode))
            {
                refreshAction = CreateKeybindButton(row.transform, entry);
            }
            else if (entry.SettingType == typeof(float) || entry.SettingType == typeof(int))
            {
                // Any other setting type gets no editor and no refresh action, leaving only the
                // label and reset button.
                refreshAction = CreateInputField(row.transform, entry);
            }

            if (refreshAction != null)
            {
                _uiRefreshCallbacks.Add(refreshAction);
            }

            // Reset Button
            CreateResetButton(row.transform, entry, refreshAction);
        }

        /// <summary>
        /// Green means true and red false; the same colour rule is written both here and in
        /// updateUI, so they must change together.
        /// </summary>
        private static Action CreateBoolToggle(Transform parent, ConfigEntry<bool> entry)
        {
            GameObject btnGo = MakeRect("ToggleBtn", parent, entry.Value ? new Color(0.2f, 0.6f, 0.2f, 1) : new Color(0.6f, 0.2f, 0.2f, 1));
            LayoutElement le = btnGo.AddComponent<LayoutElement>();
            le.minWidth = 180; le.preferredWidth = 180; le.flexibleWidth = 0;
            
            string onStr = LocalizationHelper.T("ENABLED", "ВКЛЮЧЕНО", "УВІМКНЕНО", "HABILITADO");
            string offStr = LocalizationHelper.T("DISABLED", "ВЫКЛЮЧЕНО", "ВИМКНЕНО", "DESACTIVADO");
            
            Text txt = MakeText("Txt", btnGo.transform, entry.Value ? onStr : offStr, 14, Color.white, FontStyle.Bold);
            Button btn = btnGo.AddComponent<Button>();
            
            // Re-reads entry.Value instead of tracking its own state, so the same action serves
            // clicks and resets.
            Action updateUI = () => {
                btnGo.GetComponent<Image>().color = entry.Value ? new Color(0.2f, 0.6f, 0.2f, 1) : new Color(0.6f, 0.2f, 0.2f, 1);
                txt.text = entry.Value ? onStr : offStr;
            };
            
            // Flips the entry first, then redraws from the new value.
            btn.onClick.AddListener(() => { entry.Value = !entry.Value; updateUI(); });
            return updateUI;
        }

        /// <summary>
        /// Shows the current value upper-cased, or "NONE" when the boxed value is null.
        /// </summary>
        private static Action CreateKeybindButton(Transform parent, ConfigEntryBase entry)
        {
            GameObject btnGo = MakeRect("KeybindBtn", parent, new Color(0.2f, 0.25f, 0.35f, 1));
            LayoutElement le = btnGo.AddComponent<LayoutElement>();
            le.minWidth = 180; le.preferredWidth = 180; le.flexibleWidth = 0;

            Image img = btnGo.GetComponent<Image>();
            Text txt = MakeText("Txt", btnGo.transform, entry.BoxedValue?.ToString().ToUpper() ?? "NONE", 14, Color.white, FontStyle.Bold);
            Button btn = btnGo.AddComponent<Button>();

            // The listener receives the entry, the text, the image and updateUI when clicked;
            // capturing a new key is left to that component.
            RepairKeyBindListener listener = btnGo.AddComponent<RepairKeyBindListener>();

            // Restores the text from the entry together with the idle white text and base
            // background, so any colour change made while listening is undone whenever this runs.
            Action updateUI = () => {
                txt.text = entry.BoxedValue?.ToString().ToUpper() ?? "NONE";
                txt.color = Color.white;
                img.color = new Color(0.2f, 0.25f, 0.35f, 1);
            };

            btn.onClick.AddListener(() => {
                listener.StartListening(entry, txt, img, updateUI);
            });
            return updateUI;
        }

        /// <summary>
        /// Builds a 180-wide box holding a text field and an up/down stepper; with 3 spacing and a
        /// 24-wide stepper the field gets 153.
        /// </summary>
        private static Action CreateInputField(Transform parent, ConfigEntryBase entry)
        {
            GameObject container = MakeRect("InputContainer", parent, Color.clear);
            LayoutElement cle = container.AddComponent<LayoutElement>();
            cle.minWidth = 180; cle.preferredWidth = 180; cle.flexibleWidth = 0;
            HorizontalLayoutGroup hlg = container.AddComponent<HorizontalLayoutGroup>();
            hlg.childControlWidth = true; hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false; hlg.childForceExpandHeight = true;
            hlg.spacing = 3f;

            GameObject inputBg = MakeRect("InputBg", container.transform, new Color(0.12f, 0.12f, 0.14f, 1));
            Outline inputOutline = inputBg.AddComponent<Outline>();
            inputOutline.effectColor = new Color(0.25f, 0.25f, 0.25f, 0.8f);
            inputOutline.effectDistance = new Vector2(1, -1);
            inputBg.AddComponent<LayoutElement>().flexibleWidth = 1;

            // Invariant culture keeps the shown text in the same format the float parser below
            // accepts.
            string currentVal = Convert.ToString(entry.BoxedValue, System.Globalization.CultureInfo.InvariantCulture);
            Text txt = MakeText("Text", inputBg.transform, currentVal, 14, Color.white);
            txt.alignment = TextAnchor.MiddleCenter;

            InputField inputField = inputBg.AddComponent<InputField>();
            inputField.textComponent = txt;
            inputField.text = currentVal;

            // Runs when editing ends; values parse by setting type and are clamped to at least 0,
            // so "-5" stores 0.
            inputField.onEndEdit.AddListener((val) => {
                if (entry.SettingType == typeof(int))
                {
                    // A failed parse leaves the entry unchanged, and the final line then replaces
                    // the typed text with the stored value, so bad input reverts.
                    if (int.TryParse(val, out int i))
                        entry.BoxedValue = Mathf.Max(0, i);
                }
                else if (entry.SettingType == typeof(float))
                {
                    // Parses with the invariant culture, so "2.5" is read the same on every system
                    // locale, and a comma is no thousands separator, so "2,5" is rejected, not read
                    // as 25. The stepper writes its text back with the same culture.
                    if (float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f))
                        entry.BoxedValue = Mathf.Max(0, f);
                }
                // Rewrites the field from the entry in every case, showing clamped or rejected
                // input as what is really stored.
                inputField.text = Convert.ToString(entry.BoxedValue, System.Globalization.CultureInfo.InvariantCulture);
            });

            GameObject stepperCol = MakeRect("StepperCol", container.transform, Color.clear);
            LayoutElement sle = stepperCol.AddComponent<LayoutElement>();
            sle.minWidth = 24; sle.preferredWidth = 24; sle.flexibleWidth = 0;
            VerticalLayoutGroup vlg = stepperCol.AddComponent<VerticalLayoutGroup>();
            vlg.childControlWidth = true; vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true; vlg.childForceExpandHeight = true;
            vlg.spacing = 2f;

            // Each arrow button steps the entry through StepValue instead of going through the
            // field's end-edit handler.
            GameObject upBtn = MakeRect("UpBtn", stepperCol.transform, new Color(0.22f, 0.22f, 0.22f, 0.95f));
            Text upTxt = MakeText("UpTxt", upBtn.transform, "▲", 8, Color.white);
            upTxt.alignment = TextAnchor.MiddleCenter;
            upBtn.AddComponent<Button>().onClick.AddListener(() => StepValue(entry, inputField, 1f));

            GameObject downBtn = MakeRect("DownBtn", stepperCol.transform, new Color(0.22f, 0.22f, 0.22f, 0.95f));
            Text downTxt = MakeText("DownTxt", downBtn.transform, "▼", 8, Color.white);
            downTxt.alignment = TextAnchor.MiddleCenter;
            downBtn.AddComponent<Button>().onClick.AddListener(() => StepValue(entry, inputField, -1f));

            // Refresh action used by the reset button; it only rewrites the field's text from the
            // entry.
            return () => {
                inputField.text = Convert.ToString(entry.BoxedValue, System.Globalization.CultureInfo.InvariantCulture);
            };
        }

        /// <summary>
        /// Adds dir to the value, clamps at 0 and shows the result; the unboxing casts match the
        /// SettingType checks, since a boxed value unboxes only to its exact type.
        /// </summary>
        private static void StepValue(ConfigEntryBase entry, InputField inputField, float dir)
        {
            if (entry.SettingType == typeof(float))
            {
                float val = (float)entry.BoxedValue;
                float step = 1f;
                // Rounding to one decimal trims float drift from repeated steps; 2.5 stepped up
                // gives 3.5, and 0.4 stepped down gives -0.6, clamped to 0.
                float next = Mathf.Max(0f, (float)Math.Round(val + dir * step, 1));
                entry.BoxedValue = next;
                inputField.text = next.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (entry.SettingType == typeof(int))
            {
                int val = (int)entry.BoxedValue;
                // Integer steps move by exactly one; stepping down from 0 stays at 0.
                int next = Mathf.Max(0, val + (int)dir);
                entry.BoxedValue = next;
                inputField.text = next.ToString();
            }
        }

        /// <summary>
        /// Fixed 34-square button; its hover text shows the default value as formatted by string
        /// interpolation.
        /// </summary>
        private static void CreateResetButton(Transform parent, ConfigEntryBase entry, Action refreshAction)
        {
            GameObject resetBtnGo = MakeRect("ResetBtn", parent, new Color(0.18f, 0.45f, 0.85f, 1));
            LayoutElement rle = resetBtnGo.AddComponent<LayoutElement>();
            rle.minWidth = 34; rle.preferredWidth = 34; rle.minHeight = 34; rle.preferredHeight = 34; rle.flexibleWidth = 0;
            
            Text resetTxt = MakeText("ArrowTxt", resetBtnGo.transform, "↺", 16, Color.white, FontStyle.Bold);
            resetTxt.alignment = TextAnchor.MiddleCenter;

            RepairTooltipTrigger resetTrigger = resetBtnGo.AddComponent<RepairTooltipTrigger>();
            resetTrigger.Description = LocalizationHelper.T(
                $"Reset to default: {entry.DefaultValue}", 
                $"Сбросить на значение по умолчанию: {entry.DefaultValue}",
                $"Скинути на стандартне значення: {entry.DefaultValue}",
                $"Restablecer al valor predeterminado: {entry.DefaultValue}");

            Button resetBtn = resetBtnGo.AddComponent<Button>();
            resetBtn.onClick.AddListener(() => {
                // Writes the default through BoxedValue, then redraws the row if it has a refresh
                // action.
                entry.BoxedValue = entry.DefaultValue;
                refreshAction?.Invoke();
            });
        }

        /// <summary>
        /// Builds the shared hover panel once per window; it starts hidden and is shown and hidden
        /// by ShowTooltip and HideTooltip.
        /// </summary>
        private static void CreateTooltipUI(Transform parent)
        {
            _tooltipGO = MakeRect("TooltipPanel", parent, new Color(0.08f, 0.08f, 0.08f, 0.95f));
            _tooltipGO.SetActive(false);

            RectTransform tooltipRect = _tooltipGO.GetComponent<RectTransform>();
            // Top-left pivot means any position given to the panel places its top-left corner
            // there.
            tooltipRect.pivot = new Vector2(0f, 1f);

            // Tooltip Outline
            Outline tooltipOutline = _tooltipGO.AddComponent<Outline>();
            tooltipOutline.effectColor = new Color(0.4f, 0.4f, 0.4f, 0.9f);
            tooltipOutline.effectDistance = new Vector2(1, -1);

            VerticalLayoutGroup vlg = _tooltipGO.AddComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(12, 12, 10, 10);

            ContentSizeFitter fitter = _tooltipGO.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            // The LayoutElement's higher layout priority makes its 360 the fitted preferred width,
            // so long text wraps at that width while height grows with the text plus the 20
            // vertical padding.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            LayoutElement le = _tooltipGO.AddComponent<LayoutElement>();
            le.preferredWidth = 360;

            _tooltipText = MakeText("TooltipText", _tooltipGO.transform, "", 14, new Color(0.9f, 0.9f, 0.9f, 1f));
            _tooltipText.alignment = TextAnchor.MiddleLeft;
            _tooltipText.horizontalOverflow = HorizontalWrapMode.Wrap;

            // The follower component is attached to the panel itself, so it exists only while the
            // panel does.
            _tooltipGO.AddComponent<RepairTooltipFollower>();
        }

        public static void ShowTooltip(string text)
        {
            // Does nothing before the first OpenMenu, or after CloseMenu has destroyed the panel,
            // since Unity's null check treats destroyed objects as null.
            if (_tooltipGO == null || _tooltipText == null) return;
            _tooltipText.text = text;
            _tooltipGO.SetActive(true);
            // Moving the panel to the last child draws it over every other element under the
            // canvas.
            _tooltipGO.transform.SetAsLastSibling();
        }

        public static void HideTooltip()
        {
            if (_tooltipGO != null) _tooltipGO.SetActive(false);
        }

        // ==========================================
        // GUI Construction Helpers
        // ==========================================
        public static GameObject MakeRect(string name, Transform parent, Color color)
        {
            // Adding an Image also gives the object a RectTransform, which SetRect and the layout
            // groups rely on.
            GameObject go = new GameObject(name);
            go.layer = 5;
            // Passing false keeps local position and scale, so the new element is placed relative
            // to its parent instead of keeping world coordinates.
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>().color = color;
            return go;
        }

        /// <summary>
        /// The text stretches to fill its parent and is centred; callers change alignment
        /// afterwards where needed.
        /// </summary>
        public static Text MakeText(string name, Transform parent, string text, int size, Color color, FontStyle style = FontStyle.Normal)
        {
            GameObject go = new GameObject(name);
            go.layer = 5;
            go.transform.SetParent(parent, false);
            Text t = go.AddComponent<Text>();
            t.text = text;
            // Looks up the font again for every text created.
            t.font = GetValheimFont();
            t.fontSize = size;
            t.color = color;
            t.fontStyle = style;
            t.alignment = TextAnchor.MiddleCenter;
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero; rt.anchoredPosition = Vector2.zero;
            return t;
        }

        /// <summary>
        /// Sets anchors, size and position in one call; with equal anchors size is absolute, with
        /// spread anchors it is an offset from the anchored area.
        /// </summary>
        public static void SetRect(GameObject go, Vector2 min, Vector2 max, Vector2 size, Vector2 pos)
        {
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = min; rt.anchorMax = max;
            rt.sizeDelta = size; rt.anchoredPosition = pos;
        }

        /// <summary>
        /// Scans loaded Font objects for a name containing "Averia"; with unsorted search, which
        /// match is returned when several exist is not fixed.
        /// </summary>
        public static Font GetValheimFont()
        {
            Font[] fonts = UnityEngine.Object.FindObjectsByType<Font>(FindObjectsSortMode.None);
            foreach (Font f in fonts)
            {
                if (f != null && f.name.Contains("Averia"))
                {
                    return f;
                }
            }
            // Falls back to Unity's built-in Arial when no matching font is loaded.
            return Resources.GetBuiltinResource<Font>("Arial.ttf");
        }
    }
}
