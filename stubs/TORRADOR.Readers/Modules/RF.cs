// Stand-in for the reader SDK's RF module: the chip of the document on the stand-in's window,
// played from the files of the document's chip/ folder (see README). Basic access control compares
// the key seed made from the codeline given to OpenEx with the one made from the chip's own MRZ.
// Commands run on the module's own worker thread; their data is handed over in unmanaged memory
// that stays valid while the callback runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.FullPage.LowLevel;
using DataDelegate = TORRADOR.Readers.FullPage.LowLevel.DataDelegate;
using EventDelegate = TORRADOR.Readers.FullPage.LowLevel.EventDelegate;

namespace TORRADOR.Readers.Modules
{
    public static class RF
    {
        public enum PASSPORT_APPLICATION
        {
            NOT_SELECTED,
            EPASSPORT,
            EDL
        }

        public enum RFItem
        {
            DG1, DG2, DG3, DG4, DG5, DG6, DG7, DG8, DG9, DG10, DG11, DG12, DG13, DG14, DG15, DG16,
            EF_DG1, EF_DG2, EF_DG3, EF_DG4, EF_DG5, EF_DG6, EF_DG7, EF_DG8, EF_DG9, EF_DG10, EF_DG11, EF_DG12, EF_DG13, EF_DG14
        }

        /// <summary>The chip opened by OpenEx: its files (by name) and the codeline it was opened with.</summary>
        private class Chip
        {
            public Dictionary<string, byte[]> Files;
            public string Codeline;
            public bool BacDone;
        }

        private static readonly CommandQueue prQueue = new CommandQueue();
        private static volatile bool prInitialised;
        private static volatile Chip prChip;

        public static ErrorCode Initialise(RFIDSettings aSettings, DataDelegate aDataCallback, EventDelegate aEventCallback, bool aReserved1, bool aReserved2, IntPtr aParam)
        {
            if (!aSettings.puHasAntenna)
            {
                StandIn.Log("RF.Initialise: the reader has no RF antenna");
                prInitialised = false;
                return ErrorCode.NoDeviceFound;
            }
            prChip = null;
            prInitialised = true;
            StandIn.Log("RF initialised");
            return ErrorCode.SUCCESS;
        }

        public static bool IsInitialised()
        {
            return prInitialised;
        }

        public static void CancelQueue()
        {
            prQueue.Cancel();
        }

        public static ErrorCode Shutdown()
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            prQueue.Cancel();
            prInitialised = false;
            prChip = null;
            StandIn.Log("RF shut down");
            return ErrorCode.SUCCESS;
        }

        public static ErrorCode OpenEx(bool aBlocking, string aCodeline, int aAntennaMode, int aMaxAPDUAttempts, int aBaudRate, bool aReserved, EventDelegate aEventCallback, IntPtr aParam, ErrorDelegate aErrorCallback, int aSequenceNum, PASSPORT_APPLICATION aApplication)
        {
            return Run(aBlocking, () =>
            {
                prChip = null;
                Document document = StandIn.DocumentOnWindow();
                if (document == null || !Directory.Exists(document.ChipFolder))
                {
                    return Fail(aErrorCallback, ErrorCode.E_NO_DOCUMENT, "No chip in the RF field");
                }
                Chip chip = new Chip { Codeline = aCodeline ?? "" };
                chip.Files = Directory.GetFiles(document.ChipFolder).ToDictionary(f => Path.GetFileName(f), File.ReadAllBytes, StringComparer.OrdinalIgnoreCase);
                prChip = chip;
                return Select(chip, aApplication, aEventCallback, aParam, aErrorCallback);
            });
        }

        public static ErrorCode SelectApplication(bool aBlocking, EventDelegate aEventCallback, IntPtr aParam, ErrorDelegate aErrorCallback, int aSequenceNum, PASSPORT_APPLICATION aApplication)
        {
            return Run(aBlocking, () =>
            {
                Chip chip = prChip;
                if (chip == null)
                {
                    return Fail(aErrorCallback, ErrorCode.E_NO_DOCUMENT, "No chip has been opened");
                }
                return Select(chip, aApplication, aEventCallback, aParam, aErrorCallback);
            });
        }

