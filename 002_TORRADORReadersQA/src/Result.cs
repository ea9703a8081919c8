using System;
using TORRADOR.Readers.QA;

namespace TORRADOR.Readers.QA
{
  /// <summary>
  /// Data structure used to convey dates in the API
  /// </summary>
  public struct Date
  {
    /// <summary>
    /// Gets and sets the day (value is in the range 1 to 31)
    /// </summary>
    public int Day;

    /// <summary>
    /// Gets and sets the month (value is in the range 1 to 12)
    /// </summary>
    public int Month;

    /// <summary>
    /// Gets and sets the year
    /// </summary>
    public int Year;
  };

  #region Public Enums

  /// <summary>
  /// Error Code enumeration.
  /// Refer to error code tables in the API Guide for more details.
  /// </summary>
  public enum ErrorCode
  {
    /// <summary>
    /// No error has occurred.
    /// </summary>
    NO_ERROR_OCCURRED = 0,

    /// <summary>
    /// An unknown error has occurred.
    /// </summary>
    UNKNOWN_ERROR_OCCURRED = 1,

    /// <summary>
    /// A feature has been used that is not enabled.
    /// </summary>
    ERROR_FEATURE_NOT_ENABLED = 2,

    /// <summary>
    /// A feature has been used that is not supported by the current device.
    /// </summary>
    ERROR_FEATURE_NOT_SUPPORTED = 3,

    /// <summary>
    /// A function has been called without calling
    /// initialise first (for <see cref="M:TORRADOR.Readers.QA.HighLevelAPI.QAHighLevelAPI">QAHighLevelAPI</see> class)
    /// or <see cref="M:TORRADOR.Readers.QA.FullPage.BiometricScanner.BiometricScanner">BiometricScanner</see> class.
    /// </summary>
    ERROR_NOT_INITIALISED = 4,

    /// <summary>
    /// Initialise has been called twice in succession 
    /// without a call to terminate  (for <see cref="M:TORRADOR.Readers.QA.HighLevelAPI.QAHighLevelAPI">QAHighLevelAPI</see> class)
    /// or <see cref="M:TORRADOR.Readers.QA.FullPage.BiometricScanner.BiometricScanner">BiometricScanner</see> class).
    /// </summary>
    ERROR_ALREADY_INITIALISED = 5,

    /// <summary>
    /// The <see cref="M:TORRADOR.Readers.QA.FullPage.BiometricScanner.Initialise(TORRADOR.Readers.QA.DocumentTypeList)">Initialise</see> function failed for a reason not specified by other error codes
    /// </summary>
    ERROR_INITIALISATION_FAILED = 6,

    /// <summary>
    /// A feature has been accessed that is prevented 
    /// from operating by software settings.
    /// </summary>
    ERROR_DEVICE_SUSPENDED = 7,

    /// <summary>
    /// The device is already in use by another process. For RF scanners, this error is returned by the 
    /// <see cref="M:TORRADOR.Readers.RFDocumentReader.Initialise(System.Int32,System.Boolean)">RFDocumentReader.Initialise</see>,
    /// <see cref="M:TORRADOR.Readers.DualInterfaceReader.Initialise(System.Int32,System.Boolean)">DualInterfaceReader.Initialise</see> and
    /// <see cref="M:TORRADOR.Readers.RFID.RFIDReader.Initialise(System.Int32,System.Boolean)">RFIDReader.Initialise</see>
    /// functions when there is another process using the device. Once a device is initialised successfully, it is locked for
    /// exclusive use by the current process until <see cref="M:TORRADOR.Readers.RFDocumentReader.Terminate">RFDocumentReader.Terminate</see>,
    /// <see cref="M:TORRADOR.Readers.DualInterfaceReader.Terminate">DualInterfaceReader.Terminate</see> 
    /// or <see cref="M:TORRADOR.Readers.RFID.RFIDReader.Terminate">RFIDReader.Terminate</see> is called.
    /// If the device is required to be shared between processes, it is recommended that 
    /// <see cref="M:TORRADOR.Readers.RFID.RFIDReader.RFUnsetAutoConnect(System.Int32)">RFIDReader.RFUnsetAutoConnect</see> is called before initialisation followed by
    /// <see cref="M:TORRADOR.Readers.RFID.RFIDReader.ConnectDevice(TORRADOR.Readers.RFID.RFIDInterface,System.String)">RFIDReader.ConnectDevice</see>.
    /// </summary>
    ERROR_DEVICE_ALREADY_IN_USE = 8,

