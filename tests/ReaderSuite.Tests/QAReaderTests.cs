using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TORRADOR.Readers.QA;
using TORRADOR.Readers.QA.FullPage;
using Xunit;
using DG1 = TORRADOR.Readers.QA.Interop.DecodedDG1Data;
using QAImageFormat = TORRADOR.Readers.QA.FullPage.ImageFormat;

namespace ReaderSuite.Tests
{
    /// <summary>
    /// The QA library (NonBlockingReader / Reader) over the native stand-in libRTQAHighLevelAPI.so,
    /// on documents and document-types files made here. The native library is one per process, so
    /// every test of it lives in this class.
    /// </summary>
    public class QAReaderTests
    {
        /// <summary>
        /// The two 44-character lines of a TD3 machine-readable zone. Line2 carries five check
        /// digits: document number, birth date, expiry, personal number and composite.
        /// </summary>
        private const string Line1 = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<";
        private const string Line2 = "L898902C36UTO7408122F1204159ZE184226B<<<<<10";

        /// <summary>Everything the callbacks received, in order: EventType, (DataType, object) or progress float.</summary>
        private sealed class Received
        {
            /// <summary>
            /// Also used as the lock and monitor object. Readers outside the class, such as the
            /// progress check, must tolerate callbacks still appending.
            /// </summary>
            public readonly List<object> Items = new List<object>();

            public ErrorCode Initialise(string aTypesFile)
            {
                // The data callback stores a (DataType, object) tuple, the event callback stores
                // the bare EventType, the error callback keeps only the code, and the progress
                // callback stores the float. The typed queries below separate these items by their
                // runtime type.
                return NonBlockingReader.Initialise(aTypesFile,
                    (t, d) => Add(Tuple.Create(t, d)), e => Add(e), (c, m) => Add(c), p => { Add(p); return true; });
            }

            public ErrorCode ChangeCallbacks()
            {
                // Same recording as Initialise, but it swaps the callbacks of an already
                // initialised library. Events after this call go to this instance instead of the
                // one that initialised.
                return NonBlockingReader.NBM_ChangeCallbacks((t, d) => Add(Tuple.Create(t, d)), e => Add(e), (c, m) => Add(c), p => { Add(p); return true; });
            }

            private void Add(object aItem)
            {
                // PulseAll wakes any WaitFor blocked in Monitor.Wait, so that it recounts straight
                // away instead of waiting out its 50 ms slice.
                lock (Items) { Items.Add(aItem); Monitor.PulseAll(Items); }
            }

            /// <summary>
            /// Returns true once at least aCount of aEvent have been recorded, or false at the
            /// deadline. Counts are cumulative from Initialise, so a second read waits for a count
            /// of 2.
            /// </summary>
            public bool WaitFor(EventType aEvent, int aCount = 1, int aMilliseconds = 5000)
            {
                DateTime end = DateTime.Now.AddMilliseconds(aMilliseconds);
                lock (Items)
                {
                    // Equals on the boxed item only matches an EventType of the same value. An
                    // ErrorCode or tuple with the same number never counts.
                    while (Items.Count(i => i.Equals(aEvent)) < aCount && DateTime.Now < end)
                    {
                        // The 50 ms timeout makes the loop re-check the deadline even when no
                        // callback arrives. A test expecting nothing, such as the 400 ms waits,
                        // relies on this to return false.
                        Monitor.Wait(Items, 50);
                    }
                    return Items.Count(i => i.Equals(aEvent)) >= aCount;
                }
            }

            public object[] Data(DataType aType)
            {
                // Keeps every data item of the requested type, in arrival order. An empty array
                // means the library never sent that type.
                lock (Items) { return Items.OfType<Tuple<DataType, object>>().Where(t => t.Item1 == aType).Select(t => t.Item2).ToArray(); }
            }

            public EventType[] Events()
            {
                lock (Items) { return Items.OfType<EventType>().ToArray(); }
            }
        }

