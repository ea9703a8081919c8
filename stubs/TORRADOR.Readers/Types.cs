// Stand-in for the reader device and its SDK (TORRADOR.Readers): the types that the low-level
// example (001) and ReaderExpoCore (003) use, written from their calls only.
using System;
using System.Runtime.InteropServices;

namespace TORRADOR.Readers
{
    /// <summary>Result of every SDK call; SUCCESS and eRErrorNone both mean no error.</summary>
    public enum ErrorCode
    {
        SUCCESS = 0,
        eRErrorNone = 0,
        NotAvailable = 1,
        Comm = 2,
        Read = 3,
        Timeout = 4,
        FileNotFound = 5,
        Exception = 6,
        NoDeviceFound = 7,
        DeviceAlreadyExists = 8,
        eRErrorNoDevice = 9,
        E_PASSPORT_APP_ID_MISMATCH = 10,
        E_NOT_INITIALISED = 11,
        E_ALREADY_INITIALISED = 12,
        E_INVALID_PARAMETER = 13,
        E_NO_DOCUMENT = 14,
        E_NO_TAG = 15,
        E_BAC_FAILED = 16,
        E_SETTINGS = 17,
        E_CONVERSION = 18
    }

    public delegate void ErrorDelegate(ErrorCode aErrorCode, string aErrorMessage);

    /// <summary>Format of a low-level data callback's buffer.</summary>
    public enum DataFormat
    {
        DF_NONE = 0,
        DF_IMAGE = 1,
        DF_TEXT = 2,
        DF_BINARY = 3,
        DF_STATUS = 4,
        DF_STRUCT = 5
    }
}

namespace TORRADOR.Readers.FullPage
{
    public enum ReaderState
    {
        eRsNotInitialised,
        eRsEnabled,
        eRsDisabled,
        eRsAsleep,
        eRsReading,
        eRsError,
        eRsFatalError,
        eRsShutdown,
        eRsSuspended
    }

    /// <summary>Kinds of data the high-level reader sends.</summary>
    public enum DataType
    {
        DTProgress,
        DTCodeLineUnformatted,
        DTVis,
        DTIR,
        DTUV,
        DTRearVis,
        DTRearIR,
        DTRearUV,
        DTPhoto,
        DTDiffuseVis1,
        DTDiffuseVis2,
        DTCoaxVis,
        DTCoaxIR,
        DTBarCodeIR,
        DTRearBarCodeIR,
        DT2DStreamPhoto,
        DT2DStreamDataComplete1,
        DT2DStreamDataComplete2,
        DTUHF
    }

    /// <summary>Events of both the low-level modules and the high-level reader.</summary>
    public enum EventCode
    {
        SUCCESS = 0,
        FAILURE,
        EVENT_BAC_DONE,
        eReaderStarted,
        eReaderStateChange,
        eDeviceReset,
        eOnDocFound,
        eOnStartOfDocumentData,
        eOnEndOfDocumentData,
        eOnStartOfSwipeData,
        eOnEndOfSwipeData,
        eOnUHFComplete,
        eOnHFComplete
    }

    public enum ImageFormats
    {
        eIfNone = 0,
        Bmp,
        Png,
        Jpeg,
        JPEG_2000
    }

    public enum CertType
    {
        DocumentSigner,
        CountrySigningCA,
        TerminalCVCert,
        TerminalPrivateKey
    }

    public delegate void DataDelegate(DataType aDataType, object aData);
    public delegate void EventDelegate(EventCode aEventType);
    public delegate bool CertificateDelegate(byte[] aCertIdentifier, CertType aCertType, out byte[] aCertBuffer);

    public struct CameraLightSettings
    {
        public int cmatrix;
        public float gamma;
        public int puHardwareWBG;
    }

    public struct CameraSettings
    {
        public CameraLightSettings vis;
        public CameraLightSettings ir;
        public CameraLightSettings uv;
        public bool puSplitImage;
        public bool puUseTrueColour;
    }

    public struct RFProcessSettings
    {
        public int puAntennaMode;
        public int puMaxAPDUAttempts;
        public int puDefaultChipBaudRate;
    }

