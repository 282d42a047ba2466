// Stand-in for the game's API: defs, things, their containers, the map and placing things on it.
// Only the members the mod and the host call, doing the plain work in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public class Def
    {
        public string defName, label;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new();

        public static void Add(T def) => defs[def.defName] = def;

        /// <summary>
        /// A defName that was never added throws KeyNotFoundException here, unlike the game, whose
        /// GetNamed logs an error and returns null.
        /// </summary>
        public static T GetNamed(string defName) => defs[defName];
    }

    public class ThingDef : Def
    {
        public bool IsWeapon;
        /// <summary>Set for apparel only; worn apparel on the same layer is replaced.</summary>
        public string apparelLayer;
        public SoundDef soundDrop;
        public List<Type> comps = new();

        public bool IsApparel => apparelLayer != null;
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def, int stackCount = 1)
        {
            Thing thing = def.IsApparel ? new Apparel(def) : def.IsWeapon ? new ThingWithComps(def) : new Thing(def);
            thing.stackCount = stackCount;
            return thing;
        }
    }

    public class Thing
    {
        public ThingDef def;
        public int stackCount = 1;
        public IntVec3 Position;
        public Map Map;
        public bool forbidden;
        internal ThingOwner holdingOwner;

        public Thing(ThingDef def) => this.def = def;

        public IThingHolder ParentHolder => holdingOwner?.Owner;

        public string LabelCap
        {
            get
            {
                string label = char.ToUpper(def.label[0]) + def.label.Substring(1);
                return stackCount > 1 ? $"{label} x{stackCount}" : label;
            }
        }

        /// <summary>Takes count units off this stack as a new thing; the whole stack leaves its container.</summary>
        public Thing SplitOff(int count)
        {
            if (count >= stackCount)
            {
                holdingOwner?.Remove(this);
                return this;
            }
            stackCount -= count;
            return ThingMaker.MakeThing(def, count);
        }
    }

    public class ThingWithComps : Thing
    {
        public readonly List<ThingComp> comps = new();

        public ThingWithComps(ThingDef def) : base(def)
        {
            foreach (Type compClass in def.comps)
            {
                ThingComp comp = (ThingComp)Activator.CreateInstance(compClass);
                comp.parent = this;
                comps.Add(comp);
            }
        }

        public IEnumerable<Gizmo> GetGizmos() => comps.SelectMany(comp => comp.CompGetGizmosExtra());
    }

    public abstract class ThingComp
    {
        public ThingWithComps parent;

        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() => Enumerable.Empty<Gizmo>();
    }

    public interface IThingHolder
    {
        IThingHolder ParentHolder { get; }
    }

    public abstract class ThingOwner
    {
        public IThingHolder Owner { get; protected set; }

        public abstract bool Remove(Thing thing);
    }

    public class ThingOwner<T> : ThingOwner, IEnumerable<T> where T : Thing
    {
        private readonly List<T> things = new();

        public ThingOwner(IThingHolder owner) => Owner = owner;

        public int Count => things.Count;

        public override bool Remove(Thing thing)
        {
            if (thing is not T held || !things.Remove(held))
            {
                return false;
            }
            thing.holdingOwner = null;
            return true;
        }

        /// <summary>Merges the thing into a held stack of the same def, else holds it as it is.</summary>
        public bool TryAdd(T thing)
        {
            // Merges on the def instance alone and with no stack limit, unlike the game, which
            // caps a stack at the def's limit; the merged-in thing is left as it was.
            T stack = things.FirstOrDefault(held => held.def == thing.def);
            if (stack != null)
            {
                stack.stackCount += thing.stackCount;
                return true;
            }
            things.Add(thing);
            thing.holdingOwner = this;
            return true;
        }

        public IEnumerator<T> GetEnumerator() => things.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct IntVec3
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct TargetInfo
    {
        public readonly IntVec3 Cell;
        public readonly Map Map;

        public TargetInfo(IntVec3 cell, Map map)
        {
            Cell = cell;
            Map = map;
        }
    }

    public class Map
    {
        public readonly IntVec3 Size;
        public readonly List<Thing> things = new();
        public readonly Dictionary<IntVec3, StoragePriority> stockpileCells = new();

        public Map(int width, int height) => Size = new IntVec3(width, 1, height);

        /// <summary>Finds the in-bounds cell nearest to center that holds no thing and passes the test.</summary>
        internal bool TryFindNearestFreeCell(IntVec3 center, Func<IntVec3, bool> validator, out IntVec3 found)
        {
            found = default;
            int best = int.MaxValue;
            for (int x = 0; x < Size.x; x++)
            {
                for (int z = 0; z < Size.z; z++)
                {
                    IntVec3 cell = new(x, 0, z);
                    int distance = (x - center.x) * (x - center.x) + (z - center.z) * (z - center.z);
                    if (distance < best && validator(cell) && !things.Any(thing => thing.Position.Equals(cell)))
                    {
                        best = distance;
                        found = cell;
                    }
                }
            }
            return best != int.MaxValue;
        }
    }

    public enum ThingPlaceMode
    {
        Near
    }

    public static class GenPlace
    {
        /// <summary>Merges into a stack of the same def on the center cell, else takes the nearest free cell.</summary>
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode, out Thing lastResultingThing)
        {
            // The mode is ignored and only map.things is consulted: no walls, terrain or stack
            // limit are checked, and merging happens only on the center cell itself.
            lastResultingThing = map.things.FirstOrDefault(stack => stack.def == thing.def && stack.Position.Equals(center)) ?? thing;
            if (lastResultingThing != thing)
            {
                lastResultingThing.stackCount += thing.stackCount;
                return true;
            }
            if (!map.TryFindNearestFreeCell(center, cell => true, out IntVec3 cell))
            {
                return false;
            }
            thing.Position = cell;
            thing.Map = map;
            map.things.Add(thing);
            return true;
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class Apparel : ThingWithComps
    {
        public Apparel(ThingDef def) : base(def)
        {
        }
    }

    public enum StoragePriority
    {
        Unstored,
        Low,
        Normal
    }

    public static class StoreUtility
    {
        /// <summary>Finds the nearest empty stockpile cell whose priority is above the given one.</summary>
        public static bool TryFindBestBetterStoreCellFor(Thing thing, Pawn carrier, Map map, StoragePriority currentPriority, Faction faction, out IntVec3 foundCell)
        {
            // The carrier and faction arguments are ignored; only the stockpile dictionary
            // decides, and the empty cell nearest the thing wins.
            return map.TryFindNearestFreeCell(thing.Position, cell => map.stockpileCells.TryGetValue(cell, out StoragePriority priority) && priority > currentPriority, out foundCell);
        }
    }

    public static class ForbidUtility
    {
        public static void SetForbidden(this Thing thing, bool value, bool warnOnFail = true) => thing.forbidden = value;
    }
}
