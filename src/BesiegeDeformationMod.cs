/*
 * Adds terrain sculpting to a level. When a scene holding an object named bgeL0 loads, the
 * component swaps the level's floor for a Unity terrain. Its settings window and Ctrl-key
 * shortcuts then raise, lower or set heights under the mouse. The level-load hook and Update both
 * build that terrain, and they keep the TerrainData and its scene copy in static fields so the
 * collision component on the terrain edits the same heightmap. The window can also reset the
 * heightmap to a flat level, and save or load it as a binary file under the game's Mods folder.
 * brushType picks which controls the window shows and which key actions Update runs.
 */
using System.IO;
using spaar.ModLoader;
using spaar.ModLoader.UI;
using UnityEngine;

namespace BesiegeDeformation
{
    public class BesiegeDeformationMod : MonoBehaviour
    {
        private GameObject terrainObject = new GameObject();
        void Start()
        {
        }

        void OnGUI()
        {
            GUI.skin = ModGUI.Skin;

            // Feeding the returned rect back keeps the position the window was dragged to through
            // GUI.DragWindow; the ID passed first is the one DoMyWindow receives.
            rect = GUI.Window(-3027, rect, DoMyWindow, "Besiege Deformation Settings");
        }

        public Rect rect = new Rect(20, 20, 250, 320);

        /// <summary>
        /// Side length, in heightmap samples, of the square patch each brush edits; the patch
        /// starts at the sample under the mouse and extends toward higher x and z.
        /// </summary>
        public int brushSize = 5;
        /// <summary>
        /// Raise and lower step per frame is 0.001 × brushSpeed of normalized height; with the
        /// 200-unit terrain height that is 0.2 world units per frame at the default of 1.
        /// </summary>
        public int brushSpeed = 1;
        /// <summary>
        /// Target of the height brush as an offset from the flat level: 0.5 + 0.001 × brushHeight,
        /// so 50 gives 0.55, which is 10 world units above the flat surface.
        /// </summary>
        public int brushHeight = 0;
        /// <summary>
        /// Single-character key names read by Input.GetKey together with either Ctrl key; the up
        /// key is reused by the height brush.
        /// </summary>
        public string modifierKeyUp = "1";
        public string modifierKeyDown = "2";
        /// <summary>
        /// 1 selects the raise/lower brush and 2 the set-height brush; any other value shows
        /// neither brush's fields and runs no brush in Update.
        /// </summary>
        public int brushType = 1;
        /// <summary>
        /// File names without the .dat extension, resolved under Application.dataPath + "/Mods/".
        /// </summary>
        public string saveText = "Untitled Terrain";
        public string loadText = "Untitled Terrain";

