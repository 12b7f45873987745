using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;
using Xunit;

// The plug-in, its settings and Harmony's patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OreHitboxVisualizer.Tests
{
    /// <summary>
    /// Plays the host for one test: a config folder of its own, flat terrain at y = 0, a local player
    /// at the origin and the plug-in loaded through AddComponent. Disposing clears the scene.
    /// </summary>
    internal sealed class PluginScene : IDisposable
    {
        public static readonly Vector3 s_origin = new Vector3(0f, 0f, 0f);

        private GameObject m_host;

        public PluginScene()
        {
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "ohv-tests", Guid.NewGuid().ToString("N"));
            Localization.instance.m_language = "English";
            MessageHud.s_lastMessage = null;

            var terrain = new GameObject("Terrain") { layer = LayerMask.NameToLayer("terrain") };
            terrain.AddComponent<Heightmap>().m_width = 100f;
            BoxCollider ground = terrain.AddComponent<BoxCollider>();
            ground.center = new Vector3(0f, -5f, 0f);
            ground.size = new Vector3(100f, 10f, 100f);

            Player = new GameObject("Player").AddComponent<Player>();
            ClearBlockers();
            Load();
        }

        public Player Player { get; }

        public string ConfigText
        {
            get => File.ReadAllText(Path.Combine(Paths.ConfigPath, "OreHitboxVisualizer.ixrizo.cfg"));
            set => File.WriteAllText(Path.Combine(Paths.ConfigPath, "OreHitboxVisualizer.ixrizo.cfg"), value);
        }

        /// <summary>Puts the local player back and takes the focus from every text field and menu.</summary>
        public void ClearBlockers()
        {
            Player.m_localPlayer = Player;
            Chat.instance.m_hasFocus = Console.s_visible = TextInput.s_visible = Minimap.s_inTextInput = Menu.s_visible = false;
        }

        public void Load()
        {
            m_host = new GameObject("BepInEx_Manager");
            m_host.AddComponent<OreHitboxVisualizerPlugin>();
        }

        public void Unload() => UnityEngine.Object.Destroy(m_host);

        /// <summary>A deposit at the position with one 1 m piece centred at each given point.</summary>
        public MineRock5 AddRock(Vector3 position, params Vector3[] pieces)
        {
            var rockObject = new GameObject("rock");
            rockObject.transform.position = position;
            MineRock5 rock = rockObject.AddComponent<MineRock5>();
            foreach (Vector3 center in pieces)
            {
                var piece = new GameObject("piece") { layer = LayerMask.NameToLayer("static_solid") };
                piece.transform.SetParent(rockObject.transform, false);
                piece.transform.position = center;
                rock.m_hitAreas.Add(new MineRock5.HitArea { m_collider = piece.AddComponent<BoxCollider>(), m_health = 50f });
            }
            return rock;
        }

        /// <summary>A deposit hit by the local player's pickaxe, and the frame after the hit.</summary>
        public MineRock5 HitNewRock(Vector3 position, params Vector3[] pieces)
        {
            MineRock5 rock = AddRock(position, pieces);
            Hit(rock);
            Frame();
            return rock;
        }

        /// <summary>A 1 m box collider outside any deposit.</summary>
        public static BoxCollider AddBox(string name, string layer, Vector3 position)
        {
            var box = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
            box.transform.position = position;
            return box.AddComponent<BoxCollider>();
        }

        /// <summary>Hits a piece through MineRock5.Damage, by default a pickaxe hit by the local player.</summary>
        public void Hit(MineRock5 rock, int piece = 0, float pickaxe = 10f,
            Skills.SkillType skill = Skills.SkillType.Pickaxes, Character attacker = null)
        {
            var hit = new HitData { m_skill = skill, m_hitCollider = rock.m_hitAreas[piece].m_collider, m_attacker = attacker ?? Player };
            hit.m_damage.m_pickaxe = pickaxe;
            rock.Damage(hit);
        }

        public static void Frame(float seconds = 0.02f) => PlayerLoop.RunFrame(seconds);

        /// <summary>Presses the toggle key for one frame.</summary>
        public static void Press()
        {
            Input.PressKey(KeyCode.L);
            Frame();
        }

        /// <summary>The drawn line boxes: live, active "Edges" renderers.</summary>
        public static List<MeshRenderer> Boxes() => Renderers("Edges");

        public static List<MeshRenderer> Masks() => Renderers("DepthMask");

        private static List<MeshRenderer> Renderers(string name)
        {
            var found = new List<MeshRenderer>();
            foreach (MeshRenderer renderer in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())
                if (renderer.name == name && renderer.gameObject.activeInHierarchy)
                    found.Add(renderer);
            return found;
        }

        /// <summary>"red" or "green" for the box drawn around the centre, null when none is.</summary>
        public static string ColourAt(Vector3 center)
        {
            foreach (MeshRenderer box in Boxes())
                if (Vector3.Distance(box.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.center, center) < 0.001f)
                    return box.sharedMaterial.color.r > box.sharedMaterial.color.g ? "red" : "green";
            return null;
        }

        /// <summary>Destroying every object unloads the plug-in with the rest of the scene.</summary>
        public void Dispose()
        {
            foreach (GameObject gameObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
                UnityEngine.Object.Destroy(gameObject);
            Player.m_localPlayer = null;
            Directory.Delete(Paths.ConfigPath, true);
        }
    }
}
