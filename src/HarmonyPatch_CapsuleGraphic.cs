/*
 * Patches three game methods at startup with prefixes that only act on buildings whose def is
 * PelleVex_Capsule. While the capsule is occupied, the Thing.Graphic getter returns its active
 * graphic. The battery and refuelable inspect strings are blanked, so only the capsule comp's text
 * is shown. Each prefix returns false to skip the original after setting __result, and returns
 * true so every other thing is handled normally.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace PelleVex
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatch_CapsuleGraphic
    {
        static HarmonyPatch_CapsuleGraphic()
        {
            Harmony h = new Harmony("PelleVex.CapsuleGraphic");
            h.Patch(
                AccessTools.PropertyGetter(typeof(Thing), "Graphic"),
                prefix: new HarmonyMethod(typeof(HarmonyPatch_CapsuleGraphic), nameof(GraphicOverride))
            );
            h.Patch(
                AccessTools.Method(typeof(CompPowerBattery), "CompInspectStringExtra"),
                prefix: new HarmonyMethod(typeof(HarmonyPatch_CapsuleGraphic), nameof(BatteryInspectOverride))
            );
            h.Patch(
                AccessTools.Method(typeof(CompRefuelable), "CompInspectStringExtra"),
                prefix: new HarmonyMethod(typeof(HarmonyPatch_CapsuleGraphic), nameof(RefuelableInspectOverride))
            );
        }

        /// <summary>
        /// Falls back to the normal graphic when the capsule is idle, has no comp, or its active
        /// graphic has not been loaded yet.
        /// </summary>
        public static bool GraphicOverride(Thing __instance, ref Graphic __result)
        {
            if (__instance is Building b && b.def.defName == "PelleVex_Capsule")
            {
                var comp = b.GetComp<CompCapsuleEnter>();
                if (comp != null && comp.IsActive && comp.ActiveGraphic != null)
                {
                    __result = comp.ActiveGraphic;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A null result adds no inspect line for this comp.
        /// </summary>
        public static bool BatteryInspectOverride(CompPowerBattery __instance, ref string __result)
        {
            if (__instance.parent.def.defName == "PelleVex_Capsule")
            {
                __result = null;
                return false;
            }
            return true;
        }

        public static bool RefuelableInspectOverride(CompRefuelable __instance, ref string __result)
        {
            if (__instance.parent.def.defName == "PelleVex_Capsule")
            {
                __result = null;
                return false;
            }
            return true;
        }
    }
}
