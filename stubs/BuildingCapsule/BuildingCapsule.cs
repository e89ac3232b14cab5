/*
 * Stand-in of the platform mod (not its code): a platform whose pack command turns it into a
 * capsule; setting the capsule up places a blueprint, and finishing that brings the platform back.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace BuildingCapsule
{
    public class Building_Platform : ThingWithComps
    {
        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo gizmo in base.GetGizmos())
                yield return gizmo;
            yield return new Command_Action
            {
                defaultLabel = "Pack up",
                defaultDesc = "Pack the platform into a capsule",
                action = PackUpAsCapsule
            };
        }

        /// <summary>The capsule appears where the platform stood, holding it, and the platform leaves the map.</summary>
        public void PackUpAsCapsule()
        {
            Map map = Map;
            IntVec3 cell = Position;
            DeSpawn();
            var capsule = (Thing_BuildingCapsule)ThingMaker.MakeThing(DefOfClass(typeof(Thing_BuildingCapsule)));
            capsule.InnerThing = this;
            GenSpawn.Spawn(capsule, cell, map);
        }

        internal static ThingDef DefOfClass(System.Type thingClass)
        {
            return DefDatabase<ThingDef>.AllDefs.First(d => d.thingClass == thingClass);
        }
    }

    public class Thing_BuildingCapsule : MinifiedThing
    {
        /// <summary>Sets the capsule up: a blueprint of the platform at cell, and the capsule is destroyed.</summary>
        public void Deploy(IntVec3 cell)
        {
            var blueprint = (Blueprint_DeployPlatform)ThingMaker.MakeThing(Building_Platform.DefOfClass(typeof(Blueprint_DeployPlatform)));
            blueprint.platform = InnerThing;
            GenSpawn.Spawn(blueprint, cell, Map);
            Destroy();
        }
    }

    public class Blueprint_DeployPlatform : ThingWithComps
    {
        public Thing platform;

        /// <summary>Finishes building: the blueprint goes and the platform spawns in its place.</summary>
        public void Finish()
        {
            Map map = Map;
            IntVec3 cell = Position;
            Destroy();
            GenSpawn.Spawn(platform, cell, map);
        }
    }
}
