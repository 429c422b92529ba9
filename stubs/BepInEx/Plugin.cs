// Stand-in for BepInEx (not its code): the plug-in base class, its attribute, where settings files go,
// and a log source that prints one line per message.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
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
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public static class Paths
    {
        // The host's settings folder: BepInEx/config beside the host program, unless the host sets another.
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var datos = GetType().GetCustomAttribute<BepInPlugin>();
            if (datos == null) throw new InvalidOperationException(GetType().Name + " has no [BepInPlugin]");
            Info = new PluginInfo { Metadata = datos, Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(datos.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, datos.GUID + ".cfg"), false, datos);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) { Escribir("Info   ", data); }
        public void LogWarning(object data) { Escribir("Warning", data); }
        public void LogError(object data) { Escribir("Error  ", data); }

        /// <summary>
        /// Prints one line straight to standard output. A BepInEx ManualLogSource instead raises a
        /// log event, and the registered listeners, such as the console and the log file, write
        /// that event in their own format.
        /// </summary>
        void Escribir(string nivel, object data) { Console.WriteLine("[" + nivel + ":" + SourceName + "] " + data); }
    }
}
