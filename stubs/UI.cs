/*
 * Stand-in of the game's interface (Verse): windows keep the text they draw instead of painting
 * it, float menus and buttons keep their options, messages are kept and printed, and textures
 * and graphics are looked up as files of the loaded mod.
 */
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

        /// <summary>What the last Draw put on the window, one line each.</summary>
        public string Text => string.Join("\n", lines);

        public virtual void DoWindowContents(Rect inRect) { }
        public virtual void PreClose() { }

        public void Draw()
        {
            lines.Clear();
            drawing = this;
            try { DoWindowContents(new Rect(0f, 0f, 600f, 400f)); }
            finally { drawing = null; }
        }

        /// <summary>The player clicks the control with this label; it takes effect as the window redraws.</summary>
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

    /// <summary>The mod's settings window; closing it writes the mod's settings to its config file.</summary>
    public class Dialog_ModSettings : Window
    {
        private readonly Mod mod;

        public Dialog_ModSettings(Mod mod) { this.mod = mod; }

        public override void DoWindowContents(Rect inRect) { mod.DoSettingsWindowContents(inRect); }

        public override void PreClose()
        {
            Scribe.InitSaving("SettingsBlock");
            mod.WriteSettings();
            Scribe.FinalizeSaving(Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{mod.Content.PackageId}_{mod.GetType().Name}.xml"));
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
        public string defaultDesc;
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

        public static void Message(string text, Thing lookTargets, MessageTypeDef def, bool historical = true)
        {
            Message(text, def, historical);
        }
    }

    public static class Log
    {
        public static void Message(string text) { Console.WriteLine(text); }
        public static void Error(string text) { Console.WriteLine("Error: " + text); }
    }

    public static class GenDate
    {
        public static string ToStringTicksToPeriod(this int numTicks, bool allowSeconds = true, bool shortForm = false, bool canUseDecimals = true, bool allowYears = true, bool canUseDecimalsShortForm = false)
        {
            if (numTicks >= 60000) return $"{numTicks / 60000f:0.#} days";
            if (numTicks >= 2500) return $"{numTicks / 2500f:0.#} hours";
            return $"{numTicks / 60} seconds";
        }
    }

    public static class ContentFinder<T> where T : class
    {
        /// <summary>Textures/itemPath.png of a loaded mod, or null.</summary>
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
        public Vector2 drawSize;
        public Color color, colorTwo;
        public Shader shader;

        public virtual void Init() { }
    }

    public class Graphic_Single : Graphic
    {
        public Texture2D texture;

        public override void Init() { texture = ContentFinder<Texture2D>.Get(path); }
    }

    /// <summary>One texture per direction: path_north, _east, _south and _west.</summary>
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
                graphic.shader = shader;
                graphic.drawSize = drawSize;
                graphic.color = color;
                graphic.colorTwo = colorTwo;
                graphic.Init();
                graphics[(graphicClass, path)] = graphic;
            }
            return graphic;
        }
    }
}
