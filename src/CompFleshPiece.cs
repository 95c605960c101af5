/*
 * Makes a flesh piece carry a dead pawn and regrow it. The butcher postfix calls StorePawn, which
 * stores the pawn and the current tick. CompTick removes the piece if the pawn is alive again by
 * other means. Otherwise, once 5000 ticks have passed, it destroys the piece, brings the pawn back
 * to life with its conditions rebuilt around a fresh crown, spawns it where the piece lay, and
 * gives colonists a memory. The pawn, the start tick and the started flag are saved with the piece.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace PelleVex
{
    public class CompProperties_FleshPiece : CompProperties
    {
        public CompProperties_FleshPiece() { compClass = typeof(CompFleshPiece); }
    }

    public class CompFleshPiece : ThingComp
    {
        private Pawn savedPawn;
        private int spawnTick;
        private bool resurrectionStarted;

        /// <summary>
        /// Returns -1 when no pawn is stored.
        /// </summary>
        public int SavedPawnID => savedPawn?.thingIDNumber ?? -1;

        public void StorePawn(Pawn pawn)
        {
            savedPawn = pawn;
            spawnTick = Find.TickManager.TicksGame;
        }

        public override void CompTick()
        {
            base.CompTick();
            // The flag makes the regrowth run only once, even though it is set just before the
            // piece is destroyed.
            if (savedPawn == null || resurrectionStarted) return;

            if (!savedPawn.Dead)
            {
                parent.Destroy(DestroyMode.Vanish);
                return;
            }

            // The 5000 ticks count from StorePawn, which is when the corpse was butchered.
            if (Find.TickManager.TicksGame - spawnTick >= 5000)
            {
                resurrectionStarted = true;
                // Position and map are read before Destroy, since a destroyed thing no longer has
                // a map.
                IntVec3 pos = parent.PositionHeld;
                Map map = parent.MapHeld;
                parent.Destroy();

                // Сохраняем все "Crown of Evolution" hediff перед полным воскрешением
                List<Hediff> savedImplants = new List<Hediff>();
                bool keepImplants = TrueImmortalityMod.Instance?.keepImplants ?? false;
                foreach (var h in savedPawn.health.hediffSet.hediffs)
                {
                    if (keepImplants && (h is Hediff_Implant || h.def == HediffDef.Named("PelleVex_CrownOfEvolution")))
                        savedImplants.Add(h);
                    else if (!keepImplants && h.def == HediffDef.Named("PelleVex_CrownOfEvolution"))
                        savedImplants.Add(h);
                }

                // Полное воскрешение пешки
                savedPawn.health.hediffSet.hediffs.Clear(); // Удаляем все старые болезни
                ResurrectionUtility.TryResurrect(savedPawn);
                // A new crown is added, and saved crowns are skipped in the loop below, so the
                // pawn ends up with a single crown. The kept implants are re-added as the same
                // objects.
                savedPawn.health.AddHediff(HediffDef.Named("PelleVex_CrownOfEvolution"));

                foreach (var h in savedImplants)
                {
                    if (h.def != HediffDef.Named("PelleVex_CrownOfEvolution"))
                        savedPawn.health.AddHediff(h);
                }

                if (!savedPawn.Spawned) GenSpawn.Spawn(savedPawn, pos, map);
                Messages.Message($"{savedPawn.NameShortColored} возродился(ась) из кусочка плоти!", MessageTypeDefOf.NeutralEvent, true);

                if (map != null)
                {
                    ThoughtDef td = ThoughtDef.Named("PelleVex_CrownResurrection");
                    if (td != null)
                    {
                        foreach (Pawn p in map.mapPawns.FreeColonists)
                        {
                            if (p?.needs?.mood?.thoughts?.memories != null)
                                p.needs.mood.thoughts.memories.TryGainMemory(td);
                        }
                    }
                }
            }
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            // The whole pawn is deep-saved inside the piece, since the piece is what holds it
            // while the pawn is dead.
            Scribe_Deep.Look(ref savedPawn, "savedPawn");
            Scribe_Values.Look(ref spawnTick, "spawnTick");
            Scribe_Values.Look(ref resurrectionStarted, "resurrectionStarted");
        }
    }
}
