/*
 * The rules and error paths the jobs rest on, run in this process against the mod as the game's
 * stand-in program starts it: once, its assemblies loaded, the mod's static constructor run and the
 * def table made; then a new 50x50 map current for each test, which drains the manager when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BuildingCapsule;
using BuildingCapsuleVehiclePatch;
using Vehicles;
using Verse;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Checks the rules of the vehicle storage manager, the per-map deployment queue, platform fit
    /// and cell scans, and record spawning, all against live defs and a live map. The static
    /// constructor runs once per process and forces the mod's class constructor before the defs are
    /// made, so every def looked up by name exists. Each test gets a fresh current map. Dispose
    /// empties the static manager, so records stored under fixed ids such as 5 or 99 cannot leak
    /// into the next test. Several tests clear the current map on purpose to reach the path where a
    /// destroyed capsule has no map to take its records.
    /// </summary>
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// Kept in a field so tests can still spawn on it after Find.CurrentMap is set to null.
        /// </summary>
        private readonly Map map;

        /// <summary>Starts the mod once, as the program does.</summary>
        static RuleTests()
        {
            // The platform mod and the vehicle mod are loaded before the mod starts.
            Assert.NotNull(typeof(Building_Platform).Assembly);
            Assert.NotNull(typeof(VehiclePawn).Assembly);
            // RunClassConstructor runs a static constructor at most once, so this is harmless if
            // the type was already touched.
            RuntimeHelpers.RunClassConstructor(typeof(BuildingCapsuleVehiclePatchMain).TypeHandle);
            Game.Program.MakeDefs();
        }

        public RuleTests()
        {
            map = Find.CurrentMap = new Map(50);
        }

        public void Dispose()
        {
            StoredVehiclesManager.DrainAllVehicles();
            Find.CurrentMap = null;
        }

        /// <summary>
        /// Unspawned thing built from a def that MakeDefs registered.
        /// </summary>
        private static Thing Make(string defName) => ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));

        /// <summary>
        /// rotation 1 reads back as "East" and hitPoints 80 is checked after spawning. relativePos
        /// is an offset from the spawn centre.
        /// </summary>
        private static VehicleStorageData Record(string defName, int x, int z) => new VehicleStorageData
        {
            vehicleDef = DefDatabase<ThingDef>.GetNamed(defName),
            relativePos = new IntVec3(x, 0, z),
            rotation = new Rot4(1),
            hitPoints = 80,
        };

        [Fact]
        public void PlatformSpawnDrainsWhatDestroyedCapsulesLeftInTheManagerAndNothingElse()
        {
            // 99 stands for a capsule still packed; the other is destroyed with no map to take its records.
            StoredVehiclesManager.StoreVehicles(99, new List<VehicleStorageData> { Record("Buggy", 0, 0) });
            // The capsule is made but never spawned.
            Thing capsule = Make("BuildingCapsule");
            StoredVehiclesManager.StoreVehicles(capsule.thingIDNumber, new List<VehicleStorageData> { Record("Truck", 0, 1) });
            // With no current map, destroying the capsule cannot hand its records to any map's
            // queue, so they stay in the manager.
            Find.CurrentMap = null;
            capsule.Destroy(DestroyMode.Vanish);
            // Spawned on the map passed in, even though no map is current.
            GenSpawn.Spawn(Make("Platform"), new IntVec3(20, 0, 20), map);

            // Only the destroyed capsule's truck deploys. Centre (20,20) plus offset (0,1) gives
            // (20,21).
            Thing truck = Assert.Single(map.listerThings.AllThings.OfType<VehiclePawn>());
            Assert.Equal(new IntVec3(20, 0, 21), truck.Position);
            Assert.Equal("East", truck.Rotation.ToString());
            Assert.Equal(80, truck.HitPoints);
            Assert.False(StoredVehiclesManager.HasStoredVehicles(capsule.thingIDNumber));
            Assert.True(StoredVehiclesManager.HasStoredVehicles(99));
        }

        [Fact]
        public void FitIsTestedPerAxisAndZeroSizesNeverFit()
        {
            var platform = new IntVec2(5, 5);
            // Each axis is compared on its own: 3≤5 and 5≤5 both pass.
            Assert.True(VehicleHelper.CanFitOnPlatform(new IntVec2(3, 5), platform));
            Assert.True(VehicleHelper.CanFitOnPlatform(new IntVec2(5, 3), platform));
            Assert.False(VehicleHelper.CanFitOnPlatform(new IntVec2(6, 3), platform));
            // No rotated fit is tried: a 5x3 vehicle fails a 3x5 platform because 5>3 on x.
            Assert.False(VehicleHelper.CanFitOnPlatform(new IntVec2(5, 3), new IntVec2(3, 5)));
            // A zero size on either side fails even when every axis is within bounds.
            Assert.False(VehicleHelper.CanFitOnPlatform(new IntVec2(0, 3), platform));
            Assert.False(VehicleHelper.CanFitOnPlatform(new IntVec2(1, 1), new IntVec2(5, 0)));
        }

        [Fact]
        public void PlatformScanCoversItsFootprintAndListsEachVehicleOnce()
        {
            Thing platform = GenSpawn.Spawn(Make("Platform"), new IntVec3(10, 0, 10), map);
            Thing truck = GenSpawn.Spawn(Make("Truck"), new IntVec3(10, 0, 11), map);
            GenSpawn.Spawn(Make("Buggy"), new IntVec3(13, 0, 10), map);

            List<IntVec3> cells = VehicleHelper.GetPlatformCells(platform);
            // Size 5 centred on (10,10) gives offsets -2..2, so x and z run 8..12, which is 25
            // cells.
            Assert.Equal(25, cells.Distinct().Count());
            Assert.Equal(8, cells.Min(c => c.x));
            Assert.Equal(12, cells.Max(c => c.x));
            Assert.Equal(8, cells.Min(c => c.z));
            Assert.Equal(12, cells.Max(c => c.z));
            // The buggy at x=13 is one cell past the edge. The truck is listed once, not once per
            // cell it stands on.
            Assert.Equal(new[] { truck }, VehicleHelper.GetVehiclesOnPlatform(platform));

            // An even size spans the same cells as the footprint: offsets -1..2 for 4 cells.
            platform.def = new ThingDef { defName = "Platform", size = new IntVec2(4, 4) };
            // The scan reads the def's size at call time, so swapping the def changes the result:
            // 10-1 gives a minimum of 9.
            cells = VehicleHelper.GetPlatformCells(platform);
            Assert.Equal(16, cells.Distinct().Count());
            Assert.Equal(9, cells.Min(c => c.x));
            Assert.Equal(9, cells.Min(c => c.z));
        }

        [Fact]
        public void RecordSpawnFallsBackToTheCentreOffTheMapAndSpawnsNothingWithoutADef()
        {
            // (40,40) plus (30,0) is x=70, which is off the 50-wide map, so the vehicle lands on
            // the centre itself.
            Thing buggy = Record("Buggy", 30, 0).Spawn(map, new IntVec3(40, 0, 40));
            Assert.Equal(new IntVec3(40, 0, 40), buggy.Position);

            Assert.Null(new VehicleStorageData(null, IntVec3.Zero).Spawn(map, new IntVec3(20, 0, 20)));
            // The null-def record put nothing on the map.
            Assert.Single(map.listerThings.AllThings);
        }

        [Fact]
        public void QueueIgnoresEmptyInputAndDequeuesACopyOnce()
        {
            var queue = map.GetComponent<VehicleStorageMapComponent>();
            queue.EnqueueDeployment(new List<VehicleStorageData>());
            queue.EnqueueDeployment(null);
            // The empty and null calls added nothing, so only this list is queued.
            queue.EnqueueDeployment(new List<VehicleStorageData> { Record("Buggy", 0, 0), Record("Truck", 0, 0) });

            List<VehicleStorageData> taken = queue.DequeueDeployment();
            Assert.Equal(2, taken.Count);
            // A drained queue gives an empty list, not null.
            Assert.Empty(queue.DequeueDeployment());
            // The list handed out earlier keeps its two records after the queue is emptied.
            Assert.Equal(2, taken.Count);
        }

        [Fact]
        public void ManagerKeepsAnEntryAgainstAnEmptyListAndGivesNothingForAnUnknownCapsule()
        {
            StoredVehiclesManager.StoreVehicles(5, new List<VehicleStorageData> { Record("Buggy", 0, 0) });
            // Storing an empty list leaves the earlier record in place.
            StoredVehiclesManager.StoreVehicles(5, new List<VehicleStorageData>());

            // An unknown id gives an empty result, not null.
            Assert.Empty(StoredVehiclesManager.GetAndRemoveVehicles(6));
            Assert.Single(StoredVehiclesManager.GetAndRemoveVehicles(5));
            Assert.False(StoredVehiclesManager.HasStoredVehicles(5));
        }

        [Fact]
        public void CapsuleOffTheMapHandsItsRecordsToTheCurrentMapOrKeepsThemWithoutOne()
        {
            Thing capsule = Make("BuildingCapsule");
            StoredVehiclesManager.StoreVehicles(capsule.thingIDNumber, new List<VehicleStorageData> { Record("Buggy", 0, 0) });
            capsule.Destroy(DestroyMode.Vanish);
            // With a current map, destroying the capsule moves its one record into that map's
            // queue.
            Assert.Single(map.GetComponent<VehicleStorageMapComponent>().DequeueDeployment());

            Find.CurrentMap = null;
            StoredVehiclesManager.StoreVehicles(capsule.thingIDNumber, new List<VehicleStorageData> { Record("Buggy", 0, 0) });
            capsule.Destroy(DestroyMode.Vanish);
            Assert.True(StoredVehiclesManager.HasStoredVehicles(capsule.thingIDNumber));
        }
    }
}
