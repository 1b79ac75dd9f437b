/*
 * Builds and inspects a fixed 60-byte sensor configuration image. Main dispatches on the first
 * argument. The gen path fills a buffer with fixed settings, a key and the given serial number,
 * stamps a checksum byte and writes the buffer to sensor_config.bin. The load path reads such a
 * file back, checks its extension, size and checksum, and prints the serial number. The address
 * and size constants define the byte layout that both paths share, and results are reported
 * through Environment.ExitCode using ExitCode values.
 */
using FENRETOR.CfgGen.Utils;
using System;
using System.IO;
using System.Text;

namespace FENRETOR.CfgGen.Sensor
{
    class Program
    {
        private const string version = "0.1";
        private const string releaseDate = "09 Aug 2021";
        private const string author = "Alex Sample";

        /// <summary>
        /// Fields are address/size pairs packed back to back from byte 0: mode 0, ATS 1, profile 2,
        /// cooker type 3, safety 4, sync word 5–8, sync type 9, key 10–25, serial 26–57.
        /// </summary>
        private const int CFG_MODE_ADR = 0;
        private const int CFG_MODE_SIZE = 1;

        private const int CFG_ATS_ADR = 1;
        private const int CFG_ATS_SIZE = 1;

        private const int CFG_PROFILE_ADR = 2;
        private const int CFG_PROFILE_SIZE = 1;

        private const int CFG_COOKER_TYPE_ADR = 3;
        private const int CFG_COOKER_TYPE_SIZE = 1;

        private const int CFG_SAFE_ENHANCE_ADR = 4;
        private const int CFG_SAFE_ENHANCE_SIZE = 1;

        private const int CFG_SYNC_WORD_ADR = 5;
        private const int CFG_SYNC_WORD_SIZE = 4;

        private const int CFG_SYNC_TYPE_ADR = 9;
        private const int CFG_SYNC_TYPE_SIZE = 1;

        private const int CFG_OTA_KEY_ADR = 10;
        private const int CFG_OTA_KEY_SIZE = 16;

        private const int CFG_SN_ADR = 26;
        private const int CFG_SN_SIZE = 32;

        /// <summary>
        /// The offset and checksum addresses are derived from the serial field, so resizing the
        /// serial moves them; here the offset byte lands at 26 + 32 = 58.
        /// </summary>
        private const int _CFG_OFFSET_ADR = CFG_SN_ADR + CFG_SN_SIZE;
        private const int _CFG_OFFSET_SIZE = 1;

        private const int CFG_CHECKSUM_ADR = _CFG_OFFSET_ADR + _CFG_OFFSET_SIZE;   //59, 1 byte
        private const int CFG_CHECKSUM_SIZE = 1;

        /// <summary>
        /// Total image length is 59 + 1 = 60 bytes; Gen's buffer, Load's read and Load's size check
        /// all depend on it.
        /// </summary>
        private const int CFG_SIZE = CFG_CHECKSUM_ADR + CFG_CHECKSUM_SIZE;

        private static void Main(string[] args)
        {
            // The exit code is set first, and the printed message is then looked up from that same
            // code.
            if (args == null || args.Length < 1)
            {
                Environment.ExitCode = (int)ExitCode.MISSING_COMMAND;
                System.Console.WriteLine(ExitCode.GetString(Environment.ExitCode));
                return;
            }

            var option = args[0];
            switch (option)
            {
                case "gen":
                    // gen requires exactly the command plus two arguments; any other count is
                    // reported as an unknown command.
                    if (args.Length != 3)
                    {
                        System.Console.WriteLine("Unknown command: " + option);
                        System.Console.WriteLine("Please use '--help' for more details");
                        Environment.ExitCode = (int)ExitCode.UNKNOWN_COMMAND;
                        break;
                    }
                    // Gen reads the serial from the second element only, so for "gen -sn 12345"
                    // the serial is "12345" and "-sn" is passed along but never read.
                    var genArgs = new string[] { args[1], args[2] };
                    Environment.ExitCode = Gen(genArgs);
                    break;

                case "load":
                    if (args.Length != 2)
                    {
                        System.Console.WriteLine("Unknown command: " + option);
                        System.Console.WriteLine("Please use '--help' for more details");
                        Environment.ExitCode = (int)ExitCode.UNKNOWN_COMMAND;
                        break;
                    }
                    var fileName = args[1];
                    Environment.ExitCode = Load(fileName);
                    break;
                // Help sets no exit code, so the process exits with the default of zero.
                case "--help":
                    System.Console.WriteLine($"Version: {version}, Release date: {releaseDate}, author: {author}");
                    System.Console.WriteLine("===================================");
                    System.Console.WriteLine("Option        Details");
                    System.Console.WriteLine("gen           Generate configure file");
                    System.Console.WriteLine("load          Load configre file");
                    System.Console.WriteLine("===================================");
                    System.Console.WriteLine("Command       argument       Details");
                    System.Console.WriteLine("              -sn            serialnumber, uint32 value");
                    break;

                default:

                    System.Console.WriteLine("Unknown command: " + option);
                    System.Console.WriteLine("Please use '--help' for more details");
                    Environment.ExitCode = (int)ExitCode.UNKNOWN_COMMAND;
                    break;
            }
        }

