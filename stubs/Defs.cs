/*
 * Stand-in of the game's defs (Verse): the def types with the fields the mod's Defs use, and the
 * database they are looked up in by defName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
    }

    /// <summary>Every def by type and defName.</summary>
    public static class DefDatabase
    {
        internal static Dictionary<(Type, string), Def> all = new Dictionary<(Type, string), Def>();

        public static void Add(Def def) { all[(def.GetType(), def.defName)] = def; }

        public static Def Get(Type type, string defName)
        {
            foreach (var entry in all)
                if (entry.Key.Item2 == defName && type.IsAssignableFrom(entry.Key.Item1)) return entry.Value;
            return null;
        }
    }

    public static class DefDatabase<T> where T : Def
    {
        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            T def = (T)DefDatabase.Get(typeof(T), defName);
            if (def == null && errorOnFail) Log.Error($"Failed to find {typeof(T).Name} named {defName}");
            return def;
        }
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public TickerType tickerType;
        public GraphicData graphicData;
        public IntVec3 interactionCellOffset;
        public List<CompProperties> comps = new List<CompProperties>();
        /// <summary>For a race: the corpse it leaves and what butchering that corpse gives.</summary>
        public ThingDef corpseDef;
        public List<ThingDefCountClass> butcherProducts = new List<ThingDefCountClass>();

        public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
    }

    public class ThingDefCountClass
    {
        public ThingDef thingDef;
        public int count;
    }

    public class GraphicData
    {
        public string texPath;
        public Type graphicClass = typeof(Graphic_Single);
        public Vector2 drawSize = new Vector2(1f, 1f);

        public Graphic Graphic => GraphicDatabase.Get(graphicClass, texPath, ShaderDatabase.Cutout, drawSize, Color.white, Color.white);
    }
}