    public struct RFIDSettings
    {
        public bool puHasAntenna;
        public RFProcessSettings puRFProcessSettings;
    }

    public struct UHFSettings
    {
        public bool puHasUHFModule;
        public string puTagsDir;
    }

    public struct DataToSend
    {
        public int send;
        public int special;
        public int progress;
        public int sendRear;
        public ImageFormats imageFormat;
    }

    public struct DirtDetectSettings { public int puEnabled; }
    public struct ImageSettings { public int puRotation; }
    public struct SoundSettings { public int puVolume; }
    public struct LedSettings { public int puBrightness; }
    public struct OcrSettings { public int puThreshold; }
    public struct OcrUserSettings { public int puCodelineLines; }
    public struct DocDetectSettings { public int puTimeoutMs; }
    public struct DocumentPositionSettings { public int puMargin; }

    /// <summary>All reader settings; folders are those of the stand-in's settings file.</summary>
    public struct ReaderSettings
    {
        public string puReaderDir;
        public string puCfgDir;
        public string puLogDir;
        public string puDataDir;
        public CameraSettings puCameraSettings;
        public DirtDetectSettings puDirtDetectSettings;
        public ImageSettings puImageSettings;
        public SoundSettings puSoundSettings;
        public LedSettings puLedSettings;
        public RFIDSettings puRFIDSettings;
        public UHFSettings puUHFSettings;
        public OcrSettings puOcrSettings;
        public OcrUserSettings puOcrUserSettings;
        public DocDetectSettings puDocDetectSettings;
        public DocumentPositionSettings puDocumentPositionSettings;
        public DocumentPositionSettings puDocumentPositionSettingsSide2;
        public DataToSend puDataToSend;
        public bool puExternalCertificates;
        public string puPlugins;
        public bool puHasReader;
    }
}

namespace TORRADOR.Readers.FullPage.LowLevel
{
    public delegate void DataDelegate(IntPtr aParam, int aSequenceNum, DataFormat aDataType, int aDataLength, IntPtr aDataPtr);
    public delegate void EventDelegate(IntPtr aParam, EventCode aEventType);

    /// <summary>Where a document lies on the window.</summary>
    public struct Box
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>Driving-licence fields of EF_DG1.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct EDLDataGroup1Data
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string issuingState;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)] public string surname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string givenNames;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string dateOfBirth;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)] public string placeOfBirth;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string dateOfIssue;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string dateOfExpiry;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 66)] public string issuingAuthority;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 26)] public string licenceNumber;
    }

    public enum ImageType
    {
        VIS_IMAGE = 0,
        IR_IMAGE = 1,
        UV_IMAGE = 2
    }

    public enum SnapshotFlags
    {
        PUBLIC_SNAPSHOT_FLAGS = 0
    }

    public enum EjectMode
    {
        EJECT_MODE_NONE = 0,
        EJECT_MODE_AFTER_READ = 1
    }

    public enum Signal
    {
        INIT,
        GOOD_READ,
        BAD_READ
    }

    /// <summary>RF command kinds, used by 001 as sequence numbers; kept clear of 1 to 5 (its UHF ones).</summary>
    public enum CommandType
    {
        OP_DECODE_DATA_GROUP_DG1 = 100,
        OP_DECODE_DATA_GROUP_DG2,
        OP_DECODE_DATA_GROUP_EF_DG1,
        OP_DECODE_DATA_GROUP_EF_DG6,
        OP_READ_EF_DG1,
        OP_READ_EF_DG2,
        OP_READ_EF_DG3,
        OP_READ_EF_DG4,
        OP_READ_EF_DG5,
        OP_READ_EF_DG6,
        OP_READ_EF_DG7,
        OP_READ_EF_DG8,
        OP_READ_EF_DG9,
        OP_READ_EF_DG10,
        OP_READ_EF_DG11,
        OP_READ_EF_DG12,
        OP_READ_EF_DG13,
        OP_READ_EF_DG14,
        OP_CHECK_BAC_STATUS,
        OP_CHECK_SAC_STATUS,
        OP_CHECK_PACE_STATUS
    }
}