        /// <summary>Runs aTest with RTQA_DOCUMENT_DIR on a new document folder, then terminates the library.</summary>
        private static void WithDocumentFolder(Action<string> aTest)
        {
            // A unique folder per run, so a leftover codeline file from another test cannot look
            // like a document on the scanner.
            string folder = Path.Combine(Path.GetTempPath(), "qareader-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string saved = Environment.GetEnvironmentVariable("RTQA_DOCUMENT_DIR");
            Environment.SetEnvironmentVariable("RTQA_DOCUMENT_DIR", folder);
            try
            {
                aTest(folder);
            }
            finally
            {
                // Terminate runs even when the test fails. Without it the next test's Initialise
                // would return ERROR_ALREADY_INITIALISED.
                Reader.Terminate();
                // Restores the previous value. Null removes the variable again if it was unset.
                Environment.SetEnvironmentVariable("RTQA_DOCUMENT_DIR", saved);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A white 120x80 page with a dark 100x6 bar per codeline at y = 50 and 62, from x = 10.</summary>
        private static byte[] Page()
        {
            // A 120x80 bitmap with bars at rows 50–55 and 62–67, columns 10–109. These give the
            // codeline tops of 50 and 62 and the right edge of 109 checked in the read test.
            using (Bitmap page = new Bitmap(120, 80))
            using (Graphics g = Graphics.FromImage(page))
            using (MemoryStream stream = new MemoryStream())
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 10, 50, 100, 6);
                g.FillRectangle(Brushes.Black, 10, 62, 100, 6);
                page.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The codeline file alone stands for a document on the window. The visible and IR bitmaps
        /// are optional, so a read without them sends no image data. Rewriting the file with
        /// different text counts as a moved document.
        /// </summary>
        private static void PlaceDocument(string aFolder, string aLine2, bool aImages)
        {
            if (aImages)
            {
                File.WriteAllBytes(Path.Combine(aFolder, "vis.bmp"), Page());
                File.WriteAllBytes(Path.Combine(aFolder, "ir.bmp"), Page());
            }
            File.WriteAllText(Path.Combine(aFolder, "codeline.txt"), Line1 + "\n" + aLine2 + "\n");
        }

        [Fact]
        public void InitialiseLoadsTheTypesFileAndListsItsTypes()
        {
            WithDocumentFolder(folder =>
            {
                string types = Path.Combine(folder, "types.json");
                // Two types. The second has no format and a name containing escaped quotes, which
                // must come back as Card "B".
                File.WriteAllText(types, "[ {\"id\": 7, \"name\": \"My passport\", \"format\": \"TD3\"},\n  {\"id\": 9, \"name\": \"Card \\\"B\\\"\"} ]");
                Received received = new Received();
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, received.Initialise(types));
                Assert.True(received.WaitFor(EventType.READY_FOR_COMMAND));
                // A second Initialise is refused while the first is still live.
                Assert.Equal(ErrorCode.ERROR_ALREADY_INITIALISED, received.Initialise(types));
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, NonBlockingReader.NBM_RequestTravelDocList());
                Assert.True(received.WaitFor(EventType.DOC_TYPES_LIST_END));

                // Initialisation reports its stages in this exact order before READY_FOR_COMMAND,
                // followed by the list bracketed by start and end events.
                Assert.Equal(new[] { EventType.INITIALISE_LOAD_DOCS_CONFIG, EventType.INITIALISE_LOAD_READER_CONFIG, EventType.INITIALISE_SETUP_READER,
                    EventType.INITIALISE_COMPLETE, EventType.READY_FOR_COMMAND, EventType.DOC_TYPES_LIST_START, EventType.DOC_TYPES_LIST_END }, received.Events());
                // The count of 2 matches the two entries in the types file.
                Assert.Equal(new object[] { 2 }, received.Data(DataType.TRAVEL_DOC_TYPE_COUNT));
                Assert.Equal(new[] { "7 My passport", "9 Card \"B\"" },
                    received.Data(DataType.TRAVEL_DOC_TYPE).Cast<TravelDocType>().Select(t => t.puID + " " + t.puDocName));

                // Callbacks changed at run time: the next list goes to the new ones only.
                Received changed = new Received();
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, changed.ChangeCallbacks());
                NonBlockingReader.NBM_RequestTravelDocList();
                Assert.True(changed.WaitFor(EventType.DOC_TYPES_LIST_END));
                // The old collector still holds exactly the one list end from before the change,
                // which proves the second list bypassed it.
                Assert.Single(received.Events(), EventType.DOC_TYPES_LIST_END);
            });
        }

