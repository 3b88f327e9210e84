/*
 * Provides the UI helpers for a settings menu. It picks strings by the game's saved "language"
 * preference, shows hover tooltips through the menu's ShowTooltip and HideTooltip calls, and keeps
 * a tooltip panel following the mouse inside its parent rect. RepairKeyBindListener rebinds a key:
 * one static active instance listens at a time, and starting another cancels it. A captured key is
 * written to a BepInEx config entry, the config is saved, and then the callback runs. Both Update,
 * which polls Input, and OnGUI, which reads IMGUI events, can capture the key; ApplyKey clears
 * _isListening so the other path stops.
 */
using System;
using HarmonyLib;
using UnityEngine;
using BepInEx.Configuration;

namespace AutoBuildingRepair
{
    public static class LocalizationHelper
    {
        public static string GetLanguage()
        {
            // Falls back to "English" when no preference has been stored.
            return PlayerPrefs.GetString("language", "English");
        }

        public static bool IsRussian()
        {
            return GetLanguage().Equals("Russian", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsUkrainian()
        {
            return GetLanguage().Equals("Ukrainian", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSpanish()
        {
            return GetLanguage().Equals("Spanish", StringComparison.OrdinalIgnoreCase);
        }

        public static string T(string english, string russian, string ukrainian, string spanish)
        {
            // The preference is read on every call, and matching ignores case, so "russian" also
            // selects the Russian string; any other value returns the English one.
            string lang = GetLanguage();
            if (lang.Equals("Russian", StringComparison.OrdinalIgnoreCase)) return russian;
            if (lang.Equals("Ukrainian", StringComparison.OrdinalIgnoreCase)) return ukrainian;
            if (lang.Equals("Spanish", StringComparison.OrdinalIgnoreCase)) return spanish;
            return english; // Default fallback is English
        }
    }

    /// <summary>
    /// An empty Description shows nothing on enter, but exit still hides the tooltip.
    /// </summary>
    public class RepairTooltipTrigger : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        public string Description = "";

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!string.IsNullOrEmpty(Description))
            {
                AutoRepairSettingsMenu.ShowTooltip(Description);
            }
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            AutoRepairSettingsMenu.HideTooltip();
        }
    }

    /// <summary>
    /// The clamping treats the parent rect's origin as its centre and this panel's pivot as its
    /// top-left corner. For example, with a 1920-wide parent and a 360-wide panel, x is held
    /// between -960 and 600.
    /// </summary>
    public class RepairTooltipFollower : MonoBehaviour
    {
        private RectTransform _rt;
        private RectTransform _canvasRt;

        void Awake()
        {
            _rt = GetComponent<RectTransform>();
        }

        void Update()
        {
            // The parent rect is looked up every frame until one is found, so a panel parented
            // after Awake still works.
            if (_canvasRt == null && transform.parent != null)
            {
                _canvasRt = transform.parent.GetComponent<RectTransform>();
            }

            if (_canvasRt == null) return;

            Vector2 mousePos = Input.mousePosition;
            Vector2 localPoint;
            // A null camera is what Unity expects for a Screen Space Overlay canvas.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRt, mousePos, null, out localPoint))
            {
                // Slight offset so the cursor doesn't obscure the tooltip text
                float offsetX = 15f;
                float offsetY = -15f; 
                
                // Before layout has sized the panel its rect is zero, so a default size is used
                // for clamping.
                float w = _rt.rect.width > 0 ? _rt.rect.width : 360f; 
                float h = _rt.rect.height > 0 ? _rt.rect.height : 75f;

                float minX = -_canvasRt.rect.width / 2f;
                float maxX = _canvasRt.rect.width / 2f  - w;
                float clampedX = Mathf.Clamp(localPoint.x + offsetX, minX, maxX);

                float minY = -_canvasRt.rect.height / 2f + h;
                float maxY = _canvasRt.rect.height / 2f;
                float clampedY = Mathf.Clamp(localPoint.y + offsetY, minY, maxY);

                _rt.anchoredPosition = new Vector2(clampedX, clampedY);
            }
        }
    }

    public class RepairKeyBindListener : MonoBehaviour
    {
        /// <summary>
        /// Static, so only one binding button across the whole menu is ever listening.
        /// </summary>
        public static RepairKeyBindListener ActiveListener { get; private set; }

