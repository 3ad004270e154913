/*
 * Builds a small game scene for driving the plug-in frame by frame and reading back what it draws.
 * The constructor points the config folder at the given path before it creates the plug-in. It
 * then adds ground, a camera, the HUD and four characters made by Spawn. Run advances fixed frames
 * and calls an optional callback before each one. Auras and FocusProgress read the last frame's
 * GUI draws, while FocusLabel and Footprints search the loaded objects. Dispose undoes the scene,
 * including two statics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace HuntersInstinct.Example
{
    /// <summary>
    /// The host's part: BepInEx loads the plug-in at start-up, then a small Valheim world on the stand-in engine
    /// (ground, main camera, HUD, the local player, a boar, a hostile greydwarf and a second player with PvP on)
    /// runs frame by frame.
    /// </summary>
    public sealed class HostWorld : IDisposable
    {
        public const float FrameSeconds = 1f / 60f;
        public const Skills.SkillType Tracking = (Skills.SkillType)1978436211;
        public readonly HuntersInstinctPlugin Plugin;
        public readonly Camera Camera;
        public readonly Player LocalPlayer, OtherPlayer;
        public readonly Character Boar, Greydwarf;

        public HostWorld(string configFolder)
        {
            // Must come before the plug-in is created: BaseUnityPlugin's constructor builds the
            // cfg path from Paths.ConfigPath, so a later assignment would not reach it.
            Paths.ConfigPath = configFolder;
            // As BepInEx's chainloader does: a manager object with the plug-in component.
            Plugin = new GameObject("BepInEx_Manager").AddComponent<HuntersInstinctPlugin>();
            new GameObject("Terrain", typeof(Collider)).layer = LayerMask.NameToLayer("terrain");
            Camera = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
            Camera.transform.position = new Vector3(0f, 1.8f, -2f);
            var hud = new GameObject("Hud", typeof(Hud)).GetComponent<Hud>();
            hud.m_hoverName = new GameObject("HoverName", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            hud.m_hoverName.font = new TMP_FontAsset { name = "Valheim-AveriaSerifLibre" };
            // This font is not stored, so code that needs it or its outline material must find it
            // among the loaded objects.
            new TMP_FontAsset { name = "Valheim-Norsebold" }.material = new Material(null) { name = "Valheim-Norsebold - Outline" };
            new GameObject("_GameMain", typeof(InventoryGui), typeof(Menu), typeof(Console));
            LocalPlayer = Spawn<Player>("Player", Vector3.zero, Character.Faction.Players, typeof(Skills));
            Player.m_localPlayer = LocalPlayer;
            // The boar is about 11.2 m from the local player at the origin: √(5² + 10²).
            Boar = Spawn<Character>("Boar(Clone)", new Vector3(-5f, 0f, 10f), Character.Faction.AnimalsVeg, typeof(AnimalAI));
            Greydwarf = Spawn<Character>("Greydwarf(Clone)", new Vector3(3f, 0f, 15f), Character.Faction.ForestMonsters, typeof(BaseAI));
            // This player is about 30.1 m away, √(2² + 30²), and is the only character given
            // m_pvp.
            OtherPlayer = Spawn<Player>("Player(Clone)", new Vector3(-2f, 0f, 30f), Character.Faction.Players);
            OtherPlayer.m_pvp = true;
        }

        /// <summary>
        /// The component array is ordered ZNetView, then the extras, then T, so a boar gets
        /// ZNetView, AnimalAI and Character. The faction is set only once the object exists.
        /// </summary>
        public static T Spawn<T>(string name, Vector3 position, Character.Faction faction, params Type[] components) where T : Character
        {
            var gameObject = new GameObject(name, components.Prepend(typeof(ZNetView)).Append(typeof(T)).ToArray());
            gameObject.transform.position = position;
            var character = gameObject.GetComponent<T>();
            character.m_faction = faction;
            return character;
        }

        public void Run(float seconds, Action everyFrame = null)
        {
            // Runs Math.Round(seconds / FrameSeconds) frames, so 2.5 s gives 150. Zero or negative
            // seconds run no frame.
            for (int frame = 0; frame < Math.Round(seconds / FrameSeconds); frame++)
            {
                // The callback runs before each frame, so whatever it moves is already in place
                // when that frame runs.
                everyFrame?.Invoke();
                Application.RunFrame(FrameSeconds);
            }
        }

        public void Hold(bool held) => Input.SetKey(KeyCode.LeftAlt, held);

        /// <summary>The aura halos drawn in the last frame, with the character each is centred on.</summary>
        public List<(Character Target, Rect Rect, Color Color)> Auras() => GUI.Drawn
            .Where(draw => draw.Texture.name == "HuntersInstinct.SoftHalo")
            .Select(draw => (Character.GetAllCharacters().OrderBy(c => CentreDistance(c, draw.Rect)).First(), draw.Rect, draw.Color))
            .ToList();

        /// <summary>The focus bar's fill against its track, or null when it is not drawn.</summary>
        public float? FocusProgress()
        {
            var bar = GUI.Drawn.Where(draw => draw.Texture == Texture2D.whiteTexture).ToList();
            // Returns the fourth white draw's width over the third's, e.g. 60 / 200 = 0.3. With
            // fewer than four draws it returns null.
            return bar.Count < 4 ? null : bar[3].Rect.width / bar[2].Rect.width;
        }

        public TextMeshProUGUI FocusLabel() => Resources.FindObjectsOfTypeAll<TextMeshProUGUI>()
            .FirstOrDefault(label => label.gameObject.name == "Label" && label.gameObject.activeInHierarchy);

        /// <summary>
        /// Uses activeSelf, so a mark counts as shown even while a parent is inactive.
        /// </summary>
        public List<MeshRenderer> Footprints() => Resources.FindObjectsOfTypeAll<MeshRenderer>()
            .Where(print => print.gameObject.name == "HuntersInstinct.GroundMark" && print.gameObject.activeSelf).ToList();

        public float TrackingLevel => LocalPlayer.GetSkills().GetSkillLevel(Tracking);

        private float CentreDistance(Character character, Rect rect)
        {
            Vector3 screen = Camera.WorldToScreenPoint(character.GetCenterPoint());
            // Anything at or behind the camera gets float.MaxValue, so a visible character always
            // wins. Screen y grows upward while GUI rects count downward, hence Screen.height -
            // screen.y: on a 1080 px screen, y 700 becomes 380, the centre of a rect at y 330 with
            // height 100.
            return screen.z <= 0f ? float.MaxValue
                : new Vector3(screen.x - rect.x - rect.width / 2f, Screen.height - screen.y - rect.y - rect.height / 2f, 0f).magnitude;
        }

        /// <summary>Ends the game: the plug-in and every object go, the keys are released.</summary>
        public void Dispose()
        {
            Hold(false);
            foreach (GameObject gameObject in Resources.FindObjectsOfTypeAll<GameObject>()) Object.Destroy(gameObject);
            // These statics outlive the destroyed objects, so the local player and the stamina
            // rate are reset here for the next world.
            Player.m_localPlayer = null;
            Game.m_staminaRate = 1f;
        }
    }
}
