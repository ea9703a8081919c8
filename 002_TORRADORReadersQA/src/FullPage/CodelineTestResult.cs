using System;

namespace TORRADOR.Readers.QA.FullPage
{
  /// <summary>
  /// Codeline result information for the FullPage Biometrics API
  /// </summary>
  public struct CodelineTestResult
  {
    /// <summary>
    /// Codeline test ID
    /// </summary>
    public TestID puTestID;
    /// <summary>
    /// Codeline test result
    /// </summary>
    public Result puResult;
    /// <summary>
    /// Codeline number affected
    /// </summary>
    public Int32 puCodelineNum;
  };

  #region Public Enums

  /// <summary>
  /// Data callback delegate for all types of data that can be returned. This delegate is used with the FullPage BioMetrics API
  /// </summary>
  /// <param name="aDataType">Type of data to use</param>
  /// <param name="aData">generic data object - needs casting into specific type from aDataType</param>
  public delegate void DataDelegate(DataType aDataType, object aData);

  #endregion

}
