/*
 * Registers the mod with the spaar mod loader, giving its names and allowing it to be unloaded.
 * Loading creates a host GameObject carrying BesiegeDeformationMod and marks it to survive scene
 * changes, so the component keeps receiving level-load and update callbacks. Unloading destroys
 * that object, and the component goes with it.
 */
using System;
using UnityEngine;
using spaar.ModLoader;

namespace BesiegeDeformation
{
    public class BesiegeModLoader : Mod
    {
        public GameObject hostObject;

        public override string Name
        {
            get { return "BesiegeDeformationMod"; }
        }
        public override string DisplayName
        {
            get { return "Deformation Mod"; }
        }
        public override string BesiegeVersion
        {
            get { return "v0.10"; }
        }
        public override string Author
        {
            get { return "SolmeTo"; }
        }
        public override Version Version
        {
            get { return new Version(0, 8); }
        }
        public override bool CanBeUnloaded
        {
            get { return true; }
        }

        public override void OnLoad()
        {
            hostObject = new GameObject();
            hostObject.AddComponent<BesiegeDeformationMod>();
            UnityEngine.Object.DontDestroyOnLoad(hostObject);
        }
        public override void OnUnload()
        {
            UnityEngine.Object.Destroy(hostObject);
        }
    }
}
