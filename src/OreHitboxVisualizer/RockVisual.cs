/*
 * Holds the drawn boxes of one deposit: RockVisual owns a child object under the shared root and
 * one AreaVisual per live hit area. On each Refresh it recomputes states through HitboxManager and
 * creates, replaces or removes AreaVisuals to match. An AreaVisual is an edge mesh plus, with
 * HideHiddenEdges, an invisible depth-mask cube, and it only swaps its material when its state
 * changes.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace OreHitboxVisualizer
{
    internal class RockVisual
    {
        /// <summary>
        /// Time.time of the last accepted hit, set by HitboxManager.OnRockHit and read by Tick.
        /// </summary>
        public float LastHitTime;

        private readonly MineRock5 m_rock;
        private readonly GameObject m_root;
        private AreaVisual[] m_areas;
        private bool[] m_alive;
        private Bounds[] m_bounds;
        private bool[] m_red;

        public RockVisual(MineRock5 rock, Transform parent)
        {
            m_rock = rock;
            m_root = new GameObject("OreHitbox_" + rock.name);
            // false keeps the local transform at identity under the shared root, which the
            // world-space edge meshes rely on.
            m_root.transform.SetParent(parent, false);
        }

        public void Refresh()
        {
            int count = m_rock.m_hitAreas.Count;
            // On the first refresh, or when the hit-area count changes, all per-area arrays are
            // rebuilt.
            if (m_areas == null || m_areas.Length != count)
            {
                DestroyAreas();
                m_areas = new AreaVisual[count];
                m_alive = new bool[count];
                m_bounds = new Bounds[count];
                m_red = new bool[count];
            }

            HitboxManager.CollectAreas(m_rock, m_alive, m_bounds);
            HitboxManager.ComputeStates(m_rock, m_alive, m_bounds, m_red);

            for (int i = 0; i < count; i++)
            {
                if (!m_alive[i])
                {
                    if (m_areas[i] != null)
                    {
                        m_areas[i].Destroy();
                        m_areas[i] = null;
                    }
                    continue;
                }

                // Bounds are compared by value: a moved or resized collider gets a fresh mesh,
                // while unchanged ones are kept.
                if (m_areas[i] == null || m_areas[i].Bounds != m_bounds[i])
                {
                    m_areas[i]?.Destroy();
                    m_areas[i] = new AreaVisual(m_root.transform, m_bounds[i]);
                }
                // Called every refresh; SetColliding ignores calls that repeat the current state.
                m_areas[i].SetColliding(m_red[i]);
            }
        }

        /// <summary>
        /// Keeps the array and its length, so the next Refresh recreates each alive entry;
        /// OnAppearanceChanged relies on this.
        /// </summary>
        public void DestroyAreas()
        {
            if (m_areas == null)
                return;
            for (int i = 0; i < m_areas.Length; i++)
            {
                m_areas[i]?.Destroy();
                m_areas[i] = null;
            }
        }

        /// <summary>
        /// Object.Destroy takes effect at the end of the frame; children under m_root go with it.
        /// </summary>
        public void Destroy()
        {
            DestroyAreas();
            if (m_root != null)
                Object.Destroy(m_root);
        }
    }

    internal class AreaVisual
    {
        public readonly Bounds Bounds;

        private readonly GameObject m_edges;
        private readonly Mesh m_edgeMesh;
        private readonly MeshRenderer m_edgeRenderer;
        private readonly GameObject m_mask;
        /// <summary>
        /// Null until the first SetColliding call, so that call always assigns a material.
        /// </summary>
        private bool? m_colliding;

        public AreaVisual(Transform parent, Bounds bounds)
        {
            Bounds = bounds;
            // The 0.001 floor keeps rods and mask at a positive size when the setting is 0 or
            // negative.
            float thickness = Mathf.Max(0.001f, OreHitboxVisualizerPlugin.LineThickness.Value);

            m_edgeMesh = HitboxManager.BuildEdgeMesh(bounds, thickness);
            m_edges = new GameObject("Edges");
            m_edges.transform.SetParent(parent, false);
            var edgeFilter = m_edges.AddComponent<MeshFilter>();
            edgeFilter.sharedMesh = m_edgeMesh;
            m_edgeRenderer = SetupRenderer(m_edges.AddComponent<MeshRenderer>());

            if (OreHitboxVisualizerPlugin.HideHiddenEdges.Value)
            {
                m_mask = new GameObject("DepthMask");
                m_mask.transform.SetParent(parent, false);
                m_mask.transform.position = bounds.center; // same orientation as the edges, scaled inside them
                // Example: size 2x1x1 with thickness 0.03 gives 1.97x0.97x0.97, so the mask faces
                // meet the rods' inner faces and never cover the box's own edges; each axis is
                // floored at 0.001.
                m_mask.transform.localScale = Vector3.Max(bounds.size - Vector3.one * thickness, Vector3.one * 0.001f);
                var maskFilter = m_mask.AddComponent<MeshFilter>();
                maskFilter.sharedMesh = HitboxManager.CubeMesh;
                MeshRenderer maskRenderer = SetupRenderer(m_mask.AddComponent<MeshRenderer>());
                maskRenderer.sharedMaterial = HitboxManager.GetDepthMaskMaterial();
            }
        }

        private static MeshRenderer SetupRenderer(MeshRenderer renderer)
        {
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            return renderer;
        }

        public void SetColliding(bool colliding)
        {
            if (m_colliding == colliding)
                return;
            m_colliding = colliding;
            // The material is shared by every area in that state and is never destroyed here.
            m_edgeRenderer.sharedMaterial = HitboxManager.GetLineMaterial(colliding);
        }

        public void Destroy()
        {
            Object.Destroy(m_edges); // renderer freed with the GameObject
            // The edge mesh is created per area and is not owned by the GameObject, so it is
            // destroyed separately; the shared cube mesh and materials stay.
            Object.Destroy(m_edgeMesh);
            if (m_mask != null)
                Object.Destroy(m_mask);
        }
    }
}
