using System;
using System.Runtime.InteropServices;

using TORRADOR.Readers.QA.Interop;
using TORRADOR.Readers.QA.FullPage;

namespace TORRADOR.Readers.QA
{
    /// <summary>
    /// The NonBlockingReader class contains the implementation of the
    /// initialisation function and the functions which are used in interactive
    /// QA mode, as well as the high level API functions.
    /// </summary>
    /// <seealso cref="Reader"/>
    public class NonBlockingReader : Reader
    {
        /// <summary>
        /// This method must be called at the beginning of the life of the
        /// application to perform initialisation functions for the QA module.
        /// </summary>
        /// <param name="aDocTypesFilePath">
        /// The full path to the document_types json file. If NULL, a built in
        /// document definition list will be used (recommended).
        /// </param>
        /// <param name="aDataCallback">
        /// The data callback function used to return data to the caller.
        /// </param>
        /// <param name="aEventCallback">
        /// The event callback function used to return events to the caller.
        /// </param>
        /// <param name="aErrorCallback">
        /// The error callback function used to return error codes to the caller
        /// at any time during runtime.
        /// </param>
        /// <param name="aProgressCallback">
        /// The progress callback function used to return the percentage of
        /// completion for the QA read.
        /// </param>
        /// <returns>
        ///   ::NO_ERROR_OCCURRED
        ///   ::INVALID_DOCTYPES_FILE_FILENAME
        ///   ::DOCUMENT_TYPE_FILE_NOT_SPECIFIED
        ///   ::COMMUNICATION_ERROR
        ///   ::DEVICE_IN_USE
        ///
        ///   Calls ::Terminate if there is an error.
        /// </returns>
        /// <seealso cref="DataDelegate"/>
        /// <seealso cref="EventDelegate"/>
        /// <seealso cref="ErrorDelegate"/>
        /// <seealso cref="ProgressDelegate"/>
        /// <remarks>
        /// \nonblocking
        /// </remarks>
        public static ErrorCode Initialise(string aDocTypesFilePath,
            TORRADOR.Readers.QA.FullPage.DataDelegate aDataCallback,
            TORRADOR.Readers.QA.FullPage.EventDelegate aEventCallback,
            ErrorDelegate aErrorCallback,
            TORRADOR.Readers.QA.FullPage.ProgressDelegate aProgressCallback)
        {
            // The real callbacks are stored before the native library is started, because the
            // native side may call back during initialisation and the wrappers forward only to
            // whatever is stored here.
            realDataCallback = aDataCallback;
            realEventCallback = aEventCallback;
            realErrorCallback = aErrorCallback;
            realProgressCallback = aProgressCallback;

            // A null delegate is passed to the native library for each callback the caller left
            // null, so the native side can skip that callback entirely instead of calling a
            // wrapper that would do nothing.
            MulticastDelegate dataDel = null;
            if (realDataCallback != null)
            {
                // The static wrapper field is passed rather than a new delegate, because the
                // static field keeps the delegate reachable for as long as the native library may
                // call it.
                dataDel = internalDataCallback;
            }

            MulticastDelegate eventDel = null;
            if (realEventCallback != null)
            {
                eventDel = internalEventCallback;
            }

            MulticastDelegate errorDel = null;
            if (realErrorCallback != null)
            {
                errorDel = internalErrorCallback;
            }

            MulticastDelegate progressDel = null;
            if (realProgressCallback != null)
            {
                progressDel = internalProgressCallback;
            }

            // The path is pinned so its address stays fixed for the duration of the native call. A
            // null path reaches the native library as whatever address the marshaller produces for
            // null, which the documentation above treats as a request for the built-in list.
            GCHandle gchAnsiString = Marshaller.CreatePinnedAnsiString(
                aDocTypesFilePath);
            // The last argument is the custom data pointer that comes back as aParam in every
            // wrapper callback. It is always zero here, and the wrappers ignore it.
            ErrorCode result = HighLevelAPI.NBM_Initialise(
                Marshaller.GetAddressOfPinnedObject(gchAnsiString),
                dataDel, eventDel, errorDel, progressDel, IntPtr.Zero);
            // The handle is freed as soon as the call returns, so the native library must not keep
            // the path pointer after initialisation. This release is not inside a finally block,
            // so an exception from the native call would leave the string pinned.
            Marshaller.FreeGCHandles(gchAnsiString);

            return result;
        }

        // reader QA functions


        /// <summary>
        /// This function allows the user to set what kind of travel document
        /// they *want* the NBM Reader to expect to be placed on the bed
        /// scanner. Note: this is optional.
        /// </summary>
        /// <param name="aDocType">
        /// Possible values:
        /// ::QA_PASSPORT
        /// ::QA_NO_PASSPORT
        /// ::QA_VISA
        /// </param>
        /// <returns>
        /// ::NO_ERROR_OCCURRED
        /// ::INVALID_INPUT_PARAM
        /// ::INVALID_ATTRIBUTE
        /// ::NBM_READER_ALREADY_READ
        /// </returns>
        /// <remarks>
        /// \nonblocking
        /// </remarks>
        public static ErrorCode NBM_QADocumentsPlacedOnScanner(int aDocType)
        {
            // The document type is passed through as a plain int; range checking happens in the
            // native library, which reports INVALID_INPUT_PARAM.
            return HighLevelAPI.NBM_QADocumentsPlacedOnScanner(aDocType);
        }

