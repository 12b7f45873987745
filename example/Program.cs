// Plays the host's part: loads the plug-in as BepInEx would, builds a deposit beside the player,
// hits it with a pickaxe, runs frames and prints what the plug-in drew.
using System.IO;
using BepInEx;
using OreHitboxVisualizer;
using UnityEngine;

// A folder of its own, emptied so every run starts from the defaults.
Paths.ConfigPath = Path.Combine(System.AppContext.BaseDirectory, "BepInEx", "config");
if (Directory.Exists(Paths.ConfigPath))
    Directory.Delete(Paths.ConfigPath, true);
var host = new GameObject("BepInEx_Manager");
host.AddComponent<OreHitboxVisualizerPlugin>();

var terrain = new GameObject("Terrain") { layer = LayerMask.NameToLayer("terrain") };
terrain.AddComponent<Heightmap>().m_width = 64f;
BoxCollider ground = terrain.AddComponent<BoxCollider>();
ground.center = new Vector3(0f, -5f, 0f);
ground.size = new Vector3(64f, 10f, 64f);

var playerObject = new GameObject("Player");
playerObject.transform.position = new Vector3(4f, 0f, 0f);
Player.m_localPlayer = playerObject.AddComponent<Player>();

var rockObject = new GameObject("rock_copper");
MineRock5 rock = rockObject.AddComponent<MineRock5>();
rock.m_name = "Copper deposit";
// Resting on the terrain, buried in it, resting on the first piece, floating free.
Collider[] pieces =
{
    AddPiece(new Vector3(0f, 0.5f, 0f)), AddPiece(new Vector3(2f, 0.25f, 0f)),
    AddPiece(new Vector3(0f, 1.5f, 0f)), AddPiece(new Vector3(-2f, 3f, 0f))
};

var hit = new HitData { m_skill = Skills.SkillType.Pickaxes, m_hitCollider = pieces[3], m_attacker = Player.m_localPlayer };
hit.m_damage.m_pickaxe = 10f;
rock.Damage(hit);
PlayerLoop.RunFrame();

foreach (MeshRenderer renderer in Object.FindObjectsOfType<MeshRenderer>())
{
    if (renderer.name != "Edges" || !renderer.gameObject.activeInHierarchy)
        continue;
    Color color = renderer.sharedMaterial.color;
    Vector3 center = renderer.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.center;
    System.Console.WriteLine("Box at " + center + ": " + (color.r > color.g ? "red" : "green"));
}
System.Console.WriteLine("Hover text: " + rock.GetHoverText());

Input.PressKey(KeyCode.L);
PlayerLoop.RunFrame();
Object.Destroy(host);

Collider AddPiece(Vector3 position)
{
    var piece = new GameObject("piece") { layer = LayerMask.NameToLayer("static_solid") };
    piece.transform.SetParent(rockObject.transform, false);
    piece.transform.position = position;
    BoxCollider collider = piece.AddComponent<BoxCollider>();
    rock.m_hitAreas.Add(new MineRock5.HitArea { m_collider = collider, m_health = 50f });
    return collider;
}
