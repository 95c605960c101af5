// Stand-in of the game's things (Verse): things, comps, pawns, corpses, spawning.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;
using UnityEngine;

namespace Verse
{
    public enum DestroyMode { Vanish, KillFinalize, Deconstruct }

    public enum TickerType { Never, Normal }

    public enum ThingRequestGroup { Corpse }

    public struct DamageInfo
    {
    }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public override bool Equals(object obj) => obj is IntVec3 other && this == other;
        public override int GetHashCode() => (x * 397) ^ (z * 31) ^ y;
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public class Thing : IExposable
    {
        public ThingDef def;
        public int thingIDNumber = -1;
        public int stackCount = 1;
        private IntVec3 position;
        private Map map;
        private bool destroyed;

        public IntVec3 Position { get => position; set => position = value; }
        public Map Map => map;
        public IntVec3 PositionHeld => position;
        public Map MapHeld => map;
        public bool Spawned => map != null;
        public bool Destroyed => destroyed;
        public IntVec3 InteractionCell => position + def.interactionCellOffset;
        public virtual string LabelShort => def.label ?? def.defName;
        public virtual Color DrawColor => Color.white;
        public virtual Color DrawColorTwo => Color.white;

        public virtual Graphic Graphic
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return def.graphicData?.Graphic; }
        }

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            this.map = map;
            map.listerThings.AllThings.Add(this);
        }

        public virtual void DeSpawn()
        {
            map.listerThings.AllThings.Remove(this);
            map = null;
        }

        /// <summary>
        /// A second Destroy returns quietly in this stub, whereas the game logs an error for a
        /// thing that is already destroyed.
        /// </summary>
        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (destroyed) return;
            destroyed = true;
            if (Spawned) DeSpawn();
        }

        public virtual void Tick() { }

        public virtual string GetInspectString() => "";

        public virtual void ExposeData()
        {
            string defName = def?.defName;
            Scribe_Values.Look(ref defName, "def");
            Scribe_Values.Look(ref thingIDNumber, "id", -1);
            Scribe_Values.Look(ref position, "pos");
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                def = DefDatabase<ThingDef>.GetNamed(defName);
                ThingMaker.nextID = Math.Max(ThingMaker.nextID, thingIDNumber + 1);
            }
        }
    }

    public class ThingWithComps : Thing
    {
        private List<ThingComp> comps = new List<ThingComp>();

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Each comp gets its props assigned directly and no Initialize call is made, unlike the
        /// game, which initializes every comp with its properties.
        /// </summary>
        public void InitializeComps()
        {
            comps.Clear();
            foreach (CompProperties cp in def.comps)
            {
                ThingComp comp = (ThingComp)Activator.CreateInstance(cp.compClass);
                comp.parent = this;
                comp.props = cp;
                comps.Add(comp);
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            foreach (ThingComp comp in comps) comp.PostSpawnSetup(respawningAfterLoad);
        }

        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Destroyed) return;
            Map previousMap = Map;
            base.Destroy(mode);
            foreach (ThingComp comp in comps) comp.PostDestroy(mode, previousMap);
        }

        public override void Tick()
        {
            foreach (ThingComp comp in comps) comp.CompTick();
        }

        public override string GetInspectString() =>
            string.Join("\n", comps.Select(c => c.CompInspectStringExtra()).Where(s => !string.IsNullOrEmpty(s)));

        public IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn) => comps.SelectMany(c => c.CompFloatMenuOptions(selPawn));

        public IEnumerable<Gizmo> GetGizmos() => comps.SelectMany(c => c.CompGetGizmosExtra());

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
            foreach (ThingComp comp in comps) comp.PostExposeData();
        }
    }

    public class Building : ThingWithComps
    {
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void PostDestroy(DestroyMode mode, Map previousMap) { }
        public virtual void CompTick() { }
        public virtual string CompInspectStringExtra() => null;
        public virtual IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn) { yield break; }
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() { yield break; }
        public virtual void PostExposeData() { }
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
    }

    public class Pawn : ThingWithComps
    {
        public string Name;
        public bool IsColonist;
        public Pawn_HealthTracker health;
        public Pawn_JobTracker jobs;
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public Corpse Corpse;

        public Pawn()
        {
            health = new Pawn_HealthTracker(this);
            jobs = new Pawn_JobTracker(this);
        }

        public bool Dead => health.Dead;
        public string NameShortColored => Name;
        public override string LabelShort => Name;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Kill(DamageInfo? dinfo, Hediff exactCulprit = null)
        {
            if (Dead) return;
            Map map = Map;
            health.dead = true;
            jobs.EndCurrentJob();
            if (map == null) return;
            DeSpawn();
            Corpse = (Corpse)ThingMaker.MakeThing(def.corpseDef);
            Corpse.InnerPawn = this;
            GenSpawn.Spawn(Corpse, Position, map);
        }

        public void DeSpawnOrDeselect()
        {
            if (Spawned) DeSpawn();
        }

        /// <summary>
        /// Only target.Thing is used here; job, maxPawns, stackCount and layer are ignored, unlike
        /// the game's reservation manager, which weighs them.
        /// </summary>
        public bool Reserve(LocalTargetInfo target, Job job, int maxPawns, int stackCount, Def layer, bool errorOnFailed)
        {
            Dictionary<Thing, Pawn> reservations = Find.CurrentMap.reservations;
            if (reservations.TryGetValue(target.Thing, out Pawn holder) && holder != this)
            {
                if (errorOnFailed) Log.Error($"{Name} could not reserve {target.Thing.LabelShort}: held by {holder.Name}");
                return false;
            }
            reservations[target.Thing] = this;
            return true;
        }

        public override void Tick()
        {
            base.Tick();
            health.HealthTick();
            if (Spawned) jobs.JobTrackerTick();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref Name, "name");
            Scribe_Values.Look(ref IsColonist, "colonist");
            health.ExposeData();
        }
    }

    public class Corpse : ThingWithComps
    {
        public Pawn InnerPawn;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            base.Destroy(mode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Thing> ButcherProducts(Pawn butcher, float efficiency)
        {
            List<Thing> products = new List<Thing>();
            foreach (ThingDefCountClass product in InnerPawn.def.butcherProducts)
            {
                Thing thing = ThingMaker.MakeThing(product.thingDef);
                thing.stackCount = (int)(product.count * efficiency);
                products.Add(thing);
            }
            return products;
        }

        public void Butcher(Pawn butcher)
        {
            foreach (Thing product in ButcherProducts(butcher, 1f)) GenSpawn.Spawn(product, Position, Map);
            Destroy(DestroyMode.Vanish);
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Deep.Look(ref InnerPawn, "innerPawn");
            if (Scribe.mode == LoadSaveMode.LoadingVars && InnerPawn != null) InnerPawn.Corpse = this;
        }
    }

    public static class ThingMaker
    {
        public static int nextID = 1;

        /// <summary>
        /// The stuff argument is ignored in this stub: no stuff is set and no post-make step runs,
        /// as the game does.
        /// </summary>
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.thingIDNumber = nextID++;
            (thing as ThingWithComps)?.InitializeComps();
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, bool respawningAfterLoad = false)
        {
            newThing.Position = loc;
            newThing.SpawnSetup(map, respawningAfterLoad);
            return newThing;
        }
    }

    public static class CellFinder
    {
        public static bool TryFindRandomSpawnCellForPawnNear(IntVec3 root, Map map, out IntVec3 result, int firstTryWithRadius = 4)
        {
            List<IntVec3> cells = new List<IntVec3>();
            for (int x = root.x - firstTryWithRadius; x <= root.x + firstTryWithRadius; x++)
                for (int z = root.z - firstTryWithRadius; z <= root.z + firstTryWithRadius; z++)
                {
                    IntVec3 c = new IntVec3(x, 0, z);
                    if (map.InBounds(c) && !map.listerThings.AllThings.Any(t => t.Position == c && (t is Building || t is Pawn)))
                        cells.Add(c);
                }
            result = cells.Count > 0 ? cells[Rand.Range(0, cells.Count)] : root;
            return cells.Count > 0;
        }
    }
}
