// The start: loads the mod through the stand-in of the game, then reads commands.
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
        /// <summary>
        /// Maps each pawn's name to the pawn. PawnNamed refills it from the map, and it keeps pawns
        /// that have since died or left the map. Load clears it.
        /// </summary>
        private static readonly Dictionary<string, Pawn> pawns = new Dictionary<string, Pawn>();
        /// <summary>
        /// The float menu whose options were last printed, so that each menu's options are listed
        /// only once.
        /// </summary>
        private static FloatMenu shownMenu;

        public static void Main(string[] args)
        {
            // With no argument, this walks up parent folders from the program's folder until one
            // holds About/About.xml.
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (args.Length == 0 && !File.Exists(Path.Combine(dir.FullName, "About", "About.xml"))) dir = dir.Parent;
            // A first argument names the mod folder and skips the search.
            ModContentPack pack = LoadedModManager.LoadMod(args.Length > 0 ? args[0] : dir.FullName);
            Console.WriteLine($"Loaded {pack.Name} from {pack.RootDir}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Words are split on spaces with empty entries dropped, so blank or all-space
                // lines are skipped without an echo.
                string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                Console.WriteLine("> " + line);
                // A bad number, a missing word (an IndexOutOfRangeException from w[n]) or an
                // unknown enum or list index (an ArgumentException) prints a message and the loop
                // goes on. Any other exception ends the program.
                try { Run(w, Find.CurrentMap); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    Console.WriteLine($"Cannot do '{line}': {e.Message}");
                }
                // After each command, the topmost float menu is printed with options numbered from
                // 1, matching the number that "choose N" takes.
                FloatMenu menu = Find.WindowStack.Windows.OfType<FloatMenu>().LastOrDefault();
                if (menu == null || menu == shownMenu) continue;
                shownMenu = menu;
                for (int i = 0; i < menu.options.Count; i++) Console.WriteLine($"{i + 1}. {menu.options[i].Label}");
            }
        }

        private static void Run(string[] w, Map map)
        {
            // The capsule is the first thing with this defName. It is null when there is none or
            // it is not a ThingWithComps.
            ThingWithComps capsule = map.listerThings.AllThings.FirstOrDefault(t => t.def.defName == "PelleVex_Capsule") as ThingWithComps;
            // Only the commands that use the capsule are refused when it is missing.
            if (capsule == null && "refuel charge menu inspect gizmos click".Split(' ').Contains(w[0]))
            {
                Console.WriteLine("There is no capsule; spawn PelleVex_Capsule first");
                return;
            }
            // The newest open settings window, which "toggle" uses. "settings" replaces it with
            // the window it opens.
            Dialog_ModSettings window = Find.WindowStack.Windows.OfType<Dialog_ModSettings>().LastOrDefault();
            switch (w[0])
            {
                case "colonist":
                case "spawn":
                    // "colonist NAME" makes a Human, and "spawn DEF" makes the named def. In both
                    // cases w[1] becomes the pawn's name if the thing is a pawn.
                    ThingDef def = DefDatabase<ThingDef>.GetNamed(w[0] == "spawn" ? w[1] : "Human", false);
                    if (def == null) { Console.WriteLine($"No thing named {w[1]}"); break; }
                    // The bool result is not checked. The search is for a cell within 10 of
                    // (15,0,15).
                    CellFinder.TryFindRandomSpawnCellForPawnNear(new IntVec3(15, 0, 15), map, out IntVec3 cell, 10);
                    Thing thing = ThingMaker.MakeThing(def);
                    if (thing is Pawn pawn) { pawn.Name = w[1]; pawn.IsColonist = true; pawns[w[1]] = pawn; }
                    GenSpawn.Spawn(thing, cell, map);
                    Console.WriteLine($"{thing.LabelShort} at {cell}");
                    break;
                case "hediff":
                    HediffDef hediff = DefDatabase<HediffDef>.GetNamed(w[2], false);
                    if (hediff == null) Console.WriteLine($"No hediff named {w[2]}");
                    else PawnNamed(w[1])?.health.AddHediff(hediff);
                    break;
                case "kill":
                    PawnNamed(w[1])?.Kill(null);
                    break;
                case "destroy":
                    // "destroy NAME MODE" parses MODE by enum name, for example Vanish. An unknown
                    // name throws an ArgumentException, which the loop reports.
                    CorpseOf(w[1])?.Destroy((DestroyMode)Enum.Parse(typeof(DestroyMode), w[2]));
                    break;
                case "butcher":
                    // "butcher CORPSE BUTCHER": the second name is the pawn who does the
                    // butchering.
                    Pawn butcher = PawnNamed(w[2]);
                    if (butcher != null) CorpseOf(w[1])?.Butcher(butcher);
                    break;
                case "refuel":
                    capsule.GetComp<CompRefuelable>().Refuel(float.Parse(w[1]));
                    break;
                case "charge":
                    capsule.GetComp<CompPowerBattery>().AddEnergy(float.Parse(w[1]));
                    break;
                case "menu":
                    Pawn selPawn = PawnNamed(w[1]);
                    // When the pawn is not found, options stays null and PawnNamed has already
                    // printed the reason.
                    List<FloatMenuOption> options = selPawn == null ? null : capsule.GetFloatMenuOptions(selPawn).ToList();
                    // With options null, options?.Count == 0 is false, so no second message is
                    // printed.
                    if (options?.Count == 0) Console.WriteLine($"No options for {w[1]}");
                    else if (options != null) Find.WindowStack.Add(new FloatMenu(options));
                    break;
                case "choose":
                    FloatMenu menu = Find.WindowStack.Windows.OfType<FloatMenu>().LastOrDefault();
                    if (menu == null) { Console.WriteLine("No float menu is open"); break; }
                    menu.Close();
                    // The number is 1-based, so "choose 2" runs options[1]. An index out of range
                    // throws ArgumentOutOfRangeException after the menu has already closed.
                    menu.options[int.Parse(w[1]) - 1].action();
                    break;
                case "inspect":
                    Console.WriteLine($"{capsule.GetInspectString()}\nGraphic: {capsule.Graphic.path}");
                    break;
                case "gizmos":
                    int n = 0;
                    // Only Command gizmos are counted, in the order that "click N" uses with
                    // ElementAt(N - 1).
                    foreach (Command c in capsule.GetGizmos().OfType<Command>()) Console.WriteLine($"{++n}. {c.defaultLabel} ({c.icon?.name})");
                    break;
                case "click":
                    capsule.GetGizmos().OfType<Command>().ElementAt(int.Parse(w[1]) - 1).ProcessInput();
                    break;
                case "settings":
                    // Always the first loaded Mod instance.
                    Mod mod = LoadedModManager.ModHandles[0];
                    Find.WindowStack.Add(window = new Dialog_ModSettings(mod));
                    Console.WriteLine($"[{mod.SettingsCategory()}]\n{window.Text}");
                    break;
                case "toggle":
                    if (window == null) { Console.WriteLine("Type settings first"); break; }
                    // This clicks the first line of the window text that starts with "[", minus
                    // its first four characters. For example, "[x] Foo" clicks "Foo".
                    window.Click(window.Text.Split('\n').First(l => l.StartsWith("[")).Substring(4));
                    Console.WriteLine(window.Text);
                    window.Close();
                    // This reports the first Mod_*.xml file found in the config folder.
                    Console.WriteLine($"Written to {Directory.GetFiles(GenFilePaths.ConfigFolderPath, "Mod_*.xml")[0]}");
                    break;
                case "tick":
                    // "tick N" runs N single ticks. Zero or a negative N runs none but still
                    // prints the tick.
                    for (int i = int.Parse(w[1]); i > 0; i--) Find.TickManager.DoSingleTick();
                    Console.WriteLine($"Tick {Find.TickManager.TicksGame}");
                    break;
                case "status":
                    // Called only to refresh the pawns cache from the map. An empty name returns
                    // without printing anything.
                    PawnNamed("");
                    foreach (Pawn p in pawns.Values)
                    {
                        // Checks run in order: on the map, then alive elsewhere, then dead with a
                        // spawned corpse, otherwise dead with no corpse.
                        string state = p.Spawned ? $"spawned at {p.Position}" : !p.Dead ? "alive, not on the map" : p.Corpse?.Spawned == true ? $"dead, corpse at {p.Corpse.Position}" : "dead, no corpse";
                        Console.WriteLine($"{p.Name}: {state}; hediffs: [{string.Join(", ", p.health.hediffSet.hediffs.Select(h => h.def.defName))}]; memories: [{string.Join(", ", p.needs.mood.thoughts.memories.Memories.Select(m => m.defName))}]");
                    }
                    // Corpses are listed here too, since only Pawn instances are filtered out.
                    foreach (Thing t in map.listerThings.AllThings.Where(t => !(t is Pawn))) Console.WriteLine($"{t.def.defName} x{t.stackCount} at {t.Position}");
                    break;
                case "save":
                    GameDataSaveLoader.SaveGame(w[1]);
                    Console.WriteLine($"Saved to {w[1]}");
                    break;
                case "load":
                    GameDataSaveLoader.LoadGame(w[1]);
                    // Cleared so that names are read again from the loaded map by the next
                    // PawnNamed call.
                    pawns.Clear();
                    Console.WriteLine($"Loaded {w[1]} at tick {Find.TickManager.TicksGame}");
                    break;
                default:
                    Console.WriteLine($"Unknown command {w[0]}");
                    break;
            }
        }

        /// <summary>A pawn the player has named, or one found on the map or in a corpse.</summary>
        private static Pawn PawnNamed(string name)
        {
            // Each call rescans the whole map and registers every pawn and the inner pawn of every
            // corpse under its name. A later thing with the same name overwrites an earlier one.
            foreach (Thing t in Find.CurrentMap.listerThings.AllThings)
            {
                Pawn p = t as Pawn ?? (t as Corpse)?.InnerPawn;
                if (p != null) pawns[p.Name] = p;
            }
            // The empty name returns whatever is stored under "" (null if nothing is) and prints
            // no message.
            if (pawns.TryGetValue(name, out Pawn pawn) || name == "") return pawn;
            Console.WriteLine($"No pawn named {name}");
            return null;
        }

        private static Corpse CorpseOf(string name)
        {
            Pawn pawn = PawnNamed(name);
            // This returns the corpse only when it is spawned. When the pawn is not found, it
            // returns null without a second message, since PawnNamed already printed one.
            if (pawn == null || pawn.Corpse?.Spawned == true) return pawn?.Corpse;
            Console.WriteLine($"{name} has no corpse on the map");
            return null;
        }
    }
}
