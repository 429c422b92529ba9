// Stand-in for HarmonyX's Harmony.CreateAndPatchAll (not its code), handing the patching on to
// Lib.Harmony: a new Harmony instance with the given id applies the patch class's attributes.
using System;

namespace HarmonyLib
{
    public static class HarmonyXShim
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Type type, string harmonyInstanceId = null)
            {
                var harmony = new Harmony(harmonyInstanceId ?? "harmony-auto-" + Guid.NewGuid());
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}
