/*
 * Runs a capsule building that takes one colonist off the map for a set number of ticks, giving
 * them a health condition while inside and another on the way out. A float-menu option orders the
 * enter job, whose driver calls EnterPawn; EnterPawn checks fuel, power and eligibility again,
 * adds the inside condition and despawns the pawn. While active, CompTick drains the battery every
 * tick and counts down, then calls ReleasePawn when time runs out or power is gone. ReleasePawn
 * consumes fuel, swaps the conditions and respawns the pawn near the capsule. Saving keeps the
 * pawn in savedPawn, and destroying the building ejects whoever is inside.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;
using Verse.AI.Group;

namespace PelleVex
{
    public class CompProperties_CapsuleEnter : CompProperties
    {
        /// <summary>
        /// Added on entry and removed on every exit path, including destruction of the capsule.
        /// </summary>
        public HediffDef hediffDef;
        /// <summary>
        /// Added only when the capsule is destroyed with someone inside, not on a normal release.
        /// </summary>
        public HediffDef ejectHediffDef;
        /// <summary>
        /// Added after a normal or power-loss release; while a pawn has it, CanEnter refuses them.
        /// </summary>
        public HediffDef strangeFeelingsDef;
        /// <summary>
        /// Entry only checks that this much fuel is present; it is consumed on release, whether
        /// early or not.
        /// </summary>
        public int fuelCost = 3;
        public int durationTicks = 30000;
        public string activeGraphicPath = "Things/CapsuleActive";
        /// <summary>
        /// Treated as a per-day amount: CompTick divides it by 60000 ticks, so the default 300
        /// drains 0.005 per tick.
        /// </summary>
        public float powerConsumption = 300f;
        public CompProperties_CapsuleEnter() { compClass = typeof(CompCapsuleEnter); }
    }

    public class CompCapsuleEnter : ThingComp
    {
        private CompRefuelable refuelable;
        private CompPowerBattery battery;
        private Pawn occupant;
        private int ticksRemaining;
        private bool active;
        private Graphic activeGraphic;
        private Texture2D iconEnter;
        private Texture2D iconExit;
        /// <summary>
        /// Holds the same pawn as occupant. This is the field that is saved, and occupant is
        /// rebuilt from it after loading.
        /// </summary>
        private Pawn savedPawn;

        public new CompProperties_CapsuleEnter Props => (CompProperties_CapsuleEnter)props;
        public bool IsActive => active;
        public Graphic ActiveGraphic => activeGraphic;
        /// <summary>
        /// With no battery comp, power always counts as available; otherwise any positive stored
        /// energy is enough.
        /// </summary>
        public bool HasPower => battery == null || battery.StoredEnergy > 0f;

        /// <summary>
        /// Refuses pawns who still carry the after-effect condition and pawns who already have the
        /// crown.
        /// </summary>
        private bool CanEnter(Pawn pawn)
        {
            if (Props.strangeFeelingsDef != null && pawn.health.hediffSet.HasHediff(Props.strangeFeelingsDef)) return false;
            if (pawn.health.hediffSet.HasHediff(HediffDef.Named("PelleVex_CrownOfEvolution"))) return false;
            return true;
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            refuelable = parent.GetComp<CompRefuelable>();
            battery = parent.GetComp<CompPowerBattery>();
            // The graphic and icon lookups wait until the running long event ends; until then
            // ActiveGraphic is null and the graphic patch keeps the normal look.
            LongEventHandler.ExecuteWhenFinished(() =>
            {
                activeGraphic = GraphicDatabase.Get<Graphic_Multi>(Props.activeGraphicPath, ShaderDatabase.Cutout, parent.def.graphicData.drawSize, parent.DrawColor, parent.DrawColorTwo);
                iconEnter = ContentFinder<Texture2D>.Get("Things/ENT", false);
                iconExit = ContentFinder<Texture2D>.Get("Things/EXT", false);
            });
        }

        private IntVec3 FindDropPosition(Map map)
        {
            // Looks for a random spawnable cell within 3 cells and falls back to the capsule's own
            // cell if none is found.
            if (CellFinder.TryFindRandomSpawnCellForPawnNear(parent.Position, map, out IntVec3 spot, 3)) return spot;
            return parent.Position;
        }

        /// <summary>
        /// Runs only when someone is inside. The pawn is spawned on previousMap because the
        /// destroyed building no longer has a map, and no fuel is consumed on this path.
        /// </summary>
        public override void PostDestroy(DestroyMode mode, Map previousMap)
        {
            base.PostDestroy(mode, previousMap);
            if (occupant != null && previousMap != null)
            {
                if (Props.hediffDef != null)
                {
                    Hediff h = occupant.health.hediffSet.GetFirstHediffOfDef(Props.hediffDef);
                    if (h != null) occupant.health.RemoveHediff(h);
                }
                if (Props.ejectHediffDef != null) occupant.health.AddHediff(Props.ejectHediffDef);
                if (!occupant.Spawned)
                {
                    IntVec3 spot = FindDropPosition(previousMap);
                    GenSpawn.Spawn(occupant, spot, previousMap);
                }
                savedPawn = null; occupant = null; active = false; ticksRemaining = 0;
            }
        }

        public override IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn)
        {
            // The occupant is offered only the early exit. It still costs fuelCost but skips the
            // after-effect condition.
            if (active && occupant == selPawn)
            {
                yield return new FloatMenuOption("Выйти досрочно (потратит 3 сыворотки)", delegate { ReleasePawn(true); });
                yield break;
            }
            // These checks run again in EnterPawn, because fuel, power or eligibility can change
            // while the pawn walks over.
            if (!active && refuelable != null && refuelable.Fuel >= Props.fuelCost && HasPower && selPawn.IsColonist && CanEnter(selPawn))
            {
                yield return new FloatMenuOption("Зайти в капсулу", delegate
                {
                    Job job = JobMaker.MakeJob(DefDatabase<JobDef>.GetNamed("PelleVex_EnterCapsule"), parent);
                    selPawn.jobs.TryTakeOrderedJob(job);
                });
            }
        }

        /// <summary>
        /// Returns without a message when any check fails, so the job just ends with the pawn
        /// standing outside.
        /// </summary>
        public void EnterPawn(Pawn pawn)
        {
            if (refuelable == null || refuelable.Fuel < Props.fuelCost) return;
            if (active) return;
            if (!HasPower) return;
            if (!CanEnter(pawn)) return;
            if (Props.hediffDef != null) pawn.health.AddHediff(Props.hediffDef);
            occupant = pawn;
            active = true;
            ticksRemaining = Props.durationTicks;
            savedPawn = pawn;
            // After this the comp's fields are the only thing tying the pawn to the map until
            // ReleasePawn spawns it again.
            pawn.DeSpawnOrDeselect();
        }

        public override string CompInspectStringExtra()
        {
            if (active && occupant != null)
                return $"Содержимое: {occupant.NameShortColored}\nОсталось: {ticksRemaining.ToStringTicksToPeriod(true, false, true, true, false)}";
            return "Содержимое: пусто";
        }

        public override void CompTick()
        {
            base.CompTick();
            
            // The draw is clamped to what is stored, so energy never goes below zero. With 0.003
            // stored and 0.005 needed, it draws 0.003, and the HasPower check below then fails.
            if (active && battery != null)
            {
                float discharge = Props.powerConsumption / 60000f;
                if (battery.StoredEnergy > discharge)
                    battery.DrawPower(discharge);
                else
                    battery.DrawPower(battery.StoredEnergy);
            }
            
            if (!active || occupant == null) return;
            // Running out of power counts as a normal release, so the after-effect condition is
            // still applied.
            if (!HasPower)
            {
                ReleasePawn(false);
                return;
            }
            ticksRemaining--;
            // With the default 30000 ticks, the pawn comes out on the 30000th powered tick after
            // entering.
            if (ticksRemaining <= 0) ReleasePawn(false);
        }

        /// <summary>
        /// Every release consumes fuel and clears all state so the capsule can be used again. The
        /// earlyExit flag only decides whether the after-effect condition is added.
        /// </summary>
        private void ReleasePawn(bool earlyExit = false)
        {
            if (occupant == null) return;
            if (refuelable != null) refuelable.ConsumeFuel(Props.fuelCost);
            if (Props.hediffDef != null)
            {
                Hediff h = occupant.health.hediffSet.GetFirstHediffOfDef(Props.hediffDef);
                if (h != null) occupant.health.RemoveHediff(h);
            }
            if (!earlyExit && Props.strangeFeelingsDef != null) occupant.health.AddHediff(Props.strangeFeelingsDef);
            if (!occupant.Spawned)
            {
                // The capsule is still spawned here, so parent.Map is the map to drop the pawn on.
                IntVec3 spot = FindDropPosition(parent.Map);
                GenSpawn.Spawn(occupant, spot, parent.Map);
            }
            savedPawn = null; occupant = null; active = false; ticksRemaining = 0;
        }

        /// <summary>
        /// The despawned pawn is deep-saved because nothing else on the map holds it. Occupant and
        /// the graphics are not saved; after loading, occupant is rebuilt from savedPawn, active is
        /// set to true, and the inside condition is added back if it is missing.
        /// </summary>
        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Deep.Look(ref savedPawn, "savedPawn");
            Scribe_Values.Look(ref ticksRemaining, "ticksRemaining");
            Scribe_Values.Look(ref active, "active");
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                LongEventHandler.ExecuteWhenFinished(() =>
                {
                    if (savedPawn != null)
                    {
                        occupant = savedPawn;
                        active = true;
                        if (Props.hediffDef != null && !occupant.health.hediffSet.HasHediff(Props.hediffDef))
                            occupant.health.AddHediff(Props.hediffDef);
                    }
                    activeGraphic = GraphicDatabase.Get<Graphic_Multi>(Props.activeGraphicPath, ShaderDatabase.Cutout, parent.def.graphicData.drawSize, parent.DrawColor, parent.DrawColorTwo);
                    iconEnter = ContentFinder<Texture2D>.Get("Things/ENT", false);
                    iconExit = ContentFinder<Texture2D>.Get("Things/EXT", false);
                });
            }
        }

        /// <summary>
        /// One button: while idle it lists the colonists who may enter, while someone is inside it
        /// lets them out early.
        /// </summary>
        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            foreach (Gizmo g in base.CompGetGizmosExtra()) yield return g;
            if (active)
                yield return new Command_Action { defaultLabel = "Выйти досрочно", icon = iconExit, action = ExitCapsuleSafe };
            else
                yield return new Command_Action { defaultLabel = "Заселить капсулу", icon = iconEnter, action = AssignPawnSafe };
        }

        private void ExitCapsuleSafe()
        {
            ReleasePawn(true);
        }
        
        /// <summary>
        /// Builds a menu with one option for each free colonist that passes CanEnter, each ordering
        /// the enter job. Fuel and power are left to EnterPawn, and a reject message is shown when
        /// no colonist qualifies.
        /// </summary>
        private void AssignPawnSafe()
        {
            List<FloatMenuOption> options = new List<FloatMenuOption>();
            foreach (Pawn p in parent.Map.mapPawns.FreeColonists)
            {
                if (CanEnter(p))
                {
                    options.Add(new FloatMenuOption(p.NameShortColored, delegate
                    {
                        Job job = JobMaker.MakeJob(DefDatabase<JobDef>.GetNamed("PelleVex_EnterCapsule"), parent);
                        p.jobs.TryTakeOrderedJob(job);
                    }));
                }
            }
            if (options.Count == 0)
            {
                Messages.Message("Нет колонистов, способных войти в капсулу.", MessageTypeDefOf.RejectInput, true);
                return;
            }
            Find.WindowStack.Add(new FloatMenu(options));
        }
    }
}
