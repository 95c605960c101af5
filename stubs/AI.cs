// Stand-in of the game's jobs (Verse.AI): toils run one by one; a goto toil walks a cell a tick.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse.AI
{
    public enum TargetIndex { None, A }

    public enum PathEndMode { None, InteractionCell }

    public enum ToilCompleteMode { Instant, PatherArrival }

    public struct LocalTargetInfo
    {
        private Thing thing;
        public Thing Thing => thing;
        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo { thing = thing };
    }

    public class JobDef : Def
    {
        public Type driverClass;
    }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;

        /// <summary>
        /// Only target A is kept, and any other index gives an empty target, while the game's Job
        /// also holds targets B and C.
        /// </summary>
        public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : default;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job { def = def, targetA = targetA };
    }

    public class Toil
    {
        public Pawn actor;
        public Action initAction;
        public Action tickAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
    }

    public abstract class JobDriver
    {
        public Pawn pawn;
        public Job job;
        internal List<Func<bool>> endConditions = new List<Func<bool>>();
        private List<Toil> toils;
        private int curToilIndex = -1;

        public abstract bool TryMakePreToilReservations(bool errorOnFailed);

        protected abstract IEnumerable<Toil> MakeNewToils();

        internal void Start()
        {
            toils = MakeNewToils().ToList();
            ReadyForNextToil();
        }

        public void ReadyForNextToil()
        {
            curToilIndex++;
            if (curToilIndex >= toils.Count)
            {
                pawn.jobs.EndCurrentJob();
                return;
            }
            Toil toil = toils[curToilIndex];
            toil.actor = pawn;
            toil.initAction?.Invoke();
            if (pawn.jobs.curDriver == this && toil.defaultCompleteMode == ToilCompleteMode.Instant) ReadyForNextToil();
        }

        internal void DriverTick()
        {
            if (endConditions.Any(c => c()))
            {
                pawn.jobs.EndCurrentJob();
                return;
            }
            toils[curToilIndex].tickAction?.Invoke();
        }
    }

    public static class ToilFailConditions
    {
        public static T FailOnDespawnedNullOrForbidden<T>(this T f, TargetIndex ind) where T : JobDriver
        {
            // This fails only when the target is missing or despawned, while the game's check also
            // fails on a forbidden target.
            f.endConditions.Add(() => f.job.GetTarget(ind).Thing?.Spawned != true);
            return f;
        }
    }

    public static class Toils_Goto
    {
        public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
        {
            Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
            toil.tickAction = () =>
            {
                Pawn pawn = toil.actor;
                Thing target = pawn.jobs.curJob.GetTarget(ind).Thing;
                IntVec3 dest = peMode == PathEndMode.InteractionCell ? target.InteractionCell : target.Position;
                IntVec3 pos = pawn.Position;
                // Moves one cell per tick straight at the destination, with no pathfinding or move
                // speed, unlike the game's pather.
                if (pos != dest) pawn.Position = new IntVec3(pos.x + Math.Sign(dest.x - pos.x), 0, pos.z + Math.Sign(dest.z - pos.z));
                if (pawn.Position == dest) pawn.jobs.curDriver.ReadyForNextToil();
            };
            return toil;
        }
    }

    public class Pawn_JobTracker
    {
        private readonly Pawn pawn;
        public Job curJob;
        public JobDriver curDriver;

        public Pawn_JobTracker(Pawn pawn) { this.pawn = pawn; }

        public bool TryTakeOrderedJob(Job job)
        {
            EndCurrentJob();
            JobDriver driver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
            driver.pawn = pawn;
            driver.job = job;
            curJob = job;
            curDriver = driver;
            if (!driver.TryMakePreToilReservations(true))
            {
                EndCurrentJob();
                return false;
            }
            driver.Start();
            return true;
        }

        public void EndCurrentJob()
        {
            curJob = null;
            curDriver = null;
            Dictionary<Thing, Pawn> reservations = Find.CurrentMap?.reservations;
            if (reservations == null) return;
            foreach (Thing t in reservations.Where(r => r.Value == pawn).Select(r => r.Key).ToList()) reservations.Remove(t);
        }

        public void JobTrackerTick()
        {
            curDriver?.DriverTick();
        }
    }
}

namespace Verse.AI.Group
{
    public class Lord
    {
    }
}
