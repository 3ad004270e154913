// Stand-in for Valheim's game code (assembly_valheim, global namespace): characters, players, AI, skills,
// HUD, menus, console and localization, plain enough for the mod to run. The host sets the public fields.
// Methods that Harmony patches are NoInlining, so that the patches take effect when the stand-in calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public static class Game
{
    public static float m_staminaRate = 1f;
}

public class ZNetView : MonoBehaviour
{
    /// <summary>
    /// Here any live component counts as valid, whereas Valheim's ZNetView.IsValid also needs a
    /// network object (ZDO) behind the view.
    /// </summary>
    public bool IsValid() => this;
}

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters }

    private static readonly List<Character> Characters = new List<Character>();
    public ZNetView m_nview;
    public Faction m_faction;
    public bool m_tamed, m_dead, m_swimming, m_flying, m_onGround = true;
    public Vector3 m_velocity;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        Characters.Add(this);
    }

    private void OnDestroy() => Characters.Remove(this);
    public static List<Character> GetAllCharacters() => Characters;
    public virtual bool IsPlayer() => false;
    public bool IsDead() => m_dead;
    public bool IsTamed() => m_tamed;
    public bool IsSwimming() => m_swimming;
    public bool IsFlying() => m_flying;
    public bool IsOnGround() => m_onGround && !m_swimming && !m_flying;
    public Vector3 GetVelocity() => m_velocity;
    /// <summary>
    /// This puts the centre one metre above the pivot, whereas the game takes the centre of the
    /// character's collider bounds.
    /// </summary>
    public Vector3 GetCenterPoint() => transform.position + Vector3.up;
    public BaseAI GetBaseAI() => GetComponent<BaseAI>();
}

public class Player : Character
{
    public static Player m_localPlayer;
    public float m_stamina = 100f;
    public bool m_crouching, m_running, m_attached, m_pvp;
    private readonly SEMan _seman = new SEMan();

    public override bool IsPlayer() => true;
    public Skills GetSkills() => GetComponent<Skills>();
    public float GetStamina() => m_stamina;
    public void UseStamina(float v) => m_stamina = Math.Max(0f, m_stamina - v * Game.m_staminaRate);
    public bool IsCrouching() => m_crouching;
    public bool IsRunning() => m_running && !m_crouching;
    public bool IsAttached() => m_attached;
    public bool IsPVPEnabled() => m_pvp;
    /// <summary>
    /// Only the inventory, the menu and the console block input here. The game's TakeInput also
    /// checks chat focus, text input, the store and more.
    /// </summary>
    public bool TakeInput() => !InventoryGui.IsVisible() && !Menu.IsVisible() && !Console.IsVisible();
    public SEMan GetSEMan() => _seman;
}

public class StatusEffect { }

public class SE_Stats : StatusEffect
{
    public float m_maxMaxFallSpeed;
}

public class SEMan
{
    private readonly List<StatusEffect> _statusEffects = new List<StatusEffect>();
    public List<StatusEffect> GetStatusEffects() => _statusEffects;
}

public class BaseAI : MonoBehaviour
{
    public bool m_alerted;
    public bool IsAlerted() => m_alerted;

    public static bool IsEnemy(Character a, Character b) =>
        a && b && a != b && a.m_faction != b.m_faction && !a.IsTamed() && !b.IsTamed();
}

public class AnimalAI : BaseAI { }

public class Skills : MonoBehaviour
{
    public enum SkillType { None = 0, Swords = 1, Bows = 8, Sneak = 101, Run = 102 }

    public class SkillDef
    {
        public SkillType m_skill;
        public Sprite m_icon;
        public string m_description;
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level, m_accumulator;
        public Skill(SkillDef info) => m_info = info;
    }

    public List<SkillDef> m_skills = new List<SkillDef>();
    public bool m_useSkillCap;
    public float m_totalSkillCap = 600f;
    private readonly Dictionary<SkillType, Skill> _skillData = new Dictionary<SkillType, Skill>();

