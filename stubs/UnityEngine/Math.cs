// Stand-in for the Unity engine's math and colour types (Vector3, Quaternion, Matrix4x4, Bounds,
// Color, ColorUtility, Mathf): the engine can't be had here. No rotation is modelled.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));

        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
    }

    public struct Quaternion
    {
        /// <summary>
        /// Has no fields, so all rotations are alike here. Unity's Quaternion holds four
        /// components, and its identity differs from its default.
        /// </summary>
        public static Quaternion identity => default;
    }

    /// <summary>Translation and scale only: TRS takes the identity rotation.</summary>
    public struct Matrix4x4
    {
        private Vector3 m_translation;
        private Vector3 m_scale;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4 { m_translation = pos, m_scale = s };

        public Vector3 MultiplyPoint3x4(Vector3 point) =>
            new Vector3(point.x * m_scale.x, point.y * m_scale.y, point.z * m_scale.z) + m_translation;
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size => extents * 2f;

        public Vector3 min => center - extents;

        public Vector3 max => center + extents;

        /// <summary>Touching faces count as intersecting.</summary>
        public bool Intersects(Bounds other) =>
            min.x <= other.max.x && max.x >= other.min.x && min.y <= other.max.y && max.y >= other.min.y
            && min.z <= other.max.z && max.z >= other.min.z;

        /// <summary>
        /// Compares the floats exactly. Unity compares centre and extents as Vector3s, whose ==
        /// treats nearly equal vectors as equal.
        /// </summary>
        public static bool operator ==(Bounds a, Bounds b) =>
            a.center.x == b.center.x && a.center.y == b.center.y && a.center.z == b.center.z
            && a.extents.x == b.extents.x && a.extents.y == b.extents.y && a.extents.z == b.extents.z;

        public static bool operator !=(Bounds a, Bounds b) => !(a == b);

        public override bool Equals(object other) => other is Bounds b && this == b;

        public override int GetHashCode() => center.GetHashCode() ^ extents.GetHashCode();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b);

        public static string ToHtmlStringRGBA(Color c) => ToHtmlStringRGB(c) + Hex(c.a);

        /// <summary>Reads "#RRGGBB" or "#RRGGBBAA".</summary>
        public static bool TryParseHtmlString(string html, out Color color)
        {
            color = Color.white;
            // Reads only the six- and eight-digit forms. Unity's TryParseHtmlString also accepts
            // #RGB, #RGBA and colour names such as red.
            if (html == null || !html.StartsWith("#") || (html.Length != 7 && html.Length != 9)
                || !uint.TryParse(html.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return false;
            if (html.Length == 7)
                v = (v << 8) | 0xFF;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }

        private static string Hex(float channel) => ((int)MathF.Round(Math.Clamp(channel, 0f, 1f) * 255f)).ToString("X2");
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => MathF.Max(a, b);
    }
}
