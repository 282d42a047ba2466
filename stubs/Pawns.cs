// Stand-in for the game's API: a pawn with its inventory, equipment, apparel and jobs, and the
// player's faction. Only the members the mod and the host call, doing the plain work in memory.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public class Pawn : ThingWithComps, IThingHolder
    {
        public Faction Faction;
        /// <summary>The host clears this to take a colonist out of the player's control.</summary>
        public bool playerControlled = true;
        public Pawn_InventoryTracker inventory;
        public Pawn_EquipmentTracker equipment;
        public Pawn_ApparelTracker apparel;
        public Pawn_JobTracker jobs = new();

        public Pawn(ThingDef def) : base(def)
        {
            inventory = new Pawn_InventoryTracker(this);
            equipment = new Pawn_EquipmentTracker(this);
            apparel = new Pawn_ApparelTracker(this);
        }

        public bool IsColonistPlayerControlled => Faction == Faction.OfPlayer && playerControlled;
    }

    public class Pawn_InventoryTracker : IThingHolder
    {
        public readonly Pawn pawn;
        public readonly ThingOwner<Thing> innerContainer;

        public Pawn_InventoryTracker(Pawn pawn)
        {
            this.pawn = pawn;
            innerContainer = new ThingOwner<Thing>(this);
        }

        public IThingHolder ParentHolder => pawn;
    }

    public class Pawn_EquipmentTracker
    {
        private readonly Pawn pawn;

        public Pawn_EquipmentTracker(Pawn pawn) => this.pawn = pawn;

        public ThingWithComps Primary { get; private set; }

        public void AddEquipment(ThingWithComps newEquipment) => Primary = newEquipment;

        /// <summary>Places the held equipment near the cell; false when it isn't held or can't be placed.</summary>
        public bool TryDropEquipment(ThingWithComps equipment, out ThingWithComps resultingEquipment, IntVec3 position)
        {
            resultingEquipment = null;
            if (equipment != Primary || !GenPlace.TryPlaceThing(equipment, position, pawn.Map, ThingPlaceMode.Near, out _))
            {
                return false;
            }
            Primary = null;
            resultingEquipment = equipment;
            return true;
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class Faction
    {
        public static readonly Faction OfPlayer = new();
    }

    public class Pawn_ApparelTracker
    {
        private readonly Pawn pawn;
        public readonly List<Apparel> WornApparel = new();

        public Pawn_ApparelTracker(Pawn pawn) => this.pawn = pawn;

        /// <summary>Takes off what is worn on the new apparel's layer, dropping it near the pawn if asked.</summary>
        public void Wear(Apparel newApparel, bool dropReplacedApparel = true, bool locked = false)
        {
            foreach (Apparel worn in WornApparel.Where(worn => worn.def.apparelLayer == newApparel.def.apparelLayer).ToList())
            {
                WornApparel.Remove(worn);
                if (dropReplacedApparel)
                {
                    GenPlace.TryPlaceThing(worn, pawn.Position, pawn.Map, ThingPlaceMode.Near, out _);
                }
            }
            WornApparel.Add(newApparel);
        }
    }
}

namespace Verse.AI
{
    public enum JobTag
    {
        Misc
    }

    public class Job
    {
        public string def;
        public Thing targetA;
        public IntVec3 targetB;
        public int count;

        public override string ToString() => $"{def} {targetA.LabelCap} to {targetB}, count {count}";
    }

    public class Pawn_JobTracker
    {
        public Job curJob;

        public bool TryTakeOrderedJob(Job job, JobTag tag = JobTag.Misc)
        {
            curJob = job;
            return true;
        }
    }

    public static class HaulAIUtility
    {
        public static Job HaulToCellStorageJob(Pawn pawn, Thing thing, IntVec3 storeCell, bool fitInStoreCell)
        {
            return new Job { def = "HaulToCell", targetA = thing, targetB = storeCell, count = thing.stackCount };
        }
    }
}
