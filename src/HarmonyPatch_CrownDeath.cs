/*
 * Spawns a PelleVex_FleshPiece that holds a dead pawn when that pawn carried the
 * PelleVex_CrownOfEvolution hediff and leaves no corpse. A prefix on Pawn.Kill stores the pawn, its
 * map and its position in the shared records dictionary. A postfix on every game tick polls those
 * records every 30 ticks, drops any whose corpse or flesh piece exists, and otherwise spawns the
 * flesh piece 120 or more ticks after death. A separate prefix on Corpse.Destroy spawns the
 * flesh piece at once for corpses removed with DestroyMode.Vanish, unless the corpse ID is in
 * HarmonyPatch_ButcherCrown.butcheringCorpses.
 */
using Verse;
using RimWorld;
using HarmonyLib;
using System.Collections.Generic;

namespace PelleVex
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatch_CrownDeath
    {
        /// <summary>
        /// One pending death, keyed in records by pawnID; fleshSpawned and fleshSpawnTick drive the
        /// second stage of removal in OnTick.
        /// </summary>
        private class DeathRecord
        {
            public int pawnID;
            public IntVec3 pos;
            public Map map;
            public int deathTick;
            public bool fleshSpawned;
            public int fleshSpawnTick;
            public Pawn savedPawn;
        }

        /// <summary>
        /// Filled by OnPreKill and spawned from and pruned by OnTick; a second kill of the same
        /// pawn replaces its entry and restarts its timer.
        /// </summary>
        private static Dictionary<int, DeathRecord> records = new Dictionary<int, DeathRecord>();
        /// <summary>
        /// Keys to drop are gathered here because records cannot be changed while OnTick enumerates
        /// it.
        /// </summary>
        private static List<int> toRemove = new List<int>();
        /// <summary>
        /// Both delays are in game ticks; OnTick only acts on multiples of 30, so the spawn happens
        /// at the first such tick at least 120 ticks after death.
        /// </summary>
        private const int SPAWN_DELAY = 120;
        private const int RECHECK_DELAY = 30;

        static HarmonyPatch_CrownDeath()
        {
            var harmony = new Harmony("PelleVex.CrownDeath");
            harmony.Patch(
                AccessTools.Method(typeof(Pawn), nameof(Pawn.Kill)),
                prefix: new HarmonyMethod(typeof(HarmonyPatch_CrownDeath), nameof(OnPreKill)));
            harmony.Patch(
                AccessTools.Method(typeof(TickManager), nameof(TickManager.DoSingleTick)),
                postfix: new HarmonyMethod(typeof(HarmonyPatch_CrownDeath), nameof(OnTick)));
        }

        /// <summary>
        /// Runs before the kill while the pawn is still on its map, so Map and Position give its
        /// last location; pawns without the crown, or not on a map, get no record.
        /// </summary>
        public static void OnPreKill(Pawn __instance, DamageInfo? dinfo, Hediff exactCulprit)
        {
            var hediff = __instance.health?.hediffSet?.GetFirstHediffOfDef(HediffDef.Named("PelleVex_CrownOfEvolution"));
            if (hediff == null) return;
            var map = __instance.Map;
            if (map == null) return;

            records[__instance.thingIDNumber] = new DeathRecord
            {
                pawnID = __instance.thingIDNumber,
                pos = __instance.Position,
                map = map,
                deathTick = Find.TickManager.TicksGame,
                savedPawn = __instance
            };
        }

        private static bool HasCorpse(DeathRecord dr)
        {
            // Searches only the map recorded at death and matches on the inner pawn's
            // thingIDNumber.
            foreach (Thing t in dr.map.listerThings.ThingsInGroup(ThingRequestGroup.Corpse))
            {
                if (t is Corpse corpse && corpse.InnerPawn?.thingIDNumber == dr.pawnID)
                    return true;
            }
            return false;
        }

        private static bool HasFleshPiece(DeathRecord dr)
        {
            foreach (Thing t in dr.map.listerThings.AllThings)
            {
                if (t.def.defName == "PelleVex_FleshPiece")
                {
                    var comp = t.TryGetComp<CompFleshPiece>();
                    if (comp != null && comp.SavedPawnID == dr.pawnID)
                        return true;
                }
            }
            return false;
        }

        private static void DoSpawnFlesh(DeathRecord dr)
        {
            var flesh = ThingMaker.MakeThing(ThingDef.Named("PelleVex_FleshPiece"));
            var comp = flesh.TryGetComp<CompFleshPiece>();
            if (comp != null && dr.savedPawn != null)
                comp.StorePawn(dr.savedPawn);
            // After these flags are set, the next check 30 ticks later removes the record.
            dr.fleshSpawned = true;
            dr.fleshSpawnTick = Find.TickManager.TicksGame;
            GenSpawn.Spawn(flesh, dr.pos, dr.map);
        }

        public static void OnTick()
        {
            // Example: a death at tick 1000 is checked at 1020, 1050, 1080 and 1110 (elapsed 110,
            // too early), spawns flesh at 1140, and is removed at 1170.
            if (Find.TickManager.TicksGame % RECHECK_DELAY != 0) return;

            toRemove.Clear();

            foreach (var kvp in records)
            {
                var dr = kvp.Value;
                int elapsed = Find.TickManager.TicksGame - dr.deathTick;

                // A corpse, or a flesh piece already holding the pawn, found at any check ends the
                // record, whether or not this record's flesh piece has spawned.
                if (HasCorpse(dr) || HasFleshPiece(dr))
                {
                    toRemove.Add(kvp.Key);
                    continue;
                }

                if (!dr.fleshSpawned && elapsed >= SPAWN_DELAY)
                {
                    DoSpawnFlesh(dr);
                    continue;
                }

                if (dr.fleshSpawned && Find.TickManager.TicksGame - dr.fleshSpawnTick >= RECHECK_DELAY)
                {
                    toRemove.Add(kvp.Key);
                    continue;
                }
            }

            foreach (int id in toRemove)
                records.Remove(id);
        }
    }

    [StaticConstructorOnStartup]
    public static class HarmonyPatch_BurnCrown
    {
        static HarmonyPatch_BurnCrown()
        {
            var harmony = new Harmony("PelleVex.BurnCrown");
            var method = AccessTools.Method(typeof(Corpse), "Destroy");
            harmony.Patch(method, prefix: new HarmonyMethod(typeof(HarmonyPatch_BurnCrown), nameof(OnCorpseDestroy)));
        }

        public static void OnCorpseDestroy(Corpse __instance, DestroyMode mode)
        {
            // Other destroy modes are ignored; this prefix returns nothing, so the original
            // Destroy still runs afterwards.
            if (mode != DestroyMode.Vanish) return;
            if (HarmonyPatch_ButcherCrown.butcheringCorpses.Contains(__instance.thingIDNumber)) return;

            var hediff = __instance.InnerPawn?.health?.hediffSet?.GetFirstHediffOfDef(HediffDef.Named("PelleVex_CrownOfEvolution"));
            if (hediff == null) return;

            // Read before Destroy runs, while the corpse still has its map and position.
            var map = __instance.Map;
            var pos = __instance.Position;
            if (map == null) return;

            var flesh = ThingMaker.MakeThing(ThingDef.Named("PelleVex_FleshPiece"));
            flesh.stackCount = 1;
            var comp = flesh.TryGetComp<CompFleshPiece>();
            if (comp != null)
                comp.StorePawn(__instance.InnerPawn);
            GenSpawn.Spawn(flesh, pos, map);
        }
    }
}
