using System;
using System.IO;
using HuntersInstinct.Example;
using Xunit;

// The plug-in tests share the host's static state (local player, time, Harmony patches): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HuntersInstinct.Tests
{
    /// <summary>A fresh host world per test, with its own config folder; an optional cfg is written before start-up.</summary>
    public abstract class WorldTest : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("huntersinstinct").FullName;
        private HostWorld _world;

        /// <summary>
        /// The world is created lazily so WorldWith can write the cfg before start-up.
        /// </summary>
        protected HostWorld World => _world ??= new HostWorld(_folder);

        protected HostWorld WorldWith(string cfg)
        {
            // The file name must match the one the plug-in reads.
            File.WriteAllText(Path.Combine(_folder, "caldebex.HuntersInstinct.cfg"), cfg);
            return World;
        }

        public void Dispose()
        {
            // Dispose the world before the folder is deleted, then remove the whole folder.
            _world?.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
