/*
 * Stand-in of the vehicle mod (not its code): a vehicle is a pawn that can be drafted and carries
 * riders, who can be put off onto the map.
 */
using System.Collections.Generic;
using Verse;

namespace Vehicles
{
    public class VehiclePawn : Pawn
    {
        private readonly List<Pawn> pawnsInside = new List<Pawn>();

        public bool Drafted { get; set; }

        /// <summary>The riders; boarding adds to this list.</summary>
        public List<Pawn> AllPawnsInside()
        {
            return pawnsInside;
        }

        /// <summary>Puts the rider on the map on the cell beside the vehicle's east side.</summary>
        public void RemovePawn(Pawn pawn)
        {
            pawnsInside.Remove(pawn);
            GenSpawn.Spawn(pawn, Position + new IntVec3(def.size.x / 2 + 1, 0, 0), Map);
        }
    }
}
