/*
 * Runs the 8to4 program's entry point with chosen arguments, captures everything it writes to the
 * console, and checks both the printed text and the output file. Each test instance creates its
 * own temp folder, and Dispose deletes it along with any files written there.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace _to4.Tests
{
    // Runs 8to4's own Main as a user does, on files in a temp folder.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Every test instance gets a fresh folder, so in.raw and out.raw never carry over between
        /// tests.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        static string Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // The args array is wrapped in an object array so Main receives it as its single
            // string[] parameter.
            try { Assembly.Load("8to4").EntryPoint.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        [Theory]
        [InlineData("110F110FFFFFC0C0", "1", "11FC", 0)]
        [InlineData("110F110FFFFFC0C0", "1.5", "11FF", 2)] // nibbles 15 and 12 clip at 15
        [InlineData("110F110FFFFFC0C005", "1", "11FC", 0)] // odd trailing byte is dropped
        [InlineData("110F110FFFFFC0C0", "-1", "0000", 4)] // negative samples clip at 0
        public void ConvertAveragesPairsPacksNibblesAndCountsClips(string input, string volume, string expected, int clips)
        {
            string inPath = Path.Combine(dir, "in.raw"), outPath = Path.Combine(dir, "out.raw");
            File.WriteAllBytes(inPath, Convert.FromHexString(input));

            Assert.Equal("Done...\n# cliped samples: " + clips + "\n", Run(inPath, outPath, volume));
            Assert.Equal(expected, Convert.ToHexString(File.ReadAllBytes(outPath)));
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            // Only two arguments are given, one short of the three the usage line names.
            Assert.StartsWith("Usage: 8to4 [input] [output] [volume]\n", Run("in.raw", "out.raw"));
        }

        [Theory]
        [InlineData("missing.raw", "1")]
        [InlineData("in.raw", "loud")]
        public void ErrorIsPrintedAndNoOutputWritten(string input, string volume)
        {
            File.WriteAllBytes(Path.Combine(dir, "in.raw"), new byte[] { 0x10, 0x10 });
            string outPath = Path.Combine(dir, "out.raw");

            Assert.StartsWith("Some error occoured: ", Run(Path.Combine(dir, input), outPath, volume));
            // The failed run must not create the output file.
            Assert.False(File.Exists(outPath));
        }
    }
}
