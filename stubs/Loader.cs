// Stand-in of the game's mod loading (Verse): a mod folder's About, Assemblies and Defs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public class ModContentPack
    {
        public string RootDir;
        public string PackageId;
        public string Name;
    }

    public abstract class Mod
    {
        private readonly ModContentPack content;

        public Mod(ModContentPack content) { this.content = content; }

        public ModContentPack Content => content;
        public virtual void DoSettingsWindowContents(Rect inRect) { }
        public virtual string SettingsCategory() => "";
        public virtual void WriteSettings() { }
    }

    public static class LoadedModManager
    {
        public static List<ModContentPack> RunningMods = new List<ModContentPack>();
        public static List<Mod> ModHandles = new List<Mod>();

        public static ModContentPack LoadMod(string rootDir)
        {
            XElement about = XElement.Load(Path.Combine(rootDir, "About", "About.xml"));
            ModContentPack pack = new ModContentPack { RootDir = rootDir, PackageId = about.Element("packageId").Value, Name = about.Element("name").Value };
            LongEventHandler.QueueLongEvent(() =>
            {
                RunningMods.Add(pack);
                List<Type> types = Directory.GetFiles(Path.Combine(rootDir, "Assemblies"), "*.dll").SelectMany(f => LoadAssembly(f).GetTypes()).ToList();
                List<Action> resolvers = new List<Action>();
                if (RunningMods.Count == 1)
                    using (Stream core = typeof(LoadedModManager).Assembly.GetManifestResourceStream("Core.xml"))
                        LoadDefs(XElement.Load(core), resolvers);
                foreach (string file in Directory.GetFiles(Path.Combine(rootDir, "Defs"), "*.xml", SearchOption.AllDirectories))
                    LoadDefs(XElement.Load(file), resolvers);
                foreach (Action resolve in resolvers) resolve();
                foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
                    ModHandles.Add((Mod)Activator.CreateInstance(type, pack));
                // Static constructors run per mod, right after its defs and Mod instances. The
                // game runs them once, after all mods' defs are loaded.
                foreach (Type type in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            });
            return pack;
        }

        private static Assembly LoadAssembly(string file)
        {
            try { return Assembly.Load(AssemblyName.GetAssemblyName(file)); }
            catch (FileNotFoundException) { return Assembly.LoadFrom(file); }
        }

        private static void LoadDefs(XElement root, List<Action> resolvers)
        {
            foreach (XElement node in root.Elements())
            {
                Type type = GenTypes.GetTypeInAnyAssembly(node.Name.LocalName);
                if (type == null) Log.Error($"Unknown def type {node.Name.LocalName}");
                else DefDatabase.Add((Def)Parse(node, type, resolvers));
            }
        }

        private static object Parse(XElement node, Type type, List<Action> resolvers)
        {
            if (node.Attribute("Class") != null) type = GenTypes.GetTypeInAnyAssembly(node.Attribute("Class").Value);
            if (type == typeof(string) || type == typeof(Type) || type.IsValueType) return ParseHelper.FromString(node.Value, type);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                Type itemType = type.GetGenericArguments()[0];
                foreach (XElement li in node.Elements("li"))
                {
                    if (typeof(Def).IsAssignableFrom(itemType)) resolvers.Add(() => list.Add(Resolve(itemType, li.Value)));
                    else list.Add(Parse(li, itemType, resolvers));
                }
                return list;
            }
            object obj = Activator.CreateInstance(type);
            foreach (XElement child in node.Elements())
            {
                FieldInfo field = type.GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // An XML element with no matching field is skipped silently here, while the game
                // logs an XML error for it.
                if (field == null) continue;
                if (typeof(Def).IsAssignableFrom(field.FieldType)) resolvers.Add(() => field.SetValue(obj, Resolve(field.FieldType, child.Value)));
                else field.SetValue(obj, Parse(child, field.FieldType, resolvers));
            }
            return obj;
        }

        private static Def Resolve(Type type, string defName)
        {
            Def def = DefDatabase.Get(type, defName.Trim());
            if (def == null) Log.Error($"Could not resolve reference to {type.Name} named {defName}");
            return def;
        }
    }

    public static class GenTypes
    {
        public static Type GetTypeInAnyAssembly(string name)
        {
            foreach (string ns in new[] { "", "Verse.", "RimWorld.", "Verse.AI." })
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(ns + name);
                    if (type != null) return type;
                }
            return null;
        }
    }

    public static class ParseHelper
    {
        public static object FromString(string str, Type type)
        {
            str = str.Trim();
            if (type == typeof(string)) return str;
            if (type == typeof(Type)) return GenTypes.GetTypeInAnyAssembly(str);
            if (type.IsEnum) return Enum.Parse(type, str);
            if (type == typeof(IntRange))
            {
                int[] r = str.Split('~').Select(int.Parse).ToArray();
                return new IntRange(r[0], r[r.Length - 1]);
            }
            if (type == typeof(IntVec3) || type == typeof(Vector2))
            {
                float[] v = str.Trim('(', ')').Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                if (type == typeof(Vector2)) return new Vector2(v[0], v[1]);
                return new IntVec3((int)v[0], (int)v[1], (int)v[2]);
            }
            return Convert.ChangeType(str, type, CultureInfo.InvariantCulture);
        }
    }
}