    /// <summary>The game's own skill definitions, as its prefab carries them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        foreach (SkillType type in Enum.GetValues<SkillType>())
            if (type != SkillType.None && !m_skills.Exists(def => def.m_skill == type))
                m_skills.Add(new SkillDef { m_skill = type, m_description = "$skill_" + type.ToString().ToLowerInvariant() });
    }

    public Skill GetSkill(SkillType skillType)
    {
        if (!_skillData.TryGetValue(skillType, out Skill skill))
            _skillData.Add(skillType, skill = new Skill(m_skills.Find(def => def.m_skill == skillType)));
        return skill;
    }

    public float GetSkillLevel(SkillType skillType) => _skillData.TryGetValue(skillType, out Skill skill) ? skill.m_level : 0f;

    /// <summary>Experience accumulates; each level costs one more point than the last, up to 100.</summary>
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        Skill skill = GetSkill(skillType);
        skill.m_accumulator += skill.m_info.m_increseStep * factor;
        while (skill.m_level < 100f && skill.m_accumulator >= skill.m_level + 1f)
        {
            skill.m_accumulator -= skill.m_level + 1f;
            skill.m_level++;
        }
        if (m_useSkillCap) RebalanceSkills(skillType);
    }

    public void ResetSkill(SkillType skillType) => _skillData.Remove(skillType);

    /// <summary>With the skill cap on, the other skills give up what the total holds over the cap.</summary>
    public void RebalanceSkills(SkillType skillType)
    {
        float total = _skillData.Values.Sum(skill => skill.m_level), others = total - GetSkillLevel(skillType);
        if (total <= m_totalSkillCap || others <= 0f) return;
        float keep = Math.Max(0f, 1f - (total - m_totalSkillCap) / others);
        foreach (KeyValuePair<SkillType, Skill> entry in _skillData)
            if (entry.Key != skillType) entry.Value.m_level *= keep;
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(_skillData.Count);
        foreach (KeyValuePair<SkillType, Skill> entry in _skillData)
        {
            writer.Write((int)entry.Key);
            writer.Write(entry.Value.m_level);
            writer.Write(entry.Value.m_accumulator);
        }
    }

    /// <summary>Drops the skills that IsSkillValid does not know, as the game does.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(BinaryReader reader)
    {
        _skillData.Clear();
        for (int count = reader.ReadInt32(); count > 0; count--)
        {
            var type = (SkillType)reader.ReadInt32();
            float level = reader.ReadSingle(), accumulator = reader.ReadSingle();
            if (!IsSkillValid(type)) continue;
            Skill skill = GetSkill(type);
            (skill.m_level, skill.m_accumulator) = (level, accumulator);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsSkillValid(SkillType type) => Enum.IsDefined(type);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheatRaiseSkill(string name, float value, bool showMessage = true)
    {
        if (!TryFindSkill(name, out SkillType type)) return;
        Skill skill = GetSkill(type);
        skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
        if (m_useSkillCap) RebalanceSkills(type);
        if (showMessage && Console.instance) Console.instance.Print(type + " = " + skill.m_level);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheatResetSkill(string name)
    {
        if (!TryFindSkill(name, out SkillType type)) return;
        ResetSkill(type);
        if (Console.instance) Console.instance.Print(type + " = 0");
    }

    private bool TryFindSkill(string name, out SkillType type)
    {
        type = m_skills.Select(def => def.m_skill).FirstOrDefault(t => string.Equals(t.ToString(), name, StringComparison.OrdinalIgnoreCase));
        if (type != SkillType.None) return true;
        if (Console.instance) Console.instance.Print("Skill not found " + name);
        return false;
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public TextMeshProUGUI m_hoverName;
    private void Awake() => instance = this;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public bool m_visible;
    private void Awake() => instance = this;
    public static bool IsVisible() => instance && instance.m_visible;
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public bool m_visible;
    private void Awake() => instance = this;
    public static bool IsVisible() => instance && instance.m_visible;
}

public class Console : MonoBehaviour
{
    public static Console instance;
    public bool m_visible;
    public readonly List<string> m_chatBuffer = new List<string>();
    private void Awake() => instance = this;
    public static bool IsVisible() => instance && instance.m_visible;
    public void Print(string text) => m_chatBuffer.Add(text);
}

public sealed class Localization
{
    private readonly Dictionary<string, string> _words = new Dictionary<string, string>();
    private string _language = "English";
    public static Localization instance { get; } = new Localization();
    public static event Action OnLanguageChange;
    public string GetSelectedLanguage() => _language;
    public void AddWord(string key, string text) => _words[key] = text;

    public void SetLanguage(string language)
    {
        _language = language;
        OnLanguageChange?.Invoke();
    }

    /// <summary>Replaces each $word with its translation; an unknown word becomes [word].</summary>
    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)",
        match => _words.TryGetValue(match.Groups[1].Value, out string word) ? word : "[" + match.Groups[1].Value + "]");
}