    /// <summary>
    /// <para>
    /// This error is returned by the <see cref="M:TORRADOR.Readers.DualInterfaceReader.Initialise(System.Int32,System.Boolean)">DualInterfaceReader.Initialise</see> function when the MMMR 
    /// is not connected to the host PC.
    /// </para><para>
    /// Or RTID is not connected (to the host PC) for the <see cref="M:TORRADOR.Readers.RFID.RFIDReader.Initialise(System.Int32,System.Boolean)">RFIDReader.Initialise</see> function
    /// </para>
    /// </summary>
    ERROR_READER_NOT_CONNECTED = 9,

    /// <summary>
    /// <see cref="M:TORRADOR.Readers.QA.HighLevelAPI.QAHighLevelAPI.ConvertImageFormat(TORRADOR.Readers.QA.HighLevelAPI.ImageFormat,System.Byte[],System.Byte[]@)">ConvertImageFormat</see> cannot decode the input data (for <see cref="M:TORRADOR.Readers.QA.HighLevelAPI.QAHighLevelAPI">QAHighLevelAPI</see> class)
    /// </summary>
    ERROR_UNKNOWN_DATA_FORMAT = 10,

    /// <summary>
    /// <see cref="M:TORRADOR.Readers.QA.FullPage.BiometricScanner.BiometricScanner.Initialise(TORRADOR.Readers.QA.DocumentTypeList)">
    /// Initialise</see> has failed to open the 
    /// supplied travel doc types file.
    /// </summary>
    ERROR_FILE_DOES_NOT_EXIST = 11,

    /// <summary>
    /// A file cannot be read.
    /// </summary>
    ERROR_READING_FILE = 12,

    /// <summary>
    /// <see cref="M:TORRADOR.Readers.QA.FullPage.BiometricScanner.BiometricScanner.CreateXMLOutputFile(TORRADOR.Readers.QA.FullPage.XMLDataGroupMask)">CreateXMLOutputFile</see> cannot write to the file supplied.
    /// </summary>
    ERROR_WRITING_FILE = 13,

    /// <summary>
    /// A version query has failed, this may indicate a deeper COM problem.
    /// </summary>
    ERROR_CANNOT_OBTAIN_VERSION = 14,

    /// <summary>
    /// A request for module information has failed, this may indicate some deeper COM problem.
    /// </summary>
    ERROR_CANNOT_OBTAIN_MODULE_INFO = 15,

    /// <summary>
    /// <para>
    /// Could not read serial configuration data from the registry. This error is 
    /// returned when calling <see cref="M:TORRADOR.Readers.QA.FullPage.BiometricScanner.BiometricScanner.Initialise(TORRADOR.Readers.QA.DocumentTypeList)">Initialise</see> in BiometricScanner class.
    /// </para><para>
    /// The initialisation code is not able to automatically work 
    /// out what COM port is being used to communicate with the scanner.
    /// A problem in the registry settings is preventing the
    /// Initialise function determining the appropriate COM port.
    /// </para>
    /// </summary>
    /// <remarks>
    /// If a COM port has been manually configured via the COM Port manager, 
    /// initialisation should still be able to automatically work out the
    /// correct COM port details, unless the registry settings are corrupt.
    /// If using the BiometricScanner class the registry can be restored via a call to 
    /// <see cref="M:TORRADOR.Readers.QA.FullPage.BiometricScanner.BiometricScanner.RestoreSerialPortRegistryValues">RestoreSerialPortRegistryValues</see>.
    /// </remarks>
    ERROR_CANNOT_LOCATE_SERIAL = 16,

    /// <summary>
    /// A GPIO load or initialisation failed.
    /// </summary>
    ERROR_LOADING_DLL = 17,

    /// <summary>
    /// Not used.
    /// </summary>
    ERROR_NO_ROOT_INI_FILE = 18,

    /// <summary>
    /// Not used.
    /// </summary>
    ERROR_INVALID_CUSTOM_SETTINGS_PATH = 19,

