// Stand-in for the Unity engine's rendering types (Shader, Material, Mesh, MeshFilter, MeshRenderer
// and the UnityEngine.Rendering enums): no renderer is rebuilt, these hold what they are given.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    // Unity's numbers.
    public enum CompareFunction { LessEqual = 4, Always = 8 }

    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }

    public enum CullMode { Off = 0, Back = 2 }

    public enum ShadowCastingMode { Off = 0 }

    public enum LightProbeUsage { Off = 0 }

    public enum ReflectionProbeUsage { Off = 0 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Shader
    {
        public string name;

        /// <summary>
        /// Always returns a new shader with the given name. Unity's Shader.Find gives null when no
        /// shader of that name is available.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();

        public readonly Shader shader;
        public Color color;
        public int renderQueue;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetInt(string name, int value) => m_ints[name] = value;

        public int GetInt(string name) => m_ints.TryGetValue(name, out int value) ? value : 0;
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Appends each instance's vertices, moved through its matrix, and its triangles.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // Starts from the mesh's own vertices and triangles, ignores mergeSubMeshes and
            // carries no colours across. Unity's CombineMeshes replaces the mesh's contents with
            // the combined ones.
            var newVertices = new List<Vector3>(vertices);
            var newTriangles = new List<int>(triangles);
            foreach (CombineInstance instance in combine)
            {
                int offset = newVertices.Count;
                foreach (Vector3 v in instance.mesh.vertices)
                    newVertices.Add(useMatrices ? instance.transform.MultiplyPoint3x4(v) : v);
                foreach (int index in instance.mesh.triangles)
                    newTriangles.Add(index + offset);
            }
            vertices = newVertices.ToArray();
            triangles = newTriangles.ToArray();
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
        public LightProbeUsage lightProbeUsage;
        public ReflectionProbeUsage reflectionProbeUsage;
        public Material sharedMaterial;
    }
}
