/*
 * Finds vehicle pawns on a platform's footprint, reads their size and prepares them for storage,
 * using reflection to reach the Vehicles mod's VehiclePawn type and members. GetVehiclesOnPlatform
 * combines GetPlatformCells with IsVehicle. The type lookup runs once and is kept in static
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Verse;

namespace BuildingCapsuleVehiclePatch
{
    public static class VehicleHelper
    {
        /// <summary>
        /// Stays null when the Vehicles assembly or its VehiclePawn type is absent, and IsVehicle
        /// then matches by type name instead.
        /// </summary>
        private static Type vehiclePawnType = null;
        private static bool initialized = false;

        public static void EnsureInitialized()
        {
            if (initialized)
                return;

            // Set before searching, so the lookup runs only once even if it finds nothing or
            // throws; a missing type is never looked up again.
            initialized = true;

            try
            {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        // Stops at the first assembly named Vehicles, whether or not the type was
                        // found in it.
                        if (asm.GetName().Name == "Vehicles")
                        {
                            vehiclePawnType = asm.GetType("Vehicles.VehiclePawn");
                            if (vehiclePawnType != null)
                                Log.Message("[BuildingCapsuleVehiclePatch] VehiclePawn loaded");
                            break;
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        public static bool IsVehicle(this Thing thing)
        {
            if (thing == null)
                return false;

            EnsureInitialized();

            if (vehiclePawnType != null)
                return vehiclePawnType.IsInstanceOfType(thing);

            // The name fallback checks only the thing's own runtime type, so subclasses of
            // VehiclePawn do not match here, unlike the IsInstanceOfType test above.
            Type t = thing.GetType();
            return t != null && t.Namespace == "Vehicles" && t.Name == "VehiclePawn";
        }

        public static IntVec2 GetVehicleSize(Thing vehicle)
        {
            if (vehicle == null || vehicle.def == null)
                return new IntVec2(1, 1);

            try
            {
                ThingDef pawnDef = vehicle.def;
                Type defType = pawnDef.GetType();

                // ThingDef declares a public size field, so this lookup normally succeeds on any
                // def and returns that value as is, even a zero size; the property and direct
                // reads below are used only when it does not.
                FieldInfo sizeField = defType.GetField("size",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                if (sizeField != null && sizeField.GetValue(pawnDef) is IntVec2 fieldSize)
                    return fieldSize;

                PropertyInfo sizeProperty = defType.GetProperty("size",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                if (sizeProperty != null && sizeProperty.GetValue(pawnDef) is IntVec2 propertySize)
                    return propertySize;

                if (pawnDef.size.x > 0 && pawnDef.size.z > 0)
                    return pawnDef.size;
            }
            catch { }

            // A null vehicle or def, an exception, or a non-positive size at the last check gives
            // 1x1, which fits any platform with a positive size.
            return new IntVec2(1, 1);
        }

        public static bool CanFitOnPlatform(IntVec2 vehicleSize, IntVec2 platformSize)
        {
            // A zero or negative dimension never fits; for example, a 0x3 size read from the def
            // is reported as too large.
            if (vehicleSize.x <= 0 || vehicleSize.z <= 0)
                return false;

            if (platformSize.x <= 0 || platformSize.z <= 0)
                return false;

            return vehicleSize.x <= platformSize.x && vehicleSize.z <= platformSize.z;
        }

        public static void PrepareForStorage(Thing vehicle)
        {
            if (vehicle == null || !vehicle.IsVehicle())
                return;

            try
            {
                Type vType = vehicle.GetType();

                PropertyInfo draftedProp = vType.GetProperty("Drafted",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                // Drafted is turned off only when the property exists and has a setter.
                if (draftedProp != null && draftedProp.CanWrite)
                    draftedProp.SetValue(vehicle, false);

                MethodInfo allPawnsInMethod = vType.GetMethod("AllPawnsInside",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                if (allPawnsInMethod != null)
                {
                    if (allPawnsInMethod.Invoke(vehicle, null) is IEnumerable<Pawn> pawns)
                    {
                        // Occupants are copied to a list first, so removing them does not change
                        // the sequence being walked.
                        List<Pawn> pawnList = pawns.ToList();

                        MethodInfo removeMethod = vType.GetMethod("RemovePawn",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                        if (removeMethod != null)
                        {
                            foreach (Pawn p in pawnList)
                            {
                                try
                                {
                                    // Each removal is tried on its own, so one failing pawn does
                                    // not stop the rest.
                                    removeMethod.Invoke(vehicle, new object[] { p });
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        public static List<IntVec3> GetPlatformCells(Thing platform)
        {
            List<IntVec3> cells = new List<IntVec3>();

            if (platform == null || platform.def == null)
                return cells;

            IntVec2 size = platform.def.size;
            if (size.x <= 0 || size.z <= 0)
                size = new IntVec2(1, 1);

            // The scan spans exactly size cells per axis around Position, as the footprint does. A
            // 5-wide platform covers offsets -2..2, and a 4-wide one covers -1..2. Rotation is not
            // considered.
            int halfX = size.x / 2;
            int halfZ = size.z / 2;

            IntVec3 center = platform.Position;

            for (int dx = -(size.x - 1) / 2; dx <= halfX; dx++)
            {
                for (int dz = -(size.z - 1) / 2; dz <= halfZ; dz++)
                {
                    cells.Add(center + new IntVec3(dx, 0, dz));
                }
            }

            return cells;
        }

        public static List<Thing> GetVehiclesOnPlatform(Thing platform)
        {
            List<Thing> vehicles = new List<Thing>();

            if (platform == null || platform.Map == null)
                return vehicles;

            List<IntVec3> cells = GetPlatformCells(platform);

            foreach (IntVec3 cell in cells)
            {
                // Footprint cells beyond the map edge are skipped.
                if (!cell.InBounds(platform.Map))
                    continue;

                var things = platform.Map.thingGrid.ThingsAt(cell);
                foreach (Thing t in things)
                {
                    // The Contains check lists a vehicle only once, even if it turns up in more
                    // than one scanned cell.
                    if (t.IsVehicle() && !vehicles.Contains(t))
                        vehicles.Add(t);
                }
            }

            return vehicles;
        }
    }
}
