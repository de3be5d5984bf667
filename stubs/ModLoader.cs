// Stand-in for the game's mod loader, which can't be had here: the Mod base class that the loader
// creates and calls, and the window skin that it hands to mods.
using System;
using UnityEngine;

namespace spaar.ModLoader
{
    public abstract class Mod
    {
        public abstract string Name { get; }
        public abstract string DisplayName { get; }
        public abstract string BesiegeVersion { get; }
        public abstract string Author { get; }
        public abstract Version Version { get; }
        public abstract bool CanBeUnloaded { get; }

        public abstract void OnLoad();
        public abstract void OnUnload();
    }
}

namespace spaar.ModLoader.UI
{
    public static class ModGUI
    {
        public static readonly GUISkin Skin = new GUISkin();
    }
}
