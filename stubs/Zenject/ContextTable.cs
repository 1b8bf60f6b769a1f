// Stand-in for the content of a Unity project's scenes and ProjectContext prefab (Zenject): which installers each context runs.
using System;
using System.Collections.Generic;

namespace Zenject
{
    /// <summary>The data a Unity project holds in its scenes and ProjectContext prefab (contract 3): the host and
    /// tests fill it. Scenes: scene name -> installers (MonoInstaller/Installer/ScriptableObjectInstaller) and plain
    /// MonoBehaviours placed in that scene.</summary>
    public static class ContextTable
    {
        public static List<Type> ProjectInstallers { get; set; } = new List<Type>();
        public static Dictionary<string, List<Type>> Scenes { get; set; } = new Dictionary<string, List<Type>>();
    }
}
