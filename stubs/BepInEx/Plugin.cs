// Stand-in for BepInEx's plugin model (BepInPlugin, BaseUnityPlugin, Paths, Chainloader): a plugin is a component that the chainloader adds to its manager GameObject.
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
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// Working-directory based and publicly settable here; BepInEx sets it itself, under its
        /// own root folder.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject { get; private set; }

        // As BepInEx's chainloader: one manager GameObject kept across scenes, each [BepInPlugin] type added to it as a component.
        public static void LoadPlugins(params string[] assemblyPaths)
        {
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            // Types are added in GetTypes order, unlike BepInEx, which sorts plugins by their
            // BepInDependency attributes.
            foreach (var path in assemblyPaths)
                foreach (var type in Assembly.LoadFrom(path).GetTypes())
                    if (!type.IsAbstract && type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin), false))
                        ManagerObject.AddComponent(type);
        }
    }
}
