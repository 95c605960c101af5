// Stand-in of the game's RimWorld namespace: fuel, battery, memories, resurrection.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public class CompProperties_Refuelable : CompProperties
    {
        public float fuelCapacity = 2f;
        public CompProperties_Refuelable() { compClass = typeof(CompRefuelable); }
    }

    public class CompRefuelable : ThingComp
    {
        private float fuel;
        public CompProperties_Refuelable Props => (CompProperties_Refuelable)props;
        public float Fuel => fuel;

        public void ConsumeFuel(float amount) { fuel = Math.Max(0f, fuel - amount); }
        public void Refuel(float amount) { fuel = Math.Min(Props.fuelCapacity, fuel + amount); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string CompInspectStringExtra() => $"Fuel: {fuel:0.##} / {Props.fuelCapacity:0.##}";

        public override void PostExposeData() { Scribe_Values.Look(ref fuel, "fuel"); }
    }

    public class CompProperties_Battery : CompProperties
    {
        public float storedEnergyMax = 1000f;
        public CompProperties_Battery() { compClass = typeof(CompPowerBattery); }
    }

    public class CompPowerBattery : ThingComp
    {
        private float storedEnergy;
        public CompProperties_Battery Props => (CompProperties_Battery)props;
        public float StoredEnergy => storedEnergy;

        public void DrawPower(float amount) { storedEnergy = Math.Max(0f, storedEnergy - amount); }
        /// <summary>
        /// Adds the full amount, while the game's battery scales energy it receives by its
        /// efficiency.
        /// </summary>
        public void AddEnergy(float amount) { storedEnergy = Math.Min(Props.storedEnergyMax, storedEnergy + amount); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string CompInspectStringExtra() => $"Stored: {storedEnergy:0.###} / {Props.storedEnergyMax:0.##} Wd";

        public override void PostExposeData() { Scribe_Values.Look(ref storedEnergy, "storedEnergy"); }
    }

    public class ThoughtDef : Def
    {
        public static ThoughtDef Named(string defName) => DefDatabase<ThoughtDef>.GetNamed(defName);
    }

    public class MessageTypeDef : Def
    {
    }

    public static class MessageTypeDefOf
    {
        /// <summary>
        /// Built in code here, while the game fills DefOf fields from the loaded defs.
        /// </summary>
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
        public static MessageTypeDef NeutralEvent = new MessageTypeDef { defName = "NeutralEvent" };
        public static MessageTypeDef PositiveEvent = new MessageTypeDef { defName = "PositiveEvent" };
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood = new Need_Mood();
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public List<ThoughtDef> Memories = new List<ThoughtDef>();

        /// <summary>
        /// Ignores otherPawn and just appends the def, while the game creates a memory that can
        /// record the other pawn.
        /// </summary>
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null) { Memories.Add(def); }
    }

    public static class ResurrectionUtility
    {
        public static bool TryResurrect(Pawn pawn)
        {
            if (!pawn.Dead) return false;
            pawn.health.dead = false;
            Corpse corpse = pawn.Corpse;
            pawn.Corpse = null;
            if (corpse != null && corpse.Spawned)
            {
                Map map = corpse.Map;
                IntVec3 pos = corpse.Position;
                corpse.Destroy(DestroyMode.Vanish);
                GenSpawn.Spawn(pawn, pos, map);
            }
            return true;
        }
    }
}
