namespace TORRADOR.Readers.QA.Interop
{
  /** @cond Internal */

  // This is an internal class used for interfacing with the c API.
  internal sealed class Constants
  {
    /// <summary>
    /// Element counts used when copying codeline arrays from native memory; they must equal the
    /// sizes the native library uses.
    /// </summary>
    public const int MAX_CODELINE_LENGTH = 200;
    public const int MAX_CODELINE_FIELD_LENGTH = 40;
    public const int MAX_DATA_FIELD_LENGTH = 1024;
    public const int AAMVA_FILE_TYPE_LENGTH = 6;
    public const int AAMVA_IIN_LENGTH = 7;
    public const int AAMVA_MAX_BUFFER_LENGTH = 3000;
    public const int AAMVA_DATA_ID_LENGTH = 4;
    public const int AAMVA_SEX_FIELD_LENGTH = 8;
    public const int MAX_CHECKDIGITDATA_COUNT = 5;
    public const int MAX_OPTIONAL_DATA_LENGTH = 16;
  }
  
  /** @endcond */
  
}
