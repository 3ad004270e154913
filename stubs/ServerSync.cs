// Stand-in for ServerSync, the game server's config sync: it keeps the entries, whether each is synchronized,
// and the locking entry. There is no network: the game's server is not rebuilt.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public abstract class OwnConfigEntryBase
    {
        public bool SynchronizedConfig = true;
        public abstract ConfigEntryBase BaseConfig { get; }
    }

    public sealed class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        public readonly ConfigEntry<T> SourceConfig;
        public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;
        public override ConfigEntryBase BaseConfig => SourceConfig;
    }

    public sealed class ConfigSync
    {
        public readonly string Name;
        public readonly List<OwnConfigEntryBase> Entries = new List<OwnConfigEntryBase>();
        public string DisplayName, CurrentVersion, MinimumRequiredVersion;
        public ConfigSync(string name) => Name = name;
        public OwnConfigEntryBase LockingEntry { get; private set; }

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            var synced = new SyncedConfigEntry<T>(configEntry);
            Entries.Add(synced);
            return synced;
        }

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig)
        {
            SyncedConfigEntry<T> synced = AddConfigEntry(lockingConfig);
            LockingEntry = synced;
            return synced;
        }
    }
}
