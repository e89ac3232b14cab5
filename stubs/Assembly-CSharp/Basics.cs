/*
 * Stand-in of the game (not the game's code): cells, sizes, facings, the start-up attribute, the
 * log and messages, which print to standard output.
 */
using System;

namespace Verse
{
    /// <summary>The game runs the static constructor of each class marked with this once all mods are loaded.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public struct IntVec2
    {
        public int x;
        public int z;

        public IntVec2(int x, int z)
        {
            this.x = x;
            this.z = z;
        }
    }

    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x;
        public int y;
        public int z;

        public static readonly IntVec3 Zero = new IntVec3(0, 0, 0);

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);

        public float DistanceTo(IntVec3 other)
        {
            int dx = x - other.x, dz = z - other.z;
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }

        public bool Equals(IntVec3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is IntVec3 other && Equals(other);
        public override int GetHashCode() => (x * 397 + y) * 397 + z;
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";

        public static IntVec3 FromString(string s)
        {
            string[] parts = s.Trim('(', ')', ' ').Split(',');
            return new IntVec3(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
        }
    }

    /// <summary>A facing: 0 North, 1 East, 2 South, 3 West.</summary>
    public struct Rot4
    {
        private static readonly string[] Names = { "North", "East", "South", "West" };

        public int AsInt;

        public Rot4(int asInt)
        {
            AsInt = ((asInt % 4) + 4) % 4;
        }

        public override string ToString() => Names[AsInt];

        public static Rot4 FromString(string s) => new Rot4(Array.IndexOf(Names, s.Trim()));
    }

    public enum DestroyMode
    {
        Vanish
    }

    public enum WipeMode
    {
        Vanish
    }

    public enum ThingPlaceMode
    {
        Direct
    }

    public enum ThingRequestGroup
    {
        MinifiedThing
    }

    /// <summary>
    /// Entries go to standard output with a "Warning: " or "Error: " prefix; the game's Log keeps
    /// them in its in-game log window instead.
    /// </summary>
    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);
        public static void Warning(string text) => Console.WriteLine("Warning: " + text);
        public static void Error(string text) => Console.WriteLine("Error: " + text);
    }

    public class MessageTypeDef : Def
    {
    }

    public static class Messages
    {
        /// <summary>Shows a message to the player; here it is printed.</summary>
        public static void Message(string text, MessageTypeDef type, bool historical)
        {
            Console.WriteLine("Message (" + type.defName + "): " + text);
        }
    }
}

namespace RimWorld
{
    using Verse;

    public static class MessageTypeDefOf
    {
        /// <summary>
        /// A def built here with only its defName; in the game, DefOf fields are filled from the
        /// loaded defs at start-up.
        /// </summary>
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
    }
}
