// Stand-in of the game's saving and loading (Verse): XML in the game's passes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public enum LoadSaveMode { Inactive, Saving, LoadingVars, PostLoadInit }

    public interface IExposable
    {
        void ExposeData();
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement curParent;
        public static ScribeSaver saver = new ScribeSaver();
        public static ScribeLoader loader = new ScribeLoader();

        internal static void Expose(XElement node, IExposable obj)
        {
            XElement parent = curParent;
            curParent = node;
            try { obj.ExposeData(); }
            finally { curParent = parent; }
        }

        internal static void SaveDeep(string label, IExposable obj)
        {
            XElement node = new XElement(label, new XAttribute("Class", obj.GetType().FullName));
            curParent.Add(node);
            Expose(node, obj);
        }

        internal static object LoadDeep(XElement node)
        {
            IExposable obj = (IExposable)Activator.CreateInstance(GenTypes.GetTypeInAnyAssembly(node.Attribute("Class").Value), true);
            Expose(node, obj);
            return obj;
        }
    }

    public class ScribeSaver
    {
        private string filePath;

        public void InitSaving(string filePath, string documentElementName) { this.filePath = filePath; Scribe.mode = LoadSaveMode.Saving; Scribe.curParent = new XElement(documentElementName); }
        public void FinalizeSaving() { Scribe.curParent.Save(filePath); Scribe.mode = LoadSaveMode.Inactive; Scribe.curParent = null; }
    }

    public class ScribeLoader
    {
        public void InitLoading(string filePath) { Scribe.curParent = XElement.Load(filePath); Scribe.mode = LoadSaveMode.LoadingVars; }
        public void FinalizeLoading() { Scribe.mode = LoadSaveMode.Inactive; Scribe.curParent = null; }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (forceSave || !Equals(value, defaultValue))
                    Scribe.curParent.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curParent.Element(label);
                value = node == null ? defaultValue : (T)ParseHelper.FromString(node.Value, typeof(T));
            }
        }
    }

    public static class Scribe_Deep
    {
        /// <summary>
        /// ctorArgs is ignored in this stub; the game's Scribe_Deep passes them to the constructor
        /// of the object it loads.
        /// </summary>
        public static void Look<T>(ref T target, string label, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (target != null) Scribe.SaveDeep(label, (IExposable)target);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curParent.Element(label);
                target = node == null ? default : (T)Scribe.LoadDeep(node);
            }
            else if (Scribe.mode == LoadSaveMode.PostLoadInit && target != null)
            {
                Scribe.Expose(Scribe.curParent.Element(label), (IExposable)target);
            }
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>
        /// Only lists of IExposable items saved deep as li elements are handled here; the game's
        /// Scribe_Collections.Look also takes a look mode for other kinds of item.
        /// </summary>
        public static void Look<T>(ref List<T> list, string label) where T : IExposable
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                XElement node = new XElement(label);
                Scribe.curParent.Add(node);
                XElement parent = Scribe.curParent;
                Scribe.curParent = node;
                foreach (T item in list) Scribe.SaveDeep("li", item);
                Scribe.curParent = parent;
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                list = (Scribe.curParent.Element(label)?.Elements("li") ?? Enumerable.Empty<XElement>()).Select(li => (T)Scribe.LoadDeep(li)).ToList();
            }
            else if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                List<XElement> nodes = Scribe.curParent.Element(label).Elements("li").ToList();
                for (int i = 0; i < list.Count; i++) Scribe.Expose(nodes[i], list[i]);
            }
        }
    }

    public static class GameDataSaveLoader
    {
        /// <summary>
        /// The name is used as the file path as given, while the game builds the save path from the
        /// name under its saves folder.
        /// </summary>
        public static void SaveGame(string fileName)
        {
            Scribe.saver.InitSaving(fileName, "savegame");
            ExposeGame();
            Scribe.saver.FinalizeSaving();
        }

        public static void LoadGame(string fileName)
        {
            Find.NewGame();
            LongEventHandler.QueueLongEvent(() =>
            {
                Scribe.loader.InitLoading(fileName);
                List<Thing> things = ExposeGame();
                Scribe.mode = LoadSaveMode.PostLoadInit;
                ExposeGame(things);
                Scribe.loader.FinalizeLoading();
                foreach (Thing thing in things) GenSpawn.Spawn(thing, thing.Position, Find.CurrentMap, true);
            });
        }

        private static List<Thing> ExposeGame(List<Thing> things = null)
        {
            Scribe_Values.Look(ref Find.TickManager.TicksGame, "ticksGame");
            if (things == null) things = Find.CurrentMap.listerThings.AllThings.ToList();
            Scribe_Collections.Look(ref things, "things");
            return things;
        }
    }
}
