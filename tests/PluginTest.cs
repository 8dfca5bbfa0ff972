using System;
using System.IO;
using System.Linq;
using BepInEx;
using PeakObjectIdentifier;
using UnityEngine;
using Xunit;

// The plugin and the engine stand-in hold static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeakObjectIdentifier.Tests
{
    /// <summary>
    /// Each test starts from an empty engine with a config folder of its own, a main camera at
    /// the origin looking along +z, and the plugin's log captured.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        private readonly TextWriter _console = Console.Out;

        protected PluginTest()
        {
            EngineHost.Reset();
            Paths.ConfigPath = ConfigFolder;
            Console.SetOut(Log);
            Camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.GetComponent<Camera>();
        }

        protected string ConfigFolder { get; } = Path.Combine(Path.GetTempPath(), "PeakObjectIdentifier-tests", Guid.NewGuid().ToString("N"));

        protected StringWriter Log { get; } = new StringWriter();

        protected Camera Camera { get; }

        protected string ConfigFile => Path.Combine(ConfigFolder, PeakObjectIdentifierPlugin.PluginGuid + ".cfg");

        /// <summary>
        /// As the loader does: the plugin added to a GameObject kept across scenes.
        /// </summary>
        protected static PeakObjectIdentifierPlugin Load()
        {
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            return manager.AddComponent<PeakObjectIdentifierPlugin>();
        }

        protected static GameObject Place(string name, float x, float y, float z)
        {
            var go = new GameObject(name, typeof(BoxCollider));
            go.transform.position = new Vector3(x, y, z);
            return go;
        }

        protected static Transform Find(string name)
        {
            return UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .FirstOrDefault(t => t.name == name);
        }

        protected static GuiCall[] Drawn(string kind)
        {
            return EngineHost.GuiCalls.Where(c => c.Kind == kind).ToArray();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Console.SetOut(_console);
            if (Directory.Exists(ConfigFolder))
            {
                Directory.Delete(ConfigFolder, true);
            }
        }
    }
}
