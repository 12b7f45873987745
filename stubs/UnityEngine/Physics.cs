// Stand-in for the Unity engine's physics (Collider, BoxCollider, Rigidbody, LayerMask, Physics):
// overlaps are computed from the axis-aligned bounds of the live colliders in the scene.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger;

        public abstract Bounds bounds { get; }

        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
    }

    /// <summary>World bounds around its transform's position; scale is not applied.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public class Rigidbody : Component
    {
    }

    public static class LayerMask
    {
        // One fixed table; "character" is a layer outside the plug-in's mask.
        private static readonly string[] s_layers = { "Default", "character", "piece", "terrain", "static_solid", "Default_small" };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        /// <summary>Live colliders on active objects in the mask whose bounds meet the box, triggers included.</summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results,
            Quaternion orientation, int mask)
        {
            var box = new Bounds(center, halfExtents * 2f);
            int count = 0;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (count == results.Length)
                    break;
                if (collider.gameObject.activeInHierarchy && (mask & (1 << collider.gameObject.layer)) != 0
                    && collider.bounds.Intersects(box))
                    results[count++] = collider;
            }
            return count;
        }
    }
}
