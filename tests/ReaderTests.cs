/*
 * Tests the FullPage.Reader functions one group at a time, each through documents written as .mrz
 * text files into a per-test window folder. Every test gets a freshly initialised reader from the
 * constructor and a shut-down reader and deleted folder from Dispose. The callbacks passed at
 * initialisation record data items, events, errors and certificate requests into lists that the
 * tests then check. CheckDigit, WithOverall, Card and Passport build machine readable zones whose
 * check digits are computed, so a test can break one field on purpose and know exactly which entry
 * should fail. Tests in the assembly run one at a time because the reader is shared across the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using TORRADOR.Readers;
using TORRADOR.Readers.FullPage;
using Xunit;
using static TORRADOR.Readers.Modules.RF;

// The reader is one device for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    using Reader = TORRADOR.Readers.FullPage.Reader;

    /// <summary>
    /// The reader jobs L1-L8 through FullPage.Reader, on documents placed on the stand-in
    /// reader's window (a temporary folder named by TORRADOR_WINDOW).
    /// </summary>
    public class ReaderTests : IDisposable
    {
        const ErrorCode Ok = ErrorCode.NO_ERROR_OCCURRED;

        /// <summary>
        /// A folder unique to each test instance, created in the constructor and deleted with
        /// everything in it by Dispose.
        /// </summary>
        readonly string window = Path.Combine(Path.GetTempPath(), "window-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled from the reader's data callback, which may run on the reading thread, so every
        /// access locks the list.
        /// </summary>
        readonly List<object> items = new List<object>();
        readonly List<EventCode> events = new List<EventCode>();
        readonly List<string> errors = new List<string>();
        readonly List<CertType> certificates = new List<CertType>();

        /// <summary>
        /// Sets TORRADOR_WINDOW before Initialise so that the reader watches this test's folder.
        /// The certificate callback records the type it is asked for, reports a length of 0 and
        /// returns false.
        /// </summary>
        public ReaderTests()
        {
            Directory.CreateDirectory(window);
            Environment.SetEnvironmentVariable("TORRADOR_WINDOW", window);
            Reader.Initialise(
                (aDataType, aData) => { lock (items) items.Add(aData); },
                aEventType => events.Add(aEventType),
                (aErrorCode, aErrorMessage) => errors.Add(aErrorMessage),
                (CertType aCertType, IntPtr aBuffer, ref int aLength) => { certificates.Add(aCertType); aLength = 0; return false; },
                true, false);
        }

        /// <summary>
        /// Shutdown also runs after L1 has already shut the reader down itself. The folder is
        /// deleted with the files the test placed in it.
        /// </summary>
        public void Dispose()
        {
            Reader.Shutdown();
            Directory.Delete(window, true);
        }

        /// <summary>The ICAO 9303 check digit of a field (weights 7, 3, 1).</summary>
        static string CheckDigit(string aField)
        {
            int sum = 0;
            for (int i = 0; i < aField.Length; ++i)
            {
                char c = aField[i];
                // Filler counts as 0, digits as their own value and letters from A = 10 onwards.
                // Only uppercase letters give correct values.
                int value = c == '<' ? 0 : char.IsDigit(c) ? c - '0' : c - 'A' + 10;
                // For 870305: 8·7+7·3+0·1+3·7+0·3+5·1 = 103, so the digit is 3.
                sum += value * new[] { 7, 3, 1 }[i % 3];
            }
            return (sum % 10).ToString();
        }

        /// <summary>Line 2 of a TD2 or TD3 zone with its overall check digit added.</summary>
        static string WithOverall(string aLine2)
        {
            // The overall digit covers the document number and its check (0-9), the birth date and
            // its check (13-19), and everything from the expiry on (21-). That leaves out
            // nationality and sex. aLine2 must be the line without its final character: 35
            // characters for TD2, 43 for TD3.
            return aLine2 + CheckDigit(aLine2.Substring(0, 10) + aLine2.Substring(13, 7) + aLine2.Substring(21));
        }

        /// <summary>A TD2 identity card; OptionalData1 holds the CNP's first digit and last six.</summary>
        static string[] Card(string aBirth = "870305")
        {
            return new[]
            {
                "IDROUPOPESCU<<ION<ANDREI".PadRight(36, '<'),
                WithOverall("RX1234567" + CheckDigit("RX1234567") + "ROU" + aBirth + CheckDigit(aBirth) + "M310305" + CheckDigit("310305") + "1123456"),
            };
        }

        /// <summary>A TD3 passport.</summary>
        static string[] Passport()
        {
            return new[]
            {
                "P<UTOERIKSSON<<ANNA<MARIA".PadRight(44, '<'),
                WithOverall("L898902C3" + CheckDigit("L898902C3") + "UTO740812" + CheckDigit("740812") + "F350415" + CheckDigit("350415") + "ZE184226B<<<<<" + CheckDigit("ZE184226B<<<<<")),
            };
        }

        /// <summary>Places a document on the window that TORRADOR_WINDOW names.</summary>
        internal static void Place(string aName, params string[] aLines)
        {
            // The trailing newline ends the last line as in a text file. The file name is what the
            // reader's error messages report, as L1 checks.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TORRADOR_WINDOW"), aName + ".mrz"), string.Join("\n", aLines) + "\n");
        }

        /// <summary>
        /// A snapshot taken under the lock, so the result can be counted and indexed while the
        /// reading thread keeps adding.
        /// </summary>
        List<CodelineData> Codelines()
        {
            lock (items) return items.OfType<CodelineData>().ToList();
        }

        /// <summary>
        /// A suspended reader does not read by itself, so after this only explicit ReadDocument or
        /// ForceRead calls produce data.
        /// </summary>
        static void Suspend()
        {
            Assert.Equal(Ok, Reader.SetState(ReaderState.READER_SUSPENDED, false));
        }

        /// <summary>
        /// Polls up to 200 times, 50 ms apart, about 10 seconds, then asserts once more so that a
        /// timeout fails the test.
        /// </summary>
        internal static void WaitFor(Func<bool> aCondition)
        {
            for (int i = 0; i < 200 && !aCondition(); ++i)
                Thread.Sleep(50);
            Assert.True(aCondition());
        }

        [Fact]
        public void L1_LifecycleAndReading()
        {
            Assert.True(Reader.IsInitialised());
            // Initialise raises exactly one event, SETTINGS_INITIALISED.
            Assert.Equal(EventCode.SETTINGS_INITIALISED, Assert.Single(events));
            Assert.Equal(ReaderState.READER_ENABLED, Reader.GetState());
            Assert.False(Reader.IsDocumentOnWindow());
            // With no document on the window, waiting 100 ms does not succeed.
            Assert.NotEqual(Ok, Reader.WaitForDocumentOnWindow(100));

            // The reading thread reads a document once when it appears.
            Place("card", Card());
            Assert.Equal(Ok, Reader.WaitForDocumentOnWindow(1000));
            WaitFor(() => Codelines().Count == 1);
            CodelineData card = Codelines()[0];
            Assert.Equal("ID", card.DocType);
            Assert.Equal("POPESCU", card.Surname);
            Assert.Equal("ION ANDREI", card.Forenames);
            Assert.Equal("RX1234567", card.DocNumber);
            Assert.Equal("ROU", card.Nationality);
            Assert.Equal("1123456", card.OptionalData1);
            Assert.Equal(CheckDigitResult.CDR_Valid, card.CodelineValidationResult);

            Suspend();
            Assert.Equal(ReaderState.READER_SUSPENDED, Reader.GetState());
            Assert.Equal(Ok, Reader.ReadDocument());
            Assert.Equal(Ok, Reader.ForceRead());
            // One automatic read plus ReadDocument and ForceRead while suspended: three items, so
            // both calls read even in the suspended state.
            Assert.Equal(3, Codelines().Count);

            // Only the unreadable file is on the window now, so the read below fails on that file
            // and on no other.
            File.Delete(Path.Combine(window, "card.mrz"));
            Place("bad", "not a machine readable zone");
            Assert.Equal(ErrorCode.UNKNOWN_ERROR_OCCURRED, Reader.ReadDocument());
            Assert.Contains("bad.mrz", Assert.Single(errors));

            Assert.Equal(Ok, Reader.Reset());
            // Starts at -1 so the assert proves that GetDataCount wrote 0 after Reset.
            int count = -1;
            Reader.GetDataCount(DataType.CD_CODELINE_DATA, ref count);
            Assert.Equal(0, count);
            Assert.Equal(Ok, Reader.Shutdown());
            Assert.False(Reader.IsInitialised());
        }

        [Fact]
        public void L2_ReaderData()
        {
            Suspend();
            Place("passport", Passport());
            Assert.Equal(Ok, Reader.ReadDocument());

            int count = 0;
            Assert.Equal(Ok, Reader.GetDataCount(DataType.CD_CODELINE_DATA, ref count));
            Assert.Equal(1, count);
            object codeline = null, data = null;
            Assert.Equal(Ok, Reader.GetData(DataType.CD_CODELINE, ref codeline));
            // CD_CODELINE is the raw zone, its lines joined with a newline and no trailing
            // newline.
            Assert.Equal(string.Join("\n", Passport()), codeline);
            Assert.Equal(Ok, Reader.GetData(DataType.CD_CODELINE_DATA, ref data));
            CodelineData passport = (CodelineData)data;
            Assert.Equal(2, passport.LineCount);
            Assert.Equal("P", passport.DocType);
            Assert.Equal("UTO", passport.IssuingState);
            Assert.Equal("ERIKSSON", passport.Surname);
            Assert.Equal("ANNA", passport.Forename);
            Assert.Equal("MARIA", passport.SecondName);
            Assert.Equal("L898902C3", passport.DocNumber);
            // Dates keep their two-digit year, so 740812 becomes day 12, month 8, year 74.
            Assert.Equal(new[] { 12, 8, 74 }, new[] { passport.DateOfBirth.Day, passport.DateOfBirth.Month, passport.DateOfBirth.Year });
            Assert.Equal(new[] { 15, 4, 35 }, new[] { passport.ExpiryDate.Day, passport.ExpiryDate.Month, passport.ExpiryDate.Year });
            Assert.Equal("F", passport.Sex);
            Assert.Equal((byte)'F', passport.ShortSex);
            Assert.Equal("ZE184226B", passport.OptionalData1);
            // A TD3 zone has five check digits: document number, birth, expiry, personal number
            // and overall.
            Assert.Equal(5, passport.CheckDigitDataListCount);
            Assert.Equal(CheckDigitResult.CDR_Valid, passport.CodelineValidationResult);
            Assert.False(passport.ExpiredDocumentFlag);

            Assert.Equal(Ok, Reader.ClearData());
            Reader.GetDataCount(DataType.CD_CODELINE, ref count);
            Assert.Equal(0, count);
            Assert.NotEqual(Ok, Reader.GetData(DataType.CD_CODELINE, ref codeline));
        }

        [Fact]
        public void WrongCheckDigitGivesInvalidWithTheFailingEntry()
        {
            Suspend();
            string[] card = Card();
            // Picks any digit other than the correct one, so the card is wrong whatever the digit
            // was.
            char wrong = card[1][9] == '0' ? '1' : '0';
            card[1] = card[1].Substring(0, 9) + wrong + card[1].Substring(10);
            Place("card", card);
            Reader.ReadDocument();

            CodelineData data = Codelines().Single();
            Assert.Equal(CheckDigitResult.CDR_Invalid, data.CodelineValidationResult);
            CodelineCheckDigitData[] failed = data.CheckDigitDataList.Take(data.CheckDigitDataListCount).Where(e => e.puResult == CheckDigitResult.CDR_Invalid).ToArray();
            Assert.Equal("CDT_DocID CDT_Overall", string.Join(" ", failed.Select(e => e.puCheckDigitType)));
            Assert.Equal(2, failed[0].puCodelineNumber);
            // puCodelinePos is 1-based: the check digit at index 9 is reported at position 10.
            Assert.Equal(10, failed[0].puCodelinePos);
            Assert.Equal(wrong, failed[0].puValueRead);
            Assert.Equal(Card()[1][9], failed[0].puValueExpected);
        }

        [Fact]
        public void DatePartHoldingFillerIsMinusOne()
        {
            Suspend();
            // Birth 87<305: the month 3 carries a filler, so only the month becomes -1.
            Place("card", Card("87<305"));
            Reader.ReadDocument();

            Date birth = Codelines().Single().DateOfBirth;
            Assert.Equal(new[] { 5, -1, 87 }, new[] { birth.Day, birth.Month, birth.Year });
        }

        [Fact]
        public void L3_ReaderSettings()
        {
            ReaderSettings settings;
            Assert.Equal(Ok, Reader.GetSettings(out settings));
            // The data directory is the window folder named by TORRADOR_WINDOW, and the reader
            // directory is the current directory.
            Assert.Equal(window, settings.puDataDir);
            Assert.Equal(Directory.GetCurrentDirectory(), settings.puReaderDir);

            settings.puDataToSend.send = DataSendSet.Flags.CODELINE;
            settings.puDataToSend.startupState = ReaderState.READER_SUSPENDED;
            Assert.Equal(Ok, Reader.UpdateSettings(settings));
            ReaderSettings updated;
            Reader.GetSettings(out updated);
            Assert.Equal(DataSendSet.Flags.CODELINE, updated.puDataToSend.send);
            Assert.Equal(ReaderState.READER_SUSPENDED, updated.puDataToSend.startupState);

            string text = Path.Combine(window, "settings.txt");
            // text is passed by ref, so the reader can report the path it wrote.
            Assert.Equal(Ok, Reader.WriteTextfileSettings(updated, ref text));
            Assert.Contains(window, File.ReadAllText(text));
            Assert.Contains("<LayoutDatabaseDir>" + updated.puLayoutDatabaseDir + "<", File.ReadAllText(text));
            // Settings with no directories, as GetSettings gives on an error, pass null pointers.
            Assert.Equal(Ok, Reader.WriteTextfileSettings(new ReaderSettings(), ref text));
            Assert.Contains("<LayoutDatabaseDir></LayoutDatabaseDir>", File.ReadAllText(text));

            string current = Directory.GetCurrentDirectory();
            // SaveSettings writes ReaderSettings.xml to the current directory. It is moved into
            // the window so the file is deleted with the folder, and restored in finally because
            // other tests depend on the current directory.
            Directory.SetCurrentDirectory(window);
            try
            {
                Assert.Equal(Ok, Reader.SaveSettings());
                Assert.True(File.Exists(Path.Combine(window, "ReaderSettings.xml")));
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        [Fact]
        public void L4_ReaderPlugins()
        {
            Assert.Equal(Ok, Reader.EnablePlugin("Barcode", true));
            Assert.Equal(Ok, Reader.EnablePlugin("Face", true));
            Assert.Equal(Ok, Reader.EnablePlugin("Watermark", false));
            Assert.Equal(Ok, Reader.SetPluginOrder("Barcode", 10));

            bool enabled = false;
            Assert.Equal(Ok, Reader.IsPluginEnabled("Face", ref enabled));
            Assert.True(enabled);
            Assert.Equal(Ok, Reader.IsPluginEnabled("Watermark", ref enabled));
            Assert.False(enabled);
            string name = null;
            Assert.Equal(Ok, Reader.GetPluginName(ref name, 0));
            Assert.Equal("Face", name);
            // After Barcode is given order 10, index 0 is Face and index 2 is Barcode.
            Assert.Equal(Ok, Reader.GetPluginName(ref name, 2));
            Assert.Equal("Barcode", name);

            var asked = new List<string>();
            Assert.Equal(Ok, Reader.InitialiseSkipPlugin(aPluginName => { asked.Add(aPluginName); return false; }));
            Suspend();
            Place("card", Card());
            Reader.ReadDocument();
            // Only enabled plugins are offered to the skip callback, in their set order, so the
            // disabled Watermark is never asked about.
            Assert.Equal(new[] { "Face", "Barcode" }, asked);
        }

        [Fact]
        public void L5_Scanners()
        {
            string[] serials = null;
            Assert.Equal(Ok, Reader.GetConnectedScanners(ref serials));
            Assert.Equal(Ok, Reader.SelectScanner(Assert.Single(serials)));
            Assert.Equal(ErrorCode.UNKNOWN_ERROR_OCCURRED, Reader.SelectScanner(serials[0] + "X"));
        }

        [Fact]
        public void L6_LoggingAndErrors()
        {
            string log = Path.Combine(window, "reader.log");
            // Level 2: messages with level 1 or 2 are written below, and the level 3 message is
            // not.
            Assert.Equal(Ok, Reader.EnableLogging(true, 2, -1, log));
            Assert.Equal(Ok, Reader.LogMessage(2, 1, "L6", "plain message"));
            Assert.Equal(Ok, Reader.LogFormatted(1, 1, "L6", "formatted {0}", 42));
            Assert.Equal(Ok, Reader.LogMessage(3, 1, "L6", "too detailed"));

            // This failure both becomes the last error and reaches the log, as the asserts below
            // check.
            Reader.SelectScanner("no such scanner");
            ErrorCode code = Ok;
            string message = null;
            Assert.Equal(Ok, Reader.GetLastError(ref code, ref message));
            Assert.Equal(ErrorCode.UNKNOWN_ERROR_OCCURRED, code);
            Assert.Contains("no such scanner", message);
            Assert.Equal(Ok, Reader.GetErrorMessage(ErrorCode.ERROR_STRING_BUFFER_TOO_SMALL, ref message));
            // GetErrorMessage gives the enum member's name as its message.
            Assert.Equal("ERROR_STRING_BUFFER_TOO_SMALL", message);

            // Logging is turned off before the file is read, so everything written so far is in
            // it.
            Reader.EnableLogging(false, 0, 0, log);
            string text = File.ReadAllText(log);
            Assert.Contains("plain message", text);
            Assert.Contains("formatted 42", text);
            Assert.Contains("no such scanner", text);
            Assert.DoesNotContain("too detailed", text);

            var warnings = new List<string>();
            Assert.Equal(Ok, Reader.SetWarningCallback((aWarningCode, aWarningMessage) => warnings.Add(aWarningMessage)));
            Suspend();
            // Replacing the overall check digit, character 36, with a letter gives a single
            // warning that names that position.
            Place("card", Card()[0], Card()[1].Substring(0, 35) + "X");
            Reader.ReadDocument();
            Assert.Contains("position 36", Assert.Single(warnings));
        }

        [Fact]
        public void L7_DocumentHandling()
        {
            Suspend();
            Place("card", Card());
            // Cleared after the file is placed and before any read, so the count then reflects
            // only the reads below.
            Reader.ClearDocumentCounter();
            Assert.Equal(0, Reader.GetDocumentCount());
            Box box = new Box();
            Assert.Equal(Ok, Reader.GetDocumentPosition(ref box));
            Assert.Equal(Ok, Reader.CaptureImage(DataType.CD_IMAGEVIS, 0, 0, false, false, false));
            Assert.Equal(Ok, Reader.RFAbort());
            Reader.ReadDocument();
            Assert.Equal(1, Reader.GetDocumentCount());

            Reader.EjectDocument();
            Assert.False(Reader.IsDocumentOnWindow());
            // With no document on the window, its position cannot be given.
            Assert.NotEqual(Ok, Reader.GetDocumentPosition(ref box));
            Reader.InsertDocument();
            Assert.True(Reader.IsDocumentOnWindow());

            // Once processing is complete the enabled reader does not read the card again.
            Reader.DocumentProcessingComplete();
            Reader.SetState(ReaderState.READER_ENABLED, false);
            Thread.Sleep(300);
            Assert.Equal(1, Reader.GetDocumentCount());

            string scans = Path.Combine(window, "scans");
            Directory.CreateDirectory(scans);
            File.WriteAllText(Path.Combine(scans, "1.mrz"), string.Join("\n", Passport()));
            File.WriteAllText(Path.Combine(scans, "2.mrz"), string.Join("\n", Card()));
            Assert.Equal(Ok, Reader.LoadAndProcessFromScanDirectory(scans, true));
            // Each file in the directory is read once, adding 2 to the earlier 1.
            Assert.Equal(3, Reader.GetDocumentCount());
            // The first card comes from the earlier read. The order of the other two shows that
            // 1.mrz is read before 2.mrz.
            Assert.Equal(new[] { "POPESCU", "ERIKSSON", "POPESCU" }, Codelines().Select(c => c.Surname));
        }

        [Fact]
        public void L8_ChipAccessCallbacks()
        {
            RFAccessControlPasswords passwords = new RFAccessControlPasswords();
            // Starts as PIN so the assert below proves the callback changed it to MRZ.
            AllowedPasswordMethods allowed = AllowedPasswordMethods.ALLOWED_METHOD_PIN;
            string signed = null;
            Assert.Equal(Ok, Reader.SetRFPasswordCallback((ref RFAccessControlPasswords aPasswords, AllowedPasswordMethods aAllowed, ref AccessControlPasswordMethod aMethod, ref bool aRemoved) =>
            {
                passwords = aPasswords;
                allowed = aAllowed;
                return true;
            }));
            Assert.Equal(Ok, Reader.SetSignRequestCallback((IntPtr aData, int aLength, IntPtr aSignature, ref int aSignatureLength) =>
            {
                // The data is read as ANSI bytes of the given length, so the assert can compare it
                // with the zone text.
                signed = Marshal.PtrToStringAnsi(aData, aLength);
                aSignatureLength = 0;
                return false;
            }));
            Suspend();
            Place("passport", Passport());
            Reader.ReadDocument();

            Assert.Equal(string.Join("\n", Passport()), passwords.puFullMRZ);
            Assert.Equal("L898902C3", passwords.puDocNumber);
            // The chip passwords use the dates as the raw six MRZ digits.
            Assert.Equal("740812", passwords.puDateOfBirth);
            Assert.Equal("350415", passwords.puDateOfExpiry);
            Assert.Equal(AllowedPasswordMethods.ALLOWED_METHOD_MRZ, allowed);
            // The certificate callback set in the constructor is asked once, for the document
            // signer certificate.
            Assert.Equal(CertType.CT_DOC_SIGNER_CERT, Assert.Single(certificates));
            Assert.Equal(string.Join("\n", Passport()), signed);
        }
    }
}
