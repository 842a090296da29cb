// Stand-in for the one member of the mod loader's own Harmony fork that Lib.Harmony lacks:
// PatchAll(Type) patches the one class, handing on to Lib.Harmony's class processor.
using System;

namespace HarmonyLib
{
    public static class harmonyextensions
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
