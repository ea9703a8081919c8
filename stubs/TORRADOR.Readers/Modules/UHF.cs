// Stand-in for the reader SDK's UHF module: the tags in the stand-in's field (uhf/<tag>/).
// A tag is a folder holding one hex text file per Gen2 memory bank: reserved, epc, tid, user
// (whitespace ignored; a missing file is an empty bank). The EPC is read from the EPC bank as
// Gen2 lays it out: word 0 the CRC, word 1 the PC, then the EPC, as many words as the PC's top
// five bits say. The TID is the whole TID bank. Commands for one tag read the first tag folder
// by name. Answers come on the module's own worker thread through the data delegate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    public static class UHF
    {
        public enum MemoryBank
        {
            Reserved = 0,
            EPC = 1,
            TID = 2,
            User = 3
        }

        private static readonly string[] prBankFiles = { "reserved", "epc", "tid", "user" };
        private static readonly CommandQueue prQueue = new CommandQueue();
        // The tags folder while initialised, null otherwise.
        private static volatile string prTagsDir;

        public static ErrorCode Initialise(ref UHFSettings aSettings)
        {
            if (!aSettings.puHasUHFModule)
            {
                StandIn.Log("UHF.Initialise: the reader has no UHF module");
                return ErrorCode.NoDeviceFound;
            }
            prTagsDir = aSettings.puTagsDir;
            StandIn.Log("UHF.Initialise: tags in " + prTagsDir);
            return ErrorCode.SUCCESS;
        }

        public static bool IsInitialised()
        {
            return prTagsDir != null;
        }

        public static ErrorCode Shutdown()
        {
            if (prTagsDir == null)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            prQueue.Cancel();
            prTagsDir = null;
            StandIn.Log("UHF.Shutdown");
            return ErrorCode.SUCCESS;
        }

        /// <summary>The EPC of the first tag in the field.</summary>
        public static ErrorCode GetEPC(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback)
        {
            return Queue("GetEPC", aBlocking, tags => Epc(tags[0]), aDataCallback, aParam, aSequenceNum, aErrorCallback, aEventCallback);
        }

        /// <summary>The TID (the whole TID bank) of the first tag in the field.</summary>
        public static ErrorCode GetTagID(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback, byte[] aArgs)
        {
            return Queue("GetTagID", aBlocking, tags => Bank(tags[0], MemoryBank.TID), aDataCallback, aParam, aSequenceNum, aErrorCallback, aEventCallback);
        }

        /// <summary>
        /// A bank of the first tag in the field, as Gen2's Read: aOffset and aLength count 16-bit
        /// words; a length of 0 reads to the end of the bank.
        /// </summary>
        public static ErrorCode GetMemoryBankData(bool aBlocking, MemoryBank aBank, uint aOffset, uint aLength, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback, byte[] aArgs)
        {
            if (!Enum.IsDefined(typeof(MemoryBank), aBank))
            {
                return ErrorCode.E_INVALID_PARAMETER;
            }
            return Queue("GetMemoryBankData", aBlocking, tags =>
            {
                byte[] bank = Bank(tags[0], aBank);
                long start = 2L * aOffset;
                long count = aLength == 0 ? bank.Length - start : 2L * aLength;
                if (start > bank.Length || count < 0 || start + count > bank.Length)
                {
                    throw new ArgumentOutOfRangeException("aLength", "words " + aOffset + "+" + aLength + " lie beyond the " + aBank + " bank of " + bank.Length + " bytes");
                }
                return bank.Skip((int)start).Take((int)count).ToArray();
            }, aDataCallback, aParam, aSequenceNum, aErrorCallback, aEventCallback);
        }

        /// <summary>Every tag in the field, each as its PC word then its EPC (as Gen2 inventories them).</summary>
        public static ErrorCode GetTagsInField(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback)
        {
            return Queue("GetTagsInField", aBlocking, tags => tags.SelectMany(PcAndEpc).ToArray(), aDataCallback, aParam, aSequenceNum, aErrorCallback, aEventCallback);
        }

        /// <summary>
        /// The memory map of the tags listed in aTagsInField (in GetTagsInField's form), or of every
        /// tag in the field when it is null: per tag its four banks in order Reserved, EPC, TID,
        /// User, each as its length in bytes (two bytes, high first) and then its bytes.
        /// </summary>
        public static ErrorCode GetTagMemoryFromMap(bool aBlocking, byte[] aTagsInField, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback)
        {
            return Queue("GetTagMemoryFromMap", aBlocking, tags =>
            {
                List<byte> map = new List<byte>();
                foreach (string tag in tags.Where(t => aTagsInField == null || Listed(aTagsInField, PcAndEpc(t))))
                {
                    foreach (MemoryBank bank in Enum.GetValues(typeof(MemoryBank)))
                    {
                        byte[] data = Bank(tag, bank);
                        map.Add((byte)(data.Length >> 8));
                        map.Add((byte)data.Length);
                        map.AddRange(data);
                    }
                }
                return map.ToArray();
            }, aDataCallback, aParam, aSequenceNum, aErrorCallback, aEventCallback);
        }

        /// <summary>
        /// Refuses the command before Initialise or with no tag in the field; else runs it on the
        /// worker (or here when blocking) and answers with its bytes, or reports its error.
        /// </summary>
        private static ErrorCode Queue(string aName, bool aBlocking, Func<string[], byte[]> aCommand, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, EventDelegate aEventCallback)
        {
            string tagsDir = prTagsDir;
            ErrorCode refused = tagsDir == null ? ErrorCode.E_NOT_INITIALISED : Tags(tagsDir).Length == 0 ? ErrorCode.E_NO_TAG : ErrorCode.SUCCESS;
            StandIn.Log("UHF." + aName + ": " + refused);
            if (refused != ErrorCode.SUCCESS)
            {
                return refused;
            }
            Action command = () =>
            {
                byte[] data;
                try
                {
                    string[] tags = Tags(tagsDir);
                    if (tags.Length == 0)
                    {
                        throw new IOException("no tag in the field");
                    }
                    data = aCommand(tags);
                }
                catch (Exception ex)
                {
                    ErrorCode code = ex is ArgumentException ? ErrorCode.E_INVALID_PARAMETER : ErrorCode.Read;
                    Reader.ReportError(aErrorCallback, code, "UHF." + aName + ": " + ex.Message);
                    return;
                }
                Reader.Send(aDataCallback, aParam, aSequenceNum, DataFormat.DF_BINARY, data);
                if (aEventCallback != null)
                {
                    aEventCallback(aParam, EventCode.eOnUHFComplete);
                }
            };
            prQueue.Run(aBlocking, command);
            return ErrorCode.SUCCESS;
        }

        private static string[] Tags(string aTagsDir)
        {
            return Directory.Exists(aTagsDir) ? Directory.GetDirectories(aTagsDir).OrderBy(d => d, StringComparer.Ordinal).ToArray() : new string[0];
        }

        /// <summary>A bank's bytes from its hex text file; a missing file is an empty bank.</summary>
        private static byte[] Bank(string aTag, MemoryBank aBank)
        {
            string file = Path.Combine(aTag, prBankFiles[(int)aBank]);
            string hex = File.Exists(file) ? new string(File.ReadAllText(file).Where(c => !char.IsWhiteSpace(c)).ToArray()) : "";
            if (hex.Length % 2 != 0)
            {
                throw new FormatException(file + " holds an odd number of hex digits");
            }
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>The PC word and the EPC that follows it in the EPC bank (after the CRC word).</summary>
        private static byte[] PcAndEpc(string aTag)
        {
            byte[] bank = Bank(aTag, MemoryBank.EPC);
            if (bank.Length < 4 || bank.Length < 4 + 2 * (bank[2] >> 3))
            {
                throw new InvalidDataException(Path.GetFileName(aTag) + ": the EPC bank is shorter than its PC says");
            }
            return bank.Skip(2).Take(2 + 2 * (bank[2] >> 3)).ToArray();
        }

        private static byte[] Epc(string aTag)
        {
            return PcAndEpc(aTag).Skip(2).ToArray();
        }

        /// <summary>Whether a list in GetTagsInField's form (PC, EPC, PC, EPC, ...) holds aPcAndEpc.</summary>
        private static bool Listed(byte[] aList, byte[] aPcAndEpc)
        {
            for (int i = 0; i + 1 < aList.Length; i += 2 + 2 * (aList[i] >> 3))
            {
                if (aList.Skip(i).Take(2 + 2 * (aList[i] >> 3)).SequenceEqual(aPcAndEpc))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