        private ConfigEntryBase _entry;
        private UnityEngine.UI.Text _text;
        private UnityEngine.UI.Image _btnImage;
        private Action _onFinished;
        private bool _isListening;
        private float _startTime;

        /// <summary>
        /// buttonText must not be null because it is written to at once, and entry must not be null
        /// because ApplyKey assigns to it.
        /// </summary>
        public void StartListening(ConfigEntryBase entry, UnityEngine.UI.Text buttonText, UnityEngine.UI.Image btnImage, Action onFinished)
        {
            if (ActiveListener != null && ActiveListener != this)
            {
                ActiveListener.CancelListening();
            }

            _entry = entry;
            _text = buttonText;
            _btnImage = btnImage;
            _onFinished = onFinished;
            _isListening = true;
            // Unscaled time keeps the grace period working while the game is paused with a
            // timeScale of 0.
            _startTime = Time.unscaledTime;
            ActiveListener = this;

            _text.text = LocalizationHelper.T("[ PRESS ANY KEY ]", "[ НАЖМИТЕ КЛАВИШУ ]", "[ НАТИСНІТЬ КЛАВІШУ ]", "[ PULSA UNA TECLA ]");
            _text.color = new Color(1f, 0.85f, 0.2f);
            if (_btnImage != null)
            {
                _btnImage.color = new Color(0.32f, 0.38f, 0.52f, 1f);
            }
        }

        public void CancelListening()
        {
            _isListening = false;
            if (ActiveListener == this)
            {
                ActiveListener = null;
            }
            if (_text != null && _entry != null)
            {
                // Restores the current binding as upper-case text, or "NONE" when the entry has no
                // value.
                _text.text = _entry.BoxedValue?.ToString().ToUpper() ?? "NONE";
                _text.color = Color.white;
            }
            if (_btnImage != null)
            {
                _btnImage.color = new Color(0.2f, 0.25f, 0.35f, 1f);
            }
        }

        void Update()
        {
            if (!_isListening) return;

            // Prevent immediate capture of the same toggle-open key (give it a short grace period)
            if (Time.unscaledTime - _startTime < 0.08f) return;

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelListening();
                return;
            }

            if (Input.anyKeyDown)
            {
                // The first pressed key in enum order wins. Other mouse buttons, such as Mouse1,
                // can still be bound.
                KeyCode[] vals = (KeyCode[])Enum.GetValues(typeof(KeyCode));
                for (int i = 0; i < vals.Length; i++)
                {
                    KeyCode key = vals[i];
                    if (key == KeyCode.None || key == KeyCode.Mouse0) continue; // Ignore left mouse clicks

                    if (Input.GetKeyDown(key))
                    {
                        ApplyKey(key);
                        break;
                    }
                }
            }
        }

        void OnGUI()
        {
            if (!_isListening) return;
            // The same grace as in Update, or a key pressed right after the click is taken here.
            if (Time.unscaledTime - _startTime < 0.08f) return;

            Event e = Event.current;
            if (e != null && e.isKey && e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Escape)
                {
                    CancelListening();
                    return;
                }
                // OnGUI can run several times a frame, but once ApplyKey clears _isListening,
                // later events return early.
                if (e.keyCode != KeyCode.None)
                {
                    ApplyKey(e.keyCode);
                }
            }
        }

        private void ApplyKey(KeyCode key)
        {
            _entry.BoxedValue = key;
            _isListening = false;
            if (ActiveListener == this)
            {
                ActiveListener = null;
            }
            if (_text != null)
            {
                _text.text = key.ToString().ToUpper();
                _text.color = Color.white;
            }
            if (_btnImage != null)
            {
                _btnImage.color = new Color(0.2f, 0.25f, 0.35f, 1f);
            }

            // Explicitly flush settings to disk
            try
            {
                // Errors from saving are swallowed so the button state and callback still
                // complete. A null ConfigInstance skips the save.
                AutoRepairSettingsMenu.ConfigInstance?.Save();
            }
            catch { }

            _onFinished?.Invoke();
        }

        /// <summary>
        /// Disabling the object, for example when the menu closes, cancels listening so the static
        /// ActiveListener is not left pointing at it and the button text is restored.
        /// </summary>
        void OnDisable()
        {
            if (_isListening)
            {
                CancelListening();
            }
        }
    }
}
