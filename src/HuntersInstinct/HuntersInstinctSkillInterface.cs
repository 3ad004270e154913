/*
 * Registers the custom Tracking skill definition and draws the localization progress UI: an IMGUI
 * bar and a TextMeshPro label on an overlay canvas created on first use. Both read _focusBarAlpha
 * and _focusBarProgress, and the label also follows the active player, the HUD and UI visibility.
 * The label prefers the game's Norsebold title font and outline material, searching at most once a
 * second until both are found, and otherwise uses the HUD hover-name font. Layout is redone only
 * on resolution change and text only on language change.
 */
using TMPro;
using UnityEngine;

namespace HuntersInstinct
{
    public sealed partial class HuntersInstinctPlugin
    {
        /// <summary>
        /// The skill type is cast from the integer id; the patches compare against the integer
        /// form.
        /// </summary>
        internal const Skills.SkillType TrackingSkill = (Skills.SkillType)TrackingSkillId;
        internal const int TrackingSkillId = 1978436211;
        private TMP_FontAsset _titleFont;
        private Material _titleMaterial;
        private TextMeshProUGUI _focusLabel;
        private float _nextFontSearch;
        private bool _verifiedTitleFont, _focusTextDirty = true;
        private GameObject _focusCanvas;
        private int _focusScreenHeight;

        private static bool IsTrackingName(string name) =>
            string.Equals(name, "Tracking", System.StringComparison.OrdinalIgnoreCase);

        private static void RegisterSkill(Skills skills)
        {
            // Awake and Load both call this, so an existing Tracking entry ends registration
            // instead of adding a duplicate.
            if (!skills || skills.m_skills.Exists(def => (int)def.m_skill == TrackingSkillId)) return;
            // The Sneak definition supplies a fallback icon, or Bows if Sneak is missing. It is
            // used only when the bundled tracking icon did not load.
            Skills.SkillDef template = skills.m_skills.Find(def => def.m_skill == Skills.SkillType.Sneak) ??
                                       skills.m_skills.Find(def => def.m_skill == Skills.SkillType.Bows);
            skills.m_skills.Add(new Skills.SkillDef
            {
                m_skill = TrackingSkill,
                m_icon = HuntersInstinctAssets.TrackingIcon ? HuntersInstinctAssets.TrackingIcon :
                         template?.m_icon,
                m_description = "$huntersinstinct_skill_description",
                m_increseStep = 1f
            });
        }

        private static bool UiBlocking() => InventoryGui.IsVisible() || Menu.IsVisible() || Console.IsVisible();

        /// <summary>
        /// Draws four layers at 1080p: a dark outline, an amber border, a dark track and the amber
        /// fill with a light top edge. The bar is 180×6 px, centered horizontally and 42 px below
        /// the screen middle. With edge = 2 px, the outer rectangle extends 4 px past the bar on
        /// every side.
        /// </summary>
        private void DrawFocusBar()
        {
            if (_focusBarAlpha <= 0f || UiBlocking()) return;
            float scale = Screen.height / 1080f;
            float width = 180f * scale, height = 6f * scale;
            float x = (Screen.width - width) / 2f, y = Screen.height / 2f + 42f * scale;
            Color previous = GUI.color;
            try
            {
                float edge = Mathf.Max(1f, 2f * scale);
                // Valheim-style heavy outline, dark interior, then the amber track.
                GUI.color = new Color(0.08f, 0.04f, 0.015f, _focusBarAlpha);
                GUI.DrawTexture(new Rect(x - edge * 2f, y - edge * 2f, width + edge * 4f, height + edge * 4f),
                    Texture2D.whiteTexture);
                GUI.color = new Color(0.72f, 0.47f, 0.19f, _focusBarAlpha);
                GUI.DrawTexture(new Rect(x - edge, y - edge, width + edge * 2f, height + edge * 2f),
                    Texture2D.whiteTexture);
                GUI.color = new Color(0.14f, 0.08f, 0.035f, _focusBarAlpha);
                GUI.DrawTexture(new Rect(x, y, width, height), Texture2D.whiteTexture);
                // Fill width is proportional to progress. At 0.5 it is 90 px at 1080p.
                float fill = width * _focusBarProgress;
                GUI.color = new Color(0.9f, 0.59f, 0.22f, _focusBarAlpha);
                GUI.DrawTexture(new Rect(x, y, fill, height), Texture2D.whiteTexture);
                GUI.color = new Color(1f, 0.79f, 0.41f, _focusBarAlpha);
                // Highlight strip along the top of the fill, at least 1 px tall on any screen.
                GUI.DrawTexture(new Rect(x, y, fill, Mathf.Max(1f, scale)), Texture2D.whiteTexture);
            }
            finally { GUI.color = previous; }
        }