        /// <summary>
        /// Checks run in order (existence, .bin extension compared in lower case, size, checksum),
        /// and the contents are printed only when all of them pass.
        /// </summary>
        private static int Load(string fileName)
        {
            // Check file exist
            if (File.Exists(fileName) == false)
            {
                System.Console.WriteLine($"[ERROR] File '{fileName}' not found");
                return (int)ExitCode.FILE_NOT_FOUND;
            }

            // Check file extension
            var extension = Path.GetExtension(fileName);
            if (extension.ToLower() != ".bin")
            {
                System.Console.WriteLine($"[ERROR] File extension '{extension}' not accept");
                return (int)ExitCode.FILE_NOT_FOUND;
            }

            byte[] contain;
            // Open file
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                try
                {
                    // ReadBytes returns fewer bytes when the stream ends early, so a short file
                    // reaches the length check below; bytes beyond the first 60 are ignored.
                    contain = reader.ReadBytes(CFG_SIZE);
                }
                catch (Exception)
                {
                    System.Console.WriteLine($"[ERROR] File size invalid");
                    return (int)ExitCode.FILE_NOT_FOUND;
                }
            }
            if (contain.Length < CFG_SIZE)
            {
                System.Console.WriteLine($"[ERROR] File size invalid");
                return (int)ExitCode.FILE_NOT_FOUND;
            }

            // check sum
            var calc = FlashCheckSum.Calc8(contain, CFG_CHECKSUM_ADR);
            // Calc8 gets the same buffer and checksum address that Gen used to stamp byte 59, so
            // an unchanged file from Gen produces a match.
            var actual = contain[CFG_CHECKSUM_ADR];
            if (actual != calc)
            {
                System.Console.WriteLine($"[ERROR] Checksum failure");
                return (int)ExitCode.FILE_NOT_FOUND;
            }
            System.Console.WriteLine("File name    : " + fileName);
            System.Console.WriteLine($"Checksum     : {contain[CFG_CHECKSUM_ADR]}");
            // The whole 32-byte field is decoded, so the zero padding after a short serial is part
            // of the printed string.
            var sn = Encoding.UTF8.GetString(contain, CFG_SN_ADR, CFG_SN_SIZE);
            System.Console.WriteLine($"Serialnumber : {sn}");
            return (int)ExitCode.SUCCESS;
        }

        /// <summary>
        /// Returns UNKNOWN_COMMAND for a missing or over-long serial, CANNOT_GEN when the file
        /// cannot be written, and SUCCESS otherwise.
        /// </summary>
        private static int Gen(string[] args)
        {
            if (args == null || args.Length < 2)
            {
                return (int)ExitCode.UNKNOWN_COMMAND;
            }

            // Sn
            var sn = args[1];
            // A serial of exactly 32 characters is accepted and fills the field with no zero
            // terminator.
            if (sn.Length > CFG_SN_SIZE)
            {
                return (int)ExitCode.UNKNOWN_COMMAND;
            }

            byte[] contain = new byte[CFG_SIZE];
            // Every configuration byte except the serial is a fixed value; no command-line
            // argument changes them.
            contain[CFG_MODE_ADR] = 0x00;               // 0: Normal, 1: Test mode, 2: Factory mode
            contain[CFG_ATS_ADR] = 0x01;                // 0: OFF, 1: ON
            contain[CFG_PROFILE_ADR] = 0x00;            // 0x00 GEN1 1.17, 0x01 GEN1 1.18, 0x90 GEN2 1.25, 0x91 GEN2 FACE 1.25
            contain[CFG_COOKER_TYPE_ADR] = 0x00;        // 0x00 Electric, 0x01 Gas
            contain[CFG_SAFE_ENHANCE_ADR] = 0x01;       // 0x00 Normal, 0x01 Emergency IC
            contain[CFG_SYNC_WORD_ADR + 0] = 0x00;      // Sync Word byte 0
            contain[CFG_SYNC_WORD_ADR + 1] = 0x07;      // Sync Word byte 1
            contain[CFG_SYNC_WORD_ADR + 2] = 0xA1;      // Sync Word byte 2
            contain[CFG_SYNC_WORD_ADR + 3] = 0x20;      // Sync Word byte 3
            contain[CFG_SYNC_TYPE_ADR] = 0x02;

            var key = "OTA_KEY_16_BYTES";               // 16 bytes
            for (int i = 0; i < CFG_OTA_KEY_SIZE; i++)
            {
                // Each character is cast to its low byte, so only single-byte characters are
                // stored unchanged.
                contain[CFG_OTA_KEY_ADR + i] = (byte)key[i];
            }

            // Example: the serial "ABC" puts 'A', 'B', 'C' at bytes 26–28 and zeros at bytes
            // 29–57.
            for (int i = 0; i < CFG_SN_SIZE; i++)
            {
                if (i < sn.Length)
                {
                    contain[CFG_SN_ADR + i] = (byte)sn[i];
                }
                else
                {
                    contain[CFG_SN_ADR + i] = 0x00;     // '\0'
                }
            }

            for (int i = 0; i < _CFG_OFFSET_SIZE; i++)
            {
                contain[i + _CFG_OFFSET_ADR] = 0x00;
            }
            // The checksum is stamped last so that it reflects the final value of every earlier
            // byte.
            contain[CFG_CHECKSUM_ADR] = FlashCheckSum.Calc8(contain, CFG_CHECKSUM_ADR);
            System.Console.WriteLine($"Checksum : {contain[CFG_CHECKSUM_ADR]}");
            try
            {
                // The output goes to a fixed name in the current directory, and FileMode.Create
                // overwrites any existing file there.
                using (BinaryWriter writer = new BinaryWriter(File.Open("sensor_config.bin", FileMode.Create)))
                {
                    writer.Write(contain);
                }
            }
            catch (Exception)
            {
                return (int)ExitCode.CANNOT_GEN;
            }
            return (int)ExitCode.SUCCESS;
        }
    }
}
