using System;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using static OreHitboxVisualizer.Tests.PluginScene;
using Plugin = OreHitboxVisualizer.OreHitboxVisualizerPlugin;

namespace OreHitboxVisualizer.Tests
{
    /// <summary>The rules and branches that the jobs rest on, related cases grouped.</summary>
    public class RuleTests
    {
        [Fact]
        public void Hits_CountOnlyFromTheLocalPlayerWithThePickaxeWhenPickaxeOnly()
        {
            using var scene = new PluginScene();
            Player stranger = new GameObject("Stranger").AddComponent<Player>();
            float x = 0f;
            // Each case hits a new deposit, which replaces the one drawn before it.
            bool Counts(float pickaxe, Skills.SkillType skill, Character attacker = null)
            {
                var piece = new Vector3(x += 3f, 5f, 0f);
                scene.Hit(scene.AddRock(s_origin, piece), 0, pickaxe, skill, attacker);
                Frame();
                return ColourAt(piece) != null && Boxes().Count == 1;
            }

            Assert.False(Counts(10f, Skills.SkillType.Pickaxes, stranger));
            Assert.True(Counts(10f, Skills.SkillType.None));
            Assert.True(Counts(0f, Skills.SkillType.Pickaxes));
            Assert.False(Counts(0f, Skills.SkillType.Swords));
            Plugin.PickaxeOnly.Value = false;
            Assert.True(Counts(0f, Skills.SkillType.Swords));

            // A hit that destroys its piece still registers the deposit: the other piece is drawn.
            MineRock5 rock = scene.AddRock(s_origin, new Vector3(20f, 5f, 0f), new Vector3(22f, 5f, 0f));
            scene.Hit(rock, 0, 60f);
            Frame();
            Assert.Equal("green", ColourAt(new Vector3(22f, 5f, 0f)));
            Assert.Single(Boxes());
        }

        [Fact]
        public void Collision_IgnoresTriggersMovingBodiesOtherLayersAndItsOwnDeposit()
        {
            using var scene = new PluginScene();
            AddBox("Trigger", "Default", new Vector3(-1f, 5f, 0f)).isTrigger = true;
            AddBox("Moving", "Default", new Vector3(-1f, 8f, 0f)).gameObject.AddComponent<Rigidbody>();
            AddBox("Character", "character", new Vector3(-1f, 11f, 0f));
            // Terrain at 5 m with no collider of its own, far from the rest.
            var hill = new GameObject("Hill");
            hill.transform.position = new Vector3(200f, 5f, 0f);
            hill.AddComponent<Heightmap>().m_width = 10f;
            Vector3 buried = new Vector3(203f, 5.2f, 3f);
            scene.HitNewRock(s_origin, new Vector3(0f, 5f, 0f), new Vector3(0f, 8f, 0f),
                new Vector3(0f, 11f, 0f), new Vector3(0f, 14f, 0f), new Vector3(0f, 15f, 0f), buried);

            Assert.Equal(5, Boxes().FindAll(b => b.sharedMaterial.color.g > 0.5f).Count);
            Assert.Equal("red", ColourAt(buried));
        }

        [Fact]
        public void Support_SpreadsThreeLinksAndOnlyFromLowerDeposits()
        {
            using var scene = new PluginScene();
            Plugin.Mode.Value = HitboxMode.Support;
            scene.AddRock(new Vector3(0f, 10f, 0f), new Vector3(10f, 5f, 0f));
            Vector3 onHigherDeposit = new Vector3(9f, 5f, 0f);
            // Listed from the top down, so each pass adds one link.
            scene.HitNewRock(s_origin, new Vector3(0f, 4.5f, 0f), new Vector3(0f, 3.5f, 0f),
                new Vector3(0f, 2.5f, 0f), new Vector3(0f, 1.5f, 0f), new Vector3(0f, 0.5f, 0f), onHigherDeposit);

            Assert.Equal("red", ColourAt(new Vector3(0f, 2.5f, 0f)));
            Assert.Equal("green", ColourAt(new Vector3(0f, 3.5f, 0f)));
            Assert.Equal("green", ColourAt(onHigherDeposit));
        }

