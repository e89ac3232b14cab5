/*
 * Stand-in of the game (not the game's code): defs and their database, things with an ID from a
 * counter, position, facing, hit points and label, the commands a thing shows, and ThingMaker.
 */
using System;
using System.Collections.Generic;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
    }

    public class ThingDef : Def
    {
        /// <summary>The footprint, centred on the thing's cell.</summary>
        public IntVec2 size = new IntVec2(1, 1);
        public Type thingClass = typeof(ThingWithComps);
        public int maxHitPoints = 100;
    }

    /// <summary>Every def the game knows, by defName; the save system finds defs here.</summary>
    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => defs.Values;

        public static void Add(T def) => defs[def.defName] = def;

        public static T GetNamed(string defName) => defs.TryGetValue(defName, out T def) ? def : null;
    }

    public interface IExposable
    {
        void ExposeData();
    }

    public abstract class Gizmo
    {
    }

    public class Command_Action : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Action action;
    }

    public class Thing
    {
        public ThingDef def;
        public int thingIDNumber;

        public Map Map { get; internal set; }
        public IntVec3 Position { get; internal set; }
        public Rot4 Rotation { get; set; }
        public int HitPoints { get; set; }
        public bool Spawned => Map != null;
        public string Label => def.label ?? def.defName;

        /// <summary>Called by GenSpawn once the thing stands on the map.</summary>
        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
        }

        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            yield break;
        }

        /// <summary>Takes the thing off the map; the object itself lives on.</summary>
        public void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map.thingGrid.Deregister(this);
            Map.listerThings.AllThings.Remove(this);
            Map = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Spawned)
                DeSpawn(mode);
        }

        /// <summary>The cells covered by the def's size centred on cell.</summary>
        public IEnumerable<IntVec3> CellsAt(IntVec3 cell)
        {
            int minX = cell.x - (def.size.x - 1) / 2, minZ = cell.z - (def.size.z - 1) / 2;
            for (int x = minX; x < minX + def.size.x; x++)
                for (int z = minZ; z < minZ + def.size.z; z++)
                    yield return new IntVec3(x, 0, z);
        }
    }

    public class ThingWithComps : Thing
    {
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
        }
    }

    public class Pawn : ThingWithComps
    {
    }

    /// <summary>A building packed into a portable item; it holds the building.</summary>
    public class MinifiedThing : ThingWithComps
    {
        public Thing InnerThing;
    }

    public static class ThingMaker
    {
        private static int nextID = 1;

        /// <summary>Builds the def's thing class at full health with a new ID.</summary>
        public static Thing MakeThing(ThingDef def)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.thingIDNumber = nextID++;
            thing.HitPoints = def.maxHitPoints;
            return thing;
        }
    }
}
