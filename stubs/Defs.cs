// Stand-in of the game's defs (Verse): the def types the Defs use, looked up by defName.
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

    public static class DefDatabase
    {
        private static readonly List<Def> all = new List<Def>();

        public static void Add(Def def) { all.Add(def); }

        public static Def Get(Type type, string defName) => all.Find(d => d.defName == defName && type.IsInstanceOfType(d));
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

        /// <summary>
        /// Always uses the cutout shader and white colors, while the game takes the shader and
        /// colors from the graphic data.
        /// </summary>
        public Graphic Graphic => GraphicDatabase.Get(graphicClass, texPath, ShaderDatabase.Cutout, drawSize, Color.white, Color.white);
    }
}
