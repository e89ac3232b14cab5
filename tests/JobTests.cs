/*
 * One test for each job of the mod, run through the game's stand-in program: each test starts
 * Game.dll as its own process, as the game loads and starts the mod, types commands into it and
 * reads what it prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts a new game process, so the thing ID counter restarts at 1 in every Run, and
    /// the expected IDs below follow the order in which commands make things.
    /// </summary>
    public class JobTests
    {
        // A drafted 3x5 truck with two riders and a 1x1 buggy fit the 5x5 platform; the 6x3 barge does not.
        private const string Platform = "platform 10 10\nvehicle Truck 10 11 1 80 2 drafted\nvehicle Buggy 12 8 2 30\nvehicle Barge 8 10 0 200\n";
        /// <summary>
        /// Word 3 is 1, so this presses the platform's first command, "Pack up". Counting IDs:
        /// platform #1, truck #2, its riders #3 and #4, buggy #5, barge #6; the capsule made by
        /// packing is #7.
        /// </summary>
        private const string Packed = Platform + "press 10 10 1\n";

        /// <summary>
        /// With no assemblies named, the game falls back to loading all three mods. Closing
        /// standard input ends the game's read loop, so the process exits and ReadToEnd returns.
        /// The asserts fail the test on any command that threw ("Bad line") and on any Log.Error.
        /// </summary>
        private static string Run(string input, params string[] assemblies)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Game.dll"));
            foreach (string assembly in assemblies)
                start.ArgumentList.Add(assembly);
            using Process game = Process.Start(start);
            game.StandardInput.Write(input);
            game.StandardInput.Close();
            string output = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            Assert.DoesNotContain("Bad line", output);
            Assert.DoesNotContain("Error:", output);
            return output;
        }

        /// <summary>The lines of the last `things` listing: those that follow the last non-listing line.</summary>
        private static string[] LastListing(string output)
        {
            // TrimEntries also strips a '\r' left by Windows line endings, so "#" is checked at
            // the start of each line.
            string[] lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Taken from the end: for "Stored ...", "#6 ...", "#7 ..." only the two "#" lines
            // remain, in their order; if the output ends with a line that is not a listing line,
            // this is empty.
            return lines.Reverse().TakeWhile(l => l.StartsWith("#")).Reverse().ToArray();
        }

        [Fact]
        public void StartUpPatchesThePlatformMod()
        {
            // No commands, so the output holds only what the mods print at start-up.
            string output = Run("");
            Assert.Contains("[BuildingCapsuleVehiclePatch] Found types: Platform=True, Capsule=True, Blueprint=True", output);
            Assert.Contains("[BuildingCapsuleVehiclePatch] Patched PackUpAsCapsule", output);
            Assert.Contains("[BuildingCapsuleVehiclePatch] Initialized successfully", output);
        }

        [Fact]
        public void StartUpWithoutThePlatformModWarnsAndPatchesNothing()
        {
            // Only the vehicle mod and the patch are loaded, so the platform types cannot be
            // found.
            string output = Run("", "Vehicles", "BuildingCapsuleVehiclePatch");
            Assert.Contains("Warning: [BuildingCapsuleVehiclePatch] BuildingCapsule assembly not found", output);
            Assert.DoesNotContain("Patched", output);
            Assert.DoesNotContain("Initialized successfully", output);
        }

        [Fact]
        public void PackingTakesTheVehiclesThatFitAndLeavesTheOversizedOne()
        {
            string output = Run(Packed + "things\n");
            Assert.Contains("Message (RejectInput): Vehicle barge is too large for this platform", output);
            Assert.Contains("Stored 2 vehicle(s) in capsule ID 7", output);
            // Truck, buggy and platform have left the map. The riders stand at (12, 11): the
            // truck's cell (10, 11) moved east by 3 / 2 + 1 = 2, the cell RemovePawn uses.
            Assert.Equal(new[]
            {
                "#6 Barge VehiclePawn (8, 10) North hp=200 drafted=False riders=0",
                "#3 Colonist Pawn (12, 11) North hp=100",
                "#4 Colonist Pawn (12, 11) North hp=100",
                "#7 BuildingCapsule Thing_BuildingCapsule (10, 10) North hp=100",
            }, LastListing(output));

            // A platform with no vehicles packs as before and files nothing.
            output = Run("platform 10 10\npress 10 10 1\nthings\n");
            Assert.DoesNotContain("vehicle(s) in capsule", output);
            // Only the platform (#1) is made before packing, so the capsule is #2.
            Assert.Equal(new[] { "#2 BuildingCapsule Thing_BuildingCapsule (10, 10) North hp=100" }, LastListing(output));
        }

        [Fact]
        public void CommandBarCountsOnlyTheVehiclesThatFit()
        {
            string output = Run("platform 10 10\nvehicle Barge 8 10\ngizmos 10 10\nvehicle Truck 10 11\ngizmos 10 10\n");
            // Keeps only numbered command lines such as "1. Pack up - ..."; the first gizmos call,
            // made with only the oversized barge on the platform, lists one command, and the
            // second lists two.
            string[] commands = output.Split('\n').Where(l => l.Length > 1 && char.IsDigit(l[0]) && l[1] == '.').ToArray();
            Assert.Equal(new[]
            {
                "1. Pack up - Pack the platform into a capsule",
                "1. Pack up - Pack the platform into a capsule",
                "2. Vehicles: 1 - Vehicles will be stored when packing",
            }, commands);
        }

        [Fact]
        public void SettingTheCapsuleUpQueuesItsRecordsOnTheMap()
        {
            string output = Run(Packed + "deploy 30 30\n");
            Assert.Contains("[BuildingCapsuleVehiclePatch] MapComponent: enqueued 2 vehicle(s), queue size=2", output);
            Assert.Contains("[BuildingCapsuleVehiclePatch] Enqueued 2 vehicle(s) in MapComponent", output);
        }

        [Fact]
        public void BuildingThePlatformBringsTheSameVehiclesBackUndraftedAndEmpty()
        {
            // IDs #2 and #5 are the truck and buggy made before packing, so the same objects come
            // back, both on the blueprint's cell, with their facing and hit points kept.
            string[] listing = LastListing(Run(Packed + "deploy 30 30\nbuild\nthings\n"));
            Assert.Contains("#2 Truck VehiclePawn (30, 30) East hp=80 drafted=False riders=0", listing);
            Assert.Contains("#5 Buggy VehiclePawn (30, 30) South hp=30 drafted=False riders=0", listing);

            // Two platforms packed: a newly built platform takes none of their vehicles, and each
            // capsule, its records filed under its own ID, brings back only its own.
            string output = Run("platform 10 10\nvehicle Buggy 12 8\nplatform 30 10\nvehicle Truck 30 11\npress 10 10 1\npress 30 10 1\n"
                + "platform 20 40\ndeploy 10 30\nbuild\ndeploy 30 30\nbuild\nthings\n");
            // IDs: platforms #1 and #3, buggy #2, truck #4, capsules #5 and #6; deploy takes the
            // first capsule in the lister, so #5 is set up first.
            Assert.Contains("Stored 1 vehicle(s) in capsule ID 6", output);
            // Splitting on a phrase gives one piece more than its number of occurrences, so this
            // checks that it was printed exactly twice.
            Assert.Equal(2, output.Split("Enqueued 1 vehicle(s) in MapComponent").Length - 1);
            listing = LastListing(output);
            Assert.Contains("#2 Buggy VehiclePawn (10, 30) North hp=100 drafted=False riders=0", listing);
            Assert.Contains("#4 Truck VehiclePawn (30, 30) North hp=100 drafted=False riders=0", listing);
        }

        [Fact]
        public void SavedQueueIsRebuiltAfterLoadingAtTheOffsetsWithFacingAndHitPoints()
        {
            // Deleted in finally so the file goes even when an assert fails.
            string file = Path.GetTempFileName();
            try
            {
                Run(Packed + "deploy 30 30\nsave " + file + "\n");
                // The second process loads into a new map, so the platform made after loading is
                // #1 and the vehicles, rebuilt from the saved records, are new things #2 and #3.
                string[] listing = LastListing(Run("load " + file + "\nplatform 40 40\nthings\n"));
                // The truck stood at (10, 11) on the platform at (10, 10), an offset of (0, 1), so
                // it returns at (40, 41); the buggy's offset (2, -2) gives (42, 38).
                Assert.Contains("#2 Truck VehiclePawn (40, 41) East hp=80 drafted=False riders=0", listing);
                Assert.Contains("#3 Buggy VehiclePawn (42, 38) South hp=30 drafted=False riders=0", listing);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
