// Stand-in of the game's interface (Verse): windows keep the text they draw; messages print.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class Window
    {
        internal static Window drawing;
        internal readonly List<string> lines = new List<string>();
        internal readonly HashSet<string> pendingClicks = new HashSet<string>();
        public string Text => string.Join("\n", lines);

        public virtual void DoWindowContents(Rect inRect) { }
        public virtual void PreClose() { }

        public void Draw()
        {
            lines.Clear();
            drawing = this;
            try { DoWindowContents(default); }
            finally { drawing = null; }
        }

        public void Click(string label)
        {
            pendingClicks.Add(label);
            Draw();
        }

        public void Close()
        {
            PreClose();
            Find.WindowStack.Windows.Remove(this);
        }
    }

    public class WindowStack
    {
        public List<Window> Windows = new List<Window>();

        public void Add(Window window)
        {
            if (window is FloatMenu) Windows.RemoveAll(w => w is FloatMenu);
            Windows.Add(window);
            window.Draw();
        }
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;

        public FloatMenuOption(string label, Action action) { Label = label; this.action = action; }
    }

    public class FloatMenu : Window
    {
        public List<FloatMenuOption> options;

        public FloatMenu(List<FloatMenuOption> options) { this.options = options; }

        public override void DoWindowContents(Rect inRect) { lines.AddRange(options.Select(o => o.Label)); }
    }

    public class Dialog_ModSettings : Window
    {
        private readonly Mod mod;

        public Dialog_ModSettings(Mod mod) { this.mod = mod; }

        public override void DoWindowContents(Rect inRect) { mod.DoSettingsWindowContents(inRect); }

        public override void PreClose()
        {
            mod.WriteSettings();
        }
    }

    public static class GenFilePaths
    {
        public static string ConfigFolderPath = Environment.CurrentDirectory;
    }

    public class Listing_Standard
    {
        private Window window;

        public void Begin(Rect rect) { window = Window.drawing; }
        public void End() { window = null; }

        public void Label(string label) { window.lines.Add(label); }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (window.pendingClicks.Remove(label)) checkOn = !checkOn;
            window.lines.Add($"[{(checkOn ? "x" : " ")}] {label}");
        }
    }

    public class Gizmo
    {
    }

    public class Command : Gizmo
    {
        public string defaultLabel;
        public Texture2D icon;

        public virtual void ProcessInput() { }
    }

    public class Command_Action : Command
    {
        public Action action;

        public override void ProcessInput() { action(); }
    }

    public static class Messages
    {
        public static List<string> Recent = new List<string>();

        public static void Message(string text, MessageTypeDef def, bool historical = true)
        {
            Recent.Add(text);
            Console.WriteLine($"Message ({def.defName}): {text}");
        }

        /// <summary>
        /// lookTargets is dropped here, while the game attaches it to the message.
        /// </summary>
        public static void Message(string text, Thing lookTargets, MessageTypeDef def, bool historical = true) => Message(text, def, historical);
    }

    public static class Log
    {
        public static void Error(string text) { Console.WriteLine("Error: " + text); }
    }

    public static class GenDate
    {
        /// <summary>
        /// Every flag argument is ignored here. The result is days from 60000 ticks up, else hours,
        /// with at most one decimal, so 2500 gives "1 hours" rather than the game's translated
        /// text.
        /// </summary>
        public static string ToStringTicksToPeriod(this int numTicks, bool allowSeconds = true, bool shortForm = false, bool canUseDecimals = true, bool allowYears = true, bool canUseDecimalsShortForm = false)
        {
            return numTicks >= 60000 ? $"{numTicks / 60000f:0.#} days" : $"{numTicks / 2500f:0.#} hours";
        }
    }

    public static class ContentFinder<T> where T : class
    {
        /// <summary>
        /// In this stub a texture loads only if a png exists under a running mod's Textures folder,
        /// and any other T always gives null.
        /// </summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            foreach (ModContentPack mod in LoadedModManager.RunningMods)
                if (typeof(T) == typeof(Texture2D) && File.Exists(Path.Combine(mod.RootDir, "Textures", itemPath + ".png")))
                    return new Texture2D { name = itemPath } as T;
            if (reportFailure) Log.Error($"Could not load {typeof(T).Name} at '{itemPath}'");
            return null;
        }
    }

    public class Graphic
    {
        public string path;

        public virtual void Init() { }
    }

    public class Graphic_Single : Graphic
    {
        public Texture2D texture;

        public override void Init() { texture = ContentFinder<Texture2D>.Get(path); }
    }

    public class Graphic_Multi : Graphic
    {
        public Texture2D[] textures;

        public override void Init()
        {
            textures = new[] { "_north", "_east", "_south", "_west" }.Select(d => ContentFinder<Texture2D>.Get(path + d)).ToArray();
        }
    }

    public static class ShaderDatabase
    {
        public static Shader Cutout = new Shader { name = "Cutout" };
    }

    public static class GraphicDatabase
    {
        private static readonly Dictionary<(Type, string), Graphic> graphics = new Dictionary<(Type, string), Graphic>();

        public static T Get<T>(string path, Shader shader, Vector2 drawSize, Color color, Color colorTwo) where T : Graphic, new() =>
            (T)Get(typeof(T), path, shader, drawSize, color, colorTwo);

        public static Graphic Get(Type graphicClass, string path, Shader shader, Vector2 drawSize, Color color, Color colorTwo)
        {
            if (!graphics.TryGetValue((graphicClass, path), out Graphic graphic))
            {
                graphic = (Graphic)Activator.CreateInstance(graphicClass);
                graphic.path = path;
                graphic.Init();
                graphics[(graphicClass, path)] = graphic;
            }
            return graphic;
        }
    }
}