    /// <summary>
    /// Not used.
    /// </summary>
    ERROR_INVALID_CONFIG_FILE_FORMAT = 20,

    /// <summary>
    /// Something has gone wrong with the operating system.
    /// </summary>
    ERROR_OS_ERROR = 21,

    /// <summary>
    /// Memory allocation of buffer failed during the method.
    /// </summary>
    ERROR_ALLOCATING_MEMORY = 22,

    /// <summary>
    /// A parameter passed to a function is incorrect.
    /// </summary>
    ERROR_PARAMETER_INVALID = 23,

    /// <summary>
    /// An index out of bounds error has occurred.
    /// </summary>
    ERROR_INDEX_OUT_OF_BOUNDS = 24,

    /// <summary>
    /// A buffer supplied with parameters that are too small to fit the data into.
    /// </summary>
    ERROR_STRING_BUFFER_TOO_SMALL = 25,

    /// <summary>
    /// A buffer supplied with parameters that is too small to fit the data into.
    /// </summary>
    ERROR_DATA_BUFFER_TOO_SMALL = 26,

    /// <summary>
    /// An image buffer supplied with parameters that is too small to fit the data into.
    /// </summary>
    ERROR_IMAGE_TOO_SMALL = 27,

    /// <summary>
    /// Parameter supplied with image that is of the wrong format.
    /// </summary>
    ERROR_IMAGE_WRONG_FORMAT = 28,

    /// <summary>
    /// LockBits has failed in image access. This error code is depreciated.
    /// </summary>
    ERROR_IMAGE_LOCKBITS_FAILED = 29,

    /// <summary>
    /// A function has timed out waiting for operation to be completed from the device.
    /// </summary>
    ERROR_TIMED_OUT = 30,

    /// <summary>
    /// A resource deadlock has occurred.
    /// </summary>
    ERROR_CURRENTLY_IN_USE = 31,

    /// <summary>
    /// In a function waiting for information the operation has been cancelled..
    /// </summary>
    ERROR_OPERATION_CANCELLED = 32,

    /// <summary>
    /// Listen has been called twice without calling stop inbetween.
    /// </summary>
    ERROR_ALREADY_STARTED = 33,

    /// <summary>
    /// Stop has been called without an enabling call to listen occurring.
    /// </summary>
    ERROR_NOT_STARTED = 34,

    /// <summary>
    /// The camera can not be found.
    /// </summary>
    ERROR_CAMERA_NOT_FOUND = 35,

    /// <summary>
    /// The camera may be already opened by another application or the handle is not correct.
    /// </summary>
    ERROR_OPENING_CAMERA = 36,

    ERROR_CAMERA_DRIVER_ERROR = 37,

    /// <summary>
    /// The number of camera settings is not matching the calibration array.
    /// </summary>
    ERROR_CAMERA_AND_SETTINGS_MISMATCH = 38,

    /// <summary>
    /// Size mismatch between buffer and data count.
    /// </summary>
    ERROR_WRONG_SIZE_SETTINGS_BUFFER = 39,

    /// <summary>
    /// USB version 1 is not supported.
    /// </summary>
    ERROR_USB1_NOT_SUPPORTED = 40,

    /// <summary>
    /// For MRTD scanners, this error is reported when clearing the mode forced,
    /// revert to default or when forcing a mode.
    /// 
    /// For the MMMR scanner or CMC this error is reported when attempting to 
    /// clear the quick test thresholds or sending quick test parameters.
    /// 
    /// For RF scanners, this error is reported when attempting to set antenna
    /// tune parameters or clear antenna tune parameters.
    /// </summary>
    ERROR_INCORRECT_DRIVERS = 41,

    /// <summary>
    /// Error in the GPIO functionality of the MMMR or CMC.
    /// </summary>
    ERROR_GPIO = 42,

    /// <summary>
    /// Returned by FEIGE set Rf Interface Method when attempting to set a band with not recognised frequencies that are not supported by the device.
    /// </summary>
    ERROR_RF_DEVICE_NOT_FOUND = 43,

    /// <summary>
    /// When activators are enabled, this error is reported if activators are detected but unrecognised.
    /// </summary>
    ERROR_UNRECOGNISED_DEVICE = 44,

