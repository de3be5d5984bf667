/*
 * Turns each typed command into calls on the engine's static scene, input and GUI state, and
 * returns the text the game would show. The constructor clears the shared static lists and held
 * keys, so a new Host starts with nothing left from an earlier one. Run dispatches on the first
 * word. "load" makes the mod loader and calls OnLoad. "level" rebuilds the scene and broadcasts
 * OnLevelWasLoaded. "frame" broadcasts Update, then OnGUI, then spends the GUI input. The input
 * commands only set static state that the next frame reads, so they must come before the "frame"
 * meant to see them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BesiegeDeformation.Example
{
    /// <summary>
    /// Does the host's part: what the game's mod loader, the game and the engine do for the mod.
    /// Each typed line is one command; Run returns what the game would show. A new host starts an
    /// empty scene.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Set only by "load"; "unload" before any "load" throws NullReferenceException, which
        /// Program prints.
        /// </summary>
        private BesiegeModLoader mod;

        public Host()
        {
            GameObject.Live.Clear();
            GameObject.Kept.Clear();
            Input.Held.Clear();
            // Save and load files go under this folder; CreateDirectory does nothing if it already
            // exists.
            Directory.CreateDirectory(Application.dataPath + "/Mods");
        }

        public string Run(string line)
        {
            // A blank line gives no words, so words[0] would throw; Program skips blank lines
            // before calling.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Everything after the command word, inner spaces kept, so "click Change To Height
            // Brush" gives "Change To Height Brush".
            string rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "load":
                    mod = new BesiegeModLoader();
                    mod.OnLoad();
                    return mod.DisplayName + " (" + mod.Name + ") " + mod.Version + " by " + mod.Author + ", for " + mod.BesiegeVersion + "\n";
                case "unload":
                    // OnUnload is called only when the mod allows it; the command prints nothing
                    // either way.
                    if (mod.CanBeUnloaded)
                    {
                        mod.OnUnload();
                    }
                    return "";
                case "level":
                    // "level 1 5 bgeL0" loads level 1 with the floor at height 5 and one extra
                    // object named bgeL0.
                    LoadLevel(int.Parse(words[1]), float.Parse(words[2]), words.Skip(3).ToArray());
                    return "";
                case "spawn":
                    // Made mid-level, so it gets no OnLevelWasLoaded, only later Update and OnGUI.
                    new GameObject(rest);
                    return "";
                case "frame":
                    // With no count this runs one frame; "frame 3" runs three, and 0 or less runs
                    // none.
                    for (int i = words.Length > 1 ? int.Parse(words[1]) : 1; i > 0; i--)
                    {
                        Frame();
                    }
                    return "";
                case "hold":
                    // Held is a set, so holding a key twice still needs only one release.
                    Input.Held.UnionWith(words.Skip(1));
                    return "";
                case "release":
                    Input.Held.ExceptWith(words.Skip(1));
                    return "";
                case "mouse":
                    Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
                    return "";
                case "type":
                    // "type Brush Size:|7" stores "7" under "Brush Size:". The key is trimmed to
                    // match the trimmed label caption, but the value is not. With no bar, IndexOf
                    // gives -1, and the whole rest becomes both key and value.
                    GUI.Typed[rest.Split('|')[0].Trim()] = rest.Substring(rest.IndexOf('|') + 1);
                    return "";
                case "click":
                    GUI.Clicked.Add(rest);
                    return "";
                case "drag":
                    // These are added to the window's place only if it calls DragWindow during the
                    // next frame.
                    GUI.DragX = float.Parse(words[1]);
                    GUI.DragY = float.Parse(words[2]);
                    return "";
                case "drill":
                    Drill(float.Parse(words[1]), float.Parse(words[2]), words.Length > 3 ? words[3] : "DRILL");
                    return "";
                case "show":
                    // Lists live objects in creation order, then the last window picture.
                    return string.Concat(GameObject.Live.Select(g => g.name + " at " + g.transform.position.x + ", " + g.transform.position.y + ", " + g.transform.position.z + "\n")) + GUI.Picture;
                case "heights":
                    // Takes xBase, yBase, width, height; a patch outside the heightmap throws
                    // ArgumentException.
                    float[,] heights = GameObject.Find("terrainObject").GetComponent<Terrain>().terrainData.GetHeights(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]));
                    StringBuilder rows = new StringBuilder();
                    for (int y = 0; y < heights.GetLength(0); y++)
                    {
                        for (int x = 0; x < heights.GetLength(1); x++)
                        {
                            // "heights 0 0 2 1" on a flat terrain gives "0.500 0.500\n".
                            rows.Append(heights[y, x].ToString("0.000")).Append(x + 1 < heights.GetLength(1) ? ' ' : '\n');
                        }
                    }
                    return rows.ToString();
                default:
                    return "unknown command: " + words[0] + "\n";
            }
        }

        /// <summary>
        /// Destroys every object that is not kept, makes the level's objects and tells the
        /// components that the level is loaded.
        /// </summary>
        public void LoadLevel(int level, float floorHeight, string[] names)
        {
            // Removed objects stop converting to true, so Send skips them.
            GameObject.Live.RemoveAll(g => !GameObject.Kept.Contains(g));
            new GameObject("FloorPos").transform.position = new Vector3(0, floorHeight, 0);
            new GameObject("FloorBig").AddComponent<Renderer>().material = new Material { name = "Floor" };
            new GameObject("Terrain");
            foreach (string name in names)
            {
                new GameObject(name);
            }
            // Sent after all objects exist, so handlers can Find any of them.
            Send("OnLevelWasLoaded", level);
        }

        /// <summary>
        /// One frame: Update to every component, then OnGUI; the host's GUI input is then spent.
        /// </summary>
        public void Frame()
        {
            Send("Update");
            Send("OnGUI");
            // Cleared after OnGUI, so typing or a click lasts one frame; entries no field took are
            // dropped.
            GUI.Typed.Clear();
            GUI.Clicked.Clear();
            GUI.DragX = GUI.DragY = 0;
        }

        /// <summary>
        /// A block touches the terrain at world x, z. A name of "-" gives a collider that is no
        /// block.
        /// </summary>
        public void Drill(float x, float z, string blockName)
        {
            GameObject block = new GameObject(blockName);
            block.transform.position = new Vector3(x, 0, z);
            if (blockName != "-")
            {
                block.AddComponent<MyBlockInfo>().blockName = blockName;
            }
            // Sent straight to terrainObject; if that is absent, Find gives null and this throws.
            GameObject.Find("terrainObject").SendMessage("OnCollisionEnter", new Collision { transform = block.transform });
        }

        private static void Send(string message, params object[] args)
        {
            // A snapshot, so handlers can make or destroy objects; objects made during the send
            // don't get it.
            foreach (GameObject g in GameObject.Live.ToArray())
            {
                if (g)
                {
                    g.SendMessage(message, args);
                }
            }
        }
    }
}
