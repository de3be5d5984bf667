/*
 * Drives the mod through the host's commands and checks the scene, the heightmap samples and the
 * save file. xUnit makes a new class instance for each test, so each test gets a fresh Host whose
 * constructor clears the static scene. Run joins the hosts' outputs, Samples splits a heights dump
 * into strings, and Mod fetches the one live mod component. Most tests load the mod, load a level
 * with bgeL0, feed input, run frames and then read samples.
 */
using System;
using System.IO;
using System.Linq;
using BesiegeDeformation.Example;
using UnityEngine;
using Xunit;

namespace BesiegeDeformation.Tests
{
    /// <summary>
    /// One test a job, each typed through the example's host. The stand-in scene is static, so the
    /// tests share one class and run one at a time. The mouse at world -200, -200 is over sample
    /// x 66, y 66 of the 330-sample terrain; at -200, -220 it is over x 66, y 53.
    /// </summary>
    public class JobTests
    {
        private readonly Host host = new Host();

        private string Run(params string[] lines)
        {
            // Most commands return "", so the result is usually just what "show" or "heights"
            // printed.
            return string.Concat(lines.Select(host.Run));
        }

        private string[] Samples(string patch)
        {
            // "0 0 330 330" gives 108900 strings, one per sample, row by row.
            return Run("heights " + patch).Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static BesiegeDeformationMod Mod()
        {
            // Single throws unless exactly one live object carries the component.
            return GameObject.Live.Select(g => g.GetComponent<BesiegeDeformationMod>()).Single(m => m != null);
        }

        [Fact]
        public void ModLoadsOutlivesALevelLoadAndUnloads()
        {
            Run("load", "level 1 5");
            GameObject kept = Mod().gameObject;
            Run("unload");
            // The object outlived "level 1 5", but after unload it is no longer live.
            Assert.False(kept);
        }

        [Fact]
        public void LevelWithBgeL0GetsTheTerrainAndOthersNone()
        {
            Run("load", "level 1 5 bgeL0");
            GameObject terrain = GameObject.Find("terrainObject");
            Assert.Equal(-300f, terrain.transform.position.x);
            // The terrain's height is expected to follow the floor height 5, less 100.1.
            Assert.Equal(5 - 100.1f, terrain.transform.position.y, 3);
            Assert.Equal(-300f, terrain.transform.position.z);
            Assert.Equal("Floor", terrain.GetComponent<Terrain>().materialTemplate.name);
            Assert.False(GameObject.Find("FloorBig"));
            Assert.NotNull(terrain.GetComponent<OnCollisionMine>());
            // Every one of the 330 × 330 samples is expected to start flat at 0.500.
            Assert.All(Samples("0 0 330 330"), s => Assert.Equal("0.500", s));
            Run("level 2 5");
            Assert.False(GameObject.Find("terrainObject"));
        }

        [Fact]
        public void UpdateBuildsTheTerrainOnceBgeL0Appears()
        {
            Run("load", "level 1 5", "frame");
            // A frame without bgeL0 builds nothing; the next frame after spawning it does.
            Assert.False(GameObject.Find("terrainObject"));
            Run("spawn bgeL0", "frame");
            Assert.Equal(330, Samples("0 0 330 1").Length);
        }

        [Fact]
        public void WindowTakesTypingFollowsTheBrushAndMovesWhenDragged()
        {
            // The first-frame drag of 10, 5 is expected to move the window to 30, 25; of the typed
            // "34", only "3" is expected to be kept.
            Run("load", "level 1 5 bgeL0", "type Brush Size:|7", "type Raise Ground = Ctrl +|34", "drag 10 5", "frame");
            Assert.Equal(7, Mod().brushSize);
            Assert.Equal("3", Mod().modifierKeyUp);
            Assert.Equal(new[] { 30f, 25f }, new[] { Mod().rect.x, Mod().rect.y });
            Assert.Contains("Lower Ground", Run("show"));
            // The click is spent in the first frame, and the second draws the window again for
            // "show".
            string window = Run("click Change To Height Brush", "frame 2", "show");
            Assert.Contains("Brush Height: [0]", window);
            Assert.DoesNotContain("Lower Ground", window);
        }

        [Fact]
        public void DeformationBrushRaisesAndLowersUnderTheMouseWhileCtrlIsHeld()
        {
            Run("load", "level 1 5 bgeL0", "mouse -200 -200", "hold 1", "frame");
            // Key 1 alone, without Ctrl, changes no sample.
            Assert.All(Samples("0 0 330 330"), s => Assert.Equal("0.500", s));
            Run("hold LeftControl", "frame 3");
            // Three frames of Ctrl+1 are expected to raise the 5 × 5 patch under the mouse by
            // 0.001 each, from 0.500 to 0.503.
            Assert.All(Samples("66 66 5 5"), s => Assert.Equal("0.503", s));
            Assert.Equal(25, Samples("0 0 330 330").Count(s => s != "0.500"));
            Run("release LeftControl 1", "hold RightControl 2", "frame");
            // One frame of Ctrl+2 is expected to take 0.001 off, back to 0.502.
            Assert.All(Samples("66 66 5 5"), s => Assert.Equal("0.502", s));
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Run("mouse 199 199", "frame", "mouse -400 0", "frame");
            // An empty log means SendMessage caught no exception at either mouse place, and the
            // count check after shows nothing else changed.
            Assert.Equal("", log.ToString());
            Assert.Equal(25, Samples("0 0 330 330").Count(s => s != "0.500"));
        }

        [Fact]
        public void HeightBrushSetsTheGroundToItsHeight()
        {
            Run("load", "level 1 5 bgeL0", "mouse -200 -200", "click Change To Height Brush", "frame");
            Run("type Brush Height:|10", "frame", "hold LeftControl 1", "frame 2");
            // A typed height of 10 is expected to set the patch to 0.510.
            Assert.All(Samples("66 66 5 5"), s => Assert.Equal("0.510", s));
        }

        [Fact]
        public void ResetGroundFlattensEverySample()
        {
            Run("load", "level 1 5 bgeL0", "mouse -200 -200", "hold LeftControl 1", "frame 2", "release 1");
            Run("click Reset Ground", "frame");
            Assert.All(Samples("0 0 330 330"), s => Assert.Equal("0.500", s));
        }

        [Fact]
        public void SaveWritesTheHeightmapAndLoadGivesItBack()
        {
            Run("load", "level 1 5 bgeL0", "mouse -200 -220", "hold LeftControl 1", "frame", "release 1");
            // The name is typed in one frame and the click taken in a later one, since each frame
            // spends its input.
            Run("type Save Terrain|saved", "frame", "click Save Terrain", "frame");
            using (BinaryReader reader = new BinaryReader(File.OpenRead(Application.dataPath + "/Mods/saved.dat")))
            {
                Assert.Equal(new[] { 330, 330 }, new[] { reader.ReadInt32(), reader.ReadInt32() });
                Assert.Equal(8 + 330 * 330 * 4, reader.BaseStream.Length);
                // The file holds two ints, then row-major floats, so sample x 66, y 53 starts at 8
                // + (53 × 330 + 66) × 4 = 70232.
                reader.BaseStream.Position = 8 + (53 * 330 + 66) * 4;
                Assert.Equal(0.501f, reader.ReadSingle(), 3);
            }
            Run("click Reset Ground", "frame", "type Load Terrain|saved", "frame", "click Load Terrain", "frame");
            Assert.All(Samples("66 53 5 5"), s => Assert.Equal("0.501", s));
            Assert.Equal(25, Samples("0 0 330 330").Count(s => s != "0.500"));
        }

        [Fact]
        public void OnlyADrillBlockDigs()
        {
            Run("load", "level 1 5 bgeL0", "drill -200 -200", "drill -200 -200 WHEEL", "drill -200 -200 -");
            // Of the three touches, only the DRILL one is expected to dig, lowering a 3 × 3 patch
            // to 0.495.
            Assert.All(Samples("66 66 3 3"), s => Assert.Equal("0.495", s));
            Assert.Equal(9, Samples("0 0 330 330").Count(s => s != "0.500"));
        }

        [Fact]
        public void BadInputChangesNothingAndTheWindowGoesOn()
        {
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Run("load", "level 1 5 bgeL0", "type Brush Size:|", "click Change To Height Brush", "frame", "type Load Terrain|missing", "frame", "click Load Terrain", "frame");
            // An empty size field and a missing file must log no FormatException; brushSize stays
            // 5 and brushType reads 2 after the click.
            Assert.DoesNotContain("FormatException", log.ToString());
            Assert.Equal(5, Mod().brushSize);
            Assert.Equal(2, Mod().brushType);
            Assert.All(Samples("0 0 330 330"), s => Assert.Equal("0.500", s));
        }
    }
}
