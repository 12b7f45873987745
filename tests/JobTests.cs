using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using static OreHitboxVisualizer.Tests.PluginScene;
using Plugin = OreHitboxVisualizer.OreHitboxVisualizerPlugin;

namespace OreHitboxVisualizer.Tests
{
    /// <summary>One test a job of ../shared/JOBS.md, through the plug-in as its host loads it.</summary>
    public class JobTests
    {
        [Fact]
        public void Load_WritesEveryDefaultReadsSavedValuesAndPatchesTheDeposit()
        {
            TextWriter stdout = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            using var scene = new PluginScene();
            System.Console.SetOut(stdout);

            Assert.Contains("OreHitboxVisualizer 1.0.0 loaded.", log.ToString());
            string cfg = scene.ConfigText;
            foreach (string line in new[]
                     {
                         "[1 - General]", "Enabled = true", "ToggleKey = L", "PickaxeOnly = true", "Mode = Collision",
                         "HideDistance = 40", "HideAfterSeconds = 0", "ShowNodeCount = true", "[2 - Appearance]",
                         "CollidingColor = FF2626FF", "FreeColor = 26FF33FF", "LineThickness = 0.03",
                         "HideHiddenEdges = true", "## Key to show / hide the hitboxes."
                     })
                Assert.Contains(line, cfg);
            Assert.True(cfg.IndexOf("[1 - General]") < cfg.IndexOf("Enabled = true"));
            Assert.True(cfg.IndexOf("[2 - Appearance]") < cfg.IndexOf("CollidingColor ="));

            // A saved value is read back on the next load.
            scene.Unload();
            scene.ConfigText = cfg.Replace("Mode = Collision", "Mode = Support").Replace("HideDistance = 40", "HideDistance = 12.5");
            scene.Load();
            Assert.Equal(HitboxMode.Support, Plugin.Mode.Value);
            Assert.Equal(12.5f, Plugin.HideDistance.Value);

            // Both patches are in: a hit draws a box and the hover text gets its count line.
            MineRock5 rock = scene.HitNewRock(s_origin, new Vector3(0f, 0.5f, 0f));
            Assert.Single(Boxes());
            Assert.StartsWith("Rock\n<size=80%>Nodes: 1", rock.GetHoverText());
        }

        [Fact]
        public void ToggleKey_FlipsEnabledSavesItAndShowsTheMessage()
        {
            using var scene = new PluginScene();
            Press();
            Assert.False(Plugin.Enabled.Value);
            Assert.Contains("Enabled = false", scene.ConfigText);
            Assert.Equal("Ore hitboxes: hidden", MessageHud.s_lastMessage);

            scene.Unload();
            scene.Load();
            Assert.False(Plugin.Enabled.Value);
            Localization.instance.m_language = "Spanish_LatAm";
            Press();
            Assert.True(Plugin.Enabled.Value);
            Assert.Equal("Hitbox de minerales: visible", MessageHud.s_lastMessage);
        }

        [Fact]
        public void BoxesOnHit_DrawTwelveRodsAndAMaskForEachAlivePiece()
        {
            using var scene = new PluginScene();
            MineRock5 rock = scene.AddRock(s_origin, new Vector3(0f, 0.5f, 0f), new Vector3(3f, 0.5f, 0f));
            scene.Hit(rock);
            Assert.Empty(Boxes());
            Frame();

            Assert.Equal(2, Boxes().Count);
            Mesh edges = Boxes()[0].gameObject.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(12 * 8, edges.vertices.Length);
            Assert.Equal(1.03f, edges.bounds.size.x, 4);
            Assert.Equal(2, Masks().Count);
            Assert.Equal(0.97f, Masks()[0].transform.localScale.y, 4);

            // The mined piece loses its box at the next refresh, not before.
            scene.Hit(rock, 1, 60f);
            Frame(0.05f);
            Assert.Equal(2, Boxes().Count);
            Frame(0.06f);
            Assert.Single(Boxes());
        }

        [Fact]
        public void CollisionColours_RedWhereAPieceTouchesTheWorldGreenElsewhere()
        {
            using var scene = new PluginScene();
            AddBox("Wall", "Default", new Vector3(-3f, 5f, 0f));
            Vector3 ground = new Vector3(0f, 0.5f, 0f), stacked = new Vector3(0f, 1.5f, 0f),
                floating = new Vector3(0f, 5f, 0f), walled = new Vector3(-2f, 5f, 0f);
            scene.HitNewRock(s_origin, ground, stacked, floating, walled);

            Assert.Equal("red", ColourAt(ground));
            Assert.Equal("green", ColourAt(stacked));
            Assert.Equal("green", ColourAt(floating));
            Assert.Equal("red", ColourAt(walled));
        }

