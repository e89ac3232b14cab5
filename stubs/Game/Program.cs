/*
 * Stand-in of the game's program (not the game's code): loads the assemblies its arguments name,
 * runs their [StaticConstructorOnStartup] constructors as the game does once all mods are loaded,
 * makes a 50x50 map and reads one command a line from standard input (see README.md).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Verse;

namespace Game
{
    public static class Program
    {
        private static Map map;

        public static void Main(string[] args)
        {
            string[] names = args.Length > 0 ? args : new[] { "BuildingCapsule", "Vehicles", "BuildingCapsuleVehiclePatch" };
            var loaded = new List<Assembly>();
            foreach (string name in names)
            {
                try
                {
                    loaded.Add(Assembly.Load(name));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Could not load " + name + ": " + ex.Message);
                }
            }
            // These constructors run before MakeDefs, so a constructor here finds no ThingDefs in
            // DefDatabase; the game loads its defs before it runs them.
            foreach (Type type in loaded.SelectMany(a => a.GetTypes()))
            {
                if (type.IsDefined(typeof(StaticConstructorOnStartup), false))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            MakeDefs();
            // One fixed 50x50 map; in the game, the map size comes from the world setup.
            map = Find.CurrentMap = new Map(50);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                try
                {
                    Run(words);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Bad line '" + line + "': " + ex.Message);
                }
            }
        }

        /// <summary>The def table; a def whose thing class is in no loaded assembly is left out.</summary>
        public static void MakeDefs()
        {
            // The defs are built in code; the game reads its defs from the XML files of the loaded
            // mods.
            Def("Platform", "BuildingCapsule.Building_Platform", 5, 5);
            Def("BuildingCapsule", "BuildingCapsule.Thing_BuildingCapsule", 1, 1);
            Def("Blueprint_Platform", "BuildingCapsule.Blueprint_DeployPlatform", 5, 5);
            Def("Colonist", "Verse.Pawn", 1, 1);
            Def("Buggy", "Vehicles.VehiclePawn", 1, 1);
            Def("Truck", "Vehicles.VehiclePawn", 3, 5);
            Def("Wagon", "Vehicles.VehiclePawn", 5, 3);
            Def("Barge", "Vehicles.VehiclePawn", 6, 3);
        }

        private static void Def(string defName, string className, int x, int z)
        {
            Type thingClass = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            if (thingClass != null)
                DefDatabase<ThingDef>.Add(new ThingDef { defName = defName, label = defName.ToLowerInvariant(), size = new IntVec2(x, z), thingClass = thingClass });
        }

        private static void Run(string[] w)
        {
            int Num(int i) => i < w.Length && int.TryParse(w[i], out int n) ? n : throw new FormatException("expected a number as word " + (i + 1));
            IntVec3 Cell(int i) => new IntVec3(Num(i), 0, Num(i + 1));
            switch (w[0])
            {
                case "platform":
                    GenSpawn.Spawn(Make("Platform"), Cell(1), map);
                    break;
                case "vehicle":
                    Thing vehicle = Make(w.Length > 1 ? w[1] : "");
                    vehicle.Rotation = new Rot4(w.Length > 4 ? Num(4) : 0);
                    if (w.Length > 5)
                        vehicle.HitPoints = Num(5);
                    dynamic v = vehicle;
                    for (int i = w.Length > 6 ? Num(6) : 0; i > 0; i--)
                        v.AllPawnsInside().Add((Pawn)Make("Colonist"));
                    if (w.Length > 7)
                        v.Drafted = w[7] == "drafted";
                    GenSpawn.Spawn(vehicle, Cell(2), map);
                    break;
                case "gizmos":
                    List<Gizmo> gizmos = PlatformAt(Cell(1)).GetGizmos().ToList();
                    for (int i = 0; i < gizmos.Count; i++)
                        Console.WriteLine((i + 1) + ". " + ((Command_Action)gizmos[i]).defaultLabel + " - " + ((Command_Action)gizmos[i]).defaultDesc);
                    break;
                case "press":
                    ((Command_Action)PlatformAt(Cell(1)).GetGizmos().ElementAt(Num(3) - 1)).action();
                    break;
                case "deploy":
                    dynamic capsule = map.listerThings.AllThings.FirstOrDefault(t => t.def.defName == "BuildingCapsule") ?? throw new InvalidOperationException("no capsule on the map");
                    capsule.Deploy(Cell(1));
                    break;
                case "build":
                    foreach (dynamic blueprint in map.listerThings.AllThings.Where(t => t.def.defName == "Blueprint_Platform").ToList())
                        blueprint.Finish();
                    break;
                case "things":
                    foreach (Thing t in map.listerThings.AllThings)
                    {
                        string riders = t.GetType().Name == "VehiclePawn" ? " drafted=" + ((dynamic)t).Drafted + " riders=" + ((dynamic)t).AllPawnsInside().Count : "";
                        Console.WriteLine($"#{t.thingIDNumber} {t.def.defName} {t.GetType().Name} ({t.Position.x}, {t.Position.z}) {t.Rotation} hp={t.HitPoints}{riders}");
                    }
                    break;
                case "save":
                    Scribe.SaveState(w[1], "map", map);
                    Console.WriteLine("Saved " + w[1]);
                    break;
                case "load":
                    map = Find.CurrentMap = new Map(50);
                    Scribe.LoadState(w[1], map);
                    Console.WriteLine("Loaded " + w[1] + " into a new map");
                    break;
                default:
                    throw new FormatException("unknown command " + w[0]);
            }
        }

        private static Thing Make(string defName)
        {
            return ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName) ?? throw new FormatException("unknown def " + defName));
        }

        private static Thing PlatformAt(IntVec3 cell)
        {
            return map.thingGrid.ThingsAt(cell).FirstOrDefault(t => t.def.defName == "Platform") ?? throw new InvalidOperationException("no platform at " + cell);
        }
    }
}