    /// <summary>
    /// For <see cref="M:TORRADOR.Readers.QA.RFID.RFIDReader.EnableDevice(System.Boolean,System.UInt32,TORRADOR.Readers.QA.RFID.RFUSBInterfaceId)">RFIDReader.EnableDevice</see>, the supplied device handle for the
    /// REGVALUE_RFID_USB_VOLUME,
    /// REGVALUE_RFID_USB_MOUSE, 
    /// 
    /// or the index for the 
    /// 
    /// REGVALUE_RFID_USB_HID_DEVICE
    /// REGVALUE_RFID_USB_ASYNC_MODE 
    /// 
    /// Is not present.
    /// </summary>
    ERROR_DEVICE_NOT_PRESENT = 45,

    /// <summary>
    /// <see cref="M:TORRADOR.Readers.QA.RFID.RFIDReader.EnableDevice(System.Boolean,System.UInt32,TORRADOR.Readers.QA.RFID.RFUSBInterfaceId)">RFIDReader.EnableDevice</see> failed to disable the requested device.
    /// </summary>
    ERROR_CANNOT_DISABLE_DEVICE = 46,

    /// <summary>
    /// <see cref="M:TORRADOR.Readers.QA.RFID.RFIDReader.EnableDevice(System.Boolean,System.UInt32,TORRADOR.Readers.QA.RFID.RFUSBInterfaceId)">RFIDReader.EnableDevice</see> failed to enable the requested device.
    /// </summary>
    ERROR_CANNOT_ENABLE_DEVICE = 47,

    /// <summary>
    /// Returned by <see cref="M:TORRADOR.Readers.QA.RFID.RFIDReader.DownloadJ警DFU(TORRADOR.Readers.QA.RFID.RFDeviceType,System.UInt32,System.String)">DownloadJ警DFU</see> when no addressable volume can be identified to send
    /// the code to.
    /// </summary>
    ERROR_VOLUME_MISSING = 48,

    /// <summary>
    /// <see cref="M:TORRADOR.Readers.QA.RFID.RFIDReader.DownloadJ警DFU(TORRADOR.Readers.QA.RFID.RFDeviceType,System.UInt32,System.String)">DownloadJ警DFU</see> cannot identify any drives on the system.
    /// </summary>
    ERROR_NO_AVAILABLE_DRIVES = 49,

    /// <summary>
    /// For <see cref="T:TORRADOR.Readers.QA.RFID.RFIDReader">RFIDReader</see>, <see cref="M:TORRADOR.Readers.QA.RFID.RFIDReader.GetRFDeviceInfo">GetRFDeviceInfo</see> has failed to complete.
    /// </summary>
    ERROR_CANNOT_GET_DEVICE_DETAILS = 50,

    /// <summary>
    /// Unknown USB report sent from the MMMR device (for <see cref="T:TORRADOR.Readers.QA.RFID.RFIDReader">RFIDReader</see> class).
    /// </summary>
    ERROR_UNKNOWN_USB_REPORT = 51,

    /// <summary>
    /// Get USB Values has failed (for <see cref="T:TORRADOR.Readers.QA.RFID.RFIDReader">RFIDReader</see> class).
    /// </summary>
    ERROR_GETTING_USB_VALUE = 52,

    /// <summary>
    /// The basic access control to the travel document is dead.
    /// </summary>
    ERROR_RF_BIOCHIP_DEAD = 53,

    /// <summary>
    /// Decode of the VIZ has failed.
    /// </summary>
    ERROR_RF_INVALID_DATAGROUP = 54,

    /// <summary>
    /// Failure selecting the application or a file within an application.
    /// </summary>
    ERROR_RF_SELECT_APP_FAILED = 55,

    /// <summary>
    /// Failed to read data group.
    /// 
    /// Although this error can occur with PACE access control or
    /// BAC access control this error condition typically occurs
    /// for ICAO mandatory DG's that are optional in certain jurisdictions.
    /// 
    /// For this reason the Data Group Detection method
    /// should be used to determine whether a specific data group
    /// is present as in ICAO TR - Machine Readable Travel Documents -
    /// LDS: PKI for Machine Readable Travel Documents Offering ICC Read-Only Access 
    /// Version - 1.1 Date - 11/07/07 Published by ICAO.
    /// 
    /// - Operational decision rules for some data groups
    /// - Some deviations from the standards
    /// </summary>
    ERROR_RF_DG_NOT_PRESENT = 56,

