using System;
using System.Collections.Generic;
using System.Linq;
namespace HuntersInstinct
{
    internal sealed class HuntersInstinctExclusions
    {
        private readonly HashSet<string> _prefabs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private string _cached; internal static string PrefabName(string name)
            { string _trimmed=(name??"").Trim(); return _trimmed.EndsWith("(Clone)",StringComparison.Ordinal)?_trimmed.Substring(0,_trimmed.Length-"(Clone)".Length).TrimEnd():_trimmed; }
        internal bool Contains(string configuration, string name)
        { if(_cached!=configuration){_cached=configuration;_prefabs.Clear();foreach(string _item in (configuration??"").Split(',')){string _prefab=PrefabName(_item);if(_prefab.Length>0)_prefabs.Add(_prefab);}}return _prefabs.Contains(PrefabName(name));}
    }
}
