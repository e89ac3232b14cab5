/*
 * Stand-in of the game (not the game's code): a square map with a thing grid, a lister and its
 * components, and the calls that put things on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class Map : IExposable
    {
        public readonly IntVec3 Size;
        public readonly ListerThings listerThings = new ListerThings();
        public readonly ThingGrid thingGrid;
        public readonly List<MapComponent> components = new List<MapComponent>();

        /// <summary>Makes a map and, as the game does, one of every MapComponent subclass of the loaded assemblies.</summary>
        public Map(int size)
        {
            Size = new IntVec3(size, 1, size);
            thingGrid = new ThingGrid(this);
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()))
            {
                if (type.IsSubclassOf(typeof(MapComponent)) && !type.IsAbstract)
                    components.Add((MapComponent)Activator.CreateInstance(type, this));
            }
        }

        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();

        /// <summary>Saves or loads each component under its type's name.</summary>
        public void ExposeData()
        {
            foreach (MapComponent component in components)
            {
                if (Scribe.EnterNode(component.GetType().FullName))
                {
                    component.ExposeData();
                    Scribe.ExitNode();
                }
            }
        }
    }

    public class ListerThings
    {
        public readonly List<Thing> AllThings = new List<Thing>();

        public List<Thing> ThingsInGroup(ThingRequestGroup group) => AllThings.Where(t => t is MinifiedThing).ToList();
    }

    public class ThingGrid
    {
        private readonly Map map;
        private readonly List<Thing>[] cells;

        public ThingGrid(Map map)
        {
            this.map = map;
            cells = new List<Thing>[map.Size.x * map.Size.z];
            for (int i = 0; i < cells.Length; i++)
                cells[i] = new List<Thing>();
        }

        public List<Thing> ThingsAt(IntVec3 c) => cells[c.z * map.Size.x + c.x];

        internal void Register(Thing thing)
        {
            foreach (IntVec3 c in thing.CellsAt(thing.Position))
                ThingsAt(c).Add(thing);
        }

        internal void Deregister(Thing thing)
        {
            foreach (IntVec3 c in thing.CellsAt(thing.Position))
                ThingsAt(c).Remove(thing);
        }
    }

    public abstract class MapComponent : IExposable
    {
        public Map map;

        public MapComponent(Map map)
        {
            this.map = map;
        }

        public virtual void ExposeData()
        {
        }
    }

    public static class Find
    {
        /// <summary>The map the player is looking at.</summary>
        public static Map CurrentMap { get; set; }
    }

    public static class GenGrid
    {
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
    }

    public static class GenSpawn
    {
        /// <summary>Spawns the thing with the facing it already has.</summary>
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish)
        {
            return Spawn(newThing, loc, map, newThing.Rotation, wipeMode, false, false);
        }

        /// <summary>Puts the thing on the map at loc, or throws when it is spawned already or its footprint leaves the map.</summary>
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot, WipeMode wipeMode, bool respawningAfterLoad, bool forbidLeavingMap)
        {
            if (newThing.Spawned)
                throw new InvalidOperationException(newThing.Label + " is spawned already");
            if (!newThing.CellsAt(loc).All(c => c.InBounds(map)))
                throw new InvalidOperationException(newThing.Label + " at " + loc + " would leave the map");
            newThing.Map = map;
            newThing.Position = loc;
            newThing.Rotation = rot;
            map.listerThings.AllThings.Add(newThing);
            map.thingGrid.Register(newThing);
            newThing.SpawnSetup(map, respawningAfterLoad);
            return newThing;
        }
    }

    public static class GenPlace
    {
        /// <summary>Direct placement: spawns the thing on exactly that cell, or returns false.</summary>
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode, out Thing lastResultingThing,
            Action<Thing, int> placedAction = null, Predicate<IntVec3> nearPlaceValidator = null, Rot4? rot = null, int squareRadius = 1)
        {
            lastResultingThing = null;
            try
            {
                lastResultingThing = GenSpawn.Spawn(thing, center, map, rot ?? thing.Rotation, WipeMode.Vanish, false, false);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