        void DoMyWindow(int windowID)
        {   
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Brush Size: ");
                // Text that does not parse as an integer, including an empty field, keeps the
                // previous value, so typing letters has no effect.
                brushSize = int.TryParse(GUILayout.TextField(brushSize.ToString()), out int size) ? size : brushSize;
                GUILayout.EndHorizontal();
            }
            if(brushType == 1)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Brush Speed: ");
                brushSpeed = int.TryParse(GUILayout.TextField(brushSpeed.ToString()), out int speed) ? speed : brushSpeed;
                GUILayout.EndHorizontal();
            }else if(brushType == 2)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Brush Height: ");
                brushHeight = int.TryParse(GUILayout.TextField(brushHeight.ToString()), out int height) ? height : brushHeight;
                GUILayout.EndHorizontal();
            }
            if(brushType == 1)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Raise Ground = Ctrl + ");
                // The limit of 1 caps the field at one character, matching the single key name
                // Input.GetKey is given.
                modifierKeyUp = GUILayout.TextField(modifierKeyUp, 1);
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Label("Lower Ground = Ctrl + ");
                modifierKeyDown = GUILayout.TextField(modifierKeyDown, 1);
                GUILayout.EndHorizontal();
            } else if(brushType == 2)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Set Ground To Height = Ctrl + ");
                modifierKeyUp = GUILayout.TextField(modifierKeyUp, 1);
                GUILayout.EndHorizontal();
            }
            if (GUILayout.Button("Reset Ground"))
            {
                // Setting every sample to 0.5 returns the ground to the flat level the terrain was
                // built at; heights are normalized, so this is half of the 200-unit terrain
                // height.
                float[,] f = terrain.GetHeights(0, 0, terrain.heightmapWidth, terrain.heightmapHeight);
                for (int i = 0; i < terrain.heightmapWidth; i++)
                {
                    for (int j = 0; j < terrain.heightmapHeight; j++)
                {
                    f[i,j] = 0.5f;
                }
                }
                terrain.SetHeights(0, 0, f);
            }
            if (brushType == 1)
            {
                if (GUILayout.Button("Change To Height Brush"))
                {
                    brushType = 2;
                }
            }else if(brushType == 2)
            {
                if (GUILayout.Button("Change To Deformation Brush"))
                {
                    brushType = 1;
                }
            }
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Save Terrain"))
            {
                // File layout: the two dimension lengths as 32-bit ints, then every height as a
                // 32-bit float, row by row; FileMode.Create overwrites a file of the same name.
                using (BinaryWriter writer = new BinaryWriter(new FileStream(Application.dataPath + "/Mods/" + saveText + ".dat", FileMode.Create)))
                {
                    float[,] heights = terrain.GetHeights(0, 0, terrain.heightmapWidth, terrain.heightmapHeight);
                    writer.Write(heights.GetLength(0));
                    writer.Write(heights.GetLength(1));
                    for (int i = 0; i < heights.GetLength(0); i++)
                    {
                        for (int j = 0; j < heights.GetLength(1); j++)
                        {
                            writer.Write(heights[i, j]);
                        }
                    }
                }
            }
            saveText = GUILayout.TextField(saveText);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            // A name with no saved file under Mods loads nothing.
            if (GUILayout.Button("Load Terrain") && File.Exists(Application.dataPath + "/Mods/" + loadText + ".dat"))
            {
                // Reads back the layout written by Save Terrain and applies it from sample (0, 0);
                // the dimensions come from the file, not from the current terrain.
                using (BinaryReader reader = new BinaryReader(new FileStream(Application.dataPath + "/Mods/" + loadText + ".dat", FileMode.Open)))
                {
                    int rows = reader.ReadInt32();
                    int columns = reader.ReadInt32();
                    float[,] heights = new float[rows, columns];
                    for (int i = 0; i < rows; i++)
                    {
                        for (int j = 0; j < columns; j++)
                        {
                            heights[i, j] = reader.ReadSingle();
                        }
                    }
                    terrain.SetHeights(0, 0, heights);
                }
            }
            loadText = GUILayout.TextField(loadText);
            GUILayout.EndHorizontal();
            // Called last with no rectangle, so dragging anywhere in the window moves it.
            GUI.DragWindow();
        }
        /// <summary>
        /// Each level load makes a fresh TerrainData and objects, but builds the terrain only when
        /// the scene holds an object named bgeL0.
        /// </summary>
        void OnLevelWasLoaded(int level)
        {
            terrainObject = new GameObject();
            terrain = new TerrainData();
            terrainFinal = new GameObject();
            if (GameObject.Find("bgeL0"))
            {
                // CreateTerrainGameObject makes a template object; the copy instantiated below
                // keeps a reference to the same TerrainData, so edits to terrain show on the copy.
                terrainObject = Terrain.CreateTerrainGameObject(terrain);
                // Together these two lines multiply the heightmap resolution by 10 before any
                // heights are written.
                terrain.heightmapResolution *= 5;
                terrain.heightmapResolution *= 2;
                // The copy is placed 0.1 below FloorPos. With the 100-unit drop below and a flat
                // height of 0.5 × 200 = 100, the flat surface ends up 0.1 under FloorPos.
                terrainFinal = (GameObject)Instantiate(terrainObject, new Vector3(-300, GameObject.Find("FloorPos").transform.position.y - 0.1f, -300), new Quaternion());
                terrain.size = new Vector3(500, 200, 500);
                // Update searches for this name to decide whether the terrain still exists.
                terrainFinal.name = "terrainObject";
                // The material is read from FloorBig here, before the lines below destroy it along
                // with the object named Terrain.
                terrainFinal.GetComponent<Terrain>().materialTemplate = GameObject.Find("FloorBig").renderer.material;
                Destroy(GameObject.Find("Terrain"));
                Destroy(GameObject.Find("FloorBig"));
                terrainFinal.transform.Translate(new Vector3(0, -100, 0));
                // This component lowers the terrain where drill blocks touch it.
                terrainFinal.AddComponent<OnCollisionMine>();
                float[,] f = terrain.GetHeights(0, 0, terrain.heightmapWidth, terrain.heightmapHeight);
                for (int i = 0; i < terrain.heightmapWidth; i++)
                {
                    for (int j = 0; j < terrain.heightmapHeight; j++)
                {
                    f[i,j] = 0.5f;
                }
                }
                terrain.SetHeights(0, 0, f);
            }
        }

        void Update()
        {  
            // Rebuilds the terrain when a bgeL0 scene is present but no object named terrainObject
            // exists. It works on the current static TerrainData rather than a new one, so the
            // resolution is multiplied again on top of its current value.
            if (GameObject.Find("terrainObject") == null && GameObject.Find("bgeL0"))
            {
                terrainObject = Terrain.CreateTerrainGameObject(terrain);
                terrain.heightmapResolution *= 5;
                terrain.heightmapResolution *= 2;
                terrainFinal = (GameObject)Instantiate(terrainObject, new Vector3(-300, GameObject.Find("FloorPos").transform.position.y - 0.1f, -300), new Quaternion());
                terrain.size = new Vector3(500, 200, 500);
                terrainFinal.name = "terrainObject";
                terrainFinal.GetComponent<Terrain>().materialTemplate = GameObject.Find("FloorBig").renderer.material;
                Destroy(GameObject.Find("Terrain"));
                Destroy(GameObject.Find("FloorBig"));
                terrainFinal.transform.Translate(new Vector3(0, -100, 0));
                terrainFinal.AddComponent<OnCollisionMine>();
                float[,] f = terrain.GetHeights(0, 0, terrain.heightmapWidth, terrain.heightmapHeight);
                for (int i = 0; i < terrain.heightmapWidth; i++)
                {
                    for (int j = 0; j < terrain.heightmapHeight; j++)
                {
                    f[i,j] = 0.5f;
                }
                }
                terrain.SetHeights(0, 0, f);
            }
            if (brushType == 1)
            {
                
            // Either Ctrl key with the raise key raises the ground. The check runs on every frame
            // the keys are held, so the ground keeps rising while they stay down.
            if ((Input.GetKey(KeyCode.LeftControl) && Input.GetKey(modifierKeyUp)) || (Input.GetKey(KeyCode.RightControl) && Input.GetKey(modifierKeyUp)))
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;

                    if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                    {
                        // Maps the world hit point to a heightmap sample: its offset from the
                        // terrain origin, divided by the 500-unit size, times the sample count. A
                        // hit 250 units past the origin on a map 1000 samples wide gives 500.
                        int X = Mathf.RoundToInt(((hit.point.x - terrainFinal.transform.position.x) / terrain.size.x) * terrain.heightmapWidth);
                        int Y = Mathf.RoundToInt(((hit.point.z - terrainFinal.transform.position.z) / terrain.size.z) * terrain.heightmapWidth);

                        // A patch reaching outside the heightmap is left alone; the lower brush
                        // below aims at the same patch, so the frame ends here.
                        if (X < 0 || Y < 0 || X + brushSize > terrain.heightmapWidth || Y + brushSize > terrain.heightmapHeight)
                        {
                            return;
                        }
                        float[,] heights = terrain.GetHeights(X, Y, brushSize, brushSize);
                        for (int i = 0; i < brushSize; i++)
                        {
                            for (int b = 0; b < brushSize; b++)
                            {
                                heights[i, b] += 0.001f * brushSpeed;
                            }
                        }
                        terrain.SetHeights(X, Y, heights);
                    }
                }
                if ((Input.GetKey(KeyCode.LeftControl) && Input.GetKey(modifierKeyDown)) || (Input.GetKey(KeyCode.RightControl) && Input.GetKey(modifierKeyDown)))
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;

                    if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                    {
                        int x = Mathf.RoundToInt(((hit.point.x - terrainFinal.transform.position.x) / terrain.size.x) * terrain.heightmapWidth);
                        int y = Mathf.RoundToInt(((hit.point.z - terrainFinal.transform.position.z) / terrain.size.z) * terrain.heightmapWidth);

                        // Same bounds test as the raise brush; returning here ends Update for this
                        // frame.
                        if (x < 0 || y < 0 || x + brushSize > terrain.heightmapWidth || y + brushSize > terrain.heightmapHeight)
                        {
                            return;
                        }
                        float[,] heights = terrain.GetHeights(x, y, brushSize, brushSize);
                        for (int i = 0; i < brushSize; i++)
                        {
                            for (int b = 0; b < brushSize; b++)
                            {
                                heights[i, b] -= 0.001f * brushSpeed;
                            }
                        }
                        terrain.SetHeights(x, y, heights);
                    }
                }
            }else if(brushType == 2)
            {
                if ((Input.GetKey(KeyCode.LeftControl) && Input.GetKey(modifierKeyUp)) || (Input.GetKey(KeyCode.RightControl) && Input.GetKey(modifierKeyUp)))
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;

                    if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                    {
                        int X = Mathf.RoundToInt(((hit.point.x - terrainFinal.transform.position.x) / terrain.size.x) * terrain.heightmapWidth);
                        int Y = Mathf.RoundToInt(((hit.point.z - terrainFinal.transform.position.z) / terrain.size.z) * terrain.heightmapWidth);

                        if (X < 0 || Y < 0 || X + brushSize > terrain.heightmapWidth || Y + brushSize > terrain.heightmapHeight)
                        {
                            return;
                        }
                        float[,] heights = terrain.GetHeights(X, Y, brushSize, brushSize);
                        for (int i = 0; i < brushSize; i++)
                        {
                            for (int b = 0; b < brushSize; b++)
                            {
                                // Each sample is overwritten, not adjusted: the patch becomes flat
                                // at 0.5 + 0.001 × brushHeight whatever its height was before.
                                heights[i, b] = 0.5f;
                                heights[i, b] += 0.001f * brushHeight;
                            }
                        }
                        terrain.SetHeights(X, Y, heights);
                    }
                }
            }
        }
        /// <summary>
        /// Static so OnCollisionMine can reach the heightmap and the terrain position without a
        /// reference to this component; each level load replaces both.
        /// </summary>
        public static TerrainData terrain = new TerrainData();
        public static GameObject terrainFinal = new GameObject();
    }
}
