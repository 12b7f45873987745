// Stand-in for BepInEx 5 (BepInPlugin, BaseUnityPlugin, Paths, ManualLogSource), the plug-in
// loader that can't be had here.
using System;
using System.IO;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = metadata };
            Logger = new Logging.ManualLogSource(metadata.Name);
        }

        public PluginInfo Info { get; }

        protected Logging.ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        /// <summary>The config folder; a host or test may point it elsewhere.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info   ", data);

        public void LogError(object data) => Log("Error  ", data);

        /// <summary>
        /// Writes each message straight to the console. BepInEx's ManualLogSource raises a log
        /// event that its registered listeners write out instead.
        /// </summary>
        private void Log(string level, object data) => System.Console.WriteLine($"[{level}:{SourceName}] {data}");
    }
}
