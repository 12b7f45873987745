// Stand-in for HarmonyX's Harmony.UnpatchSelf(), which the plug-in calls and Lib.Harmony lacks.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>Removes the patches of this instance only.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