        public static ErrorCode DecodeDataGroup(bool aBlocking, RFItem aItem, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            return Run(aBlocking, () =>
            {
                byte[] file;
                ErrorCode result = ReadFile(aItem, aErrorCallback, out file);
                if (result != ErrorCode.SUCCESS)
                {
                    return result;
                }
                if (aItem == RFItem.DG1)
                {
                    // The MRZ lines joined by '\r', as the codeline is
                    return Reader.Send(aDataCallback, aParam, aSequenceNum, DataFormat.DF_TEXT, Encoding.ASCII.GetBytes(string.Join("\r", Lines(Encoding.ASCII.GetString(file)))));
                }
                if (aItem == RFItem.EF_DG1)
                {
                    return Reader.Send(aDataCallback, aParam, aSequenceNum, DataFormat.DF_STRUCT, LicenceFields(file));
                }
                DataFormat format = aItem == RFItem.DG2 || aItem == RFItem.EF_DG6 ? DataFormat.DF_IMAGE : DataFormat.DF_BINARY;
                return Reader.Send(aDataCallback, aParam, aSequenceNum, format, file);
            });
        }

        public static ErrorCode GetFile(bool aBlocking, RFItem aItem, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            return Run(aBlocking, () =>
            {
                byte[] file;
                ErrorCode result = ReadFile(aItem, aErrorCallback, out file);
                return result != ErrorCode.SUCCESS ? result : Reader.Send(aDataCallback, aParam, aSequenceNum, DataFormat.DF_BINARY, file);
            });
        }

        /// <summary>Status 1 when basic access control succeeded on the open chip, else 0.</summary>
        public static ErrorCode GetBacStatus(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            return Status(aBlocking, aDataCallback, aParam, aSequenceNum, aErrorCallback, chip => chip.BacDone ? 1 : 0);
        }

        /// <summary>Status 0: the stand-in's chips offer basic access control only, never SAC/PACE.</summary>
        public static ErrorCode GetSacStatus(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            return Status(aBlocking, aDataCallback, aParam, aSequenceNum, aErrorCallback, chip => 0);
        }

        /// <summary>Status 0 (not verified): the stand-in's chips carry no document security object.</summary>
        public static ErrorCode CheckPassiveAuthentication(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback)
        {
            return Status(aBlocking, aDataCallback, aParam, aSequenceNum, aErrorCallback, chip => 0);
        }

        /// <summary>Runs a command now (blocking) or on the module's worker thread.</summary>
        private static ErrorCode Run(bool aBlocking, Func<ErrorCode> aCommand)
        {
            if (!prInitialised)
            {
                return ErrorCode.E_NOT_INITIALISED;
            }
            if (aBlocking)
            {
                return aCommand();
            }
            prQueue.Post(() => aCommand());
            return ErrorCode.SUCCESS;
        }

        /// <summary>Reports an error to the call's error callback, or else to the SetErrorHandler one.</summary>
        private static ErrorCode Fail(ErrorDelegate aErrorCallback, ErrorCode aErrorCode, string aMessage)
        {
            Reader.ReportError(aErrorCallback, aErrorCode, aMessage);
            return aErrorCode;
        }

        /// <summary>
        /// Selects an application and runs basic access control. The default application
        /// (NOT_SELECTED) is the ePassport one (DG files); a licence chip (EF_DG files) lacks it.
        /// </summary>
        private static ErrorCode Select(Chip aChip, PASSPORT_APPLICATION aApplication, EventDelegate aEventCallback, IntPtr aParam, ErrorDelegate aErrorCallback)
        {
            aChip.BacDone = false;
            if (aApplication == PASSPORT_APPLICATION.NOT_SELECTED && !aChip.Files.ContainsKey("DG1"))
            {
                return Fail(aErrorCallback, ErrorCode.E_PASSPORT_APP_ID_MISMATCH, "The chip's application is not the default one; select it");
            }
            // The chip's key was made from its MRZ: DG1 on a passport chip, the MRZ file on a licence chip
            byte[] mrz;
            if (!aChip.Files.TryGetValue("DG1", out mrz))
            {
                aChip.Files.TryGetValue("MRZ", out mrz);
            }
            byte[] chipKey = mrz == null ? null : BacKeySeed(Lines(Encoding.ASCII.GetString(mrz)));
            byte[] key = BacKeySeed(Lines(aChip.Codeline));
            if (chipKey == null || key == null || !chipKey.SequenceEqual(key))
            {
                return Fail(aErrorCallback, ErrorCode.E_BAC_FAILED, "Basic access control failed: the codeline does not match the chip");
            }
            aChip.BacDone = true;
            StandIn.Log("RF: BAC done (" + aApplication + ")");
            if (aEventCallback != null)
            {
                aEventCallback(aParam, EventCode.EVENT_BAC_DONE);
            }
            return ErrorCode.SUCCESS;
        }

