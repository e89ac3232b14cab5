/*
 * Records a vehicle's def, its offset from a platform centre, its facing and its health, saves and
 * loads these through the game's save system, and rebuilds the vehicle around a new centre. Spawn
 * adds the stored offset to the new centre and drops back to the centre itself if that cell is off
 * the map. It then tries up to three placement routes in turn, building a new thing from the def
 * for each, and applies the stored facing and health to whichever result appears.
 */
using Verse;

namespace BuildingCapsuleVehiclePatch
{
    public class VehicleStorageData : IExposable
    {
        public ThingDef vehicleDef;
        /// <summary>
        /// Offset taken at capture: a vehicle at (105,0,52) on a platform centred at (100,0,50)
        /// stores (5,0,2).
        /// </summary>
        public IntVec3 relativePos;
        public Rot4 rotation;
        public int hitPoints;

        /// <summary>
        /// Lets the save loader create an empty instance before ExposeData fills it.
        /// </summary>
        public VehicleStorageData() { }

        public VehicleStorageData(Thing vehicle, IntVec3 platformCenter)
        {
            // A null vehicle leaves vehicleDef null, so Spawn on this record logs a warning and
            // returns null.
            if (vehicle == null) return;
            this.vehicleDef = vehicle.def;
            this.relativePos = vehicle.Position - platformCenter;
            this.rotation = vehicle.Rotation;
            this.hitPoints = vehicle.HitPoints;
        }

        public void ExposeData()
        {
            // The same keys serve both saving and loading, so renaming one breaks older saves.
            Scribe_Defs.Look(ref vehicleDef, "vehicleDef");
            Scribe_Values.Look(ref relativePos, "relativePos");
            Scribe_Values.Look(ref rotation, "rotation");
            Scribe_Values.Look(ref hitPoints, "hitPoints");
        }

        /// <summary>
        /// Returns the placed thing, or null when the def or map is missing or every placement
        /// route fails.
        /// </summary>
        public Thing Spawn(Map map, IntVec3 targetCenter)
        {
            Log.Message("[BuildingCapsuleVehiclePatch] Spawn called: vehicleDef=" + (vehicleDef != null ? vehicleDef.defName : "null") + ", targetCenter=(" + targetCenter.x + "," + targetCenter.y + "," + targetCenter.z + "), relativePos=(" + relativePos.x + "," + relativePos.y + "," + relativePos.z + ")");
            if (vehicleDef == null) 
            {
                Log.Warning("[BuildingCapsuleVehiclePatch] Spawn failed: vehicleDef is null");
                return null;
            }
            if (map == null) 
            {
                Log.Warning("[BuildingCapsuleVehiclePatch] Spawn failed: map is null");
                return null;
            }
            
            // With offset (5,0,2) and a new centre (40,0,30), spawnPos becomes (45,0,32).
            IntVec3 spawnPos = targetCenter + relativePos;
            Log.Message("[BuildingCapsuleVehiclePatch] Calculated spawnPos: (" + spawnPos.x + "," + spawnPos.y + "," + spawnPos.z + ")");
            
            // Only the single cell is checked; an out-of-bounds result jumps to the centre instead
            // of being clamped toward the edge.
            if (!spawnPos.InBounds(map))
            {
                Log.Warning("[BuildingCapsuleVehiclePatch] spawnPos out of bounds, using targetCenter");
                spawnPos = targetCenter;
            }
            
            try
            {
                Thing thing = ThingMaker.MakeThing(vehicleDef);
                Log.Message("[BuildingCapsuleVehiclePatch] Made thing: " + (thing != null ? thing.GetType().Name : "null"));
                if (thing == null) return null;
                
                thing.Rotation = rotation;
                
                Thing spawned = null;
                try
                {
                    // The thing is new, so the respawn flag is false and it is set up as on a first
                    // spawn; the fallback below repeats the call with another new thing.
                    spawned = GenSpawn.Spawn(thing, spawnPos, map, rotation, WipeMode.Vanish, false, false);
                    Log.Message("[BuildingCapsuleVehiclePatch] Spawn respawn=false result: " + (spawned != null ? spawned.Label : "null"));
                }
                catch (System.Exception e1)
                {
                    Log.Warning("[BuildingCapsuleVehiclePatch] GenSpawn(respawn=false) failed: " + e1.Message);
                    try
                    {
                        // Each retry makes a new thing from the def instead of reusing the one
                        // from the failed call.
                        thing = ThingMaker.MakeThing(vehicleDef);
                        thing.Rotation = rotation;
                        spawned = GenSpawn.Spawn(thing, spawnPos, map, rotation, WipeMode.Vanish, false, false);
                        Log.Message("[BuildingCapsuleVehiclePatch] Spawn normal result: " + (spawned != null ? spawned.Label : "null"));
                    }
                    catch (System.Exception e2)
                    {
                        Log.Warning("[BuildingCapsuleVehiclePatch] GenSpawn(normal) failed: " + e2.Message);
                        thing = ThingMaker.MakeThing(vehicleDef);
                        thing.Rotation = rotation;
                        // Direct mode places on exactly spawnPos; if it fails, spawned stays null.
                        if (GenPlace.TryPlaceThing(thing, spawnPos, map, ThingPlaceMode.Direct, out Thing output))
                        {
                            spawned = output;
                            Log.Message("[BuildingCapsuleVehiclePatch] GenPlace success: " + spawned.Label);
                        }
                        else
                        {
                            Log.Warning("[BuildingCapsuleVehiclePatch] GenPlace also failed");
                        }
                    }
                }
                
                if (spawned != null)
                {
                    // Facing and stored health are applied after placement whichever route
                    // succeeded.
                    spawned.Rotation = rotation;
                    spawned.HitPoints = hitPoints;
                    Log.Message("[BuildingCapsuleVehiclePatch] Set rotation and hitpoints");
                }
                return spawned;
            }
            catch (System.Exception e)
            {
                Log.Error("[BuildingCapsuleVehiclePatch] Spawn error: " + e.ToString());
                return null;
            }
        }
    }
}
