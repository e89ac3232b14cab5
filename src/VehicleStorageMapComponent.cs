/*
 * Holds vehicle data per map in a list that grows each time a capsule is destroyed. A platform
 * spawn takes the whole list in one step, and the list is saved with the map.
 */
using System.Collections.Generic;
using Verse;

namespace BuildingCapsuleVehiclePatch
{
    /// <summary>
    /// MapComponent that stores pending vehicle deployments.
    /// Vehicles are enqueued when a capsule is destroyed and dequeued when a platform is spawned.
    /// </summary>
    public class VehicleStorageMapComponent : MapComponent
    {
        // Queue of vehicles waiting to be spawned (format: list of VehicleStorageData)
        public List<VehicleStorageData> deploymentQueue = new List<VehicleStorageData>();

        public VehicleStorageMapComponent(Map map) : base(map)
        {
        }

        /// <summary>
        /// Enqueue vehicles from a destroyed capsule for later deployment
        /// </summary>
        public void EnqueueDeployment(List<VehicleStorageData> vehicles)
        {
            // Null or empty input is ignored; entries from several capsules accumulate in arrival
            // order.
            if (vehicles == null || vehicles.Count == 0)
                return;

            deploymentQueue.AddRange(vehicles);
            Log.Message($"[BuildingCapsuleVehiclePatch] MapComponent: enqueued {vehicles.Count} vehicle(s), queue size={deploymentQueue.Count}");
        }

        /// <summary>
        /// Dequeue and return pending vehicles for deployment
        /// </summary>
        public List<VehicleStorageData> DequeueDeployment()
        {
            if (deploymentQueue.Count == 0)
                return new List<VehicleStorageData>();

            // Returns a copy and then clears the queue, so the caller owns the list and a second
            // call returns an empty one.
            var result = new List<VehicleStorageData>(deploymentQueue);
            deploymentQueue.Clear();
            Log.Message($"[BuildingCapsuleVehiclePatch] MapComponent: dequeued {result.Count} vehicle(s), queue empty");
            return result;
        }

        /// <summary>
        /// Debug: dump the deployment queue to the log
        /// </summary>
        public void DebugDump()
        {
            Log.Message($"[BuildingCapsuleVehiclePatch] MapComponent debug: queue size={deploymentQueue.Count}");
        }

        /// <summary>
        /// Save state across save/load
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            // Deep mode saves and reloads each entry as its own exposable object, so queued
            // vehicles survive a save and load before any platform is deployed.
            Scribe_Collections.Look(ref deploymentQueue, "deploymentQueue", LookMode.Deep);
        }
    }
}
