// Stand-in of the game's health (Verse): hediffs, their comps, death at lethal severity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class HediffDef : Def
    {
        public Type hediffClass = typeof(HediffWithComps);
        public float initialSeverity = 0.5f;
        public float lethalSeverity = -1f;
        public List<HediffCompProperties> comps = new List<HediffCompProperties>();

        public static HediffDef Named(string defName) => DefDatabase<HediffDef>.GetNamed(defName);
    }

    public class Hediff : IExposable
    {
        public HediffDef def;
        public Pawn pawn;
        public float Severity;

        /// <summary>
        /// Always false here, while the game's base Hediff asks to be removed once its severity is
        /// zero or below.
        /// </summary>
        public virtual bool ShouldRemove => false;
        public virtual void PostMake() { }
        public virtual void Tick() { }
        public virtual void PostRemoved() { }

        public virtual void ExposeData()
        {
            string defName = def?.defName;
            Scribe_Values.Look(ref defName, "def");
            Scribe_Values.Look(ref Severity, "severity");
            if (Scribe.mode == LoadSaveMode.LoadingVars) def = HediffDef.Named(defName);
        }
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();

        public override bool ShouldRemove => comps.Any(c => c.CompShouldRemove);

        public override void PostMake()
        {
            comps.Clear();
            foreach (HediffCompProperties cp in def.comps)
            {
                HediffComp comp = (HediffComp)Activator.CreateInstance(cp.compClass);
                comp.parent = this;
                comp.props = cp;
                comp.CompPostMake();
                comps.Add(comp);
            }
        }

        public override void Tick()
        {
            float severityAdjustment = 0f;
            foreach (HediffComp comp in comps) comp.CompPostTick(ref severityAdjustment);
            Severity += severityAdjustment;
        }

        public override void PostRemoved()
        {
            foreach (HediffComp comp in comps) comp.CompPostPostRemoved();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars) PostMake();
            foreach (HediffComp comp in comps) comp.CompExposeData();
        }
    }

    public class Hediff_Implant : HediffWithComps
    {
    }

    public class HediffCompProperties
    {
        public Type compClass = typeof(HediffComp);
    }

    public class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;

        public Pawn Pawn => parent.pawn;
        public virtual bool CompShouldRemove => false;
        public virtual void CompPostMake() { }
        public virtual void CompPostTick(ref float severityAdjustment) { }
        public virtual void CompPostPostRemoved() { }
        public virtual void CompExposeData() { }
    }

    public struct IntRange
    {
        public int min, max;
        public IntRange(int min, int max) { this.min = min; this.max = max; }
        public int RandomInRange => Rand.Range(min, max + 1);
    }

    public class HediffCompProperties_Disappears : HediffCompProperties
    {
        public IntRange disappearsAfterTicks;
        public HediffCompProperties_Disappears() { compClass = typeof(HediffComp_Disappears); }
    }

    public class HediffComp_Disappears : HediffComp
    {
        public int ticksToDisappear;

        public override bool CompShouldRemove => ticksToDisappear <= 0;

        public override void CompPostMake()
        {
            ticksToDisappear = ((HediffCompProperties_Disappears)props).disappearsAfterTicks.RandomInRange;
        }

        public override void CompPostTick(ref float severityAdjustment) { ticksToDisappear--; }

        public override void CompExposeData() { Scribe_Values.Look(ref ticksToDisappear, "ticksToDisappear"); }
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);

        public bool HasHediff(HediffDef def) => GetFirstHediffOfDef(def) != null;
    }

    public class Pawn_HealthTracker
    {
        private readonly Pawn pawn;
        public HediffSet hediffSet = new HediffSet();
        public bool dead;

        public Pawn_HealthTracker(Pawn pawn) { this.pawn = pawn; }

        public bool Dead => dead;

        /// <summary>
        /// Takes no body part, so every hediff is whole-body, while the game's AddHediff accepts a
        /// part.
        /// </summary>
        public Hediff AddHediff(HediffDef def)
        {
            Hediff hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.Severity = def.initialSeverity;
            hediff.PostMake();
            AddHediff(hediff);
            return hediff;
        }

        public void AddHediff(Hediff hediff)
        {
            hediff.pawn = pawn;
            hediffSet.hediffs.Add(hediff);
            // Lethal severity is checked only when a hediff is added here. A severity that later
            // ticks up to the lethal value never kills, unlike in the game.
            if (hediff.def.lethalSeverity > 0f && hediff.Severity >= hediff.def.lethalSeverity) pawn.Kill(null, hediff);
        }

        public void RemoveHediff(Hediff hediff)
        {
            hediffSet.hediffs.Remove(hediff);
            hediff.PostRemoved();
        }

        public void HealthTick()
        {
            if (dead) return;
            foreach (Hediff hediff in hediffSet.hediffs.ToList()) hediff.Tick();
            foreach (Hediff hediff in hediffSet.hediffs.Where(h => h.ShouldRemove).ToList()) RemoveHediff(hediff);
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref dead, "dead");
            Scribe_Collections.Look(ref hediffSet.hediffs, "hediffs");
            if (Scribe.mode == LoadSaveMode.LoadingVars) foreach (Hediff hediff in hediffSet.hediffs) hediff.pawn = pawn;
        }
    }
}