        /// <summary>
        /// This function allows the user to indicate that one or more QA
        /// stabilisation criteria has failed. This will cause the QA engine to
        /// delay further attempts to read the document until the document has
        /// been moved or removed.
        /// </summary>
        /// <param name="aPass">
        /// true if QA is successful. false if failed.
        /// </param>
        /// <returns>
        ///  ::NO_ERROR_OCCURRED
        ///  ::INVALID_INPUT_PARAM
        ///  ::COMMUNICATION_ERROR
        /// </returns>
        /// <remarks>
        /// \nonblocking
        /// </remarks>
        public static ErrorCode NBM_SetDocumentQAResult(bool aPass)
        {
            return HighLevelAPI.NBM_SetDocumentQAResult(aPass);
        }

        /// <summary>
        /// This function requests a list of the document types that the NBM
        /// Reader can support based on the current configuration file.
        /// </summary>
        /// <returns>
        ///   ::NO_ERROR_OCCURRED
        /// </returns>
        /// <remarks>
        /// \nonblocking
        /// </remarks>
        public static ErrorCode NBM_RequestTravelDocList()
        {
            return HighLevelAPI.NBM_RequestTravelDocList();
        }

        /// <summary>
        /// This function allows changing of the callbacks during runtime
        /// execution.
        /// </summary>
        /// <param name="aDataCallback">
        /// The data callback function used to return data to the user.
        /// </param>
        /// <param name="aEventCallback">
        /// The event callback function used to return events to the user.
        /// </param>
        /// <param name="aErrorCallback">
        /// The error callback function used to return error codes to the user
        /// at any time during runtime.
        /// </param>
        /// <param name="aProgressCallback">
        /// The progress callback function used to return the percentage of
        /// completion for the QA read.
        /// </param>
        /// <returns>
        /// ::NO_ERROR_OCCURRED
        /// </returns>
        /// <seealso cref="DataDelegate"/>
        /// <seealso cref="EventDelegate"/>
        /// <seealso cref="ErrorDelegate"/>
        /// <seealso cref="ProgressDelegate"/>
        /// <remarks>
        /// \nonblocking
        /// </remarks>
        public static ErrorCode NBM_ChangeCallbacks(
            TORRADOR.Readers.QA.FullPage.DataDelegate aDataCallback,
            TORRADOR.Readers.QA.FullPage.EventDelegate aEventCallback,
            ErrorDelegate aErrorCallback,
            TORRADOR.Readers.QA.FullPage.ProgressDelegate aProgressCallback)
        {
            // The stored callbacks are replaced before the native registration changes. A wrapper
            // already running on a native thread may therefore forward to the new callback, or
            // find null and drop the notification.
            realDataCallback = aDataCallback;
            realEventCallback = aEventCallback;
            realErrorCallback = aErrorCallback;
            realProgressCallback = aProgressCallback;

            MulticastDelegate dataDel = null;
            if (realDataCallback != null)
            {
                dataDel = internalDataCallback;
            }

            MulticastDelegate eventDel = null;
            if (realEventCallback != null)
            {
                eventDel = internalEventCallback;
            }

            MulticastDelegate errorDel = null;
            if (realErrorCallback != null)
            {
                errorDel = internalErrorCallback;
            }

            MulticastDelegate progressDel = null;
            if (realProgressCallback != null)
            {
                progressDel = internalProgressCallback;
            }

            // The same static wrapper delegates are registered again, so native callbacks always
            // go through the same managed objects; only the real callbacks behind them change.
            return HighLevelAPI.NBM_ChangeCallbacks(dataDel, eventDel, errorDel,
                progressDel, IntPtr.Zero);
        }

        /// <summary>
        /// This function allows the user to stop the QA Stabilisation process
        /// running in the reader.
        /// </summary>
        /// <returns>
        /// ::NO_ERROR_OCCURRED
        /// ::COMMUNICATION_ERROR
        /// </returns>
        /// <remarks>
        /// \nonblocking
        /// </remarks>
        public static ErrorCode NBM_IgnoreDocumentsPlacedOnScanner()
        {
            return HighLevelAPI.NBM_IgnoreDocumentsPlacedOnScanner();
        }

        /// <summary>
        /// This function asks the reader to read the document immediately.
        /// </summary>
        /// <returns>
        /// ::NO_ERROR_OCCURRED
        /// ::COMMUNICATION_ERROR
        /// </returns>
        /// <remarks>
        /// \nonblocking
        /// </remarks>
        public static ErrorCode NBM_ForceRead()
        {
            // This only asks the reader to read; the results arrive later through the data, event
            // and progress callbacks registered at initialisation.
            return HighLevelAPI.NBM_ForceRead();
        }
    }
}
