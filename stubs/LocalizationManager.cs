// Stand-in for LocalizationManager: loads the calling plug-in's embedded translations
// (translations/<Language>.yml, "key: text" lines) for the game's language, English first as the fallback.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LocalizationManager
{
    public static class Localizer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load()
        {
            Assembly plugin = Assembly.GetCallingAssembly();
            foreach (string language in new[] { "English", Localization.instance.GetSelectedLanguage() }.Distinct())
            {
                string resource = plugin.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".translations." + language + ".yml"));
                if (resource == null) continue;
                using var reader = new StreamReader(plugin.GetManifestResourceStream(resource)!);
                while (reader.ReadLine() is string line)
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && !line.TrimStart().StartsWith('#'))
                        Localization.instance.AddWord(line[..colon].Trim(), line[(colon + 1)..].Trim().Trim('"'));
                }
            }
        }
    }
}