    /// <summary>
    /// Failed to read a portion of the data.
    /// </summary>
    ERROR_RF_GET_DATA_ITEM_FAILED = 57,

    /// <summary>
    /// The data cannot be read from the file.
    /// </summary>
    ERROR_RF_VALIDATE_DATA_ITEM_FAILED = 58,

    /// <summary>
    /// The data cannot be decoded as the data is not in the recognised format or
    /// an undefined tag has been found during the decode process.
    /// </summary>
    ERROR_RF_DECODE_DATA_ITEM_FAILED = 59,

    /// <summary>
    /// Key distribution, decoding or mutual authentication has failed to
    /// successfully initiate the secure messaging.
    /// </summary>
    ERROR_RF_BAC_FAILURE = 60,

    /// <summary>
    /// Active authentication has failed.
    /// </summary>
    ERROR_RF_ACTIVE_AUTHENTICATION_FAILURE = 61,

    /// <summary>
    /// The decode of the file has failed.
    /// </summary>
    ERROR_RF_SIGNED_ATTRS_FAILED = 62,

    /// <summary>
    /// The verification of the file has failed.
    /// </summary>
    ERROR_RF_SIGNATURE_FAILED = 63,

    /// <summary>
    /// The reader has failed and is no longer responding to commands.
    /// </summary>
    ERROR_RF_READER_DEAD = 64,

    /// <summary>
    /// The travel document may have been withdrawn from the field.
    /// </summary>
    ERROR_RF_APDU_NO_TAG_IN_FIELD = 65,

    /// <summary>
    /// The transport layer from the RF scanner in the travel document 
    /// has failed to respond to the command.
    /// </summary>
    ERROR_RF_APDU_NO_RESPONSE = 66,

    /// <summary>
    /// CRC mismatch.
    /// </summary>
    ERROR_RF_APDU_CRC_FAILURE = 67,

    /// <summary>
    /// This may indicate that the interface to the chip may be at a 
    /// different voltage than the readers output voltage.
    /// </summary>
    ERROR_RF_APDU_GENERAL_FAILURE = 68,

    /// <summary>
    /// The error information is stored in an error frame.
    /// </summary>
    ERROR_RF_APDU_ERR_RESPONSE = 69,

    ERROR_RF_APDU_UNKNOWN_COMMAND = 70,

    ERROR_RF_APDU_OP_MODE_FAILURE = 71,

    ERROR_RF_APDU_PARAM_OUT_OF_RANGE = 72,

    ERROR_RF_APDU_ACCESS_DENIED = 73,

    ERROR_RF_APDU_UNKNOWN_ERROR = 74,

    ERROR_RF_DECODE_EF_COM_FAILURE = 75,

    ERROR_RF_DECODE_EF_SOD_FAILURE = 76,

    ERROR_RF_DECODE_EF_CHIP_SECURITY_FAILURE = 77,

    ERROR_RF_DECODE_EF_CARD_SECURITY_FAILURE = 78,

    ERROR_RF_DECODE_EF_CARD_ACCESS_FAILURE = 79,

    ERROR_RF_CHIP_AUTHENTICATION_FAILED = 80,

    ERROR_RF_CERTS_LOAD_FAILED = 81,

    ERROR_RF_TERMINAL_AUTHENICATION_FAILED = 82,

    ERROR_RF_UNAUTHORISED_SENSITIVE_DG = 83,

    /// <summary>
    /// This may indicate that the scanner is correctly configured to inform the
    /// api when a chip is presented on the reader but this information may not
    /// be correct/corrupted.
    /// </summary>
    ERROR_RF_NO_CHIP_SELECTED = 84,

    /// <summary>
    /// An operation has been aborted.
    /// 
    /// When attempting access to the scanner after this error has been reported 
    /// the scanner may need to be re-initialised depending on the type of error 
    /// generated.
    /// </summary>
    ERROR_RF_ABORTED = 85,