        private void FindTitleFont()
        {
            // && binds tighter than ||. The search is skipped when font and material are verified,
            // or when less than a second has passed since the last search.
            if (_verifiedTitleFont && _titleFont && _titleMaterial || Time.unscaledTime < _nextFontSearch) return;
            _nextFontSearch = Time.unscaledTime + 1f;
            // Same theme as Valheim's own window titles and hover names: the
            // game's Norsebold face with its outline. Prefer the instance the
            // live inventory header uses; fall back to any loaded Norsebold.
            Transform inventoryTitle = InventoryGui.instance
                ? InventoryGui.instance.transform.Find("root/Texts/Texts_frame/topic")
                : null;
            var liveTopic = inventoryTitle ? inventoryTitle.GetComponent<TextMeshProUGUI>() : null;
            // The live inventory title supplies the exact font and material the game uses for
            // window titles.
            if (liveTopic && liveTopic.font && liveTopic.font.name == "Valheim-Norsebold")
            {
                _titleFont = liveTopic.font;
                _titleMaterial = liveTopic.fontSharedMaterial;
            }
            else
            {
                // Scans all loaded assets, which is costly; the one-second throttle above limits
                // how often this runs.
                foreach (var font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                    if (font.name == "Valheim-Norsebold")
                    {
                        _titleFont = font;
                        break;
                    }
                foreach (var material in Resources.FindObjectsOfTypeAll<Material>())
                    if (material.name == "Valheim-Norsebold - Outline")
                    {
                        _titleMaterial = material;
                        break;
                    }
            }
            // Only a found font and material mark the search as finished. Otherwise it repeats
            // every second while the label is shown.
            if (_titleFont && _titleMaterial)
            {
                _verifiedTitleFont = true;
            }
        }

        private void InvalidateFocusText() => _focusTextDirty = true;

        private void UpdateFocusLabel()
        {
            // The label shows only while the bar is visible, the player is alive, the mod is
            // enabled, the HUD exists and no menu blocks. Otherwise the canvas is hidden.
            bool show = _focusBarAlpha > 0f && _activePlayer && !_activePlayer.IsDead() && _modEnabled.Value
                        && Hud.instance && !UiBlocking();
            if (!show)
            {
                if (_focusCanvas) _focusCanvas.SetActive(false);
                return;
            }
            FindTitleFont();
            TextMeshProUGUI source = Hud.instance.m_hoverName;
            // Without the hover-name text and its font there is no fallback font, so the label is
            // left as it is for this frame.
            if (!source || !source.font) return;
            if (!_focusCanvas)
            {
                _focusCanvas = new GameObject("HuntersInstinct.FocusLabel",
                    typeof(RectTransform), typeof(Canvas));
                _focusCanvas.transform.SetParent(transform, false);
                var canvas = _focusCanvas.GetComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // Sort order 100 places this overlay above canvases with a lower sort order.
                canvas.sortingOrder = 100;
                var labelObject = new GameObject("Label",
                    typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
                labelObject.transform.SetParent(_focusCanvas.transform, false);
                _focusLabel = labelObject.GetComponent<TextMeshProUGUI>();
                _focusLabel.raycastTarget = false;
                _focusLabel.alignment = TextAlignmentOptions.Center;
                _focusLabel.enableAutoSizing = false;
            }
            _focusCanvas.SetActive(true);
            // Title font with its outline material when found; a title font without a material
            // falls back to its own material. Otherwise the hover-name font and material are used.
            TMP_FontAsset font = _titleFont ? _titleFont : source.font;
            Material material = _titleFont
                ? (_titleMaterial ? _titleMaterial : _titleFont.material)
                : source.fontSharedMaterial;
            if (_focusLabel.font != font) _focusLabel.font = font;
            if (_focusLabel.fontSharedMaterial != material) _focusLabel.fontSharedMaterial = material;
            // Layout is recomputed only when the resolution changes.
            if (_focusScreenHeight != Screen.height)
            {
                _focusScreenHeight = Screen.height;
                // At 1080p the font is 20 and the label is 280×26 px, 69 px below center. At 1440
                // px height the scale is 1.333, giving font size 26.7.
                float scale = Screen.height / 1080f;
                _focusLabel.fontSize = 20f * scale;
                _focusLabel.fontStyle = FontStyles.Normal;
                var rect = _focusLabel.rectTransform;
                rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = new Vector2(0f, -69f * scale);
                rect.sizeDelta = new Vector2(280f * scale, 26f * scale);
            }
            // The text is localized on first show and again only after a language change marks it
            // dirty.
            if (_focusTextDirty)
            {
                _focusTextDirty = false;
                _focusLabel.text = Localization.instance.Localize("$huntersinstinct_locating");
            }
            // Label alpha follows the bar's alpha, so both fade together.
            _focusLabel.color = new Color(1f, 0.72f, 0.35f, _focusBarAlpha);
        }
    }
}
