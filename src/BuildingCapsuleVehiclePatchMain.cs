/*
 * Keeps vehicles with a portable platform when it is packed and set up again, by patching the
 * platform type found by reflection and also ThingWithComps.SpawnSetup and Thing.Destroy. On
 * packing, a prefix despawns the vehicles that fit and records them in two static lists. A postfix
 * then files their data under the new capsule's ID in StoredVehiclesManager, and the vehicles
 * themselves under that ID too. Destroying a capsule moves that data into the map's
 * VehicleStorageMapComponent queue and hands its vehicles to the despawned list. When a platform
 * spawns, vehicles come back from the despawned list first, then from that queue, then from what
 * destroyed capsules left in StoredVehiclesManager. The pack-up prefix and postfix share savedMap
 * and pendingVehicles, so they only work as a pair around one PackUpAsCapsule call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace BuildingCapsuleVehiclePatch
{
    [StaticConstructorOnStartup]
    public static class BuildingCapsuleVehiclePatchMain
    {
        /// <summary>
        /// These three types are looked up by name from the BuildingCapsule assembly and any of
        /// them may stay null, so every type test below checks for null first.
        /// </summary>
        private static Type platformType;
        private static Type capsuleType;
        private static Type blueprintType;
        /// <summary>
        /// Filled by the pack-up prefix and read by the postfix of the same call, which clears it;
        /// it carries vehicle data only between those two steps.
        /// </summary>
        private static List<VehicleStorageData> pendingVehicles = new List<VehicleStorageData>();
        /// <summary>
        /// The platform's map and position are saved by the prefix so the postfix, which runs after
        /// packing, does not depend on __instance still being on a map.
        /// </summary>
        private static Map savedMap = null;
        private static IntVec3 savedPlatformPos = IntVec3.Zero;
        /// <summary>
        /// Holds the despawned vehicle objects themselves so the next platform spawn can put the
        /// same things back: those of destroyed capsules, and those packed with no capsule found.
        /// </summary>
        private static List<Thing> despawnedVehiclePawns = new List<Thing>();
        /// <summary>
        /// The despawned vehicle objects of each capsule still packed, by the capsule's ID.
        /// </summary>
        private static Dictionary<int, List<Thing>> packedVehiclePawns = new Dictionary<int, List<Thing>>();
        /// <summary>
        /// IDs of destroyed capsules whose data went back to StoredVehiclesManager; a platform
        /// spawn takes only these entries from it.
        /// </summary>
        private static List<int> releasedCapsuleIDs = new List<int>();

        /// <summary>
        /// Runs once at startup through StaticConstructorOnStartup; every hook is installed here
        /// and nothing is patched later.
        /// </summary>
        static BuildingCapsuleVehiclePatchMain()
        {
            try
            {
                var harmony = new Harmony("BuildingCapsuleVehiclePatch");

                // Matches on the assembly's simple name; without it the method returns and nothing
                // is patched, not even the spawn and destroy hooks.
                var bcAssembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => a.GetName().Name == "BuildingCapsule");

                if (bcAssembly == null)
                {
                    Log.Warning("[BuildingCapsuleVehiclePatch] BuildingCapsule assembly not found");
                    return;
                }

                platformType = bcAssembly.GetType("BuildingCapsule.Building_Platform");
                capsuleType = bcAssembly.GetType("BuildingCapsule.Thing_BuildingCapsule");
                blueprintType = bcAssembly.GetType("BuildingCapsule.Blueprint_DeployPlatform");

                // A missing capsule or blueprint type does not stop patching; only the platform
                // type is required.
                if (platformType == null)
                {
                    Log.Warning("[BuildingCapsuleVehiclePatch] Building_Platform type not found");
                    return;
                }

                Log.Message($"[BuildingCapsuleVehiclePatch] Found types: Platform={platformType != null}, Capsule={capsuleType != null}, Blueprint={blueprintType != null}");

                // Non-public methods are searched as well; if either platform method is missing,
                // its patch is skipped and the remaining hooks are still installed.
                var packUpMethod = platformType.GetMethod("PackUpAsCapsule",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                if (packUpMethod != null)
                {
                    var prefixMethod = typeof(BuildingCapsuleVehiclePatchMain).GetMethod(
                        "PackUpAsCapsule_Prefix",
                        BindingFlags.Static | BindingFlags.Public);
                    var postfixMethod = typeof(BuildingCapsuleVehiclePatchMain).GetMethod(
                        "PackUpAsCapsule_Postfix",
                        BindingFlags.Static | BindingFlags.Public);

                    // The prefix reads vehicles while the platform still stands, and the postfix
                    // then looks for the capsule that packing produced.
                    harmony.Patch(packUpMethod,
                        prefix: new HarmonyMethod(prefixMethod),
                        postfix: new HarmonyMethod(postfixMethod));
                    Log.Message("[BuildingCapsuleVehiclePatch] Patched PackUpAsCapsule");
                }

                var gizmoMethod = platformType.GetMethod("GetGizmos",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                if (gizmoMethod != null)
                {
                    var gizmoPostfix = typeof(BuildingCapsuleVehiclePatchMain).GetMethod(
                        "GetGizmos_Postfix",
                        BindingFlags.Static | BindingFlags.Public);

                    harmony.Patch(gizmoMethod,
                        postfix: new HarmonyMethod(gizmoPostfix));
                }

                // These two patches fire for every ThingWithComps spawn and every Thing destroy in
                // the game, so their bodies filter by type before doing anything with vehicles.
                var spawnSetupMethod = AccessTools.Method(typeof(ThingWithComps), "SpawnSetup");
                var spawnSetupPostfix = typeof(BuildingCapsuleVehiclePatchMain).GetMethod(
                    "ThingWithComps_SpawnSetup_Postfix",
                    BindingFlags.Static | BindingFlags.Public);
                harmony.Patch(spawnSetupMethod, postfix: new HarmonyMethod(spawnSetupPostfix));

                var destroyMethod = AccessTools.Method(typeof(Thing), "Destroy");
                var destroyPrefix = typeof(BuildingCapsuleVehiclePatchMain).GetMethod(
                    "Thing_Destroy_Prefix",
                    BindingFlags.Static | BindingFlags.Public);
                harmony.Patch(destroyMethod, prefix: new HarmonyMethod(destroyPrefix));

                Log.Message("[BuildingCapsuleVehiclePatch] Initialized successfully");
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged, and patches that were already applied stay
                // in place.
                Log.Error("[BuildingCapsuleVehiclePatch] Init failed: " + ex.ToString());
            }
        }

        /// <summary>Prefix runs BEFORE PackUpAsCapsule — store vehicles before anything else happens</summary>
        public static void PackUpAsCapsule_Prefix(Thing __instance)
        {
            try
            {
                // Without a map there is nothing to scan, and the shared state from any earlier
                // pack is left unchanged.
                if (__instance == null || __instance.Map == null)
                    return;

                savedMap = __instance.Map;
                savedPlatformPos = __instance.Position;
                // Cleared first so that data left by an earlier pack is not filed under this
                // capsule.
                pendingVehicles.Clear();

                // Only vehicles found on the scanned footprint cells count; GetPlatformCells sets
                // how far that reaches.
                var vehicles = VehicleHelper.GetVehiclesOnPlatform(__instance);
                if (vehicles.Count == 0)
                    return;

                // A 5x5 fallback is used when the def is missing. Fit is tested per axis with no
                // rotation: a 3x5 vehicle fits a 5x5 platform, a 6x3 one does not, and a 5x3
                // vehicle would not fit a 3x5 platform.
                IntVec2 platformSize = __instance.def?.size ?? new IntVec2(5, 5);
                IntVec3 platformPos = __instance.Position;

                var fittedVehicles = new List<Thing>();
                var oversizedVehicles = new List<Thing>();

                foreach (Thing vehicle in vehicles)
                {
                    IntVec2 vSize = VehicleHelper.GetVehicleSize(vehicle);
                    if (VehicleHelper.CanFitOnPlatform(vSize, platformSize))
                    {
                        // Fitting vehicles are undrafted and their occupants removed before they
                        // leave the map.
                        VehicleHelper.PrepareForStorage(vehicle);
                        fittedVehicles.Add(vehicle);
                    }
                    else
                    {
                        oversizedVehicles.Add(vehicle);
                    }
                }

                // Oversized vehicles are only reported and stay spawned where they are.
                foreach (Thing vehicle in oversizedVehicles)
                {
                    Messages.Message("Vehicle " + vehicle.Label + " is too large for this platform",
                        MessageTypeDefOf.RejectInput, true);
                }

                if (fittedVehicles.Count > 0)
                {
                    // De-spawn vehicles instead of destroying them
                    foreach (Thing vehicle in fittedVehicles)
                    {
                        // Each vehicle is recorded twice: as data in pendingVehicles, which the
                        // postfix files under the capsule ID, and as the live object in
                        // despawnedVehiclePawns, which the postfix files under that ID too.
                        pendingVehicles.Add(new VehicleStorageData(vehicle, platformPos));
                        // De-spawn (not destroy) - removes from map but keeps Thing alive
                        vehicle.DeSpawn(DestroyMode.Vanish);
                        despawnedVehiclePawns.Add(vehicle);
                    }
                    Log.Message($"[BuildingCapsuleVehiclePatch] Prepared {fittedVehicles.Count} vehicle(s) for storage (de-spawned, not destroyed)");
                }
            }
            catch (Exception ex)
            {
                Log.Error("[BuildingCapsuleVehiclePatch] Prefix error: " + ex.Message);
            }
        }

        /// <summary>Postfix runs AFTER PackUpAsCapsule — find the capsule and store vehicles in StoredVehiclesManager</summary>
        public static void PackUpAsCapsule_Postfix(Thing __instance)
        {
            try
            {
                Log.Message($"[BuildingCapsuleVehiclePatch] PackUpAsCapsule_Postfix called. pendingVehicles.Count={pendingVehicles.Count}, savedMap={(savedMap != null ? "valid" : "null")}");

                // An empty list means the prefix stored nothing, so there is no capsule to look
                // up.
                if (pendingVehicles.Count == 0)
                    return;

                Map map = savedMap;
                // If no map was saved, the pending data is dropped, but the despawned objects stay
                // in despawnedVehiclePawns.
                if (map == null)
                {
                    Log.Warning("[BuildingCapsuleVehiclePatch] savedMap is null in Postfix");
                    pendingVehicles.Clear();
                    return;
                }

                Log.Message($"[BuildingCapsuleVehiclePatch] Searching for capsule in map with {map.listerThings.AllThings.Count()} things");

                // Find the newly created capsule
                Thing capsuleThing = null;
                if (capsuleType != null)
                {
                    // Takes the capsule-type thing with the highest ID anywhere on the map, the one
                    // made last; its position is not compared with the platform's.
                    foreach (Thing t in map.listerThings.AllThings)
                    {
                        if (capsuleType.IsInstanceOfType(t) && (capsuleThing == null || t.thingIDNumber > capsuleThing.thingIDNumber))
                            capsuleThing = t;
                    }
                    if (capsuleThing != null)
                        Log.Message($"[BuildingCapsuleVehiclePatch] Found capsule: {capsuleThing.Label} ID: {capsuleThing.thingIDNumber}");
                }

                // If capsule type not found, try to find MinifiedThing containing platform
                if (capsuleThing == null)
                {
                    Log.Warning("[BuildingCapsuleVehiclePatch] No Thing_BuildingCapsule found, trying MinifiedThing");
                    // Fallback match: any minified thing whose defName contains BuildingCapsule,
                    // taking the last one in the list.
                    var possibleCapsules = map.listerThings.ThingsInGroup(ThingRequestGroup.MinifiedThing)
                        .Where(t => t.def != null && t.def.defName.Contains("BuildingCapsule"))
                        .ToList();

                    if (possibleCapsules.Count > 0)
                    {
                        capsuleThing = possibleCapsules.Last();
                        Log.Message($"[BuildingCapsuleVehiclePatch] Found MinifiedThing capsule: {capsuleThing.Label}");
                    }
                }

                if (capsuleThing != null)
                {
                    // Store vehicles to manager under the capsule's ID
                    StoredVehiclesManager.StoreVehicles(capsuleThing.thingIDNumber, pendingVehicles.ToList());
                    // The vehicles this pack despawned, the last ones in the list, go with the
                    // capsule, so only its own set-up brings them back.
                    int first = despawnedVehiclePawns.Count - pendingVehicles.Count;
                    packedVehiclePawns[capsuleThing.thingIDNumber] = despawnedVehiclePawns.GetRange(first, pendingVehicles.Count);
                    despawnedVehiclePawns.RemoveRange(first, pendingVehicles.Count);
                    Log.Message($"[BuildingCapsuleVehiclePatch] Stored {pendingVehicles.Count} vehicle(s) in capsule ID {capsuleThing.thingIDNumber} (Type: {capsuleThing.GetType().Name})");
                }
                else
                {
                    // When no capsule is found, the data is not filed anywhere and is cleared
                    // below; the live vehicles remain in despawnedVehiclePawns.
                    Log.Warning("[BuildingCapsuleVehiclePatch] No capsule found after packing. Listing things near platform position:");
                    int count = 0;
                    foreach (Thing t in map.listerThings.AllThings)
                    {
                        // The check happens before the increment, so the loop breaks when count
                        // reaches 50 and exactly the first 50 things are logged.
                        if (count++ >= 50) break;
                        string defName = t.def != null ? t.def.defName : "null";
                        float dist = t.Position.DistanceTo(savedPlatformPos);
                        Log.Message($"  - Thing: {t.Label} Type: {t.GetType().Name} Def: {defName} Dist: {dist}");
                    }
                }

                pendingVehicles.Clear();
                // savedMap is reset only on this path; an early return with no pending vehicles
                // leaves it set until the next prefix overwrites it.
                savedMap = null;
            }
            catch (Exception ex)
            {
                Log.Error("[BuildingCapsuleVehiclePatch] Postfix error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Appends a label-only command that shows how many vehicles on the platform would fit; its
        /// action does nothing.
        /// </summary>
        public static void GetGizmos_Postfix(ref IEnumerable<Gizmo> __result, Thing __instance)
        {
            try
            {
                if (__instance == null || __instance.Map == null)
                    return;

                var vehicles = VehicleHelper.GetVehiclesOnPlatform(__instance);
                if (vehicles.Count == 0)
                    return;

                // Uses the same 5x5 fallback and per-axis fit test as the pack-up prefix, so the
                // count matches what packing would store at that moment.
                IntVec2 platformSize = __instance.def != null ? __instance.def.size : new IntVec2(5, 5);
                int fitCount = 0;

                foreach (Thing vehicle in vehicles)
                {
                    IntVec2 vSize = VehicleHelper.GetVehicleSize(vehicle);
                    if (VehicleHelper.CanFitOnPlatform(vSize, platformSize))
                        fitCount++;
                }

                if (fitCount > 0)
                {
                    // The original enumerable is materialized and replaced by a list with the new
                    // command added at the end.
                    var gizmoList = __result.ToList();
                    gizmoList.Add(new Command_Action
                    {
                        defaultLabel = "Vehicles: " + fitCount,
                        defaultDesc = "Vehicles will be stored when packing",
                        action = () => { }
                    });
                    __result = gizmoList;
                }
            }
            catch { }
        }

        /// <summary>Postfix for ThingWithComps.SpawnSetup — detect when Building_Platform or Thing_BuildingCapsule is spawned</summary>
        public static void ThingWithComps_SpawnSetup_Postfix(ThingWithComps __instance)
        {
            try
            {
                if (__instance == null)
                    return;

                string typeName = __instance.GetType().Name;
                string defName = __instance.def != null ? __instance.def.defName : "null";
                IntVec3 pos = __instance.Position;

                // Any spawn whose defName contains Platform, Capsule or Blueprint is logged,
                // whatever its type.
                if (defName.Contains("Platform") || defName.Contains("Capsule") || defName.Contains("Blueprint"))
                {
                    Log.Message($"[BuildingCapsuleVehiclePatch] SpawnSetup triggered: Type={typeName}, Def={defName}, Pos=({pos.x},{pos.y},{pos.z})");
                }

                // If this is a capsule being spawned, check if we have vehicles stored
                if (capsuleType != null && capsuleType.IsInstanceOfType(__instance))
                {
                    // Capsule and blueprint spawns only log; vehicles are restored only when the
                    // platform itself spawns.
                    if (pendingVehicles.Count > 0)
                    {
                        Log.Message($"[BuildingCapsuleVehiclePatch] Capsule spawned with {pendingVehicles.Count} vehicle(s) in pendingVehicles (from Prefix)");
                    }
                }

                // If this is a blueprint being spawned, log it
                if (blueprintType != null && blueprintType.IsInstanceOfType(__instance))
                {
                    Log.Message($"[BuildingCapsuleVehiclePatch] Blueprint spawned at ({pos.x},{pos.y},{pos.z})");
                }

                // If this is the platform being spawned, deploy vehicles
                if (platformType != null && platformType.IsInstanceOfType(__instance))
                {
                    Map map = __instance.Map;
                    IntVec3 platPos = __instance.Position;
                    Log.Message($"[BuildingCapsuleVehiclePatch] Platform SpawnSetup: pos=({platPos.x},{platPos.y},{platPos.z}), map={(map != null ? "valid" : "null")}, thingID={__instance.thingIDNumber}");

                    // With no map nothing is restored, and every store keeps its contents.
                    if (map == null) return;

                    // PRIORITY 1: Check for despawned vehicle pawns from Prefix!
                    if (despawnedVehiclePawns.Count > 0)
                    {
                        Log.Message($"[BuildingCapsuleVehiclePatch] Found {despawnedVehiclePawns.Count} despawned vehicle pawn(s) to re-spawn");
                        // The list is copied and cleared before any spawning, so it is empty
                        // however the spawns below turn out.
                        var pawnsToSpawn = new List<Thing>(despawnedVehiclePawns);
                        despawnedVehiclePawns.Clear();
                        
                        foreach (Thing vehiclePawn in pawnsToSpawn)
                        {
                            try
                            {
                                // Every vehicle is placed at the platform's own position cell, not
                                // at its former offset on the platform.
                                Thing respawned = GenSpawn.Spawn(vehiclePawn, platPos, map, WipeMode.Vanish);
                                if (respawned != null)
                                {
                                    respawned.Rotation = vehiclePawn.Rotation;
                                    Log.Message($"[BuildingCapsuleVehiclePatch] Re-spawned despawned vehicle: {respawned.Label}");
                                }
                                else
                                {
                                    Log.Warning("[BuildingCapsuleVehiclePatch] Failed to re-spawn despawned vehicle");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"[BuildingCapsuleVehiclePatch] Error re-spawning despawned vehicle: {ex.Message}");
                            }
                        }
                        
                        // Clear MapComponent fallbacks
                        var mapComp = map.GetComponent<VehicleStorageMapComponent>();
                        if (mapComp != null)
                            mapComp.DequeueDeployment();
                        // Once the live vehicles are back, the map queue and the destroyed
                        // capsules' entries in the manager are emptied and their data discarded.
                        // This stops stored data from spawning the same vehicles a second time;
                        // capsules still packed keep theirs.
                        releasedCapsuleIDs.ForEach(id => StoredVehiclesManager.GetAndRemoveVehicles(id));
                        releasedCapsuleIDs.Clear();
                        return;
                    }

                    // PRIORITY 2: Try MapComponent queue
                    var component = map.GetComponent<VehicleStorageMapComponent>();
                    if (component != null)
                    {
                        component.DebugDump();
                        // Takes the whole map queue, whichever capsules the entries came from, and
                        // spawns them all at this platform.
                        var vehicles = component.DequeueDeployment();
                        if (vehicles.Count > 0)
                        {
                            Log.Message($"[BuildingCapsuleVehiclePatch] Platform deploying {vehicles.Count} vehicle(s) from MapComponent");
                            foreach (VehicleStorageData vData in vehicles)
                            {
                                Thing spawned = vData.Spawn(map, platPos);
                                if (spawned != null)
                                {
                                    Log.Message($"[BuildingCapsuleVehiclePatch] Spawned: {spawned.Label}");
                                }
                                else
                                {
                                    Log.Warning($"[BuildingCapsuleVehiclePatch] Failed to spawn vehicle: {(vData.vehicleDef != null ? vData.vehicleDef.defName : "null")}");
                                }
                            }
                            // Returning here leaves StoredVehiclesManager untouched whenever the
                            // queue had entries.
                            return;
                        }
                    }
                    else
                    {
                        Log.Warning("[BuildingCapsuleVehiclePatch] No VehicleStorageMapComponent found on map!");
                    }

                    // PRIORITY 3: Fallback to StoredVehiclesManager
                    Log.Message("[BuildingCapsuleVehiclePatch] Trying StoredVehiclesManager fallback...");
                    // Last resort: the entries that destroyed capsules left in the manager are
                    // drained and spawned here; failed spawns are not logged on this path.
                    var managerVehicles = releasedCapsuleIDs.SelectMany(StoredVehiclesManager.GetAndRemoveVehicles).ToList();
                    releasedCapsuleIDs.Clear();
                    if (managerVehicles.Count > 0)
                    {
                        Log.Message($"[BuildingCapsuleVehiclePatch] Platform deploying {managerVehicles.Count} vehicle(s) from StoredVehiclesManager fallback");
                        foreach (VehicleStorageData vData in managerVehicles)
                        {
                            Thing spawned = vData.Spawn(map, platPos);
                            if (spawned != null)
                                Log.Message($"[BuildingCapsuleVehiclePatch] Spawned: {spawned.Label}");
                        }
                    }
                    else
                    {
                        Log.Message("[BuildingCapsuleVehiclePatch] No vehicles found (despawned/MapComponent/fallback)");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("[BuildingCapsuleVehiclePatch] SpawnSetup Postfix error: " + ex.Message);
            }
        }

        /// <summary>Prefix for Thing.Destroy — transfers vehicles from destroyed capsule to MapComponent</summary>
        public static void Thing_Destroy_Prefix(Thing __instance, DestroyMode mode)
        {
            // Runs as a prefix, so the capsule's map and ID can still be read before Destroy
            // removes it.
            if (__instance == null)
                return;

            // Check if this is a capsule being destroyed
            if (capsuleType != null && capsuleType.IsInstanceOfType(__instance))
            {
                // Its despawned vehicles go to the list that the next platform spawn takes.
                if (packedVehiclePawns.TryGetValue(__instance.thingIDNumber, out List<Thing> pawns))
                {
                    despawnedVehiclePawns.AddRange(pawns);
                    packedVehiclePawns.Remove(__instance.thingIDNumber);
                }

                // Removes the entry for this ID from the manager; a capsule with no entry gives an
                // empty list and nothing else happens.
                var vehicles = StoredVehiclesManager.GetAndRemoveVehicles(__instance.thingIDNumber);
                if (vehicles.Count > 0)
                {
                    Log.Message($"[BuildingCapsuleVehiclePatch] Capsule being destroyed (mode: {mode}), transferring {vehicles.Count} vehicle(s) to MapComponent");

                    // Try to find the map to enqueue in MapComponent
                    Map map = __instance.Map;
                    // A capsule that is not on a map hands its vehicles to the map currently
                    // shown.
                    if (map == null && Find.CurrentMap != null)
                        map = Find.CurrentMap; // Fallback to current map

                    if (map != null)
                    {
                        var component = map.GetComponent<VehicleStorageMapComponent>();
                        if (component != null)
                        {
                            component.EnqueueDeployment(vehicles);
                            Log.Message($"[BuildingCapsuleVehiclePatch] Enqueued {vehicles.Count} vehicle(s) in MapComponent");
                            return;
                        }
                        else
                        {
                            Log.Warning("[BuildingCapsuleVehiclePatch] No MapComponent on map, falling back to StoredVehiclesManager");
                            // The data is filed again under the destroyed capsule's ID; from then
                            // on, only the platform-spawn drain of destroyed capsules' entries
                            // reaches it.
                            StoredVehiclesManager.StoreVehicles(__instance.thingIDNumber, vehicles);
                            releasedCapsuleIDs.Add(__instance.thingIDNumber);
                            return;
                        }
                    }
                    else
                    {
                        Log.Warning("[BuildingCapsuleVehiclePatch] No map available, keeping in StoredVehiclesManager");
                        StoredVehiclesManager.StoreVehicles(__instance.thingIDNumber, vehicles);
                        releasedCapsuleIDs.Add(__instance.thingIDNumber);
                    }
                }
            }
        }

    }
}