        [Fact]
        public void NodeCount_HiddenWhenOffWordsByModeAndLanguageCachedForOneTenth()
        {
            using var scene = new PluginScene();
            MineRock5 rock = scene.AddRock(s_origin, new Vector3(0f, 0.5f, 0f), new Vector3(0f, 5f, 0f));
            MineRock5 other = scene.AddRock(s_origin, new Vector3(5f, 5f, 0f));
            Plugin.Enabled.Value = false;
            Assert.Equal("Rock", rock.GetHoverText());
            Plugin.Enabled.Value = true;
            Plugin.ShowNodeCount.Value = false;
            Assert.Equal("Rock", rock.GetHoverText());
            Plugin.ShowNodeCount.Value = true;

            Plugin.Mode.Value = HitboxMode.Support;
            Localization.instance.m_language = "Spanish";
            Assert.Equal("Rock\n<size=80%>Nodos: 2  ·  <color=#FF2626>1 sostenidos</color>  ·  <color=#26FF33>1 sueltos</color></size>",
                rock.GetHoverText());

            scene.Hit(rock, 1, 60f);
            Assert.Contains("Nodos: 2", rock.GetHoverText());
            Assert.Contains("Nodos: 1  ·  <color=#FF2626>0", other.GetHoverText());
            Frame(0.2f);
            Assert.Contains("Nodos: 1  ·  <color=#FF2626>1", rock.GetHoverText());
        }

        [Fact]
        public void ToggleKey_IgnoredWithoutPlayerOrWhileTextOrMenuHasFocus()
        {
            using var scene = new PluginScene();
            Action[] blockers =
            {
                () => Player.m_localPlayer = null, () => Chat.instance.m_hasFocus = true, () => Console.s_visible = true,
                () => TextInput.s_visible = true, () => Minimap.s_inTextInput = true, () => Menu.s_visible = true
            };
            foreach (Action block in blockers)
            {
                block();
                Press();
                Assert.True(Plugin.Enabled.Value);
                scene.ClearBlockers();
            }
        }

        [Fact]
        public void Removal_ByAgeMinedOutDestroyedOrWithoutPlayer()
        {
            using var scene = new PluginScene();
            MineRock5 Drawn()
            {
                MineRock5 rock = scene.HitNewRock(s_origin, new Vector3(0f, 0.5f, 0f));
                Assert.Single(Boxes());
                return rock;
            }

            Drawn();
            Frame(100f);
            Assert.Single(Boxes());
            Plugin.HideAfterSeconds.Value = 5f;
            Drawn();
            Frame(4f);
            Assert.Single(Boxes());
            Frame(2f);
            Assert.Empty(Boxes());

            Drawn().m_allDestroyed = true;
            Frame();
            Assert.Empty(Boxes());
            UnityEngine.Object.Destroy(Drawn().gameObject);
            Frame();
            Assert.Empty(Boxes());
            Drawn();
            Player.m_localPlayer = null;
            Frame();
            Assert.Empty(Boxes());
        }

        [Fact]
        public void Appearance_EachSettingRebuildsTheBoxesAtTheNextFrame()
        {
            using var scene = new PluginScene();
            scene.HitNewRock(s_origin, new Vector3(0f, 0.5f, 0f));
            Plugin.LineThickness.Value = 0.1f;
            Frame(0.01f);
            Assert.Equal(1.1f, Boxes()[0].gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.size.z, 4);

            Plugin.HideHiddenEdges.Value = false;
            Frame(0.01f);
            Assert.Empty(Masks());
            JobTests.AssertMaterial(Boxes()[0].sharedMaterial, 3989, CompareFunction.Always);
        }

        [Fact]
        public void SettingsFile_UnknownEnumNameFallsBackToTheDefault()
        {
            using var scene = new PluginScene();
            scene.Unload();
            scene.ConfigText = scene.ConfigText.Replace("Mode = Collision", "Mode = Sideways");
            scene.Load();
            Assert.Equal(HitboxMode.Collision, Plugin.Mode.Value);
        }
    }
}
