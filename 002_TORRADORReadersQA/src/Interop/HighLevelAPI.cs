/*
 * Declares the entry points of the native QA high-level library that the managed wrappers call
 * through P/Invoke, all exported with the cdecl convention and each returning an ErrorCode for the
 * wrapper to check. Results come back through ref parameters rather than return values. The BM_
 * group is driven by the caller, who pulls each item afterwards with BM_GetData or
 * BM_GetListDataByIndex. The NBM_ group instead hands data, events, errors and progress to the
 * delegates registered by NBM_Initialise or NBM_ChangeCallbacks. File-name parameters are raw
 * IntPtr, so the caller passes the address of a pinned, NUL-terminated byte buffer such as
 * Marshaller.CreatePinnedAnsiString and GetAddressOfPinnedObject produce.
 */
namespace TORRADOR.Readers.QA.Interop
{
  using System;
  using TORRADOR.Readers.QA.FullPage;
  using TORRADOR.Readers.QA;
  using System.Runtime.InteropServices;
  using System.Text;

  /** @cond Internal */

  // This is an internal class used for interfacing with the c API.
  internal class HighLevelAPI
  {
    /// <summary>
    /// DllImport resolves the export lazily, so a misspelt EntryPoint or missing DLL only fails,
    /// with an exception, on the first call to that method; Cdecl must match how the library was
    /// built or the stack is corrupted.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_Terminate",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode Terminate();

    /// <summary>
    /// MarshalAs I1 sends the flag as a single byte; without it the runtime would pass a 4-byte
    /// Win32 BOOL. aFilename must stay pinned for the duration of the call.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_EnableAuditLogging",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode EnableAuditLogging(
                                                    [MarshalAs(UnmanagedType.I1)] 
                                                                  bool aEnabled, 
                                                                  IntPtr aFilename );

    /// <summary>
    /// aLogLevel and aLogMask go across as plain ints with no managed enum constraining their
    /// range.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_EnableLogging",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode EnableLogging(
                                                    [MarshalAs(UnmanagedType.I1)] 
                                                               bool aEnabled, 
                                                               int aLogLevel, 
                                                               int aLogMask, 
                                                               IntPtr aFilename );

    /// <summary>
    /// The runtime allocates a native buffer sized by the StringBuilder's Capacity and copies the
    /// text back up to the first NUL; aStrLen is passed by reference so the native side can both
    /// read and update it.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_GetErrorMessage",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode GetErrorMessage(ErrorCode aErrorCode, 
                                                     [MarshalAs(UnmanagedType.LPStr)] 
                                                                  StringBuilder aErrorString, 
                                                                  ref int aStrLen );

    /// <summary>
    /// The caller owns both buffers: it supplies the output buffer and its size in aOutBufferLen,
    /// which the native side may overwrite, so the buffer must be pinned and large enough before
    /// the call.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_ImageConvertFormat",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode ImageConvertFormat(int aDestinationFormat, 
                                                               IntPtr aInBuffer, 
                                                               int    aInBufferLen, 
                                                               IntPtr aOutBuffer, 
                                                               ref int aOutBufferLen );


    #region FullPage("BioMetrics") Interop
    /// <summary>
    /// aDocTypesFilePath is a pinned ANSI path, and both flags are one-byte booleans.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_BM_Initialise",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode BM_Initialise(IntPtr aDocTypesFilePath, 
                                                          [MarshalAs(UnmanagedType.I1)] 
                                                                    bool aProcessMessages, 
                                                          [MarshalAs(UnmanagedType.I1)] 
                                                                    bool aFilterInputMessages );

    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_BM_RequestTravelDocList",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode BM_RequestTravelDocList();

    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_BM_WaitForDocumentOnScanner",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode BM_WaitForDocumentOnScanner(int aTimeout);

    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_BM_QADocumentOnScanner",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode BM_QADocumentOnScanner(int aDocumentType);

    /// <summary>
    /// Native code writes a pointer and a length into the ref parameters; this pair is what the
    /// Marshaller PtrTo... readers take, and none of them frees the pointer.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_BM_GetData",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode BM_GetData(DataType aDataType, 
                                                       ref IntPtr aDataPtr, 
                                                       ref int aDataLen );

    /// <summary>
    /// Same out-pointer and length contract as BM_GetData, with aIndex selecting one entry of a
    /// list-valued data type.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_BM_GetListDataByIndex",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode BM_GetListDataByIndex(DataType aDataType, 
                                                                  int aIndex, 
                                                                  ref IntPtr aDataPtr, 
                                                                  ref int aDataLen);
    #endregion


    #region Non-blocking functionality
    /// <summary>
    /// Each delegate is turned into a native function pointer, and that pointer is only valid while
    /// the managed delegate object stays reachable. Because the library keeps the pointers after
    /// this call returns, the caller has to hold references to the delegates for as long as
    /// callbacks can arrive. Typing the parameters as MulticastDelegate lets any delegate type
    /// compile here, so a mismatch with the native callback signature is not caught at build time.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_NBM_Initialise",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode NBM_Initialise(IntPtr aDocTypesFilePath, 
                                                           MulticastDelegate aDataCallback, 
                                                           MulticastDelegate aEventCallback,
                                                           MulticastDelegate aErrorCallback,
                                                           MulticastDelegate aProgressCallback,
                                                           IntPtr aCallbackParam);

    /// <summary>
    /// The document type goes across as a raw int, not as a managed enum.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_NBM_QADocumentsPlacedOnScanner",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode NBM_QADocumentsPlacedOnScanner(int aDocType);

    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_NBM_IgnoreDocumentsPlacedOnScanner",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode NBM_IgnoreDocumentsPlacedOnScanner();

    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_NBM_SetDocumentQAResult",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode NBM_SetDocumentQAResult(bool aPass);

    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_NBM_RequestTravelDocList",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode NBM_RequestTravelDocList();


    /// <summary>
    /// The keep-alive rule from NBM_Initialise applies to the replacement delegates as well.
    /// </summary>
    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_NBM_ChangeCallbacks",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode NBM_ChangeCallbacks(MulticastDelegate aDataCallback, 
                                                                MulticastDelegate aEventCallback,
                                                                MulticastDelegate aErrorCallback,
                                                                MulticastDelegate aProgressCallback,
                                                                IntPtr aCallbackParam);

    [DllImport("RTQAHighLevelAPI.dll",EntryPoint="RTQAHL_NBM_ForceRead",CharSet=CharSet.Ansi,
       CallingConvention=CallingConvention.Cdecl)]
    internal static extern ErrorCode NBM_ForceRead();

    #endregion
    
  }
  
  /** @endcond */
  
}