        [Fact]
        public void QAReadOfThePlacedDocumentSendsItsImagesCodelinesAndResults()
        {
            WithDocumentFolder(folder =>
            {
                PlaceDocument(folder, Line2, true);
                Received received = new Received();
                // A null types file still initialises. The document is then recognised as the
                // built-in type 1, Passport (TD3).
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, received.Initialise(null));
                // Placing a document causes one read without any ForceRead. Events before
                // DOC_ON_WINDOW come from initialisation and are skipped below.
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, NonBlockingReader.NBM_QADocumentsPlacedOnScanner(0));
                Assert.True(received.WaitFor(EventType.DOC_DATA_RESULTS_END));

                Assert.Equal(new[] { EventType.DOC_ON_WINDOW, EventType.DOC_READ_START, EventType.DOC_READ_END, EventType.DOC_DATA_RESULTS_START,
                    EventType.DOC_DATA_RESULTS_END }, received.Events().SkipWhile(e => e != EventType.DOC_ON_WINDOW).ToArray());
                float[] progress = received.Items.OfType<float>().ToArray();
                // More than two progress values, each strictly greater than the last, ending at
                // exactly 100.
                Assert.True(progress.Length > 2 && progress.Last() == 100 && progress.Zip(progress.Skip(1), (a, b) => a < b).All(x => x));
                TravelDocType type = (TravelDocType)received.Data(DataType.TRAVEL_DOC_TYPE).Single();
                Assert.Equal("1 Passport (TD3)", type.puID + " " + type.puDocName);
                Bitmap vis = (Bitmap)received.Data(DataType.IMAGE_VIS).Single();
                Assert.Equal(new Size(120, 80), vis.Size);
                // The point (20,52) lies inside the first bar, so its red is 0, and (20,20) is
                // white. This shows the image arrived unchanged.
                Assert.Equal(0, vis.GetPixel(20, 52).R);
                Assert.Equal(255, vis.GetPixel(20, 20).R);
                Assert.Single(received.Data(DataType.IMAGE_IR));
                Assert.Equal(new object[] { 2 }, received.Data(DataType.MRZ_CODELINE_COUNT));
                MRZCodelineData[] ocr = received.Data(DataType.MRZ_CODELINE_OCR_RESULTS).Cast<MRZCodelineData>().ToArray();
                // Codeline text arrives as a NUL-padded char array, so the padding is trimmed
                // before comparing with the written line.
                Assert.Equal(Line2, new string((char[])ocr[1].puData).TrimEnd('\0'));
                // Both TD3 lines are 44 characters. Tops 50 and 62 and right edge 109 (10 + 100 −
                // 1) come from the bars drawn by Page.
                Assert.Equal(new object[] { 44, 44 }, received.Data(DataType.MRZ_CODELINE_CHAR_COUNT).Select(d => ((MRZCodelineData)d).puData));
                Assert.Equal(new object[] { 50f, 62f }, received.Data(DataType.MRZ_CODELINE_TOP).Select(d => ((MRZCodelineData)d).puData));
                Assert.Equal(new object[] { 109f, 109f }, received.Data(DataType.MRZ_CODELINE_RIGHT).Select(d => ((MRZCodelineData)d).puData));
                Assert.Equal(new object[] { true }, received.Data(DataType.MRZ_CHECKDIGITS_VALIDATE));
                Assert.Equal(new object[] { 5 }, received.Data(DataType.CODELINE_TEST_RESULT_COUNT));
                // All five check-digit tests pass and are reported against codeline 2, where TD3
                // holds its check digits.
                Assert.All(received.Data(DataType.CODELINE_TEST_RESULT).Cast<CodelineTestResult>(),
                    r => Assert.Equal(TestID.MRZ_VALID_CHECK_DIGITS + " " + Result.PASS + " 2", r.puTestID + " " + r.puResult + " " + r.puCodelineNum));
                Assert.Equal(new[] { "Images/Visible image present PASS", "Images/IR image present PASS", "Images/UV image present FAIL" },
                    received.Data(DataType.TEST_RESULT).Cast<TestResult>().Select(r => r.puTestGroupName + "/" + r.puName + " " + r.puResult));
                DG1 dg1 = (DG1)received.Data(DataType.RFID_DECODED_DG1_CODELINE).Single();
                // DG1 is decoded from the same codelines. Names are split at the double filler,
                // and dates keep the MRZ YYMMDD form.
                Assert.Equal("P UTO ERIKSSON|ANNA MARIA L898902C3 F 740812 120415 UTO 2",
                    string.Join(" ", dg1.puType, dg1.puIssuingState, dg1.puLastName + "|" + dg1.puFirstName, dg1.puPassportNumber,
                        dg1.puGender, dg1.puDateOfBirth, dg1.puDateOfExpiry, dg1.puNationality, dg1.puNumCodelines));
            });
        }

        [Fact]
        public void WrongCheckDigitFailsItsTestAndTheValidateFlag()
        {
            WithDocumentFolder(folder =>
            {
                // Replaces the character at index 9, the document-number check digit, with 7.
                PlaceDocument(folder, Line2.Remove(9, 1).Insert(9, "7"), false);
                Received received = new Received();
                received.Initialise(null);
                // ForceRead reads the document without the placement call.
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, NonBlockingReader.NBM_ForceRead());
                Assert.True(received.WaitFor(EventType.DOC_DATA_RESULTS_END));

                Assert.Equal(new object[] { false }, received.Data(DataType.MRZ_CHECKDIGITS_VALIDATE));
                // The document-number test and the composite test both fail, since the composite
                // covers the document number. The birth, expiry and personal-number digits still
                // pass.
                Assert.Equal(new[] { Result.FAIL, Result.PASS, Result.PASS, Result.PASS, Result.FAIL },
                    received.Data(DataType.CODELINE_TEST_RESULT).Cast<CodelineTestResult>().Select(r => r.puResult).ToArray());
                // With no image files placed there are no images, and the codeline-position data
                // is absent as well.
                Assert.Empty(received.Data(DataType.IMAGE_VIS));
                Assert.Empty(received.Data(DataType.MRZ_CODELINE_TOP));
            });
        }

        [Fact]
        public void FailedQAResultHoldsTheDocumentUntilMovedAndIgnoreStopsReads()
        {
            WithDocumentFolder(folder =>
            {
                // Both logs are written inside the document folder, so they are deleted with it.
                string log = Path.Combine(folder, "log.txt"), audit = Path.Combine(folder, "audit.txt");
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, Reader.EnableLogging(true, 5, 0, log));
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, Reader.EnableAuditLogging(true, audit));
                PlaceDocument(folder, Line2, false);
                Received received = new Received();
                received.Initialise(null);
                // 42 is outside the accepted argument range and is refused before anything is
                // read.
                Assert.Equal(ErrorCode.ERROR_PARAMETER_INVALID, NonBlockingReader.NBM_QADocumentsPlacedOnScanner(42));
                NonBlockingReader.NBM_QADocumentsPlacedOnScanner(1);
                Assert.True(received.WaitFor(EventType.DOC_DATA_RESULTS_END, 1));
                // A failed QA result holds the document. The next placement call gives no new read
                // within 400 ms, because the same document is still on the window.
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, NonBlockingReader.NBM_SetDocumentQAResult(false));
                NonBlockingReader.NBM_QADocumentsPlacedOnScanner(1);
                Assert.False(received.WaitFor(EventType.DOC_DATA_RESULTS_END, 2, 400));

                // Rewriting the file with a 45-character line makes it a different document, so
                // the held state clears and a second read happens.
                PlaceDocument(folder, Line2 + "<", false); // moved: the line is now too long for TD3
                Assert.True(received.WaitFor(EventType.DOC_DATA_RESULTS_END, 2));
                // After Ignore, a placed document is not read, even though the codeline file is
                // rewritten.
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, NonBlockingReader.NBM_IgnoreDocumentsPlacedOnScanner());
                // Logging is turned off here, so the third read adds nothing to the audit file.
                // Only three audit lines are expected below.
                Reader.EnableLogging(false, 5, 0, null);
                Reader.EnableAuditLogging(false, null);
                PlaceDocument(folder, Line2, false);
                Assert.False(received.WaitFor(EventType.DOC_DATA_RESULTS_END, 3, 400));
                // A new placement call lifts the Ignore and the waiting document is read.
                NonBlockingReader.NBM_QADocumentsPlacedOnScanner(0);
                Assert.True(received.WaitFor(EventType.DOC_DATA_RESULTS_END, 3));

                // The 45-character line matches no type. The error code is recorded by the error
                // callback alongside the events.
                Assert.Contains((ErrorCode)QAErrorCode.ERROR_DOC_TYPE_NOT_FOUND, received.Items.OfType<ErrorCode>()); // the moved one
                // Removing the codeline file takes the document off the window, after which a QA
                // result has nothing to apply to.
                File.Delete(Path.Combine(folder, "codeline.txt"));
                Assert.True(received.WaitFor(EventType.DOC_OFF_WINDOW));
                Assert.Equal((ErrorCode)QAErrorCode.ERROR_QA_RESULT_SET_AT_INCORRECT_TIME, NonBlockingReader.NBM_SetDocumentQAResult(true));
                string[] auditLines = File.ReadAllLines(audit);
                // The three audit lines are: the first read recognised as Passport (TD3), the fail
                // result, and the moved read with no type.
                Assert.Equal(3, auditLines.Length);
                Assert.Contains("type Passport (TD3)", auditLines[0]);
                Assert.EndsWith("QA result: fail", auditLines[1]);
                Assert.Contains("type none", auditLines[2]);
                Assert.Contains(File.ReadAllLines(log), l => l.Contains("QADocumentsPlacedOnScanner: 23"));
            });
        }

        [Fact]
        public void BadTypesFileFailsInitialiseAndCallsBeforeInitialiseAreRefused()
        {
            WithDocumentFolder(folder =>
            {
                // The path is not written yet, so the first Initialise finds no file.
                string types = Path.Combine(folder, "types.json");
                Received received = new Received();
                Assert.Equal(ErrorCode.ERROR_FILE_DOES_NOT_EXIST, received.Initialise(types));
                File.WriteAllText(types, "[{\"id\": 1}]");
                // An entry with only an id is rejected. The first test shows that an entry without
                // a format is accepted when it has a name.
                Assert.Equal(ErrorCode.ERROR_INVALID_CONFIG_FILE_FORMAT, received.Initialise(types));
                Assert.False(received.WaitFor(EventType.READY_FOR_COMMAND, 1, 200));
                // A failed Initialise sends no callbacks at all.
                Assert.Empty(received.Items);

                Assert.Equal(ErrorCode.ERROR_NOT_INITIALISED, NonBlockingReader.NBM_RequestTravelDocList());
                Assert.Equal(ErrorCode.ERROR_NOT_INITIALISED, NonBlockingReader.NBM_QADocumentsPlacedOnScanner(0));
                Assert.Equal(ErrorCode.ERROR_NOT_INITIALISED, NonBlockingReader.NBM_SetDocumentQAResult(true));
                Assert.Equal(ErrorCode.ERROR_NOT_INITIALISED, NonBlockingReader.NBM_IgnoreDocumentsPlacedOnScanner());
                Assert.Equal(ErrorCode.ERROR_NOT_INITIALISED, NonBlockingReader.NBM_ForceRead());
                // Terminate is also refused before initialisation. WithDocumentFolder's own
                // Terminate later succeeds only because of the Initialise below.
                Assert.Equal(ErrorCode.ERROR_NOT_INITIALISED, Reader.Terminate());
                received.Initialise(null);
                // Initialised, but with no codeline file written there is no document to
                // force-read.
                Assert.Equal(ErrorCode.ERROR_NO_DOC_ON_WINDOW, NonBlockingReader.NBM_ForceRead());
            });
        }

        [Fact]
        public void GetErrorMessageGrowsItsBufferToTheText()
        {
            string text;
            // Needs no initialisation. An unknown code returns its own error code and a null text
            // instead of an empty one.
            Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, Reader.GetErrorMessage(ErrorCode.ERROR_NO_DOC_ON_WINDOW, out text));
            Assert.Equal("There is no document on the scanner.", text);
            Assert.Equal((ErrorCode)QAErrorCode.ERROR_UNKNOWN_ERROR_CODE, Reader.GetErrorMessage((ErrorCode)9999, out text));
            Assert.Null(text);
        }

        [Fact]
        public void ImageConvertFomatConvertsABmpToEachFormat()
        {
            byte[] bmp = Page(), output;
            // Each format is produced from the BMP and must decode back to a 120x80 image.
            foreach (QAImageFormat format in new[] { QAImageFormat.GDIPLUSBITMAP, QAImageFormat.JPEG, QAImageFormat.PNG, QAImageFormat.BMP })
            {
                Bitmap image;
                Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, Reader.ImageConvertFomat(format, bmp, out image));
                Assert.Equal(new Size(120, 80), image.Size);
                // Loose thresholds instead of exact 0 and 255, because JPEG is lossy and shifts
                // pixel values slightly.
                Assert.True(image.GetPixel(20, 52).R < 40 && image.GetPixel(20, 20).R > 215, format.ToString());
            }
            Reader.ImageConvertFomat(QAImageFormat.PNG, bmp, out output);
            // Code page 28591 maps each byte to the char of the same value, so the PNG signature's
            // first four bytes compare as text.
            Assert.Equal("\x89PNG", Encoding.GetEncoding(28591).GetString(output, 0, 4));
            Reader.ImageConvertFomat(QAImageFormat.JPEG, bmp, out output);
            // 0xFF 0xD8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, output.Take(2));

            byte[] garbage = Encoding.ASCII.GetBytes("not an image");
            Assert.Equal(ErrorCode.ERROR_UNKNOWN_DATA_FORMAT, Reader.ImageConvertFomat(QAImageFormat.PNG, garbage, out output));
            Bitmap none;
            // IF_NO_IMAGE succeeds with a null bitmap without looking at the input bytes.
            Assert.Equal(ErrorCode.NO_ERROR_OCCURRED, Reader.ImageConvertFomat(QAImageFormat.IF_NO_IMAGE, garbage, out none));
            Assert.Null(none);

            // Image data of a pixel format the marshaller does not copy (32-bit ARGB) gives no
            // bitmap rather than a blank one.
            using (Bitmap argb = new Bitmap(4, 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            using (MemoryStream png = new MemoryStream())
            {
                argb.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                // PtrToBitmap is non-public, so it is found by name and signature through
                // reflection. A change to that name or parameter list fails here.
                MethodInfo toBitmap = typeof(Reader).Assembly.GetType("TORRADOR.Readers.QA.Interop.Marshaller")
                    .GetMethod("PtrToBitmap", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(byte[]), typeof(int) }, null);
                Assert.Null(toBitmap.Invoke(null, new object[] { png.ToArray(), (int)png.Length }));
            }
        }
    }
}
