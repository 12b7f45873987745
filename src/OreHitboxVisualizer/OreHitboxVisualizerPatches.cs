/*
 * Hooks two MineRock5 methods through Harmony: before Damage, the hit is passed to HitboxManager,
 * and after GetHoverText, a line with node counts is appended. Both hooks catch and log their own
 * exceptions, so the game's code still runs.
 */
using HarmonyLib;
using UnityEngine;

namespace OreHitboxVisualizer
{
    [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
    internal static class MineRock5_Damage_Patch
    {
        /// <summary>
        /// A void prefix never skips Damage; it runs before the method body on each hit.
        /// </summary>
        private static void Prefix(MineRock5 __instance, HitData hit)
        {
            try
            {
                HitboxManager.OnRockHit(__instance, hit);
            }
            catch (System.Exception e)
            {
                OreHitboxVisualizerPlugin.Log.LogError("Error on MineRock5 hit: " + e);
            }
        }
    }

    /// <summary>
    /// Extra line in the hover text showing how many nodes the deposit has and how many of them hold an
    /// active material contact with something outside the deposit at that moment.
    /// </summary>
    [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.GetHoverText))]
    internal static class MineRock5_GetHoverText_Patch
    {
        private static void Postfix(MineRock5 __instance, ref string __result)
        {
            // Skipped when the boxes are hidden, when counts are turned off, or when the rock has
            // no hit areas.
            if (!OreHitboxVisualizerPlugin.Enabled.Value || !OreHitboxVisualizerPlugin.ShowNodeCount.Value
                || __instance.m_hitAreas == null)
                return;

            try
            {
                HitboxManager.GetNodeCounts(__instance, out int total, out int colliding);
                // The free count is derived: 7 nodes with 3 colliding give 4 free.
                __result += "\n" + NodeCountText(total, colliding, total - colliding);
            }
            catch (System.Exception e)
            {
                OreHitboxVisualizerPlugin.Log.LogError("Error on MineRock5 hover text: " + e);
            }
        }

        /// <summary>
        /// Builds a rich-text line at 80% size with each count in its hitbox colour, for example
        /// "Nodes: 7 · 3 colliding · 4 free". In Support mode the labels read supported and loose.
        /// ToHtmlStringRGB leaves out alpha.
        /// </summary>
        private static string NodeCountText(int total, int colliding, int free)
        {
            bool es = OreHitboxVisualizerPlugin.IsSpanish();
            bool supportMode = OreHitboxVisualizerPlugin.Mode.Value == HitboxMode.Support;
            string nodes = es ? "Nodos" : "Nodes";
            string red = supportMode ? (es ? "sostenidos" : "supported") : (es ? "colisionando" : "colliding");
            string green = supportMode ? (es ? "sueltos" : "loose") : (es ? "libres" : "free");
            string hexColliding = ColorUtility.ToHtmlStringRGB(OreHitboxVisualizerPlugin.CollidingColor.Value);
            string hexFree = ColorUtility.ToHtmlStringRGB(OreHitboxVisualizerPlugin.FreeColor.Value);
            return $"<size=80%>{nodes}: {total}  ·  <color=#{hexColliding}>{colliding} {red}</color>"
                   + $"  ·  <color=#{hexFree}>{free} {green}</color></size>";
        }
    }
}