        /// <summary>
        /// The BAC key seed (ICAO 9303 part 11): the first 16 bytes of the SHA-1 of the document
        /// number, birth date and expiry date, each with its check digit, as the MRZ prints them.
        /// Null when aLines are not a TD1 (3 x 30), TD2 (2 x 36) or TD3 (2 x 44) MRZ.
        /// </summary>
        private static byte[] BacKeySeed(string[] aLines)
        {
            string info;
            if (aLines.Length == 3 && aLines.All(l => l.Length == 30))
            {
                info = aLines[0].Substring(5, 10) + aLines[1].Substring(0, 7) + aLines[1].Substring(8, 7);
            }
            else if (aLines.Length == 2 && aLines[0].Length == aLines[1].Length && (aLines[1].Length == 36 || aLines[1].Length == 44))
            {
                info = aLines[1].Substring(0, 10) + aLines[1].Substring(13, 7) + aLines[1].Substring(21, 7);
            }
            else
            {
                return null;
            }
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.ASCII.GetBytes(info)).Take(16).ToArray();
            }
        }

        /// <summary>A file of the open chip, once basic access control is done.</summary>
        private static ErrorCode ReadFile(RFItem aItem, ErrorDelegate aErrorCallback, out byte[] aFile)
        {
            aFile = null;
            Chip chip = prChip;
            if (chip == null || !chip.BacDone)
            {
                return Fail(aErrorCallback, ErrorCode.E_BAC_FAILED, aItem + ": no chip open with basic access control done");
            }
            if (!chip.Files.TryGetValue(aItem.ToString(), out aFile))
            {
                return Fail(aErrorCallback, ErrorCode.FileNotFound, aItem + " is not on the chip");
            }
            return ErrorCode.SUCCESS;
        }

        private static ErrorCode Status(bool aBlocking, DataDelegate aDataCallback, IntPtr aParam, int aSequenceNum, ErrorDelegate aErrorCallback, Func<Chip, int> aStatus)
        {
            return Run(aBlocking, () =>
            {
                Chip chip = prChip;
                if (chip == null)
                {
                    return Fail(aErrorCallback, ErrorCode.E_NO_DOCUMENT, "No chip has been opened");
                }
                return Reader.Send(aDataCallback, aParam, aSequenceNum, DataFormat.DF_STATUS, BitConverter.GetBytes(aStatus(chip)));
            });
        }

        /// <summary>EF_DG1's key=value lines (field names of EDLDataGroup1Data) as that structure's bytes.</summary>
        private static byte[] LicenceFields(byte[] aFile)
        {
            object fields = new EDLDataGroup1Data();
            foreach (string line in Lines(Encoding.ASCII.GetString(aFile)))
            {
                int equals = line.IndexOf('=');
                FieldInfo field = equals > 0 ? typeof(EDLDataGroup1Data).GetField(line.Substring(0, equals).Trim()) : null;
                if (field != null)
                {
                    field.SetValue(fields, line.Substring(equals + 1).Trim());
                }
            }
            int size = Marshal.SizeOf(typeof(EDLDataGroup1Data));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(fields, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>A text's non-empty lines, trimmed.</summary>
        private static string[] Lines(string aText)
        {
            return aText.Split('\r', '\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }
    }
}
