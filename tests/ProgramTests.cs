/*
 * Tests the command-line tool end to end: each test launches the built CfgGen.Sensor.dll through
 * dotnet in its own temporary directory, then checks the exit code, the captured standard output
 * and the files written there. Load tests first run gen so that sensor_config.bin exists in that
 * directory. xUnit creates a new instance per test, so every test gets a fresh directory, and
 * Dispose deletes it recursively.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FENRETOR.CfgGen.Utils;
using Xunit;

namespace FENRETOR.CfgGen.Sensor.Tests
{
    // Each test starts the built program as its users do, in a fresh working directory.
    public class ProgramTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("cfggen-").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private (int code, string output) Run(params string[] args)
        {
            // Only standard output is redirected, so assertions never see anything the tool writes
            // to standard error.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CfgGen.Sensor.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit so the child cannot block on a full
                // output pipe while the test waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        private string ConfigPath => Path.Combine(dir, "sensor_config.bin");

        [Fact]
        public void GenThenLoadRoundTripsChecksumAndSerial()
        {
            var (code, output) = Run("gen", "-sn", "SN-2026-0042");
            Assert.Equal(ExitCode.SUCCESS, code);
            var image = File.ReadAllBytes(ConfigPath);
            // The image is 60 bytes: bytes 0 to 58 are summed and byte 59 holds that sum cast to a
            // byte, which wraps at 256 as FlashCheckSum.Calc8 does.
            Assert.Equal(60, image.Length);
            var sum = (byte)image.Take(59).Sum(b => b);
            Assert.Equal(sum, image[59]);
            // The serial starts at byte 26, and reading 12 bytes covers exactly this 12-character
            // serial.
            Assert.Equal("SN-2026-0042", System.Text.Encoding.ASCII.GetString(image, 26, 12));
            Assert.Contains($"Checksum : {sum}", output);

            (code, output) = Run("load", "sensor_config.bin");
            Assert.Equal(ExitCode.SUCCESS, code);
            Assert.Contains($"Checksum     : {sum}", output);
            var serialLine = output.Split('\n').Single(l => l.StartsWith("Serialnumber : "));
            // Substring(15) drops the "Serialnumber : " prefix, and trailing '\r' and '\0' are
            // trimmed in case the line ends in CRLF or the field is padded with zero bytes.
            Assert.Equal("SN-2026-0042", serialLine.Substring(15).TrimEnd('\r', '\0'));
        }

        [Fact]
        public void HelpPrintsVersionAndCommands()
        {
            var (code, output) = Run("--help");
            Assert.Equal(ExitCode.SUCCESS, code);
            Assert.Contains("Version: 0.1, Release date: 09 Aug 2021", output);
            Assert.Contains("gen           Generate configure file", output);
            Assert.Contains("load          Load configre file", output);
        }

        [Theory]
        [InlineData(ExitCode.MISSING_COMMAND, "Missing command, please use '--help'")]
        [InlineData(ExitCode.UNKNOWN_COMMAND, "Unknown command: status", "status")]
        [InlineData(ExitCode.UNKNOWN_COMMAND, "Unknown command: gen", "gen", "-sn")]
        public void DispatcherRefusesMissingOrUnknownCommand(int expected, string text, params string[] args)
        {
            var (code, output) = Run(args);
            Assert.Equal(expected, code);
            Assert.Contains(text, output);
        }

        [Theory]
        [InlineData("absent.bin", 0, false, "[ERROR] File 'absent.bin' not found")]
        [InlineData("config.txt", 60, false, "[ERROR] File extension '.txt' not accept")]
        [InlineData("short.bin", 59, false, "[ERROR] File size invalid")]
        [InlineData("changed.bin", 60, true, "[ERROR] Checksum failure")]
        public void LoadRefusesBadFile(string name, int length, bool changeSerialByte, string error)
        {
            Run("gen", "-sn", "SN-2026-0042");
            var image = File.ReadAllBytes(ConfigPath);
            if (changeSerialByte)
            {
                // Flipping one bit of byte 30, inside the serial, keeps the size valid but makes
                // the stored checksum disagree.
                image[30] ^= 0x01;
            }
            // A length of 0 writes no file, giving the not-found case, and 59 drops the checksum
            // byte.
            if (length > 0)
            {
                File.WriteAllBytes(Path.Combine(dir, name), image.Take(length).ToArray());
            }
            var (code, output) = Run("load", name);
            // All four bad-file cases share one exit code and differ only in the printed error.
            Assert.Equal(ExitCode.FILE_NOT_FOUND, code);
            Assert.Contains(error, output);
        }

        [Fact]
        public void SerialIsBoundedAtThirtyTwoCharacters()
        {
            // 33 characters is refused with no file written, while 32 is accepted and loads back
            // with nothing after it on its line.
            var (code, _) = Run("gen", "-sn", new string('S', 33));
            Assert.Equal(ExitCode.UNKNOWN_COMMAND, code);
            Assert.False(File.Exists(ConfigPath));

            var serial = new string('S', 32);
            Assert.Equal(ExitCode.SUCCESS, Run("gen", "-sn", serial).code);
            var (loaded, output) = Run("load", "sensor_config.bin");
            Assert.Equal(ExitCode.SUCCESS, loaded);
            Assert.Contains("Serialnumber : " + serial + Environment.NewLine, output);
        }
    }
}
