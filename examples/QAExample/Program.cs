// QAExample: the caller's part of the QA reader library TORRADOR.Readers.QA, run against the
// native stand-in (stubs/RTQAHighLevelAPI). Initialises the non-blocking reader with callbacks
// that print what arrives, asks for the document type list, QA-reads the document on the
// scanner, sets the QA result, converts the visible image to PNG, prints an error message text
// and terminates. Usage: QAExample.exe [document-types.json] (the document folder is
// $RTQA_DOCUMENT_DIR).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using TORRADOR.Readers.QA;
using TORRADOR.Readers.QA.FullPage;
using QAImageFormat = TORRADOR.Readers.QA.FullPage.ImageFormat;

namespace QAExample
{
    public static class Program
    {
        /// <summary>
        /// OnEvent sets this on READY_FOR_COMMAND. An AutoResetEvent keeps a Set that comes before
        /// the wait and releases exactly one WaitOne, so an event that arrives early is not lost.
        /// </summary>
        static readonly AutoResetEvent ready = new AutoResetEvent(false);
        static readonly AutoResetEvent listEnd = new AutoResetEvent(false);
        static readonly AutoResetEvent resultsEnd = new AutoResetEvent(false);
        /// <summary>
        /// Holds the most recent Bitmap delivered as IMAGE_VIS. It stays null when none arrived,
        /// and Main then skips the PNG conversion.
        /// </summary>
        static Bitmap visible;
        /// <summary>
        /// Set only from MRZ_CHECKDIGITS_VALIDATE data. If that never arrives it stays false, and
        /// false is what Main passes to NBM_SetDocumentQAResult.
        /// </summary>
        static bool checkDigitsValid;

        public static int Main(string[] args)
        {
            // The first argument, when present, is passed as the document-types JSON path,
            // otherwise null. The four methods below are passed as the callbacks, and everything
            // the reader reports reaches Main only through the wait handles and the two static
            // fields.
            ErrorCode rc = NonBlockingReader.Initialise(args.Length > 0 ? args[0] : null, OnData, OnEvent, OnError, OnProgress);
            Console.WriteLine("Initialise: " + rc);
            if (rc != ErrorCode.NO_ERROR_OCCURRED)
            {
                return 1;
            }
            // Each wait is bounded at 5000 ms and its result is ignored, so the next request is
            // sent even if the event never came.
            ready.WaitOne(5000);
            Console.WriteLine("NBM_RequestTravelDocList: " + NonBlockingReader.NBM_RequestTravelDocList());
            listEnd.WaitOne(5000);
            Console.WriteLine("NBM_QADocumentsPlacedOnScanner: " + NonBlockingReader.NBM_QADocumentsPlacedOnScanner(0));
            // This is the only wait whose timeout is reported. After 10 s without
            // DOC_DATA_RESULTS_END it prints the hint but the program carries on.
            if (!resultsEnd.WaitOne(10000))
            {
                Console.WriteLine("no document read: is there a document in $RTQA_DOCUMENT_DIR?");
            }
            Console.WriteLine("NBM_SetDocumentQAResult(" + checkDigitsValid + "): " + NonBlockingReader.NBM_SetDocumentQAResult(checkDigitsValid));
            if (visible != null)
            {
                byte[] bmp, png;
                using (MemoryStream stream = new MemoryStream())
                {
                    // The Bitmap is encoded as BMP in memory because ImageConvertFomat takes
                    // encoded bytes. ToArray copies the bytes out before the stream is disposed.
                    visible.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                    bmp = stream.ToArray();
                }
                // png is written to disk only when the conversion returns NO_ERROR_OCCURRED.
                rc = Reader.ImageConvertFomat(QAImageFormat.PNG, bmp, out png);
                Console.WriteLine("ImageConvertFomat(PNG): " + rc);
                if (rc == ErrorCode.NO_ERROR_OCCURRED)
                {
                    File.WriteAllBytes("visible.png", png);
                    Console.WriteLine("saved visible.png (" + png.Length + " bytes)");
                }
            }
            string text;
            // Asks for the text of a fixed error code; it does not depend on what happened in the
            // run.
            rc = Reader.GetErrorMessage(ErrorCode.ERROR_NO_DOC_ON_WINDOW, out text);
            Console.WriteLine("GetErrorMessage(ERROR_NO_DOC_ON_WINDOW): " + rc + ": " + text);
            Console.WriteLine("Terminate: " + Reader.Terminate());
            return 0;
        }

