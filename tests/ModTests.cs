/*
 * Drives the mod as the host does: each test gets a fresh 9x9 map with one Normal stockpile cell
 * at (8, 0, 0) and a player colonist at (4, 0, 4), carries things, fires the colonist's command
 * and draws the top window with clicks and slider values. Assertions read back drawn lines,
 * inventory, map things, the current job, and recorded messages and sounds. The window stack and
 * records are static, so the constructor resets them before each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Verse.Sound;
using Xunit;

public class ModTests
{
    private readonly Map map = new(9, 9);
    private readonly Pawn pawn;

    public ModTests()
    {
        // Climbs four folders from the test binaries to the mod folder; reloading for every test
        // overwrites defs and keyed strings by name instead of doubling them.
        ModLoader.Load(Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../..")));
        Find.WindowStack = new WindowStack();
        Messages.Recorded.Clear();
        SoundStarter.Played.Clear();
        map.stockpileCells[new IntVec3(8, 0, 0)] = StoragePriority.Normal;
        pawn = new Pawn(DefDatabase<ThingDef>.GetNamed("Human")) { Faction = Faction.OfPlayer, Position = new IntVec3(4, 0, 4), Map = map };
    }

    /// <summary>
    /// Each call makes a new ThingDef, and containers merge only on the same def instance, so two
    /// calls with one label give two separate stacks.
    /// </summary>
    private Thing Carry(int count, string label, bool weapon = false, string layer = null)
    {
        Thing thing = ThingMaker.MakeThing(new ThingDef { defName = label, label = label, IsWeapon = weapon, apparelLayer = layer, soundDrop = new SoundDef { defName = "Drop" } }, count);
        pawn.inventory.innerContainer.TryAdd(thing);
        return thing;
    }

    private List<string> Draw(int click = 0, float? slider = null) => Find.WindowStack.DrawTop(click, slider);

    private string Top => Find.WindowStack.Top?.GetType().Name;

    private string Inventory => string.Join(", ", pawn.inventory.innerContainer.Select(thing => thing.LabelCap));

    /// <summary>
    /// Returns the list that was on top before the click, so callers can check whether that same
    /// window comes back.
    /// </summary>
    private Window OpenListAndClickFirstButton()
    {
        pawn.GetGizmos().OfType<Command_Action>().Single().action();
        Window list = Find.WindowStack.Top;
        Draw(click: 1);
        return list;
    }

    [Fact]
    public void GizmoOpensTheInventoryList()
    {
        Carry(1, "steel");
        var command = (Command_Action)pawn.GetGizmos().Single();
        Assert.Equal(("Inventory", TexCommand.DropCarriedPawn), (command.defaultLabel, command.icon));
        command.action();
        Assert.Equal("Dialog_InventoryList", Top);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void GizmoIsOfferedOnlyToControlledPlayerColonistsCarryingSomething(int gate)
    {
        // Gate 0 gives the pawn another faction, 1 takes it out of player control, and 2 leaves
        // the inventory empty; each alone must hide the gizmo.
        if (gate != 2)
        {
            Carry(1, "steel");
        }
        pawn.Faction = gate == 0 ? new Faction() : Faction.OfPlayer;
        pawn.playerControlled = gate != 1;
        Assert.Empty(pawn.GetGizmos());
    }

    [Fact]
    public void ListShowsARowPerThingAndEscapeClosesIt()
    {
        Carry(5, "steel");
        Carry(1, "flak jacket of the old guard", layer: "shell");
        pawn.GetGizmos().OfType<Command_Action>().Single().action();
        List<string> drawn = Draw();
        // Steel gets one button, the jacket gets Equip before Haul / Drop, and Close comes last
        // because DrawTop draws it after the contents.
        Assert.Equal(new[] { "button 1: Haul / Drop", "button 2: Equip", "button 3: Haul / Drop", "button 4: Close" }, drawn.Where(line => line.StartsWith("button")));
        Assert.Contains("label Steel x5", drawn);
        Assert.Contains("label Flak jacket ...", drawn);
        Assert.Contains("tip Flak jacket of the old guard", drawn);
        Find.WindowStack.PressEscape();
        Assert.Null(Top);
    }

    [Fact]
    public void EquipSwapsWeaponAndApparelOneUnitAtATime()
    {
        Carry(1, "revolver", weapon: true);
        Carry(2, "parka", layer: "shell");
        pawn.equipment.AddEquipment((ThingWithComps)ThingMaker.MakeThing(new ThingDef { label = "knife", IsWeapon = true }));
        pawn.apparel.Wear((Apparel)ThingMaker.MakeThing(new ThingDef { label = "duster", apparelLayer = "shell" }));
        // The first click equips the revolver; the next draw's button 1 then belongs to the parka
        // row, so the knife and the duster end up on the map.
        OpenListAndClickFirstButton();
        Draw(click: 1);
        Assert.Equal("Revolver", pawn.equipment.Primary.LabelCap);
        Assert.Equal("Parka", pawn.apparel.WornApparel.Single().LabelCap);
        Assert.Equal("Parka", Inventory);
        Assert.Equal(new[] { "Knife", "Duster" }, map.things.Select(thing => thing.LabelCap));
        Assert.Equal("Dialog_InventoryList", Top);
        Draw(click: 1);
        Assert.Null(Top);
    }

    [Fact]
    public void AmountDialogDropsTheChosenCountAndTheListReturns()
    {
        Carry(10, "steel");
        Window list = OpenListAndClickFirstButton();
        // The label still reads 10 / 10 on the draw that moves the slider to 4; the next draw
        // shows 4 and its button 2 drops them.
        Assert.Contains("label 10 / 10", Draw(slider: 4));
        Assert.Contains("label 4 / 10", Draw(click: 2));
        Assert.Equal(("Steel x6", "Steel x4"), (Inventory, map.things.Single().LabelCap));
        Assert.NotSame(list, Find.WindowStack.Top);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(5)]
    public void HaulOrdersAHaulJobToTheStockpile(int onGround)
    {
        Thing steel = Carry(10, "steel");
        if (onGround > 0)
        {
            map.things.Add(new Thing(steel.def) { stackCount = onGround, Position = pawn.Position });
        }
        OpenListAndClickFirstButton();
        Draw(slider: 4);
        Draw(click: 1);
        // With 5 steel of the same def already on the pawn's cell, the 4 dropped merge into it, so
        // the job hauls 9 to the only stockpile cell; with none there it hauls 4.
        Assert.Equal($"HaulToCell Steel x{4 + onGround} to (8, 0, 0), count {4 + onGround}", pawn.jobs.curJob.ToString());
        Assert.Equal("Steel x6", Inventory);
    }

    [Fact]
    public void DropPlacesTheWholeStackUnforbiddenWithItsSound()
    {
        Thing steel = Carry(10, "steel");
        steel.forbidden = true;
        OpenListAndClickFirstButton();
        Draw(click: 2);
        // With the slider untouched the whole 10 drop, and the pawn's own cell is free at distance
        // 0, so the stack lands exactly there.
        Assert.Equal((new IntVec3(4, 0, 4), false), (map.things.Single().Position, steel.forbidden));
        Assert.Equal("Drop at (4, 0, 4)", SoundStarter.Played.Single());
        Assert.Equal("", Inventory);
    }

    [Fact]
    public void HaulWithNoStorageLeavesTheThingOnTheGroundWithAMessage()
    {
        map.stockpileCells.Clear();
        Carry(10, "steel").forbidden = true;
        OpenListAndClickFirstButton();
        Draw(click: 1);
        Assert.Equal("No storage for this.", Messages.Recorded.Single());
        Assert.False(map.things.Single().forbidden);
        Assert.Null(pawn.jobs.curJob);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void ThingGoesBackIntoTheInventoryOnAFullMap(int button)
    {
        // Fills all 81 cells (x = cell / 9, z = cell % 9), so placing fails for both haul (1) and
        // drop (2).
        for (int cell = 0; cell < 81; cell++)
        {
            map.things.Add(new Thing(new ThingDef()) { Position = new IntVec3(cell / 9, 0, cell % 9) });
        }
        Carry(10, "steel");
        OpenListAndClickFirstButton();
        Draw(slider: 4);
        Draw(click: button);
        Assert.Equal("Steel x10", Inventory);
        Assert.Null(pawn.jobs.curJob);
        Assert.Empty(SoundStarter.Played);
    }

    [Fact]
    public void CancelAndEscapeCloseTheAmountDialogAndChangeNothing()
    {
        Carry(10, "steel");
        Window list = OpenListAndClickFirstButton();
        // Button 3 of the amount dialog is Cancel; the same list instance returns, unlike after a
        // drop, which brings up a new one.
        Draw(click: 3);
        Assert.Same(list, Find.WindowStack.Top);
        Draw(click: 1);
        Find.WindowStack.PressEscape();
        Assert.Same(list, Find.WindowStack.Top);
        Assert.Equal("Steel x10", Inventory);
        Assert.Empty(map.things);
    }
}
