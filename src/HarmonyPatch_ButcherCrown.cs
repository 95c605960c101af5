/*
 * Patches Corpse.ButcherProducts with a prefix and a postfix. The prefix records the ID of any
 * corpse whose pawn has the crown. For such corpses, the postfix cuts every product stack to a
 * tenth, rounded up, and adds one flesh piece that stores the dead pawn so CompFleshPiece can
 * regrow it. Products from other corpses pass through unchanged.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;

namespace PelleVex
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatch_ButcherCrown
    {
        public static HashSet<int> butcheringCorpses = new HashSet<int>();

        static HarmonyPatch_ButcherCrown()
        {
            Harmony h = new Harmony("PelleVex.ButcherCrown");
            h.Patch(
                AccessTools.Method(typeof(Corpse), nameof(Corpse.ButcherProducts)),
                prefix: new HarmonyMethod(typeof(HarmonyPatch_ButcherCrown), nameof(MarkButchering)),
                postfix: new HarmonyMethod(typeof(HarmonyPatch_ButcherCrown), nameof(AddFlesh))
            );
        }

        public static void MarkButchering(Corpse __instance)
        {
            if (__instance.InnerPawn?.health?.hediffSet?.GetFirstHediffOfDef(HediffDef.Named("PelleVex_CrownOfEvolution")) != null)
                butcheringCorpses.Add(__instance.thingIDNumber);
        }

        public static void AddFlesh(Corpse __instance, ref IEnumerable<Thing> __result, Pawn butcher, float efficiency)
        {
            bool isCrown = __instance.InnerPawn?.health?.hediffSet?.GetFirstHediffOfDef(HediffDef.Named("PelleVex_CrownOfEvolution")) != null;
            List<Thing> originalList = new List<Thing>();
            // The original sequence is enumerated once here and replaced with a concrete list.
            foreach (Thing t in __result)
            {
                if (isCrown)
                {
                    // For example, 75 meat becomes ceil(7.5) = 8 and 1 leather becomes 1; only a
                    // stack that was already 0 stays at 0 and is dropped.
                    t.stackCount = (int)System.Math.Ceiling(t.stackCount / 10f);
                    if (t.stackCount > 0) originalList.Add(t);
                }
                else originalList.Add(t);
            }

            if (isCrown)
            {
                Thing flesh = ThingMaker.MakeThing(ThingDef.Named("PelleVex_FleshPiece"));
                flesh.stackCount = 1;
                CompFleshPiece comp = flesh.TryGetComp<CompFleshPiece>();
                // StorePawn also records the current tick, which starts the piece's regrowth
                // countdown.
                if (comp != null) comp.StorePawn(__instance.InnerPawn);
                originalList.Add(flesh);
            }
            __result = originalList;
        }
    }
}