        [Fact]
        public void SupportColours_RedWhereHeldUpGreenWhereLoose()
        {
            using var scene = new PluginScene();
            Plugin.Mode.Value = HitboxMode.Support;
            AddBox("Wall", "Default", new Vector3(-3f, 5f, 0f));
            scene.AddRock(s_origin, new Vector3(5f, 5f, 0f));
            Vector3 stacked = new Vector3(0f, 1.5f, 0f), floating = new Vector3(0f, 5f, 0f), walled = new Vector3(-2f, 5f, 0f),
                onLowerDeposit = new Vector3(4f, 5f, 0f);
            // Listed before the piece that holds it up, so its support spreads in a later pass.
            scene.HitNewRock(new Vector3(0f, 6f, 0f), stacked, floating, walled, onLowerDeposit, new Vector3(0f, 0.5f, 0f));

            Assert.Equal("red", ColourAt(new Vector3(0f, 0.5f, 0f)));
            Assert.Equal("red", ColourAt(stacked));
            Assert.Equal("green", ColourAt(floating));
            Assert.Equal("red", ColourAt(walled));
            Assert.Equal("red", ColourAt(onLowerDeposit));
        }

        [Fact]
        public void NodeCount_AddsTheCountLineInTheSettingsColours()
        {
            using var scene = new PluginScene();
            Plugin.FreeColor.Value = new Color(0f, 0f, 1f, 1f);
            MineRock5 rock = scene.AddRock(s_origin, new Vector3(0f, 0.5f, 0f), new Vector3(0f, 5f, 0f), new Vector3(3f, 5f, 0f));
            Assert.Equal("Rock\n<size=80%>Nodes: 3  ·  <color=#FF2626>1 colliding</color>  ·  <color=#0000FF>2 free</color></size>",
                rock.GetHoverText());
        }

        [Fact]
        public void Removal_FarPlayerDropsTheBoxesToggleHidesAndShowsThem()
        {
            using var scene = new PluginScene();
            scene.HitNewRock(s_origin, new Vector3(0f, 0.5f, 0f));
            Press();
            Assert.Empty(Boxes());
            Press();
            Assert.Single(Boxes());

            scene.Player.transform.position = new Vector3(41f, 0f, 0f);
            Frame();
            Assert.Empty(Boxes());
            scene.Player.transform.position = s_origin;
            Frame(1f);
            Assert.Empty(Boxes());
        }

        [Fact]
        public void AppearanceChange_RebuildsMaterialsAndBoxesWithTheNewValues()
        {
            using var scene = new PluginScene();
            scene.HitNewRock(s_origin, new Vector3(0f, 0.5f, 0f), new Vector3(0f, 5f, 0f));
            Material red = Boxes()[0].sharedMaterial, green = Boxes()[1].sharedMaterial, mask = Masks()[0].sharedMaterial;
            AssertMaterial(red, 3989, CompareFunction.LessEqual);
            AssertMaterial(green, 3991, CompareFunction.LessEqual);
            Assert.Equal(3990, mask.renderQueue);

            Plugin.CollidingColor.Value = new Color(1f, 0f, 1f, 1f);
            Frame(0.01f);
            Assert.True(red == null && green == null && mask == null);
            Assert.Equal(new Color(1f, 0f, 1f, 1f), Boxes()[0].sharedMaterial.color);
        }

        [Fact]
        public void Unload_RemovesThePatchesAndEverythingDrawn()
        {
            using var scene = new PluginScene();
            MineRock5 rock = scene.HitNewRock(s_origin, new Vector3(0f, 0.5f, 0f));
            scene.Unload();

            Assert.Empty(Object.FindObjectsOfType<MeshRenderer>());
            Assert.Empty(Object.FindObjectsOfType<Material>());
            Assert.Empty(Object.FindObjectsOfType<Mesh>());
            // A hit that still reached the plug-in would make its root object again.
            scene.Hit(rock);
            Assert.DoesNotContain(Object.FindObjectsOfType<GameObject>(), o => o.name == "OreHitboxVisualizer");
            Assert.Equal("Rock", rock.GetHoverText());
        }

        internal static void AssertMaterial(Material line, int queue, CompareFunction zTest)
        {
            Assert.Equal(queue, line.renderQueue);
            Assert.Equal((int)zTest, line.GetInt("_ZTest"));
            Assert.Equal(0, line.GetInt("_ZWrite"));
        }
    }
}
