/*
 * Tracks the ore deposit the local player last hit and draws a thick wireframe box around each
 * live hit area. Each box is coloured by whether it touches something outside the deposit
 * (Collision mode) or is held up (Support mode). OnRockHit registers the deposit in s_rocks, and
 * Tick, called every frame, drops it on distance, age or destruction and refreshes its RockVisual
 * at most every RefreshInterval seconds. Refreshes and the hover-text counts both run CollectAreas
 * and then ComputeStates. Shared meshes and materials are made on first use, OnAppearanceChanged
 * drops the materials and area visuals so they are rebuilt from current settings, and Shutdown
 * frees everything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace OreHitboxVisualizer
{
    internal static class HitboxManager
    {
        /// <summary>
        /// Minimum time between two refreshes and the lifetime of the node-count cache: with now =
        /// 5.0, the next refresh is allowed from 5.1.
        /// </summary>
        private const float RefreshInterval = 0.1f;

        /// <summary>
        /// Deposits currently drawn; OnRockHit clears the map before adding, so it never holds more
        /// than one entry.
        /// </summary>
        private static readonly Dictionary<MineRock5, RockVisual> s_rocks = new Dictionary<MineRock5, RockVisual>();
        /// <summary>
        /// Reused scratch list: entries are gathered during enumeration and removed afterwards,
        /// because removing from a Dictionary while enumerating it throws.
        /// </summary>
        private static readonly List<MineRock5> s_toRemove = new List<MineRock5>();
        /// <summary>
        /// Shared result buffer for OverlapBoxNonAlloc; contacts beyond its 128 slots are not
        /// returned.
        /// </summary>
        private static readonly Collider[] s_overlap = new Collider[128];

        /// <summary>
        /// Layer mask of the solid layers that are tested, built lazily in ComputeStates; zero
        /// means it has not been built yet.
        /// </summary>
        private static int s_mask;
        /// <summary>
        /// Terrain layer index, -1 until ComputeStates first runs; GivesSupport only reads it after
        /// that point.
        /// </summary>
        private static int s_terrainLayer = -1;
        /// <summary>
        /// Time.time from which Tick may refresh again; setting it to 0 forces a refresh on the
        /// next Tick.
        /// </summary>
        private static float s_nextRefresh;

        /// <summary>
        /// Parent of all visuals; switching its active state shows or hides every box at once.
        /// </summary>
        private static GameObject s_root;
        private static Mesh s_cubeMesh;
        private static Material s_lineColliding;
        private static Material s_lineFree;
        private static Material s_depthMask;

        /// <summary>
        /// The queues put colliding lines before the depth masks and free lines after them, so
        /// masks can hide free edges behind other boxes but never colliding ones.
        /// </summary>
        private const int CollidingLineQueue = 3989;
        private const int DepthMaskQueue = 3990;
        private const int FreeLineQueue = 3991;

        // Node count cache for the hover text (every frame), recomputed at most every 0.1 s
        private static MineRock5 s_countRock;
        private static float s_countValidUntil;
        private static int s_countTotal;
        private static int s_countColliding;
        /// <summary>
        /// Scratch arrays sized to the counted rock's area count, reallocated only when that count
        /// changes.
        /// </summary>
        private static bool[] s_countAlive;
        private static Bounds[] s_countBounds;
        private static bool[] s_countRed;

        /// <summary>Called from the MineRock5.Damage prefix on every hit; only the local player's hits count.</summary>
        public static void OnRockHit(MineRock5 rock, HitData hit)
        {
            // Hits on a deposit without hit areas, or hits without HitData, are ignored.
            if (rock == null || rock.m_hitAreas == null || hit == null)
                return;

            Player player = Player.m_localPlayer;
            if (player == null || hit.GetAttacker() != player)
                return;

            // With PickaxeOnly, a hit passes if it carries pickaxe damage or uses the Pickaxes
            // skill; only a hit with neither is skipped.
            if (OreHitboxVisualizerPlugin.PickaxeOnly.Value
                && hit.m_damage.m_pickaxe <= 0f && hit.m_skill != Skills.SkillType.Pickaxes)
                return;

            if (!s_rocks.TryGetValue(rock, out RockVisual visual))
            {
                // One deposit at a time: only the most recently hit deposit keeps its hitboxes
                ClearAll();
                // Parented under the shared root, so Tick's active toggle also covers the new
                // deposit.
                visual = new RockVisual(rock, GetRoot().transform);
                s_rocks[rock] = visual;
                // Makes the next Tick draw the new deposit at once instead of waiting up to 0.1 s.
                s_nextRefresh = 0f;
            }
            // Compared with HideAfterSeconds in Tick; updated on every accepted hit, including
            // hits on a deposit already shown.
            visual.LastHitTime = Time.time;
        }

        public static void Tick()
        {
            // Cheap exit on frames when nothing is tracked; in that case the root is not even
            // created.
            if (s_rocks.Count == 0)
                return;

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                // Without a local player there is no position to measure distance from, so every
                // visual is dropped.
                ClearAll();
                return;
            }

            float now = Time.time;
            float maxDistance = OreHitboxVisualizerPlugin.HideDistance.Value;
            float maxAge = OreHitboxVisualizerPlugin.HideAfterSeconds.Value;
            Vector3 playerPos = player.transform.position;

            s_toRemove.Clear();
            foreach (KeyValuePair<MineRock5, RockVisual> pair in s_rocks)
            {
                MineRock5 rock = pair.Key;
                // A deposit is dropped when destroyed (Unity's == reports destroyed objects as
                // null), fully mined, or farther than HideDistance. It is also dropped, when
                // HideAfterSeconds is above 0, after not being hit for that long: with maxAge 10
                // and a last hit at 3.0, it goes once now passes 13.0.
                if (rock == null || rock.m_allDestroyed
                    || Vector3.Distance(playerPos, rock.transform.position) > maxDistance
                    || (maxAge > 0f && now - pair.Value.LastHitTime > maxAge))
                    s_toRemove.Add(rock);
            }
            foreach (MineRock5 rock in s_toRemove)
            {
                s_rocks[rock].Destroy();
                s_rocks.Remove(rock);
            }

            bool show = OreHitboxVisualizerPlugin.Enabled.Value;
            GameObject root = GetRoot();
            // Enabled is mirrored onto the root; a change also forces a refresh, so a root that
            // has just been shown is never stale.
            if (root.activeSelf != show)
            {
                root.SetActive(show);
                s_nextRefresh = 0f;
            }
            // While the boxes are hidden, no physics queries run at all.
            if (!show || now < s_nextRefresh)
                return;

            s_nextRefresh = now + RefreshInterval;
            foreach (RockVisual visual in s_rocks.Values)
                visual.Refresh();
        }

        /// <summary>
        /// Destroys every visual and empties the map; the shared root, mesh and materials are kept
        /// for reuse.
        /// </summary>
        public static void ClearAll()
        {
            foreach (RockVisual visual in s_rocks.Values)
                visual.Destroy();
            s_rocks.Clear();
        }

        /// <summary>
        /// Full teardown; OnAppearanceChanged is reused here to free the three cached materials.
        /// </summary>
        public static void Shutdown()
        {
            ClearAll();
            OnAppearanceChanged();
            if (s_cubeMesh != null)
            {
                Object.Destroy(s_cubeMesh);
                s_cubeMesh = null;
            }
            if (s_root != null)
            {
                Object.Destroy(s_root);
                s_root = null;
            }
        }

        /// <summary>
        /// Drops the cached materials and each deposit's area visuals, while the RockVisual objects
        /// stay. The forced refresh then recreates them from the current colours, thickness and
        /// HideHiddenEdges, which are only read at creation.
        /// </summary>
        public static void OnAppearanceChanged()
        {
            DestroyMaterial(ref s_lineColliding);
            DestroyMaterial(ref s_lineFree);
            DestroyMaterial(ref s_depthMask);
            foreach (RockVisual visual in s_rocks.Values)
                visual.DestroyAreas();
            s_nextRefresh = 0f;
        }

        /// <summary>
        /// Number of alive nodes of the rock and how many of them hold a material contact with
        /// something outside its own deposit (same result the hitboxes are drawn with, cached to
        /// 0.1 s: the hover text asks every frame the player aims at the rock).
        /// </summary>
        public static void GetNodeCounts(MineRock5 rock, out int total, out int colliding)
        {
            float now = Time.time;
            // Cache hit only for the same deposit within 0.1 s of the last count; a different rock
            // always recomputes.
            if (rock == s_countRock && now < s_countValidUntil)
            {
                total = s_countTotal;
                colliding = s_countColliding;
                return;
            }

            int count = rock.m_hitAreas.Count;
            if (s_countAlive == null || s_countAlive.Length != count)
            {
                s_countAlive = new bool[count];
                s_countBounds = new Bounds[count];
                s_countRed = new bool[count];
            }
            CollectAreas(rock, s_countAlive, s_countBounds);
            ComputeStates(rock, s_countAlive, s_countBounds, s_countRed);

            total = 0;
            colliding = 0;
            // Example: with 5 alive areas of which 2 are red, total is 5 and colliding is 2; dead
            // areas are counted in neither.
            for (int i = 0; i < count; i++)
            {
                if (!s_countAlive[i])
                    continue;
                total++;
                if (s_countRed[i])
                    colliding++;
            }

            s_countRock = rock;
            s_countValidUntil = now + RefreshInterval;
            s_countTotal = total;
            s_countColliding = colliding;
        }

        /// <summary>
        /// Fills alive and bounds for the first alive.Length hit areas, so callers size both arrays
        /// to m_hitAreas.Count. An area is alive when it has health left and a collider whose
        /// object is active in the hierarchy. Bounds entries of dead areas keep old values and are
        /// not read.
        /// </summary>
        internal static void CollectAreas(MineRock5 rock, bool[] alive, Bounds[] bounds)
        {
            List<MineRock5.HitArea> areas = rock.m_hitAreas;
            for (int i = 0; i < alive.Length; i++)
            {
                MineRock5.HitArea area = areas[i];
                alive[i] = area.m_health > 0f && area.m_collider != null
                                              && area.m_collider.gameObject.activeInHierarchy;
                if (alive[i])
                    bounds[i] = area.m_collider.bounds;
            }
        }

        /// <summary>
        /// Sets red[i] for each alive area, with a meaning that depends on Mode. In Collision mode,
        /// red means the box touches something outside the deposit or lies partly below the
        /// terrain. In Support mode, red means the area is supported.
        /// </summary>
        internal static void ComputeStates(MineRock5 rock, bool[] alive, Bounds[] bounds, bool[] red)
        {
            // The layer lookups run only once, because s_mask stays non-zero afterwards.
            if (s_mask == 0)
            {
                s_mask = LayerMask.GetMask("piece", "Default", "static_solid", "Default_small", "terrain");
                s_terrainLayer = LayerMask.NameToLayer("terrain");
            }

            int count = alive.Length;
            // Cleared first because the arrays are reused between calls and Support mode builds on
            // marks set earlier in the same call.
            for (int i = 0; i < count; i++)
                red[i] = false;

            if (OreHitboxVisualizerPlugin.Mode.Value == HitboxMode.Collision)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!alive[i])
                        continue;
                    Collider own = rock.m_hitAreas[i].m_collider;
                    Bounds b = bounds[i];
                    // Queries an axis-aligned box built from the collider's world bounds, the same
                    // box that is drawn, rather than the collider's own rotated shape.
                    int n = Physics.OverlapBoxNonAlloc(b.center, b.extents, s_overlap, Quaternion.identity, s_mask);
                    for (int j = 0; j < n; j++)
                    {
                        if (!IsValidContact(s_overlap[j], own))
                            continue;
                        // Contacts with other hit areas of the same deposit do not count in
                        // Collision mode.
                        if (rock.GetAreaIndex(s_overlap[j]) >= 0)
                            continue;
                        red[i] = true;
                        break;
                    }
                    // An area that touches nothing can still turn red when part of its bottom face
                    // lies below the terrain.
                    if (!red[i] && IsBelowGround(b))
                        red[i] = true; // buried below the terrain surface
                }
                return;
            }

            // Support spreads in passes: an unmarked area becomes marked when it touches terrain,
            // static world geometry, a lower piece of another deposit, or an already marked area
            // of this rock. Example: A rests on the ground, B on A and C on B, with indices C=0,
            // B=1, A=2. Pass 1 marks only A, pass 2 marks B and pass 3 marks C.
            for (int iteration = 0; iteration < 3; iteration++)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!alive[i] || red[i])
                        continue;
                    Collider own = rock.m_hitAreas[i].m_collider;
                    Bounds b = bounds[i];
                    int n = Physics.OverlapBoxNonAlloc(b.center, b.extents, s_overlap, Quaternion.identity, s_mask);
                    for (int j = 0; j < n; j++)
                    {
                        Collider other = s_overlap[j];
                        if (!IsValidContact(other, own))
                            continue;
                        if (GivesSupport(rock, other, red))
                        {
                            red[i] = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Samples the terrain height under the bottom face at its centre and four corners; any
        /// sample above min.y counts as buried.
        /// </summary>
        private static bool IsBelowGround(Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            Vector3 center = bounds.center;
            return BelowGroundAt(center.x, center.z, min.y) || BelowGroundAt(min.x, min.z, min.y)
                   || BelowGroundAt(min.x, max.z, min.y) || BelowGroundAt(max.x, min.z, min.y)
                   || BelowGroundAt(max.x, max.z, min.y);
        }

        private static bool BelowGroundAt(float x, float z, float y)
        {
            // A point where GetHeight returns false counts as not below ground.
            return Heightmap.GetHeight(new Vector3(x, y, z), out float h) && y < h;
        }

        private static bool IsValidContact(Collider other, Collider own)
        {
            // Excludes the area's own collider, colliders attached to a rigidbody, and triggers.
            return other != null && other != own && other.attachedRigidbody == null && !other.isTrigger;
        }

        /// <summary>
        /// The supported array holds the marks made so far, so an area of the same deposit only
        /// gives support once it has been marked itself.
        /// </summary>
        private static bool GivesSupport(MineRock5 rock, Collider other, bool[] supported)
        {
            if (other.gameObject.layer == s_terrainLayer)
                return true;

            // The parent search lets a collider on a child object find the destructible component
            // on one of its parents.
            var destructible = other.gameObject.GetComponentInParent<IDestructible>();
            if (destructible == null)
                return true; // static world piece (building, wall, floor...)
            if (destructible == rock)
            {
                int index = rock.GetAreaIndex(other);
                if (index >= 0)
                    return supported[index];
            }
            // A part of another deposit (or an undetected part of this one): supported if it is below the rock
            return other.transform.position.y < rock.transform.position.y;
        }

        /// <summary>
        /// Created lazily and marked DontDestroyOnLoad so it survives scene changes; Shutdown
        /// destroys it.
        /// </summary>
        private static GameObject GetRoot()
        {
            if (s_root == null)
            {
                s_root = new GameObject("OreHitboxVisualizer");
                Object.DontDestroyOnLoad(s_root);
            }
            return s_root;
        }

        /// <summary>
        /// Shared unit cube, used both as the depth-mask shape and as the building block of every
        /// edge rod.
        /// </summary>
        internal static Mesh CubeMesh
        {
            get
            {
                if (s_cubeMesh == null)
                    s_cubeMesh = BuildUnitCube();
                return s_cubeMesh;
            }
        }

        /// <summary>
        /// Invisible writer for the Z buffer only: it hides lines that are behind a nearer surface.
        /// </summary>
        internal static Material GetDepthMaskMaterial()
        {
            // Blend Zero/One leaves the colour buffer unchanged; with ZWrite on and back-face
            // culling, only the depth of the box's front faces is written.
            if (s_depthMask == null)
                s_depthMask = CreateMaterial(Color.white, DepthMaskQueue, CompareFunction.LessEqual,
                    true, BlendMode.Zero, BlendMode.One, CullMode.Back);
            return s_depthMask;
        }

        /// <summary>
        /// Line material of one state, made on first use from the current settings and kept until
        /// OnAppearanceChanged drops it. Lines test depth only with HideHiddenEdges and never write it.
        /// </summary>
        internal static Material GetLineMaterial(bool colliding)
        {
            // A ref local, so the lazy creation writes straight into whichever static field
            // matches the state.
            ref Material mat = ref colliding ? ref s_lineColliding : ref s_lineFree;
            if (mat == null)
                mat = CreateMaterial(
                    colliding ? OreHitboxVisualizerPlugin.CollidingColor.Value : OreHitboxVisualizerPlugin.FreeColor.Value,
                    colliding ? CollidingLineQueue : FreeLineQueue,
                    OreHitboxVisualizerPlugin.HideHiddenEdges.Value ? CompareFunction.LessEqual : CompareFunction.Always,
                    false, BlendMode.SrcAlpha, BlendMode.OneMinusSrcAlpha, CullMode.Off);
            return mat;
        }

        /// <summary>
        /// Builds a material on Unity's built-in Hidden/Internal-Colored shader; its blend, cull
        /// and depth state are set through the _SrcBlend, _DstBlend, _Cull, _ZWrite and _ZTest
        /// properties.
        /// </summary>
        private static Material CreateMaterial(Color color, int renderQueue, CompareFunction zTest,
            bool zWrite, BlendMode src, BlendMode dst, CullMode cull)
        {
            var mat = new Material(Shader.Find("Hidden/Internal-Colored"));
            // HideAndDontSave keeps the material out of the hierarchy and saved scenes, so it has
            // to be destroyed explicitly, as DestroyMaterial does.
            mat.hideFlags = HideFlags.HideAndDontSave;
            mat.color = color;
            mat.renderQueue = renderQueue;
            mat.SetInt("_SrcBlend", (int)src);
            mat.SetInt("_DstBlend", (int)dst);
            mat.SetInt("_Cull", (int)cull);
            mat.SetInt("_ZWrite", zWrite ? 1 : 0);
            mat.SetInt("_ZTest", (int)zTest);
            return mat;
        }

        private static void DestroyMaterial(ref Material mat)
        {
            if (mat != null)
                Object.Destroy(mat);
            // Nulled in every case, so the getters build a fresh material on their next call.
            mat = null;
        }

        /// <summary>
        /// Eight corners at ±0.5 and 12 triangles, so scaling by a size vector gives a box of
        /// exactly that size around the origin.
        /// </summary>
        private static Mesh BuildUnitCube()
        {
            var vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f),
                new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f),
                new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f),
                new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f)
            };
            var triangles = new[]
            {
                0, 2, 1, 0, 3, 2, // back
                4, 5, 6, 4, 6, 7, // front
                0, 1, 5, 0, 5, 4, // bottom
                3, 6, 2, 3, 7, 6, // top
                0, 4, 7, 0, 7, 3, // -x
                1, 2, 6, 1, 6, 5  // +x
            };
            var colors = new Color[vertices.Length];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = Color.white;

            var mesh = new Mesh();
            mesh.name = "OreHitbox_Cube";
            mesh.hideFlags = HideFlags.HideAndDontSave;
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.colors = colors;
            // Bounds are recalculated from the vertices so that renderer culling uses the cube's
            // real extent.
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Thick wireframe box: 12 square rods along the box edges (a rod keeps its full width from every angle).
        /// </summary>
        internal static Mesh BuildEdgeMesh(Bounds bounds, float thickness)
        {
            // Example: a 2x1x1 box with thickness 0.03 gets four x rods measuring 2.03x0.03x0.03,
            // centred on the box's x centre. Each rod reaches 0.015 past both corners, so rods
            // meet at the corners without gaps.
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            Vector3 center = bounds.center;
            Vector3 size = bounds.size;
            CombineInstance[] combine = new CombineInstance[12];
            int n = 0;
            // Each edge is fixed by the min or max of two axes; these pairs feed the nested loops,
            // giving 4 edges per axis.
            float[] xs = { min.x, max.x };
            float[] ys = { min.y, max.y };
            float[] zs = { min.z, max.z };
            // 4 edges along x
            foreach (float y in ys)
                foreach (float z in zs)
                    combine[n++] = Edge(new Vector3(center.x, y, z), new Vector3(size.x + thickness, thickness, thickness));
            // 4 edges along y
            foreach (float x in xs)
                foreach (float z in zs)
                    combine[n++] = Edge(new Vector3(x, center.y, z), new Vector3(thickness, size.y + thickness, thickness));
            // 4 edges along z
            foreach (float x in xs)
                foreach (float y in ys)
                    combine[n++] = Edge(new Vector3(x, y, center.z), new Vector3(thickness, thickness, size.z + thickness));

            var mesh = new Mesh();
            mesh.name = "OreHitbox_Edges";
            mesh.hideFlags = HideFlags.HideAndDontSave;
            // The vertices are in the world coordinates of the bounds, so the mesh only lines up
            // while its GameObject chain stays at the origin with no rotation or scale.
            mesh.CombineMeshes(combine, true, true); // merge into 1 sub-mesh
            return mesh;
        }

        /// <summary>
        /// One rod: the shared unit cube scaled to size and moved to center.
        /// </summary>
        private static CombineInstance Edge(Vector3 center, Vector3 size)
        {
            return new CombineInstance
            {
                mesh = CubeMesh,
                transform = Matrix4x4.TRS(center, Quaternion.identity, size)
            };
        }
    }
}
