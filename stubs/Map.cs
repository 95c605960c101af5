// Stand-in of the game's map and clock (Verse): things, pawns, ticks and long events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Verse
{
    public class Map
    {
        public IntVec3 Size = new IntVec3(30, 1, 30);
        public ListerThings listerThings = new ListerThings();
        public MapPawns mapPawns;
        public Dictionary<Thing, Pawn> reservations = new Dictionary<Thing, Pawn>();

        public Map() { mapPawns = new MapPawns(this); }

        public bool InBounds(IntVec3 c) => c.x >= 0 && c.z >= 0 && c.x < Size.x && c.z < Size.z;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MapPostTick()
        {
        }
    }

    public class ListerThings
    {
        public List<Thing> AllThings = new List<Thing>();

        public List<Thing> ThingsInGroup(ThingRequestGroup group) => AllThings.Where(t => t is Corpse).ToList();
    }

    public class MapPawns
    {
        private readonly Map map;
        public MapPawns(Map map) { this.map = map; }
        public List<Pawn> FreeColonists => map.listerThings.AllThings.OfType<Pawn>().Where(p => p.IsColonist && !p.Dead).ToList();
    }

    public class TickManager
    {
        public int TicksGame;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoSingleTick()
        {
            TicksGame++;
            foreach (Map map in Find.Maps.ToList())
            {
                foreach (Thing t in map.listerThings.AllThings.ToList())
                    if (t.Spawned && t.def.tickerType == TickerType.Normal) t.Tick();
                map.MapPostTick();
            }
        }
    }

    public static class Find
    {
        public static TickManager TickManager = new TickManager();
        public static Map CurrentMap = new Map();
        public static List<Map> Maps = new List<Map> { CurrentMap };
        public static WindowStack WindowStack = new WindowStack();
        public static void NewGame()
        {
            TickManager = new TickManager();
            CurrentMap = new Map();
            Maps = new List<Map> { CurrentMap };
            WindowStack = new WindowStack();
        }
    }

    public static class LongEventHandler
    {
        private static bool running;
        private static readonly List<Action> toExecuteWhenFinished = new List<Action>();
        public static void ExecuteWhenFinished(Action action)
        {
            if (running) toExecuteWhenFinished.Add(action);
            else action();
        }

        /// <summary>
        /// Runs the action at once, then its deferred actions. The game queues long events and runs
        /// them later.
        /// </summary>
        public static void QueueLongEvent(Action action)
        {
            running = true;
            try { action(); }
            finally { running = false; }
            List<Action> queued = toExecuteWhenFinished.ToList();
            toExecuteWhenFinished.Clear();
            foreach (Action a in queued) a();
        }
    }

    public static class Rand
    {
        private static readonly Random random = new Random();

        public static float Value => (float)random.NextDouble();
        public static int Range(int min, int max) => random.Next(min, max);
    }
}
