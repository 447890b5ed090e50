/*
 * Runs the Example program twice as a separate dotnet process in one fresh temporary directory. It
 * checks the console output and the config file the program writes there: the plug-in must start,
 * register its monster and keep its settings from one run to the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Diversity.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Starts Example.dll from the tests' output folder in the given working directory. Reading
        /// all of standard output before WaitForExit keeps a full pipe from blocking the child. The
        /// run fails unless the exit code is 0.
        /// </summary>
        private static string RunExample(string directory)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", $"exec \"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\"")
            {
                WorkingDirectory = directory,
                RedirectStandardOutput = true
            };
            using Process process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        [Fact]
        public void FirstRunWritesTheConfigAndTheSecondReadsItBack()
        {
            string directory = Directory.CreateTempSubdirectory().FullName;
            string first = RunExample(directory);
            string path = Path.Combine(directory, "BepInEx", "config", "Diversity.cfg");
            string config = File.ReadAllText(path);

            // Counts the assignment lines in the file, expecting 21 entries.
            Assert.Equal(21, config.Split('\n').Count(line => line.Contains(" = ")));
            Assert.Contains("WalkerChance = 30", config);
            Assert.Contains("patches applied", first);
            Assert.Contains("LongBoi Has been registered!", first);
            Assert.Contains("to Vow with chance of 30 (inside)", first);
            Assert.Contains("to debug list", first);
            Assert.DoesNotContain("Exception", first);

            // With WalkerChance raised to 150, the second run logs a chance of 100 while the file
            // still holds 150, so the value is capped when read but not written back.
            File.WriteAllText(path, config.Replace("WalkerChance = 30", "WalkerChance = 150"));
            string second = RunExample(directory);
            Assert.Contains("to Experimentation with chance of 100 (inside)", second);
            Assert.Contains("WalkerChance = 150", File.ReadAllText(path));
        }
    }
}
