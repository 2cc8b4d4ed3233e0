// Stand-in of the BepInEx mod loader: only the members that src/Plugin.cs uses.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    public class PluginInfo
    {
        public string Location;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            // The loader gives each plug-in the path of its own DLL and a log named after it.
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new Logging.ManualLogSource(GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        public void LogInfo(object data) => Console.WriteLine("[Info: " + sourceName + "] " + data);
    }
}
