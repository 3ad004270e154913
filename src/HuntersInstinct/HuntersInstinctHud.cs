/*
 * Draws the screen-space aura markers for instinct targets during the GUI repaint pass, after
 * drawing the localization focus bar. OnGUI reads _instinctTargets and each target's mark phase,
 * which the sampling and update code keeps current. It projects each target's center to the screen
 * and draws two procedural textures over it: a soft halo and a pulsing ring. Both textures are
 * built once. Aura colors come from config strings and are reparsed only when the string changes.
 */
using UnityEngine;

namespace HuntersInstinct
{
    public sealed partial class HuntersInstinctPlugin
    {
        /// <summary>
        /// White textures whose alpha carries the shape, so GUI.color alone sets their tint. They
        /// are created on first use and destroyed in OnDestroy.
        /// </summary>
        private Texture2D _auraTexture;
        private Texture2D _pulseTexture;
        /// <summary>
        /// The config string that was last parsed. Comparing against it keeps the color from being
        /// reparsed every frame.
        /// </summary>
        private string _cachedInstinctColor;
        private Color _parsedInstinctColor;
        /// <summary>
        /// Earliest time another tracking experience award is allowed. TrainTracking sets it five
        /// seconds after each award.
        /// </summary>
        private float _nextExperience;
        /// <summary>
        /// Player position at the last experience award. A new award needs the player at least 2 m
        /// away from it, which is the squared check against 4.
        /// </summary>
        private Vector3 _trainingOrigin;
        private const float MaximumPlayerTrackingRange = 100f;
        /// <summary>
        /// Compared with the configured minimum level in CanTrackPlayer when deciding whether other
        /// players can be detected.
        /// </summary>
        private float _trackingLevel;
        private string _cachedPlayerAuraColor;
        private Color _parsedPlayerAuraColor;
        private float _nextEligibilityCheck;

        private void OnGUI()
        {
            // OnGUI runs once per GUI event. Drawing only on Repaint issues each marker once per
            // frame, and nothing is drawn while a menu, inventory or console is open.
            if (!_modEnabled.Value || !_activePlayer || _activePlayer.IsDead() || Event.current.type != EventType.Repaint
                || UiBlocking()) return;

            // The focus bar must appear even with no targets, so it is drawn before the empty-list
            // return.
            DrawFocusBar();
            if (_instinctTargets.Count == 0) return;
            Camera camera = Camera.main;
            if (!camera) return;
            if (!_auraTexture) _auraTexture = MakeAuraTexture();
            if (!_pulseTexture) _pulseTexture = MakeAuraTexture(true);

            if (_cachedInstinctColor != _instinctColor.Value)
            {
                _cachedInstinctColor = _instinctColor.Value;
                // A string that does not parse falls back to an orange-red.
                if (!ColorUtility.TryParseHtmlString(_cachedInstinctColor, out _parsedInstinctColor))
                    _parsedInstinctColor = new Color(1f, 0.25f, 0.125f);
            }
            Color color = PlayerAuraColor();
            Color previousColor = GUI.color;
            Matrix4x4 previousMatrix = GUI.matrix;
            try
            {
                foreach (Character character in _instinctTargets)
                {
                    if (!character || character.IsDead()) continue;
                    bool isPlayer = character.IsPlayer();
                    // A player can lose eligibility between samples through range, PvP flag or
                    // level, so this is rechecked every frame rather than trusted from sampling.
                    if (isPlayer && !CanTrackPlayer(character)) continue;
                    float distance = Vector3.Distance(character.transform.position, _activePlayer.transform.position);
                    Color markColor = isPlayer ? color : _parsedInstinctColor;
                    // Players scale against the clamped player reach and creatures against the
                    // instinct reach, so the same distance can give different sizes.
                    float range = isPlayer ? PlayerTrackingReach : _instinctReach;
                    Vector3 screen = camera.WorldToScreenPoint(character.GetCenterPoint());
                    // Skips targets behind the camera (z <= 0) or whose projected center falls
                    // outside the screen.
                    if (screen.z <= 0f || screen.x < 0f || screen.x > Screen.width || screen.y < 0f ||
                        screen.y > Screen.height) continue;
                    float baseSize = 60f * HuntersInstinctRules.AuraDistanceScale(distance, range);
                    // Size follows screen height against a 1080-pixel reference. With a distance
                    // factor of 1: 60 × 1.8 = 108 px at 1080p, and 216 px on a 2160-pixel-tall
                    // screen.
                    float size = baseSize * AuraScale * Screen.height / 1080f;
                    // WorldToScreenPoint measures y from the bottom while GUI measures y from the
                    // top, so y is flipped.
                    Vector2 center = new Vector2(screen.x, Screen.height - screen.y);
                    // The indexer assumes every entry of _instinctTargets has a mark; sampling and
                    // pruning add and remove both together. The fade multiplies both alphas, so
                    // halo and ring fade in and out as one.
                    float fade = HuntersInstinctRules.SmoothFade(_instinctMarks[character].Phase);
                    // The halo peaks at alpha 0.7225 once the mark has fully faded in.
                    markColor.a = 0.7225f * fade;
                    GUI.color = markColor;
                    DrawCentered(_auraTexture, center, size, size);

                    // Progress is computed from time and the target's instance ID, so targets need
                    // not pulse in step.
                    float progress = HuntersInstinctVisuals.PulseProgress(
                        Time.time, character.GetInstanceID());
                    float pulseSize = size * HuntersInstinctVisuals.PulseScale(progress);
                    markColor.a = AuraOpacity * HuntersInstinctVisuals.PulseOpacity(progress) * fade;
                    GUI.color = markColor;
                    DrawCentered(_pulseTexture, center, pulseSize, pulseSize);
                }
            }
            finally
            {
                // Restoring GUI color and matrix in finally keeps later GUI drawing from
                // inheriting the last marker tint, even if a draw throws.
                GUI.color = previousColor;
                GUI.matrix = previousMatrix;
            }
        }

        private static void DrawCentered(Texture texture, Vector2 center, float width, float height) =>
            GUI.DrawTexture(new Rect(center.x - width / 2f, center.y - height / 2f, width, height), texture);

        /// <summary>
        /// Builds a 192×192 RGBA texture once. Each pixel's alpha comes from the halo or ring
        /// function, evaluated at the pixel's normalized offset from the center.
        /// </summary>
        private static Texture2D MakeAuraTexture(bool pulse = false)
        {
            const int size = 192;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = pulse ? "HuntersInstinct.InwardPulse" : "HuntersInstinct.SoftHalo",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                // Maps pixel centers to roughly -1..1. For example, x = 0 gives (0.5 − 96) / 96 ≈
                // −0.995, and x = 191 gives ≈ 0.995.
                float dx = (x + 0.5f - size / 2f) / (size / 2f);
                float dy = (y + 0.5f - size / 2f) / (size / 2f);
                float alpha = pulse
                    ? HuntersInstinctVisuals.PulseRingAlpha(dx, dy)
                    : HuntersInstinctVisuals.AuraAlpha(dx, dy);
                pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
            }
            texture.SetPixels(pixels);
            // Uploads the pixels without generating mipmaps and marks the texture non-readable,
            // which releases the CPU-side pixel copy.
            texture.Apply(false, true);
            return texture;
        }
    }
}
