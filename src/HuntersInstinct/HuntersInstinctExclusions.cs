/*
 * Tests a name against a comma-separated, case-insensitive prefab list, with any trailing
 * "(Clone)" removed from both sides. The set is rebuilt only when the configuration string differs
 * from the one last parsed.
 */
using System;
using System.Collections.Generic;
namespace HuntersInstinct
{
    internal sealed class HuntersInstinctExclusions
    {
        private readonly HashSet<string> _prefabs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// For example, " Boar(Clone) " becomes "Boar", and null becomes an empty name.
        /// </summary>
        private string _cached; internal static string PrefabName(string name)
            { string trimmed=(name??"").Trim(); return trimmed.EndsWith("(Clone)",StringComparison.Ordinal)?trimmed.Substring(0,trimmed.Length-"(Clone)".Length).TrimEnd():trimmed; }
        internal bool Contains(string configuration, string name)
        { if(_cached!=configuration){_cached=configuration;_prefabs.Clear();foreach(string item in (configuration??"").Split(',')){string prefab=PrefabName(item);if(prefab.Length>0)_prefabs.Add(prefab);}}return _prefabs.Contains(PrefabName(name));}
    }
}
