/*
 * Base for the game tests. A static constructor loads the mod folder once per process. Each test's
 * constructor then starts a new game and resets shared state. Helpers spawn colonists and capsules
 * at fixed cells, advance the clock tick by tick and query the current map, so each test reads as
 * setup, ticks and asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelleVex;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Loads the mod folder once as the game does; each test starts a new game.</summary>
    public abstract class GameTest
    {
        static GameTest()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
            LoadedModManager.LoadMod(dir);
        }

        protected GameTest()
        {
            Find.NewGame();
            Messages.Recent.Clear();
            // A test may turn this setting on; resetting it here keeps that value from leaking
            // into later tests.
            TrueImmortalityMod.Instance.keepImplants = false;
        }

        protected static Map Map => Find.CurrentMap;

        protected static Pawn Colonist(string name, int x, int z, params string[] hediffs)
        {
            Pawn pawn = (Pawn)ThingMaker.MakeThing(ThingDef.Named("Human"));
            pawn.Name = name;
            pawn.IsColonist = true;
            foreach (string h in hediffs) pawn.health.AddHediff(HediffDef.Named(h));
            GenSpawn.Spawn(pawn, new IntVec3(x, 0, z), Map);
            return pawn;
        }

        /// <summary>
        /// Appends the crown hediff after any given ones; the default cell is (5, 5).
        /// </summary>
        protected static Pawn Crowned(string name, int x = 5, int z = 5, params string[] hediffs) =>
            Colonist(name, x, z, hediffs.Concat(new[] { "PelleVex_CrownOfEvolution" }).ToArray());

        protected static void Tick(int n)
        {
            for (int i = 0; i < n; i++) Find.TickManager.DoSingleTick();
        }

        protected static List<Thing> Things(string defName) => Map.listerThings.AllThings.Where(t => t.def.defName == defName).ToList();

        protected static bool Has(Pawn pawn, string hediff) => pawn.health.hediffSet.HasHediff(HediffDef.Named(hediff));

        /// <summary>At (10, 10), entered from (10, 9).</summary>
        protected static ThingWithComps Capsule(float fuel = 9f, float energy = 600f)
        {
            ThingWithComps capsule = (ThingWithComps)GenSpawn.Spawn(ThingMaker.MakeThing(ThingDef.Named("PelleVex_Capsule")), new IntVec3(10, 0, 10), Map);
            capsule.GetComp<CompRefuelable>().Refuel(fuel);
            capsule.GetComp<CompPowerBattery>().AddEnergy(energy);
            return capsule;
        }

        protected static void Enter(ThingWithComps capsule, Pawn pawn)
        {
            // Single throws unless exactly one menu option carries this label; the ten ticks let
            // the order take effect before the caller goes on.
            capsule.GetFloatMenuOptions(pawn).Single(o => o.Label == "Зайти в капсулу").action();
            Tick(10);
        }
    }
}
