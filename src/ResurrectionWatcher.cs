/*
 * Brings crowned pawns back to life through a postfix on Map.MapPostTick. Every 60 ticks it scans
 * the map's corpses and starts a timer, keyed by the inner pawn's thing ID, for each corpse whose
 * pawn has the crown. Once RESURRECTION_DELAY ticks have passed since that first sighting, it
 * wipes the pawn's conditions except the crown (and implants if the setting is on), resurrects the
 * pawn, adds the kept conditions back, posts a message and gives colonists a memory. The timers
 * are static and never saved.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace PelleVex
{
    [StaticConstructorOnStartup]
    public static class ResurrectionWatcher
    {
        /// <summary>
        /// Maps a pawn's thingIDNumber to the game tick when its corpse was first seen, which is
        /// not the moment of death.
        /// </summary>
        private static Dictionary<int, int> deathTimers = new Dictionary<int, int>();
        /// <summary>
        /// Finished entries are collected here and removed after the loop, because a Dictionary
        /// cannot change while it is being enumerated.
        /// </summary>
        private static List<int> removeList = new List<int>();
        private const int RESURRECTION_DELAY = 2500;

        static ResurrectionWatcher()
        {
            Harmony h = new Harmony("PelleVex.ResurrectionWatcher");
            h.Patch(
                AccessTools.Method(typeof(Map), "MapPostTick"),
                postfix: new HarmonyMethod(typeof(ResurrectionWatcher), nameof(OnMapPostTick))
            );
        }
        

        public static void OnMapPostTick(Map __instance)
        {
            if (__instance == null) return;
            // Checks happen only on multiples of 60 ticks. Because 2500 is not a multiple of 60,
            // revival happens at the first check at or past 2500 ticks, which is 2520 ticks after
            // the timer started.
            if (Find.TickManager.TicksGame % 60 != 0) return;
            if (__instance.listerThings == null) return;

            foreach (Thing thing in __instance.listerThings.ThingsInGroup(ThingRequestGroup.Corpse))
            {
                Corpse corpse = thing as Corpse;
                if (corpse != null && corpse.InnerPawn != null)
                {
                    int id = corpse.InnerPawn.thingIDNumber;
                    // An existing timer keeps its start tick; only corpses without one are checked
                    // for the crown.
                    if (!deathTimers.ContainsKey(id))
                    {
                        if (corpse.InnerPawn.health?.hediffSet?.GetFirstHediffOfDef(HediffDef.Named("PelleVex_CrownOfEvolution")) != null)
                            deathTimers[id] = Find.TickManager.TicksGame;
                    }
                }
            }

            removeList.Clear();
            foreach (KeyValuePair<int, int> entry in deathTimers)
            {
                int pawnID = entry.Key;
                Corpse corpse = null;
                foreach (Thing thing in Find.Maps.SelectMany(m => m.listerThings.ThingsInGroup(ThingRequestGroup.Corpse)))
                {
                    Corpse c = thing as Corpse;
                    if (c != null && c.InnerPawn != null && c.InnerPawn.thingIDNumber == pawnID) { corpse = c; break; }
                }
                
                // If the corpse is no longer found among the maps' corpses, its timer is dropped.
                // If the corpse turns up again still crowned, a new timer starts from zero.
                if (corpse == null || corpse.Destroyed) { removeList.Add(pawnID); continue; }
                // A corpse on another map is revived when that map ticks.
                if (corpse.Map != __instance) continue;
                if (Find.TickManager.TicksGame - entry.Value >= RESURRECTION_DELAY)
                {
                    Pawn pawn = corpse.InnerPawn;
                    if (pawn != null)
                    {
                        // Сохраняем все "Crown of Evolution" hediff перед полным воскрешением
                        List<Hediff> savedImplants = new List<Hediff>();
                        // If the mod instance is missing, the setting counts as off. With it on,
                        // every implant plus the crown is kept; with it off, only crown conditions
                        // are kept.
                        bool keepImplants = TrueImmortalityMod.Instance?.keepImplants ?? false;
                        foreach (Hediff h in pawn.health.hediffSet.hediffs)
                        {
                            if (keepImplants && (h is Hediff_Implant || h.def == HediffDef.Named("PelleVex_CrownOfEvolution")))
                                savedImplants.Add(h);
                            else if (!keepImplants && h.def == HediffDef.Named("PelleVex_CrownOfEvolution"))
                                savedImplants.Add(h);
                        }

                        // Очищаем все болезни для полного исцеления
                        pawn.health.hediffSet.hediffs.Clear();

                        // Воскрешаем без передачи параметров
                        ResurrectionUtility.TryResurrect(pawn);

                        // Возвращаем все Crown of Evolution hediff (добавляем обратно)
                        foreach (Hediff h in savedImplants)
                        {
                            // The same condition objects collected before the wipe are added back
                            // after the resurrection.
                            pawn.health.AddHediff(h);
                        }

                        // Passing the pawn makes the message point at it.
                        Messages.Message($"{pawn.NameShortColored} воскрес(ла) благодаря 'венцу эволюции'!", pawn, MessageTypeDefOf.PositiveEvent);

                        // Мысли колонистам
                        if (__instance.mapPawns != null)
                        {
                            ThoughtDef td = ThoughtDef.Named("PelleVex_CrownResurrection");
                            if (td != null)
                            {
                                foreach (Pawn p in __instance.mapPawns.FreeColonists)
                                {
                                    if (p?.needs?.mood?.thoughts?.memories != null)
                                        p.needs.mood.thoughts.memories.TryGainMemory(td, null);
                                }
                            }
                        }

                        // The timer is removed only after a resurrection has run, so each corpse
                        // is revived at most once per timer.
                        removeList.Add(pawnID);
                    }
                }
            }

            foreach (int id in removeList) deathTimers.Remove(id);
        }
    }
}
