/*
 * Plugin entry point. It binds the synchronized configuration, patches Skills, and produces ground
 * footprint trails for trackable creatures. SampleTrails keeps a Trail per eligible AnimalAI
 * creature and calls EmitMark at fixed spacing along its movement. EmitMark places a pooled mesh
 * object on the ground below each point, and FadeTrails updates every mark's alpha and recycles
 * marks that have expired. Trail resources (material, four footprint meshes, property block) are
 * created lazily by EnsureTrailResources and retried every 5 s after a failure. A file watcher
 * stamps each config file change, and a coroutine reloads the file once writes have been quiet for
 * 0.75 s.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using I18n = LocalizationManager.Localizer;

namespace HuntersInstinct
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public sealed partial class HuntersInstinctPlugin : BaseUnityPlugin
    {
        internal const string ModName = "Hunter's Instinct";
        internal const string ModId = "HuntersInstinct";
        internal const string ModVersion = "1.0.2";
        internal const string Author = "caldebex";
        internal const string ModGUID = Author + "." + ModId;

        /// <summary>
        /// The mark color string last parsed. FadeTrails reparses only when the config value
        /// differs.
        /// </summary>
        private string _cachedMarkColor;
        private Color _parsedMarkColor;
        /// <summary>
        /// Earliest time EnsureTrailResources may try again after a failure.
        /// </summary>
        private float _nextTrailResourceAttempt;
        /// <summary>
        /// Set after the first failure warning so retries do not log repeatedly. Cleared on
        /// success.
        /// </summary>
        private bool _trailResourceWarning;
        private Material _trailMaterial;
        /// <summary>
        /// One property block shared by all marks. Each mark's color is set on it just before
        /// SetPropertyBlock, so the shared material is never modified per mark.
        /// </summary>
        private MaterialPropertyBlock _trailProperties;
        private ConfigEntry<string> _footprintStyle;
        private ConfigEntry<bool> _modEnabled;
        private ConfigEntry<bool> _trackTamed;
        private ConfigEntry<bool> _tamedExperience;
        private ConfigEntry<bool> _trailsEnabled;
        private ConfigEntry<bool> _instinctEnabled;
        private ConfigEntry<KeyCode> _activationKey;
        private ConfigEntry<string> _excludedPrefabs;
        private ConfigEntry<string> _markColor;
        private ConfigEntry<string> _instinctColor;
        private ConfigEntry<float> _crouchingMultiplier;
        private ConfigEntry<float> _walkingMultiplier;
        private ConfigEntry<float> _runningMultiplier;
        private ConfigEntry<float> _featherFallMultiplier;
        private Harmony _harmony;
        private Player _activePlayer;
        private float _nextSample;
        private float _trackReach;
        private float _instinctReach;
        private float _trailLifetime;
        private float _trackingDuration;
        private float _staminaPerSecond;
        private int _groundMask;
        private bool _trackingActive;
        private float _focusDuration;
        private float _auraLifetime;
        private ConfigEntry<float> _focusStart;
        private ConfigEntry<float> _focusEnd;
        private float _focusBarAlpha;
        private float _focusBarProgress;
        private ConfigEntry<float> _auraLifeStart;
        private ConfigEntry<float> _auraLifeEnd;
        private ConfigEntry<float> _trailLifeStart;
        private ConfigEntry<float> _trailLifeEnd;
        private ConfigEntry<float> _trackingStart;
        private ConfigEntry<float> _trackingEnd;
        private ConfigEntry<float> _trackRangeStart;
        private ConfigEntry<float> _trackRangeEnd;
        private ConfigEntry<float> _instinctRangeStart;
        private ConfigEntry<float> _instinctRangeEnd;
        private ConfigEntry<float> _experience;
        private ConfigEntry<float> _staminaStart;
        private ConfigEntry<float> _staminaEnd;
        private ConfigEntry<int> _maxGlows;
        private ConfigEntry<bool> _playerTrackingEnabled;
        private ConfigEntry<bool> _onlyPvpPlayers;
        private ConfigEntry<int> _playerMinimumLevel;
        private ConfigEntry<float> _playerDetectionRange;
        private ConfigEntry<string> _playerAuraColor;
        private const float TargetScanInterval = 0.2f;

        /// <summary>
        /// Hard cap on live footprints. When it is reached, the oldest marks are recycled first.
        /// </summary>
        private const int MaximumGroundMarks = 1200;
        /// <summary>
        /// FadeInSeconds also serves as the poll interval of the config reload coroutine.
        /// </summary>
        private const float FootprintOpacity = 0.7f, FootprintScale = 1f, FootprintSpacing = 0.75f, AuraOpacity = 0.85f, AuraScale = 1.8f, FadeInSeconds = 0.25f, FadeOutSeconds = 0.35f;

        /// <summary>
        /// A pooled footprint. Source can be destroyed while the mark lives, so the prefab name and
        /// tamed state are captured when the mark is emitted.
        /// </summary>
        private sealed class GroundMark
        {
            public GameObject Object;
            public MeshRenderer Renderer;
            public MeshFilter Filter;
            public float Born, Lifetime;
            public bool WasTamed, Studied;
            public Character Source;
            public string Prefab;
        }

        private static readonly int ColorId = Shader.PropertyToID("_Color");
        /// <summary>
        /// Marks are only ever appended, so the list stays in emission order and index 0 is always
        /// the oldest, which RecycleOldest relies on.
        /// </summary>
        private readonly List<GroundMark> _marks = new List<GroundMark>();
        /// <summary>
        /// Inactive marks ready for reuse, so emitting does not create a new GameObject each time.
        /// </summary>
        private readonly Stack<GroundMark> _markPool = new Stack<GroundMark>();
        /// <summary>
        /// One mesh per footprint shape index 0..3, indexed by FootprintStyle.Shape.
        /// </summary>
        private readonly Mesh[] _footprintMeshes = new Mesh[4];
        /// <summary>
        /// Per-creature trail state. Entries are removed when a creature becomes ineligible, stops
        /// tracking, or goes unseen for more than 0.5 s.
        /// </summary>
        private readonly Dictionary<Character, Trail> _trails = new Dictionary<Character, Trail>();
        private readonly List<Character> _staleTrails = new List<Character>();
        private readonly HuntersInstinctFocus _focus = new HuntersInstinctFocus();
        private readonly HuntersInstinctActivation _activation = new HuntersInstinctActivation();
        private readonly List<Character> _characterSnapshot = new List<Character>();
        private readonly List<Character> _instinctTargets = new List<Character>();
        private readonly Dictionary<Character, HuntersInstinctMark> _instinctMarks = new Dictionary<Character, HuntersInstinctMark>();
        private readonly List<Character> _instinctCandidates = new List<Character>();
        private readonly HashSet<Character> _selectedInstinctTargets = new HashSet<Character>();
        private readonly Dictionary<Character, float> _lastDetection = new Dictionary<Character, float>();
        private readonly List<Character> _oldDetections = new List<Character>();
        private readonly HuntersInstinctExclusions _exclusions = new HuntersInstinctExclusions();

        /// <summary>
        /// Previous is the last sampled position, Seen the last sample time, and Distance the
        /// leftover path length since the last print. Left alternates the sideways offset between
        /// prints.
        /// </summary>
        private sealed class Trail
        {
            public Vector3 Previous;
            public float Seen, Distance;
            public bool Active, Left;
            public HuntersInstinctRules.FootprintStyle Style;
            public readonly HuntersInstinctTracking Tracking = new HuntersInstinctTracking();
        }

        private class ConfigurationManagerAttributes
        {
            /// <summary>
            /// Hides the entry it is attached to from configuration manager UIs.
            /// </summary>
            public bool? Browsable = false;
        }

        private static ServerSync.ConfigSync ConfigSync;
        private static ConfigEntry<bool> _serverConfigLocked;

        private FileSystemWatcher _configWatcher;

        /// <summary>
        /// Timestamp of the latest config file event, in Stopwatch ticks.
        /// </summary>
        private long _lastCfgWrite;
        /// <summary>
        /// True while a reload coroutine is pending, so a burst of file events starts only one.
        /// </summary>
        private bool _reloadScheduled;
        /// <summary>
        /// Cleared before the watcher is disposed so late events and the pending reload stop
        /// acting.
        /// </summary>
        private bool _watcherReady;

        /// <summary>
        /// Drops marks whose creature is no longer trackable, for example after the exclusion list
        /// or the tamed setting changes. The loop runs in reverse so RemoveAt does not skip
        /// entries.
        /// </summary>
        private void RefreshMarkEligibility()
        {
            for (int i = _marks.Count - 1; i >= 0; i--)
            {
                if (!CanTrackMark(_marks[i]))
                {
                    Recycle(_marks[i]);
                    _marks.RemoveAt(i);
                }
            }
        }

        private void EmitMark(Vector3 position, Vector3 direction, float now, Character source, HuntersInstinctRules.FootprintStyle style)
        {
            // The ray starts 35 cm above the point and travels 85 cm, so ground from 0.35 m above
            // to 0.5 m below is found. Surfaces with normal.y < 0.4, steeper than about 66°, are
            // rejected, and so are hits on a character's own colliders.
            if (!Physics.Raycast(position + Vector3.up * 0.35f, Vector3.down, out RaycastHit hit, 0.85f, _groundMask, QueryTriggerInteraction.Ignore)
                || hit.normal.y < 0.4f || hit.collider.GetComponentInParent<Character>())
                return;

            while (_marks.Count >= MaximumGroundMarks) RecycleOldest();

            GroundMark mark;
            // Reuses a pooled mark when available. New ones are parented under the plugin's object
            // and share the trail material, with shadows off.
            if (_markPool.Count > 0) mark = _markPool.Pop();
            else
            {
                var obj = new GameObject("HuntersInstinct.GroundMark");
                obj.transform.SetParent(transform, false);
                var filter = obj.AddComponent<MeshFilter>();
                var renderer = obj.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = _trailMaterial;
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                mark = new GroundMark { Object = obj, Renderer = renderer, Filter = filter };
            }

            mark.Born = now;
            mark.Lifetime = _trailLifetime;
            mark.Source = source;
            // The prefab name and tamed state are captured now, because eligibility checks still
            // need them after the source is destroyed.
            mark.Prefab = HuntersInstinctExclusions.PrefabName(source.gameObject.name);
            mark.WasTamed = source.IsTamed();
            mark.Studied = false;
            // The mesh comes from the trail style's shape index, which must be 0..3 to index
            // _footprintMeshes.
            mark.Filter.sharedMesh = _footprintMeshes[style.Shape];
            // Lifts the footprint 1.8 cm along the surface normal so it sits just above the ground
            // it lies on.
            mark.Object.transform.position = hit.point + hit.normal * 0.018f;
            // Forward is the movement direction flattened onto the surface and up is the surface
            // normal, so prints follow slopes.
            mark.Object.transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(direction, hit.normal), hit.normal);
            mark.Object.transform.localScale = Vector3.one * style.Size * FootprintScale;
            mark.Object.SetActive(true);
            _marks.Add(mark);
        }

        /// <summary>
        /// Runs over all live marks: expired marks go back to the pool, the rest get their current
        /// alpha. The color string is reparsed only when the config value changes.
        /// </summary>
        private void FadeTrails(float now)
        {
            if (_cachedMarkColor != _markColor.Value)
            {
                _cachedMarkColor = _markColor.Value;
                if (!ColorUtility.TryParseHtmlString(_cachedMarkColor, out _parsedMarkColor))
                    _parsedMarkColor = new Color(1f, 0.125f, 0.125f);
            }
            Color color = _parsedMarkColor;
            for (int i = _marks.Count - 1; i >= 0; i--)
            {
                GroundMark mark = _marks[i];
                // Zero or lower opacity means the mark's lifetime has run out. Turning footprints
                // off recycles every mark on the next pass.
                if (HuntersInstinctRules.Opacity(now - mark.Born, mark.Lifetime, FootprintOpacity) <= 0f
                    || !_trailsEnabled.Value)
                {
                    Recycle(mark);
                    _marks.RemoveAt(i);
                }
                else
                {
                    float age = now - mark.Born;
                    // The alpha comes from the mark's age, lifetime, peak opacity 0.7 and a 0.25 s
                    // fade-in.
                    color.a = HuntersInstinctRules.FootprintOpacity(age, mark.Lifetime, FootprintOpacity,
                        FadeInSeconds);
                    _trailProperties.SetColor(ColorId, color);
                    mark.Renderer.SetPropertyBlock(_trailProperties);
                }
            }
            while (_marks.Count > MaximumGroundMarks) RecycleOldest();
        }

        /// <summary>
        /// Drops references to the creature and prefab name so pooled marks do not keep destroyed
        /// characters alive.
        /// </summary>
        private void Recycle(GroundMark mark)
        {
            mark.Object.SetActive(false);
            mark.Source = null;
            mark.Prefab = null;
            _markPool.Push(mark);
        }

        /// <summary>
        /// Removing index 0 shifts the whole list, which is acceptable with the cap at 1200.
        /// </summary>
        private void RecycleOldest()
        {
            Recycle(_marks[0]);
            _marks.RemoveAt(0);
        }

        /// <summary>
        /// Builds a flat footprint in the XZ plane from filled ellipses. Each ellipse is a triangle
        /// fan of 13 vertices (center plus 12 rim points) and 12 triangles, with x, z as its
        /// center, rx, rz as its radii and angle as a Y rotation in degrees.
        /// </summary>
        private static Mesh MakeFootprintMesh(int shape)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            void Mark(float x, float z, float rx, float rz, float angle)
            {
                const int segments = 12;
                int start = vertices.Count;
                Quaternion rot = Quaternion.Euler(0f, angle, 0f);
                vertices.Add(new Vector3(x, 0f, z));
                for (int i = 0; i < segments; i++)
                {
                    // Rim points are spaced 30° apart (2π / 12).
                    float theta = i * Mathf.PI * 2f / segments;
                    vertices.Add(new Vector3(x, 0f, z) +
                                 rot * new Vector3(Mathf.Cos(theta) * rx, 0f, Mathf.Sin(theta) * rz));
                }
                for (int i = 0; i < segments; i++)
                {
                    triangles.Add(start);
                    // The modulo wraps the last triangle back to the first rim vertex, closing the
                    // fan.
                    triangles.Add(start + 1 + (i + 1) % segments);
                    triangles.Add(start + 1 + i);
                }
            }
            // Shape 0 is two mirrored ovals tilted ±8°. Shape 1 is a large pad with four toes.
            // Shape 2 is a long pad with two small forward marks. Any other index gives four thin
            // ovals, the outer two angled ±35°.
            if (shape == 0)
            {
                Mark(-0.15f, 0f, 0.12f, 0.36f, -8f);
                Mark(0.15f, 0f, 0.12f, 0.36f, 8f);
            }
            else if (shape == 1)
            {
                Mark(0f, -0.12f, 0.26f, 0.23f, 0f);
                // Toe x positions are (i − 1.5) × 0.17: −0.255, −0.085, 0.085 and 0.255. The
                // middle two sit farther forward, at 0.30 instead of 0.22.
                for (int i = 0; i < 4; i++) Mark((i - 1.5f) * 0.17f, (i == 1 || i == 2) ? 0.30f : 0.22f, 0.085f, 0.12f, 0f);
            }
            else if (shape == 2)
            {
                Mark(0f, -0.08f, 0.16f, 0.38f, 0f);
                Mark(-0.09f, 0.30f, 0.065f, 0.11f, 0f);
                Mark(0.09f, 0.30f, 0.065f, 0.11f, 0f);
            }
            else
            {
                Mark(0f, -0.12f, 0.07f, 0.25f, 0f);
                Mark(-0.14f, 0.10f, 0.055f, 0.28f, -35f);
                Mark(0f, 0.17f, 0.055f, 0.30f, 0f);
                Mark(0.14f, 0.10f, 0.055f, 0.28f, 35f);
            }

            var mesh = new Mesh { name = "HuntersInstinct.Shape" + shape };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            var colors = new Color[vertices.Count];
            // White vertex colors leave the tint entirely to the material's _Color from the
            // property block.
            for (int i = 0; i < colors.Length; i++) colors[i] = Color.white;
            mesh.colors = colors;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Does nothing once the material exists. After a failure it tries again at most every 5 s,
        /// and only when called.
        /// </summary>
        private void EnsureTrailResources(float now)
        {
            if (_trailMaterial || now < _nextTrailResourceAttempt) return;
            _nextTrailResourceAttempt = now + 5f;
            try
            {
                var shader = Shader.Find("Sprites/Default");
                // Failures are thrown so that every failing step reaches the single cleanup and
                // warning path below.
                if (!shader || !shader.isSupported)
                    throw new InvalidOperationException("Sprites/Default is unavailable or unsupported.");
                _trailMaterial = new Material(shader)
                {
                    name = "HuntersInstinct.RedFootprints",
                    renderQueue = (int)RenderQueue.Transparent
                };
                // FadeTrails tints marks through _Color, so a shader without it cannot be used.
                if (!_trailMaterial.HasProperty(ColorId))
                    throw new InvalidOperationException("Footprint shader has no _Color property.");
                _trailMaterial.mainTexture = Texture2D.whiteTexture;
                for (int i = 0; i < _footprintMeshes.Length; i++)
                    _footprintMeshes[i] = MakeFootprintMesh(i);
                _trailProperties = new MaterialPropertyBlock();
                _trailResourceWarning = false;
            }
            catch (Exception error)
            {
                // Destroys anything created before the failure, so the next attempt starts from
                // nothing.
                DisposeTrailResources();
                if (!_trailResourceWarning)
                    Logger.LogWarning("Footprints unavailable; other tracking features remain active. Retrying during tracking: " +
                                      error.Message);
                _trailResourceWarning = true;
            }
        }

        /// <summary>
        /// Destroys pooled objects only; marks still in _marks are untouched. OnDestroy calls
        /// ClearSession first, which recycles every live mark into the pool so they are destroyed
        /// here.
        /// </summary>
        private void DisposeTrailResources()
        {
            foreach (GroundMark mark in _markPool) if (mark.Object) Destroy(mark.Object);
            _markPool.Clear();
            for (int i = 0; i < _footprintMeshes.Length; i++)
            {
                if (_footprintMeshes[i]) Destroy(_footprintMeshes[i]);
                _footprintMeshes[i] = null;
            }
            if (_trailMaterial) Destroy(_trailMaterial);
            _trailMaterial = null;
            _trailProperties = null;
        }

        /// <summary>
        /// Runs per sample over the given characters. It keeps or drops each creature's Trail,
        /// emits footprints along grounded movement, then removes trails not seen recently.
        /// </summary>
        private void SampleTrails(float now, List<Character> characters)
        {
            // Without footprints enabled or a material, all trails and marks are cleared on every
            // call.
            if (!_trailsEnabled.Value || !_trailMaterial)
            {
                ClearTrails();
                return;
            }

            foreach (Character c in characters)
            {
                if (!c)
                    continue;

                HuntersInstinctRules.Kind kind = Classify(c);
                if (kind == HuntersInstinctRules.Kind.Ignore)
                {
                    _trails.Remove(c);
                    continue;
                }

                Vector3 pos = c.transform.position;
                BaseAI ai = c.GetBaseAI();
                // Only AnimalAI creatures leave footprints. Other characters lose any trail they
                // had.
                if (ai is not AnimalAI)
                {
                    _trails.Remove(c);
                    continue;
                }

                float distanceSquared = (pos - _activePlayer.transform.position).sqrMagnitude;
                // A creature counts as detected when it is passive within trail range, or
                // instinct-detectable within instinct range.
                bool inTrackingRange = kind == HuntersInstinctRules.Kind.Passive && distanceSquared <= _trackReach * _trackReach;
                bool inInstinctRange = _instinctEnabled.Value && HuntersInstinctRules.CanDetectWithInstinct(kind,
                    ai is AnimalAI) && distanceSquared <= _instinctReach * _instinctReach;
                bool detected = inTrackingRange || inInstinctRange;
                bool track = _trackingActive && detected;
                if (!_trails.TryGetValue(c, out Trail t))
                {
                    // New trails start only while tracking mode is active. Existing trails
                    // continue as long as their Tracking state allows.
                    if (!track)
                        continue;
                    t = new Trail
                    {
                        Previous = pos,
                        Seen = now,
                        Style = HuntersInstinctRules.GetFootprintStyle(
                            c.gameObject.name.Replace("(Clone)", "").Trim(), _footprintStyle.Value)
                    };
                    _trails.Add(c, t);
                }

                bool alerted = ai is AnimalAI && ai.IsAlerted();
                // A false result ends the trail for this creature.
                if (!t.Tracking.Update(now, _trackingDuration, track, alerted, detected))
                {
                    _trails.Remove(c);
                    continue;
                }

                t.Seen = now;
                Vector3 delta = pos - t.Previous;
                Vector3 planar = new Vector3(delta.x, 0f, delta.z);
                bool grounded = !c.IsSwimming() && !c.IsFlying();
                // Prints only while grounded now and at the last sample. Jumps of 6 m or more (36
                // = 6²) are ignored as teleports, and so is planar movement of 1 cm or less
                // (0.0001 = 0.01²).
                if (grounded && t.Active && delta.sqrMagnitude < 36f && planar.sqrMagnitude > 0.0001f)
                {
                    float length = planar.magnitude;
                    // The clamp keeps spacing within 0.25..3 m. The constant 0.75 passes through
                    // unchanged.
                    float spacing = Mathf.Clamp(FootprintSpacing, 0.25f, 3f);
                    // Leftover distance carries between samples. With Distance 0.5, spacing 0.75
                    // and length 1.2, prints fall at 0.25 and 1.0 along the segment, and Distance
                    // becomes (0.5 + 1.2) % 0.75 = 0.2.
                    for (float d = spacing - Mathf.Min(t.Distance, spacing); d <= length; d += spacing)
                    {
                        Vector3 direction = planar / length;
                        Vector3 printPos = Vector3.Lerp(t.Previous, pos, d / length);
                        float side = t.Left ? -0.1f : 0.1f;
                        // Side offset is 0.1 m at a style size of 0.3 and grows with size. Left
                        // and right alternate with each print.
                        printPos += Vector3.Cross(Vector3.up, direction) * side * (t.Style.Size / 0.3f) * FootprintScale;
                        EmitMark(printPos, direction, now, c, t.Style);
                        t.Left = !t.Left;
                    }
                    t.Distance = (t.Distance + length) % spacing;
                }
                else t.Distance = 0f;
                t.Previous = pos;
                t.Active = grounded;
            }

            // Trails not sampled for 0.5 s, or whose creature is destroyed, are removed after the
            // loop, because the dictionary cannot change while it is enumerated.
            _staleTrails.Clear();
            foreach (KeyValuePair<Character, Trail> kv in _trails)
                if (!kv.Key || now - kv.Value.Seen > 0.5f) _staleTrails.Add(kv.Key);
            foreach (Character c in _staleTrails) _trails.Remove(c);
        }

        /// <summary>
        /// Returns every live mark to the pool and forgets all trail state. Pooled objects
        /// themselves are kept.
        /// </summary>
        private void ClearTrails()
        {
            foreach (GroundMark mark in _marks) Recycle(mark);
            _marks.Clear();
            _trails.Clear();
        }

        /// <summary>
        /// Binds every setting through BindConfig, so each is registered with server sync. Entries
        /// passed false stay local per client, as the activation key, colors and footprint format
        /// do.
        /// </summary>
        private void Configure()
        {
            _modEnabled = BindConfig("01 - General", "01 - Enabled", true,
                "Enable tracking trails and tracking instinct.");
            _trackTamed = BindConfig("01 - General", "02 - Track Tamed Creatures", false,
                "Allow footprints and instinct marks for tamed creatures.");
            _activationKey = BindConfig("01 - General", "03 - Activation Key", KeyCode.LeftAlt,
                "Hold this key to activate tracking mode. Release to stop.", false);
            _tamedExperience = BindConfig("01 - General", "04 - Gain Experience From Tamed Creatures", false,
                "Allow tracking experience from tamed creatures. Requires Track Tamed Creatures.", true);
            _excludedPrefabs = BindConfig("01 - General", "05 - Excluded Prefabs", "",
                "Comma-separated exact prefab names excluded from tracking and tracking experience.");
            _crouchingMultiplier = Range("06 - Localization Movement", "01 - Crouching Time Multiplier", 1f,
                "Multiply localization time while crouching.", 0.1f, 10f);
            _walkingMultiplier = Range("06 - Localization Movement", "02 - Walking Time Multiplier", 2f,
                "Multiply localization time while walking or standing.", 0.1f, 10f);
            _runningMultiplier = Range("06 - Localization Movement", "03 - Running Time Multiplier", 4f,
                "Multiply localization time while running.", 0.1f, 10f);
            _featherFallMultiplier = Range("06 - Localization Movement", "04 - Feather Fall Time Multiplier", 4f,
                "Multiply localization time while descending with a fall-speed-limiting effect.", 0.1f, 10f);
            _trailsEnabled = BindConfig("02 - Footprints", "01 - Enabled", true,
                "Detect eligible AnimalAI creatures while tracking mode is active.");
            _markColor = BindConfig("02 - Footprints", "02 - Color", "#FF2020",
                "Footprint color in #RRGGBB format. Invalid values use red.", false);
            // AcceptableValueList limits the footprint format to these five names.
            _footprintStyle = BindConfig("02 - Footprints", "03 - Format", "Auto",
                new ConfigDescription("Footprint format. Auto uses the creature-specific shape.",
                    new AcceptableValueList<string>("Auto", "Hooves", "Paws", "Bird", "Claws")), false);
            _focusStart = Range("03 - Tracking Skill", "12 - Localization Time At Level 0", 2f,
                "Seconds to complete localization at level zero.", .1f, 30f);
            _focusEnd = Range("03 - Tracking Skill", "13 - Localization Time At Level 100", .5f,
                "Localization time at level 100.", .1f, 30f);
            _auraLifeStart = Range("03 - Tracking Skill", "14 - Instinct Mark Duration At Level 0", 5f,
                "Seconds an instinct mark remains at level zero.", .1f, 120f);
            _auraLifeEnd = Range("03 - Tracking Skill", "15 - Instinct Mark Duration At Level 100", 15f,
                "Instinct mark duration at level 100.", .1f, 120f);
            _trackingStart = Range("03 - Tracking Skill", "10 - Tracking Duration At Level 0", 15f,
                "Seconds a detected creature keeps generating footprints.", 1f, 120f);
            _trackingEnd = Range("03 - Tracking Skill", "11 - Tracking Duration At Level 100", 30f,
                "Tracking duration at level 100.", 1f, 120f);
            _trailLifeStart = Range("03 - Tracking Skill", "01 - Trail Duration At Level 0", 5f,
                "Ground mark lifetime at level zero.", .1f, 60f);
            _trailLifeEnd = Range("03 - Tracking Skill", "02 - Trail Duration At Level 100", 20f,
                "Ground mark lifetime at level 100.", .1f, 60f);
            // All range settings are capped at 100 m, the same limit used for player tracking.
            _trackRangeStart = Range("03 - Tracking Skill", "03 - Trail Range At Level 0", 20f,
                "Trail recording range at level zero.", 1f, MaximumPlayerTrackingRange);
            _trackRangeEnd = Range("03 - Tracking Skill", "04 - Trail Range At Level 100", MaximumPlayerTrackingRange,
                "Trail recording range at level 100.", 1f, MaximumPlayerTrackingRange);
            _instinctRangeStart = Range("03 - Tracking Skill", "05 - Instinct Range At Level 0", 20f,
                "Instinct detection distance at level zero.", 1f, MaximumPlayerTrackingRange);
            _instinctRangeEnd = Range("03 - Tracking Skill", "06 - Instinct Range At Level 100", MaximumPlayerTrackingRange,
                "Instinct detection distance at level 100.", 1f, MaximumPlayerTrackingRange);
            _experience = Range("03 - Tracking Skill", "07 - Experience Per Use", 1f,
                "Experience for following marks or detecting creatures. Zero disables experience.", 0f, 10f);
            _staminaStart = Range("03 - Tracking Skill", "08 - Stamina Per Second At Level 0", 5f,
                "Stamina consumed per second at level zero.", 0f, 30f);
            _staminaEnd = Range("03 - Tracking Skill", "09 - Stamina Per Second At Level 100", 1f,
                "Stamina consumed per second at level 100.", 0f, 30f);
            _instinctEnabled = BindConfig("04 - Tracking Instinct", "01 - Enabled", true,
                "Show a spectral aura on hostile creatures and passive AnimalAI creatures.");
            _instinctColor = BindConfig("04 - Tracking Instinct", "03 - Aura Color", "#FF4020",
                "Aura color in #RRGGBB format.", false);
            _maxGlows = BindConfig("05 - Performance", "01 - Maximum Auras", 64,
                new ConfigDescription("Maximum simultaneous creature and player auras, prioritizing nearby targets.",
                    new AcceptableValueRange<int>(1, 256)));
            _playerTrackingEnabled = BindConfig("07 - Player Tracking", "01 - Enabled", false,
                "Detect other loaded players after completing localization. Players never grant tracking experience.");
            _playerMinimumLevel = BindConfig("07 - Player Tracking", "02 - Minimum Tracking Level", 25,
                new ConfigDescription("Minimum Tracking skill level required to detect players.",
                    new AcceptableValueRange<int>(0, 100)));
            _playerDetectionRange = Range("07 - Player Tracking", "03 - Detection Range", MaximumPlayerTrackingRange,
                "Maximum player detection and display distance in meters. Only players loaded on this client can be detected. Hard limit: 100 meters.", 1f,
                MaximumPlayerTrackingRange);
            _playerAuraColor = BindConfig("07 - Player Tracking", "04 - Aura Color", "#FFD700",
                "Player aura color in #RRGGBB format. Invalid values use gold. This setting is local.", false);
            _onlyPvpPlayers = BindConfig("07 - Player Tracking", "05 - Only PvP Players", false,
                "Detect only players whose PvP setting is enabled.");
        }

        /// <summary>
        /// Float setting constrained to min..max and synced by default.
        /// </summary>
        private ConfigEntry<float> Range(string section, string key, float value, string description,
            float min, float max, bool synced = true) =>
            BindConfig(section, key, value, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)), synced);

        /// <summary>
        /// SetupServerSync must run before Configure because BindConfig throws without ConfigSync.
        /// Auto-save is off during binding, then a single Save writes the file.
        /// </summary>
        private void Awake()
        {
            HuntersInstinctAssets.Load(Logger);
            I18n.Load();
            bool previousSaveOnSet = Config.SaveOnConfigSet;
            Config.SaveOnConfigSet = false;
            try
            {
                SetupServerSync();
                Configure();
            }
            finally
            {
                Config.SaveOnConfigSet = previousSaveOnSet;
            }
            // Saving before the watcher exists keeps this write from triggering a reload.
            Config.Save();
            SetupConfigWatcher();
            Localization.OnLanguageChange += InvalidateFocusText;

            // Layers used by footprint raycasts and the camera line-of-sight check.
            _groundMask = LayerMask.GetMask("terrain", "Default", "static_solid", "piece");
            _harmony = new Harmony(ModGUID);
            // Patches are applied class by class only for the listed classes.
            _harmony.CreateClassProcessor(typeof(Skills_Awake_RegisterTracking)).Patch();
            _harmony.CreateClassProcessor(typeof(Skills_Load_RegisterTracking)).Patch();
            _harmony.CreateClassProcessor(typeof(Skills_IsSkillValid_AllowTracking)).Patch();
            _harmony.CreateClassProcessor(typeof(Skills_CheatRaiseSkill_Tracking)).Patch();
            _harmony.CreateClassProcessor(typeof(Skills_CheatResetSkill_Tracking)).Patch();
        }

        private void OnDestroy()
        {
            // Event handler, watcher and coroutines are shut down first, so no reload runs during
            // teardown.
            Localization.OnLanguageChange -= InvalidateFocusText;
            _watcherReady = false;
            _configWatcher?.Dispose();
            _configWatcher = null;
            StopAllCoroutines();
            _harmony?.UnpatchAll(ModGUID);
            // ClearSession runs before DisposeTrailResources so live marks are pooled and then
            // destroyed with the pool.
            ClearSession();
            DisposeTrailResources();
            HuntersInstinctAssets.Dispose();
            if (_auraTexture) Destroy(_auraTexture);
            if (_pulseTexture) Destroy(_pulseTexture);
            if (_focusCanvas) Destroy(_focusCanvas);
        }

        private void SetupServerSync()
        {
            // Both the current and the minimum required version are set to this plugin's own
            // version string.
            ConfigSync = new ServerSync.ConfigSync(Info.Metadata.GUID)
            {
                DisplayName = Info.Metadata.Name,
                CurrentVersion = Info.Metadata.Version.ToString(),
                MinimumRequiredVersion = Info.Metadata.Version.ToString()
            };

            // The lock entry is bound with Config.Bind directly and registered as the locking
            // entry instead of passing through BindConfig.
            _serverConfigLocked = Config.Bind("01 - General", "LockConfiguration", true,
                new ConfigDescription("If true, the server locks synchronized configs.", null,
                    new ConfigurationManagerAttributes { Browsable = false }));
            ConfigSync.AddLockingConfigEntry(_serverConfigLocked);
        }

        private ConfigEntry<T> BindConfig<T>(string group, string name,
            T value, ConfigDescription description, bool synchronizedSetting = true)
        {
            // The description is rebuilt with a tag saying whether the setting is synced, keeping
            // its value constraints and tags.
            var newDescription = new ConfigDescription(
                description.Description + (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
                description.AcceptableValues, description.Tags);

            ConfigEntry<T> configEntry = Config.Bind(group, name, value, newDescription);
            // Requires SetupServerSync to have run first; without it the entry is bound but this
            // throws.
            if (ConfigSync == null) throw new InvalidOperationException("ServerSync has not been initialized.");
            ServerSync.SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

            return configEntry;
        }

        private ConfigEntry<T> BindConfig<T>(
            string group, string name, T value, string description, bool synchronizedSetting = true) =>
            BindConfig(group, name, value, new ConfigDescription(description), synchronizedSetting);

        /// <summary>
        /// Watches only the plugin's own config file. SynchronizingObject makes the watcher raise
        /// its events through the BepInEx threading helper. Any setup failure disables automatic
        /// reload and logs a warning.
        /// </summary>
        private void SetupConfigWatcher()
        {
            try
            {
                _watcherReady = false;
                _configWatcher?.Dispose();
                _configWatcher = new FileSystemWatcher(Path.GetDirectoryName(Config.ConfigFilePath)!,
                    Path.GetFileName(Config.ConfigFilePath))
                {
                    IncludeSubdirectories = false,
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName,
                    SynchronizingObject = ThreadingHelper.SynchronizingObject
                };
                _configWatcher.Error += (_, args) =>
                    Logger.LogWarning("Config watcher failed: " + args.GetException().Message);
                _configWatcher.Changed += OnConfigFileChanged;
                _configWatcher.Created += OnConfigFileChanged;
                _configWatcher.Renamed += (_, args) => OnConfigFileChanged(_, args);
                // Ready is set before events are enabled, so the first event is not ignored.
                _watcherReady = true;
                _configWatcher.EnableRaisingEvents = true;
            }
            catch (Exception error)
            {
                _watcherReady = false;
                _configWatcher?.Dispose();
                _configWatcher = null;
                Logger.LogWarning("Automatic config reload unavailable: " + error.Message);
            }
        }

        /// <summary>
        /// Each event refreshes the quiet-period timestamp. Only the first event of a burst starts
        /// the reload coroutine.
        /// </summary>
        private void OnConfigFileChanged(object sender, FileSystemEventArgs args)
        {
            if (!_watcherReady) return;
            _lastCfgWrite = Stopwatch.GetTimestamp();
            if (_reloadScheduled) return;
            _reloadScheduled = true;
            StartCoroutine(ReloadConfigAfterQuietPeriod());
        }

        /// <summary>
        /// Waits until 0.75 s have passed since the last file event, polling every 0.25 s of real
        /// time. An IOException, such as a file still being written, allows up to three attempts,
        /// each after another quiet period. Other errors are logged once and end the reload.
        /// </summary>
        private IEnumerator ReloadConfigAfterQuietPeriod()
        {
            try
            {
                for (int attempt = 0; attempt < 3 && _watcherReady; attempt++)
                {
                    while (_watcherReady && (double)(Stopwatch.GetTimestamp() - _lastCfgWrite)
                        / Stopwatch.Frequency < 0.75)
                        yield return new WaitForSecondsRealtime(FadeInSeconds);
                    if (!_watcherReady) yield break;
                    bool saveOnSet = Config.SaveOnConfigSet;
                    bool retry = false;
                    try
                    {
                        // Auto-save is off during Reload so reloaded values are not written back
                        // and do not trigger the watcher again.
                        Config.SaveOnConfigSet = false;
                        Config.Reload();
                    }
                    catch (IOException error)
                    {
                        retry = true;
                        if (attempt == 2)
                            Logger.LogWarning("Config reload failed after three attempts: " + error.Message);
                    }
                    catch (Exception error)
                    {
                        Logger.LogWarning("Config reload failed: " + error.Message);
                    }
                    finally
                    {
                        Config.SaveOnConfigSet = saveOnSet;
                    }
                    if (!retry) yield break;
                    // Restarts the quiet period before the next attempt.
                    _lastCfgWrite = Stopwatch.GetTimestamp();
                }
            }
            finally
            {
                // The flag is cleared whenever the iterator finishes, including on yield break, so
                // a later file change can schedule a new reload.
                _reloadScheduled = false;
            }
        }
    }
}
