using System.IO;
using OreHitboxVisualizer;
using UnityEngine;
using Xunit;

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
            File.WriteAllText(Path.Combine(BepInEx.Paths.ConfigPath, "OreHitboxVisualizer.ixrizo.cfg"),
                cfg.Replace("Mode = Collision", "Mode = Support").Replace("HideDistance = 40", "HideDistance = 12.5"));
            scene.Load();
            Assert.Equal(HitboxMode.Support, OreHitboxVisualizerPlugin.Mode.Value);
            Assert.Equal(12.5f, OreHitboxVisualizerPlugin.HideDistance.Value);

            // Both patches are in: a hit draws a box and the hover text gets its count line.
            MineRock5 rock = scene.AddRock(new Vector3(0f, 0f, 0f), new Vector3(0f, 0.5f, 0f));
            scene.Hit(rock);
            PluginScene.Frame();
            Assert.Single(PluginScene.Boxes());
            Assert.StartsWith("Rock\n<size=80%>Nodes: 1", rock.GetHoverText());
        }
    }
}
