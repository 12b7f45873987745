// Stand-in for the game's terrain (Heightmap): a flat square of terrain at its transform's height,
// its width set by the host. The game can't be had here.
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    public float m_width = 64f;

    /// <summary>The height of a live heightmap under (x, z); false where there is none.</summary>
    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        foreach (Heightmap heightmap in FindObjectsOfType<Heightmap>())
        {
            Vector3 center = heightmap.transform.position;
            float half = heightmap.m_width * 0.5f;
            if (System.Math.Abs(worldPos.x - center.x) <= half && System.Math.Abs(worldPos.z - center.z) <= half)
            {
                height = center.y;
                return true;
            }
        }
        height = 0f;
        return false;
    }
}
