// Stand-in for the Unity engine, which can't be had here. It holds only what src/ calls, plus the
// few members through which the host (example/) loads levels, runs frames and feeds input. The
// scene is one static list of live objects; there is no rendering and no physics but a flat ground.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static void Destroy(Object obj)
        {
            GameObject.Live.Remove(obj as GameObject);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject.Kept.Add((GameObject)target);
        }

        /// <summary>
        /// Copies a game object and its components. A copied component keeps the references that
        /// it holds, so a copied Terrain shares its TerrainData.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = (GameObject)original;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.transform.position = position;
            foreach (Component component in source.components.Skip(1))
            {
                copy.components.Add(component.CopyTo(copy));
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>
        /// Every live object, in the order it was made. Loading a level keeps only the Kept ones.
        /// </summary>
        public static readonly List<GameObject> Live = new List<GameObject>();
        public static readonly List<GameObject> Kept = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Live.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public static GameObject Find(string name)
        {
            return Live.FirstOrDefault(g => g.name == name);
        }

        /// <summary>
        /// Calls the method of that name, private ones too, on each component that has one. An
        /// exception is logged as the engine logs it, and the run goes on.
        /// </summary>
        public void SendMessage(string methodName, params object[] args)
        {
            foreach (Component component in components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                try
                {
                    if (method != null)
                    {
                        method.Invoke(component, args);
                    }
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
                }
            }
        }

        public static implicit operator bool(GameObject g)
        {
            return Live.Contains(g);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 position;

        public void Translate(Vector3 translation)
        {
            position = new Vector3(position.x + translation.x, position.y + translation.y, position.z + translation.z);
        }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Material : Object
    {
    }

    public class Terrain : Component
    {
        public TerrainData terrainData;
        public Material materialTemplate;

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            GameObject terrain = new GameObject("Terrain");
            terrain.AddComponent<Terrain>().terrainData = assignTerrain;
            return terrain;
        }
    }

    /// <summary>
    /// A square heightmap of heightmapResolution samples a side, each kept within 0 to 1. Patches
    /// are indexed [y, x], as the engine hands them out.
    /// </summary>
    public class TerrainData : Object
    {
        private float[,] heights = new float[33, 33];
        public Vector3 size;

        public int heightmapResolution
        {
            get { return heights.GetLength(0); }
            set { heights = new float[value, value]; }
        }

        public int heightmapWidth
        {
            get { return heightmapResolution; }
        }

        public int heightmapHeight
        {
            get { return heightmapResolution; }
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            CheckPatch(xBase, yBase, width, height);
            float[,] patch = new float[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    patch[y, x] = heights[yBase + y, xBase + x];
                }
            }
            return patch;
        }

        public void SetHeights(int xBase, int yBase, float[,] patch)
        {
            CheckPatch(xBase, yBase, patch.GetLength(1), patch.GetLength(0));
            for (int y = 0; y < patch.GetLength(0); y++)
            {
                for (int x = 0; x < patch.GetLength(1); x++)
                {
                    heights[yBase + y, xBase + x] = Math.Clamp(patch[y, x], 0f, 1f);
                }
            }
        }

        private void CheckPatch(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || xBase + width > heightmapResolution || yBase + height > heightmapResolution)
            {
                throw new ArgumentException("The patch at " + xBase + ", " + yBase + " reaches outside the heightmap.");
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
    }

    /// <summary>
    /// Only the place of a window is kept; nothing is drawn at a size.
    /// </summary>
    public struct Rect
    {
        public float x, y;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// The main camera looks straight down, so a ray is the point it starts from.
    /// </summary>
    public struct Ray
    {
        public Vector3 origin;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public class Camera
    {
        public static readonly Camera main = new Camera();

        /// <summary>
        /// Screen x and y are world x and z; the ray starts 1000 units above the ground.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray { origin = new Vector3(position.x, 1000, position.y) };
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The ground is the plane y = 0; a ray from above meets it straight below its origin.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { point = new Vector3(ray.origin.x, 0, ray.origin.z) };
            return ray.origin.y >= 0 && ray.origin.y <= maxDistance;
        }
    }

    public class Collision
    {
        public Transform transform;
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    public enum KeyCode
    {
        LeftControl,
        RightControl
    }

    public static class Input
    {
        /// <summary>
        /// The keys that the host holds down: KeyCode names and key names such as "1".
        /// </summary>
        public static readonly HashSet<string> Held = new HashSet<string>();
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key)
        {
            return Held.Contains(key.ToString());
        }

        public static bool GetKey(string name)
        {
            return Held.Contains(name);
        }
    }

    public static class Application
    {
        public static string dataPath = Path.GetFullPath("Data");
    }

    public class GUISkin : Object
    {
    }

    /// <summary>
    /// Draws a text picture of the window instead of pixels. The host's typing, clicks and drag
    /// are taken in the next frame's OnGUI and then cleared by the host.
    /// </summary>
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin;
        public static string Picture = "";
        public static readonly Dictionary<string, string> Typed = new Dictionary<string, string>();
        public static readonly HashSet<string> Clicked = new HashSet<string>();
        public static float DragX, DragY;
        internal static StringBuilder drawing = new StringBuilder();
        private static bool draggable;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            drawing.Clear();
            draggable = false;
            func(id);
            if (draggable)
            {
                clientRect.x += DragX;
                clientRect.y += DragY;
            }
            Picture = text + " at " + clientRect.x + ", " + clientRect.y + "\n" + drawing;
            return clientRect;
        }

        public static void DragWindow()
        {
            draggable = true;
        }
    }

    public static class GUILayout
    {
        private static bool inRow;
        private static string caption = "";

        public static void BeginHorizontal()
        {
            inRow = true;
        }

        public static void EndHorizontal()
        {
            inRow = false;
            GUI.drawing.Length--;
            GUI.drawing.Append('\n');
        }

        public static void Label(string text)
        {
            caption = text.Trim();
            Draw(caption);
        }

        public static string TextField(string text)
        {
            return TextField(text, int.MaxValue);
        }

        /// <summary>
        /// Returns what the host typed into the field after the caption drawn last, once.
        /// </summary>
        public static string TextField(string text, int maxLength)
        {
            string typed;
            if (GUI.Typed.Remove(caption, out typed))
            {
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
            }
            Draw("[" + text + "]");
            return text;
        }

        public static bool Button(string text)
        {
            caption = text;
            Draw("<" + text + ">");
            return GUI.Clicked.Remove(text);
        }

        private static void Draw(string text)
        {
            GUI.drawing.Append(text).Append(inRow ? ' ' : '\n');
        }
    }
}
