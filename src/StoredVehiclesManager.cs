/*
 * Holds captured vehicle records in a static dictionary keyed by capsule thing ID until a caller
 * takes them back out. Nothing here writes this dictionary to a save.
 */
using System.Collections.Generic;
using Verse;

namespace BuildingCapsuleVehiclePatch
{
    public static class StoredVehiclesManager
    {
        private static Dictionary<int, List<VehicleStorageData>> storedVehicles = new Dictionary<int, List<VehicleStorageData>>();
        
        public static void StoreVehicles(int capsuleThingID, List<VehicleStorageData> vehicles)
        {
            // Null or empty lists are ignored, so an existing entry for that ID stays; a non-empty
            // list replaces any earlier one.
            if (vehicles == null || vehicles.Count == 0) return;
            storedVehicles[capsuleThingID] = vehicles;
        }
        
        public static List<VehicleStorageData> GetAndRemoveVehicles(int capsuleThingID)
        {
            // A missing ID yields a new empty list, never null; once taken, an entry cannot be
            // read again.
            if (!storedVehicles.ContainsKey(capsuleThingID)) return new List<VehicleStorageData>();
            var vehicles = storedVehicles[capsuleThingID];
            storedVehicles.Remove(capsuleThingID);
            return vehicles;
        }
        
        public static bool HasStoredVehicles(int capsuleThingID)
        {
            return storedVehicles.ContainsKey(capsuleThingID) && storedVehicles[capsuleThingID].Count > 0;
        }
        
        public static List<VehicleStorageData> DrainAllVehicles()
        {
            List<VehicleStorageData> allVehicles = new List<VehicleStorageData>();
            // Entries are flattened in dictionary enumeration order, then all are cleared.
            foreach (var kvp in storedVehicles)
            {
                allVehicles.AddRange(kvp.Value);
            }
            storedVehicles.Clear();
            Log.Message("[BuildingCapsuleVehiclePatch] StoredVehiclesManager: drained " + allVehicles.Count + " vehicles from all entries");
            return allVehicles;
        }
    }
}
