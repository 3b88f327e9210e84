// Stand-in for HarmonyX's Harmony.UnpatchSelf(), which the loader's Harmony has and Lib.Harmony
// lacks: removes the patches made by this Harmony instance.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