    /// <summary>
    /// The Licensing Type passed into the method is not a valid value.
    /// Dongle licensing is deprecated.
    /// </summary>
    ERROR_RF_READER_INDEX_UNKNOWN = 86,

    /// <summary>
    /// Generally a problem with COM port configuration and 
    /// opening the COM port on the API.
    /// </summary>
    ERROR_OPENING_COM_PORT = 87,

    /// <summary>
    /// Error setting IO timeouts properties on the port handle.
    /// </summary>
    ERROR_SETTING_COM_PORT_TIMEOUTS = 88,

    /// <summary>
    /// Error setting several COM port parameters (such as Port Connection Speed).
    /// </summary>
    ERROR_SETTING_COM_PORT = 89,

    /// <summary>
    /// Error closing connection to the COM port.
    /// This should not happen.
    /// </summary>
    ERROR_CLOSING_COM_PORT = 90,

    /// <summary>
    /// Error occurred reading from COM port.
    /// </summary>
    ERROR_READING_COM_PORT = 91,

    /// <summary>
    /// Error occurred writing to COM port.
    /// </summary>
    ERROR_WRITING_COM_PORT = 92,

    /// <summary>
    /// Error opening a USB connection.
    /// </summary>
    ERROR_CONNECTING_DEVICE = 93,

    /// <summary>
    /// Error disconnecting from the USB device.
    /// </summary>
    ERROR_DISCONNECTING_DEVICE = 94,

    /// <summary>
    /// The RR scanner used is not connected either via USB or to a COM port and cannot
    /// be accessed.
    /// </summary>
    ERROR_SWIPE_READER_NOT_CONNECTED = 95,

    /// <summary>
    /// Received response does not relate to any of the Magpro COM protocols.
    /// </summary>
    ERROR_SW_UNKNOWN_PROTOCOL = 96,

    /// <summary>
    /// Invalid device setting used, is data on comm port, in QA mode?
    /// 
    /// Raised when checking for serial data times out.
    /// </summary>
    ERROR_SW_NO_SERIAL_DATA = 97,

    ERROR_SW_COMMAND_PARAMETER_INVALID = 98,

    ERROR_SW_UNKNOWN_PROTOCOL_COMMAND = 99,

    ERROR_SW_BAD_CHARACTER = 100,

    ERROR_SW_CANNOT_PROCESS_COMMANDS = 101,

    ERROR_SW_INVALID_PROTOCOL_COMMAND = 102,

    ERROR_SW_PROTOCOL_COMMAND_FAILED = 103,

    ERROR_SW_COMMAND_NOT_ACKNOWLEDGED = 104,

    ERROR_SW_RTE_SOH_MISSING = 105,

    ERROR_SW_RTE_INCORRECT_MESSAGE_LENGTH = 106,

    ERROR_SW_RTE_STX_MISSING = 107,

    ERROR_SW_RTE_ETX_MISSING = 108,

    ERROR_SW_RTE_NO_MESSAGE_CONTENT = 109,

    ERROR_SW_RTE_BAD_MESSAGE_CHECKSUM = 110,

    ERROR_SW_RTE_BAD_TRACK_CHECKSUM = 111,

    ERROR_SW_RTE_BAD_BLOCK_CHECKSUM = 112,

    ERROR_SW_RTE_QA_STX_MISSING = 113,

    ERROR_SW_RTE_QA_ETX_MISSING = 114,

    ERROR_SW_RTE_QA_NO_MESSAGE_CONTENT = 115,

    ERROR_SW_RTE_QA_INCORRECT_LINE_COUNT = 116,

    ERROR_SW_RTE_QA_INCORRECT_PARAM_COUNT = 117,

    ERROR_SW_MUSE_STX_MISSING = 118,

    ERROR_SW_MUSE_ETX_MISSING = 119,

    ERROR_SW_MUSE_NO_MESSAGE_CONTENT = 120,

    ERROR_SW_MUSE_UNKNOWN_DEVICE_TYPE = 121,

    ERROR_SW_MUSE_BAD_CRC16 = 122,

    ERROR_SW_CUTE_SOD_MISSING = 123,

    ERROR_SW_CUTE_STX_MISSING = 124,

    ERROR_SW_CUTE_ETX_MISSING = 125,

