// The host's part: loads the mod folder through the stand-in, makes a map with one colonist and a
// stockpile, and runs the commands read from standard input.
using RimWorld;
using Verse;
using Verse.Sound;

// Sets the scene up once, then switches on the first word of each input line until input ends;
// each command changes the colonist, the stockpile or the top window, or prints state. The
// stockpile covers x 8, z 0 to 2 at Normal priority, and the colonist stands at (4, 0, 4). The
// defs dictionary lasts across commands, so repeated carries of one label share a def and merge
// into one stack.
Console.WriteLine("loaded " + ModLoader.Load(Directory.GetCurrentDirectory()));
var map = new Map(9, 9);
for (int z = 0; z < 3; z++)
{
    map.stockpileCells[new IntVec3(8, 0, z)] = StoragePriority.Normal;
}
var colonist = new Pawn(DefDatabase<ThingDef>.GetNamed("Human")) { Faction = Faction.OfPlayer, Position = new IntVec3(4, 0, 4), Map = map };
var defs = new Dictionary<string, ThingDef>();
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words.FirstOrDefault())
    {
        // Form: carry <count> <kind> <label>, where the label is every word from the fourth on and
        // kind is weapon, apparel:<layer>, or anything else for a plain thing.
        case "carry" when words.Length > 3 && int.TryParse(words[1], out int count):
            string label = string.Join(" ", words.Skip(3));
            // The kind counts only the first time a label is seen; later carries reuse the cached
            // def whatever kind they name.
            if (!defs.TryGetValue(label, out ThingDef def))
            {
                defs[label] = def = new ThingDef { defName = label, label = label, IsWeapon = words[2] == "weapon", soundDrop = new SoundDef { defName = "Drop" } };
                // Substring(8) cuts the 8-character apparel: prefix, so apparel:shell gives layer
                // shell.
                def.apparelLayer = words[2].StartsWith("apparel:") ? words[2].Substring(8) : null;
            }
            colonist.inventory.innerContainer.TryAdd(ThingMaker.MakeThing(def, count));
            Console.WriteLine($"carrying {count} {label}");
            break;
        case "stockpile" when words.ElementAtOrDefault(1) == "off":
            map.stockpileCells.Clear();
            Console.WriteLine("stockpile removed");
            break;
        case "gizmos":
            foreach (Command command in colonist.GetGizmos().OfType<Command>())
            {
                Console.WriteLine($"gizmo: {command.defaultLabel} ({command.defaultDesc}) icon {command.icon.name}");
            }
            break;
        case "command":
            Command_Action action = colonist.GetGizmos().OfType<Command_Action>().FirstOrDefault();
            action?.action();
            Console.WriteLine(action == null ? "no command" : "clicked " + action.defaultLabel);
            break;
        // Must stay ahead of the cases below: its when clause covers all three words, so with no
        // window open they stop here instead of drawing a null Top.
        case "show" or "click" or "slider" when Find.WindowStack.Top == null:
            Console.WriteLine("no window open");
            break;
        case "show":
        // A click needs a positive whole number and a slider any number; lines failing these
        // guards fall to the default case.
        case "click" when words.Length > 1 && int.TryParse(words[1], out int button) && button > 0:
        case "slider" when words.Length > 1 && float.TryParse(words[1], out float value):
            // Taken before drawing, since a click may close this window or open another; the name
            // printed is that of the window drawn.
            Window window = Find.WindowStack.Top;
            // The guards already proved these words parse; show passes no click (0) and no slider
            // (null).
            List<string> drawn = Find.WindowStack.DrawTop(words[0] == "click" ? int.Parse(words[1]) : 0, words[0] == "slider" ? float.Parse(words[1]) : null);
            Console.WriteLine(window.GetType().Name + ":\n  " + string.Join("\n  ", drawn));
            break;
        case "esc":
            // Printed before the key press, so it names the window that receives it.
            Console.WriteLine(Find.WindowStack.Top == null ? "no window open" : "escape on " + Find.WindowStack.Top.GetType().Name);
            Find.WindowStack.PressEscape();
            break;
        case "state":
            Console.WriteLine("inventory: " + string.Join(", ", colonist.inventory.innerContainer.Select(thing => thing.LabelCap)));
            Console.WriteLine("primary: " + colonist.equipment.Primary?.LabelCap);
            Console.WriteLine("apparel: " + string.Join(", ", colonist.apparel.WornApparel.Select(thing => thing.LabelCap)));
            Console.WriteLine("map: " + string.Join(", ", map.things.Select(thing => $"{thing.LabelCap} at {thing.Position}{(thing.forbidden ? " forbidden" : "")}")));
            Console.WriteLine("job: " + colonist.jobs.curJob);
            Console.WriteLine("windows: " + string.Join(", ", Find.WindowStack.Windows.Select(open => open.GetType().Name)));
            Console.WriteLine("messages: " + string.Join(", ", Messages.Recorded));
            Console.WriteLine("sounds: " + string.Join(", ", SoundStarter.Played));
            break;
        default:
            Console.WriteLine("unknown command: " + line);
            break;
    }
}