        static void OnEvent(EventType aEventType)
        {
            Console.WriteLine("event " + aEventType);
            // Each event sets at most one wait handle. All other events are only printed.
            if (aEventType == EventType.READY_FOR_COMMAND) ready.Set();
            if (aEventType == EventType.DOC_TYPES_LIST_END) listEnd.Set();
            if (aEventType == EventType.DOC_DATA_RESULTS_END) resultsEnd.Set();
        }

        static bool OnProgress(float aProgressPercentage)
        {
            Console.WriteLine("progress " + aProgressPercentage + "%");
            // Every progress call returns true.
            return true;
        }

        static void OnError(ErrorCode aErrorCode, string aErrorMessage)
        {
            // The code is printed in hex, e.g. a value of 255 prints "error 0xFF".
            Console.WriteLine("error 0x" + ((int)aErrorCode).ToString("X") + ": " + aErrorMessage);
        }

        static void OnData(DataType aDataType, object aData)
        {
            // ToString of the data, or "(none)" for null, is the default text; the branches below
            // replace it for known types.
            string text = aData == null ? "(none)" : aData.ToString();
            if (aData is TravelDocType)
            {
                TravelDocType type = (TravelDocType)aData;
                text = type.puID + " " + type.puDocName;
            }
            else if (aData is Bitmap)
            {
                Bitmap image = (Bitmap)aData;
                text = image.Width + "x" + image.Height + " " + image.PixelFormat;
                // A later IMAGE_VIS bitmap replaces an earlier one. Bitmaps of other data types
                // are only described.
                if (aDataType == DataType.IMAGE_VIS) visible = image;
            }
            else if (aData is MRZCodelineData)
            {
                MRZCodelineData line = (MRZCodelineData)aData;
                object value = line.puData;
                // puData may be char[] or int[]. For char[], trailing NULs are trimmed, e.g.
                // {'P','<','\0'} gives "P<". For int[], the values before the first 0 are joined
                // with spaces, e.g. {12, 7, 0, 5} gives "12 7".
                if (value is char[]) value = new string((char[])value).TrimEnd('\0');
                if (value is int[]) value = string.Join(" ", ((int[])value).TakeWhile(s => s != 0));
                text = "line " + line.puCodelineNum + ": " + value;
            }
            else if (aData is CodelineTestResult)
            {
                CodelineTestResult result = (CodelineTestResult)aData;
                text = result.puTestID + " line " + result.puCodelineNum + ": " + result.puResult;
            }
            else if (aData is TestResult)
            {
                TestResult result = (TestResult)aData;
                text = result.puTestGroupName + " / " + result.puName + ": " + result.puResult;
            }
            else if (aData is TORRADOR.Readers.QA.Interop.DecodedDG1Data)
            {
                TORRADOR.Readers.QA.Interop.DecodedDG1Data dg1 = (TORRADOR.Readers.QA.Interop.DecodedDG1Data)aData;
                text = dg1.puType + " " + dg1.puIssuingState + " " + dg1.puPassportNumber + " " + dg1.puLastName + ", " + dg1.puFirstName +
                    " " + dg1.puNationality + " " + dg1.puGender + " born " + dg1.puDateOfBirth + " expires " + dg1.puDateOfExpiry +
                    " (" + dg1.puNumCodelines + " codelines)";
            }
            // For this type the data is unboxed as bool and kept for Main. Its printed text is the
            // default ToString from above.
            if (aDataType == DataType.MRZ_CHECKDIGITS_VALIDATE) checkDigitsValid = (bool)aData;
            Console.WriteLine("data " + aDataType + ": " + text);
        }
    }
}