    ERROR_SW_CUTE_EOD_MISSING = 126,

    ERROR_SW_CUTE_NO_MESSAGE_CONTENT = 127,

    ERROR_SW_CUTE_UNKNOWN_DEVICE_TYPE = 128,

    ERROR_SW_MAGMSR_TRACK_ERROR = 129,

    ERROR_SW_TECS_GS_MISSING = 130,

    ERROR_SW_TECS_EOT_MISSING = 131,

    ERROR_SW_TECS_NO_MESSAGE_CONTENT = 132,

    ERROR_SW_TECS_UNKNOWN_DEVICE_TYPE = 133,

    /// <summary>
    /// Error occurred reading RFID TAG ID from UHF tag. This error is
    /// only be returned if a UHF tag is attempted to read and no UHF
    /// tag is present.
    /// </summary>
    ERROR_UHF_READ_TAGID = 134,

    /// <summary>
    /// Error occurred reading RFID TAG EPC from UHF tag. This error is
    /// only be returned if a UHF tag is attempted to read and no UHF
    /// tag is present.
    /// </summary>
    ERROR_UHF_READ_EPC = 135,

    /// <summary>
    /// Error occurred reading RFID TAG Memory Bank from UHF tag. This error is
    /// only be returned if a UHF tag is attempted to read and no UHF
    /// tag is present.
    /// </summary>
    ERROR_UHF_READ_MEMORY_BANK = 136,

    /// <summary>
    /// Failed to decode the data byte stream. The structure of the
    /// data byte data is reported as unexpected or unknown. 
    /// 
    /// Some reasons for an unknown structure include:
    /// The buffer does not contain the fixed decoded start sequence
    /// The ICAO identifier is incorrect
    /// The Country Code is incorrect
    /// The type of doc id is incorrect
    /// </summary>
    ERROR_DECODE_ERROR = 137,

    /// <summary>
    /// An attempt to change the application’s state has been made when 
    /// this api does not allow such a change, for example changing
    /// the mode of a blocking method when it is not the normal
    /// transition.
    /// </summary>
    ERROR_INVALID_STATE_CHANGE = 138,

    /// <summary>
    /// A function called is only supported by the blocking scanner.
    /// </summary>
    ERROR_BLOCKING_ONLY = 139,

    /// <summary>
    /// Currently in the middle of a state change.
    /// </summary>
    ERROR_MID_STATECHANGE = 140,

    ERROR_NO_DOC_ON_WINDOW = 141,

    ERROR_MMMR_SETTNGS_NOT_FOUND = 142,

    ERROR_MEMORY_PARSING_ERROR = 143,

    ERROR_UNINITIALISED_EEPROM = 144,

    ERROR_PLUGIN_ERROR = 145,

    /// <summary>
    /// This is a count of the codes above it, not an error itself; codes added later must keep
    /// their numbers below it.
    /// </summary>
    NUM_ERROR_CODES = 146,

    /// <summary>
    /// Sits above NUM_ERROR_CODES, so it falls outside the range that count covers.
    /// </summary>
    ERROR_MISMATCH_IN_AN_ENUM = 147,

    /// <summary>
    /// Range 65536 to 131071, that is 0x10000 to 0x1FFFF, is set aside for custom codes so they
    /// never clash with the fixed numbers above.
    /// </summary>
    CUSTOM_ERROR_CODE_MIN = 65536,

    CUSTOM_ERROR_CODE_MAX = 131071
  }

  /// <summary>
  /// This delegate is used for the QA HighLevelAPI.
  /// It is used for notification of any errors that occur whilst the QA HighLevelAPI class is active. 
  /// Functions that return errors are highlighted as such in the documentation.
  /// </summary>
  /// <param name="aErrorCode">error code of type <see cref="T:TORRADOR.Readers.QA.ErrorCode">ErrorCode</see></param>
  /// <param name="aErrorMessage">error message associated with <c><i>aErrorCode</i></c></param>
  /// <remarks>
  /// <para>
  /// This delegate is used when on an error callback is installed. The pointer to the Delegate is 
  /// specified on the initialise function call.
  /// </para>
  /// </remarks>
  public delegate void ErrorDelegate(ErrorCode aErrorCode, string aErrorMessage);

  #endregion
}
