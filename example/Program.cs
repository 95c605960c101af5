/*
 * The start: does the game's part around the mod. Loads the mod folder through the stand-in of
 * the game, makes a map, then reads the player's commands from standard input, one a line, and
 * prints what the game would show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;

namespace Example
{
    public static class Program
    {
        private static readonly Dictionary<string, Pawn> pawns = new Dictionary<string, Pawn>();
        private static Mod mod;

        public static void Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : FindModFolder();
            ModContentPack pack = LoadedModManager.LoadMod(root);
            mod = LoadedModManager.ModHandles.FirstOrDefault();
            Console.WriteLine($"Loaded {pack.Name} ({pack.PackageId}) from {Path.GetFullPath(root)}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                Console.WriteLine("> " + line);
                try { Run(words); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    Console.WriteLine($"Cannot do '{line}': {e.Message}");
                }
            }
        }

        /// <summary>The first folder upwards from the program that holds About/About.xml.</summary>
        private static string FindModFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "About", "About.xml"))) dir = dir.Parent;
            return dir?.FullName ?? ".";
        }

        private static void Run(string[] w)
        {
            Map map = Find.CurrentMap;
            ThingWithComps capsule = map.listerThings.AllThings.FirstOrDefault(t => t.def.defName == "PelleVex_Capsule") as ThingWithComps;
            switch (w[0])
            {
                case "colonist":
                    CellFinder.TryFindRandomSpawnCellForPawnNear(new IntVec3(15, 0, 15), map, out IntVec3 cell, 10);
                    Pawn pawn = (Pawn)ThingMaker.MakeThing(ThingDef.Named("Human"));
                    pawn.Name = w[1];
                    pawn.IsColonist = true;
                    pawns[pawn.Name] = pawn;
                    GenSpawn.Spawn(pawn, cell, map);
                    Console.WriteLine($"{pawn.Name} arrives at {cell}");
                    break;
                case "hediff":
                    Pawn target = PawnNamed(w[1]);
                    HediffDef def = DefDatabase<HediffDef>.GetNamed(w[2], false);
                    if (target == null) break;
                    if (def == null) Console.WriteLine($"No hediff named {w[2]}");
                    else target.health.AddHediff(def);
                    break;
                case "kill":
                    PawnNamed(w[1])?.Kill(null);
                    break;
                case "destroy":
                    CorpseOf(w[1])?.Destroy((DestroyMode)Enum.Parse(typeof(DestroyMode), w[2]));
                    break;
                case "butcher":
                    Pawn butcher = PawnNamed(w[2]);
                    if (butcher != null) CorpseOf(w[1])?.Butcher(butcher);
                    break;
                case "spawn":
                    ThingDef thingDef = DefDatabase<ThingDef>.GetNamed(w[1], false);
                    if (thingDef == null) { Console.WriteLine($"No thing named {w[1]}"); break; }
                    CellFinder.TryFindRandomSpawnCellForPawnNear(new IntVec3(15, 0, 15), map, out IntVec3 spot, 10);
                    GenSpawn.Spawn(ThingMaker.MakeThing(thingDef), spot, map);
                    Console.WriteLine($"{thingDef.defName} spawned at {spot}");
                    break;
                case "refuel":
                case "charge":
                case "menu":
                case "inspect":
                case "gizmos":
                case "click":
                    if (capsule == null) Console.WriteLine("There is no capsule; spawn PelleVex_Capsule first");
                    else RunCapsule(capsule, w);
                    break;
                case "choose":
                    FloatMenu menu = Find.WindowStack.Windows.OfType<FloatMenu>().LastOrDefault();
                    if (menu == null) { Console.WriteLine("No float menu is open"); break; }
                    menu.Close();
                    menu.options[int.Parse(w[1]) - 1].action();
                    break;
                case "settings":
                    Find.WindowStack.Add(new Dialog_ModSettings(mod));
                    Console.WriteLine($"[{mod.SettingsCategory()}]\n{Find.WindowStack.Windows.Last().Text}");
                    break;
                case "toggle":
                    Dialog_ModSettings window = Find.WindowStack.Windows.OfType<Dialog_ModSettings>().LastOrDefault();
                    if (window == null) { Console.WriteLine("The settings window is not open; type settings first"); break; }
                    window.Click(window.Text.Split('\n').First(l => l.StartsWith("[")).Substring(4));
                    Console.WriteLine(window.Text);
                    window.Close();
                    Console.WriteLine($"Settings written to {Directory.GetFiles(GenFilePaths.ConfigFolderPath, "Mod_*.xml").First()}");
                    break;
                case "tick":
                    for (int i = int.Parse(w[1]); i > 0; i--) Find.TickManager.DoSingleTick();
                    Console.WriteLine($"Tick {Find.TickManager.TicksGame}");
                    break;
                case "status":
                    Status(map);
                    break;
                case "save":
                    GameDataSaveLoader.SaveGame(w[1]);
                    Console.WriteLine($"Saved to {w[1]}");
                    break;
                case "load":
                    GameDataSaveLoader.LoadGame(w[1]);
                    pawns.Clear();
                    Console.WriteLine($"Loaded {w[1]} at tick {Find.TickManager.TicksGame}");
                    break;
                default:
                    Console.WriteLine($"Unknown command {w[0]}");
                    break;
            }
            ShowFloatMenu();
        }

        private static void RunCapsule(ThingWithComps capsule, string[] w)
        {
            List<Gizmo> gizmos = capsule.GetGizmos().ToList();
            switch (w[0])
            {
                case "refuel":
                    capsule.GetComp<CompRefuelable>().Refuel(float.Parse(w[1]));
                    break;
                case "charge":
                    capsule.GetComp<CompPowerBattery>().AddEnergy(float.Parse(w[1]));
                    break;
                case "menu":
                    Pawn pawn = PawnNamed(w[1]);
                    if (pawn == null) break;
                    List<FloatMenuOption> options = capsule.GetFloatMenuOptions(pawn).ToList();
                    if (options.Count == 0) Console.WriteLine($"No options for {pawn.Name}");
                    else Find.WindowStack.Add(new FloatMenu(options));
                    break;
                case "inspect":
                    Console.WriteLine($"{capsule.GetInspectString()}\nGraphic: {capsule.Graphic.path}");
                    break;
                case "gizmos":
                    for (int i = 0; i < gizmos.Count; i++) Console.WriteLine($"{i + 1}. {((Command)gizmos[i]).defaultLabel}");
                    break;
                case "click":
                    ((Command)gizmos[int.Parse(w[1]) - 1]).ProcessInput();
                    break;
            }
        }

        /// <summary>A float menu that has not been printed yet.</summary>
        private static FloatMenu shownMenu;

        private static void ShowFloatMenu()
        {
            FloatMenu menu = Find.WindowStack.Windows.OfType<FloatMenu>().LastOrDefault();
            if (menu == null || menu == shownMenu) return;
            shownMenu = menu;
            for (int i = 0; i < menu.options.Count; i++) Console.WriteLine($"{i + 1}. {menu.options[i].Label}");
        }

        /// <summary>A pawn the player knows by name, or one found on the map or in a corpse.</summary>
        private static Pawn PawnNamed(string name)
        {
            FindPawns();
            if (pawns.TryGetValue(name, out Pawn pawn)) return pawn;
            Console.WriteLine($"No pawn named {name}");
            return null;
        }

        private static void FindPawns()
        {
            foreach (Thing t in Find.CurrentMap.listerThings.AllThings)
            {
                Pawn p = t as Pawn ?? (t as Corpse)?.InnerPawn;
                if (p?.Name != null) pawns[p.Name] = p;
            }
        }

        private static Corpse CorpseOf(string name)
        {
            Pawn pawn = PawnNamed(name);
            if (pawn == null) return null;
            if (pawn.Corpse == null || !pawn.Corpse.Spawned) Console.WriteLine($"{name} has no corpse on the map");
            return pawn.Corpse?.Spawned == true ? pawn.Corpse : null;
        }

        private static void Status(Map map)
        {
            FindPawns();
            foreach (Pawn p in pawns.Values)
            {
                string state = p.Spawned ? $"spawned at {p.Position}" : p.Dead ? (p.Corpse?.Spawned == true ? $"dead, corpse at {p.Corpse.Position}" : "dead, no corpse") : "alive, not on the map";
                Console.WriteLine($"{p.Name}: {state}; hediffs: [{string.Join(", ", p.health.hediffSet.hediffs.Select(h => h.def.defName))}]; memories: [{string.Join(", ", p.needs.mood.thoughts.memories.Memories.Select(m => m.defName))}]");
            }
            foreach (Thing t in map.listerThings.AllThings.Where(t => !(t is Pawn)))
                Console.WriteLine($"{t.def.defName} x{t.stackCount} at {t.Position}");
        }
    }
}
