/*
 * Exercises the reader modules end to end against a temporary window folder. Each test instance
 * creates that folder, points TORRADOR_WINDOW at it, and places a passport there as a picture file
 * plus a passport.mrz file holding the two zone lines. Tests that need a native image take one
 * with Snapshot and then drive a module, gathering callback data through Collect and Value, which
 * convert it as a caller would. Several tests delete passport.mrz so the document counts as taken
 * away, then call Place to put it back. Dispose shuts the modules and the reader down after every
 * test and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using TORRADOR.Readers;
using TORRADOR.Readers.FullPage;
using TORRADOR.Readers.Modules;
using Xunit;
using static TORRADOR.Readers.Modules.RF;
using LowLevel = TORRADOR.Readers.FullPage.LowLevel;

namespace Tests
{
    using Reader = TORRADOR.Readers.FullPage.Reader;

    /// <summary>
    /// The module jobs L9-L16 through the Modules classes and FullPage.Authentication, on a
    /// passport with a picture placed on the stand-in reader's window (a temporary folder named by
    /// TORRADOR_WINDOW), and the image and data rules they rest on.
    /// </summary>
    public class ModuleTests : IDisposable
    {
        /// <summary>
        /// Every module call returns an ErrorCode; tests compare it with this value, or assert
        /// NotEqual when a failure is expected.
        /// </summary>
        const ErrorCode Ok = ErrorCode.NO_ERROR_OCCURRED;

        // ICAO 9303's specimen passport (TD3); its check digits hold.
        const string Line1 = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<";
        /// <summary>
        /// Its fields, which later assertions rely on: document number L898902C3 with check digit
        /// 6, nationality UTO, birth date 740812 with digit 2, sex F, expiry 120415 with digit 9,
        /// and a final overall check digit 0.
        /// </summary>
        const string Line2 = "L898902C36UTO7408122F1204159ZE184226B<<<<<10";
        /// <summary>
        /// The two lines joined by one newline; the codeline reads, the decoded DG1 and the UHF map
        /// are all compared with this form.
        /// </summary>
        const string Zone = Line1 + "\n" + Line2;

        /// <summary>
        /// Unique per instance; xUnit builds a new instance for every test, so each test gets its
        /// own folder.
        /// </summary>
        readonly string window = Path.Combine(Path.GetTempPath(), "window-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 40×30 pixels in 32-bit ARGB; every crop size asserted later is derived from these
        /// dimensions.
        /// </summary>
        readonly Bitmap picture = new Bitmap(40, 30, PixelFormat.Format32bppArgb);

        public ModuleTests()
        {
            Directory.CreateDirectory(window);
            // The variable is process-wide and is set here, before any module call in the test.
            Environment.SetEnvironmentVariable("TORRADOR_WINDOW", window);
            // Pixels vary with both x and y, so a shifted or wrongly cropped image fails the
            // comparison. Red x*6 reaches 234 at x = 39, green y*8 reaches 232 at y = 29, both
            // within 0–255, and blue wraps with % 256.
            for (int y = 0; y < picture.Height; ++y)
                for (int x = 0; x < picture.Width; ++x)
                    picture.SetPixel(x, y, Color.FromArgb(255, x * 6, y * 8, (x * 7 + y * 3) % 256));
            // PNG keeps the pixels exactly, so AssertSamePixels can demand equality.
            Place(picture, "png");
        }

        public void Dispose()
        {
            // The modules and the authentication callbacks are released in this order, and the
            // folder is deleted only after all of them are shut down.
            Camera.Shutdown();
            Imaging.Shutdown();
            RF.Shutdown();
            Swipe.Shutdown();
            Signals.Shutdown();
            UHF.Shutdown();
            Authentication.SetCallbacks(null, null, null);
            Reader.Shutdown();
            Directory.Delete(window, true);
        }

        /// <summary>Places the passport with the picture saved as passport.(aKind).</summary>
        string Place(Bitmap aPicture, string aKind)
        {
            // The pattern also matches passport.mrz, which is rewritten below. Clearing it leaves
            // a single passport picture when a test switches between png and bmp.
            foreach (string old in Directory.GetFiles(window, "passport.*"))
                File.Delete(old);
            string path = Path.Combine(window, "passport." + aKind);
            // Only "bmp" gives a BMP; any other kind is saved as PNG, whatever the extension says.
            aPicture.Save(path, aKind == "bmp" ? ImageFormat.Bmp : ImageFormat.Png);
            // Rewrites the zone file, which tests delete to make the passport count as removed.
            File.WriteAllText(Path.Combine(window, "passport.mrz"), Zone + "\n");
            return path;
        }

        /// <summary>
        /// Compares aActual with the rows of aExpected starting at row aTop, so a crop from the
        /// bottom can be checked: for the codeline, aTop 23 compares rows 23–29. Only the widths
        /// are checked against each other; aActual's height sets how many rows are compared.
        /// </summary>
        static void AssertSamePixels(Bitmap aExpected, Bitmap aActual, int aTop = 0)
        {
            Assert.Equal(aExpected.Width, aActual.Width);
            for (int y = 0; y < aActual.Height; ++y)
                for (int x = 0; x < aActual.Width; ++x)
                    Assert.Equal(aExpected.GetPixel(x, y + aTop).ToArgb(), aActual.GetPixel(x, y).ToArgb());
        }

        /// <summary>The data of a module callback as a caller converts it.</summary>
        static object Value(DataFormat aFormat, int aLength, IntPtr aData)
        {
            // All aLength bytes are copied first, so aLength bytes must be readable at aData for
            // every format, even though strings and images are then read from the pointer itself.
            byte[] bytes = new byte[aLength];
            Marshal.Copy(aData, bytes, 0, aLength);
            switch (aFormat)
            {
                // The string is read up to its null terminator and is not bounded by aLength.
                case DataFormat.DF_STRING_ASCII: return Marshal.PtrToStringAnsi(aData);
                // Integers and floats come from the first four bytes, in the machine's byte order.
                case DataFormat.DF_INT: return BitConverter.ToInt32(bytes, 0);
                case DataFormat.DF_FLOAT: return BitConverter.ToSingle(bytes, 0);
                case DataFormat.DF_IMAGE: return Imaging.PtrToBitmap(aData);
                // Any other format stays as its raw bytes.
                default: return bytes;
            }
        }

        static LowLevel.DataDelegate Collect(List<object> aInto)
        {
            // Values are appended in the order the native side calls back, so tests index the list
            // by call order.
            return (aParam, aSequence, aFormat, aLength, aData) => aInto.Add(Value(aFormat, aLength, aData));
        }

        /// <summary>A camera snapshot of the passport: its native image and the Bitmap made of it.</summary>
        static IntPtr Snapshot(out Bitmap aBitmap)
        {
            CameraSettings camera = new CameraSettings();
            BrightnessSettings brightness = new BrightnessSettings();
            IntPtr image = IntPtr.Zero;
            Bitmap bitmap = null;
            // Passing false leaves the camera running, whereas L9 shows that true leaves it
            // suspended; TakeSnapshot is then asserted to succeed without a Resume.
            Assert.Equal(Ok, Camera.Initialise(ref camera, null, false));
            // The callback keeps the raw pointer as well as a Bitmap. Tests use the pointer after
            // the callback returns, so they rely on the native image outliving it.
            Assert.Equal(Ok, Camera.TakeSnapshot(true, Camera.LIGHT_WHITE, Camera.LIGHT_BANK_ALL, ref brightness, ref camera,
                (aParam, aSequence, aFormat, aLength, aData) => { image = aData; bitmap = Imaging.PtrToBitmap(aData); }, IntPtr.Zero, 1, null));
            aBitmap = bitmap;
            return image;
        }

        /// <summary>The reader, suspended so that only ReadDocument reads.</summary>
        static void StartReader(List<object> aItems)
        {
            // The data callback stores each item's data and ignores its type; tests pick items out
            // by their managed type.
            Reader.Initialise((aDataType, aData) => aItems.Add(aData), null, null, null, true, false);
            Assert.Equal(Ok, Reader.SetState(ReaderState.READER_SUSPENDED, false));
            // Drops anything delivered while the reader started, so the list holds only what
            // ReadDocument produces.
            aItems.Clear();
        }

        [Fact]
        public void L9_Camera()
        {
            CameraSettings settings = new CameraSettings();
            OCRUserSettings ocr = new OCRUserSettings();
            DocDetectSettings detect = new DocDetectSettings();
            DocPositionSettings position = new DocPositionSettings();
            ImgSettings image = new ImgSettings();
            Box box = new Box(), box2 = new Box();
            // true starts the camera suspended, and EnableUV is refused until Resume.
            Assert.Equal(Ok, Camera.Initialise(ref settings, null, true));
            Assert.True(Camera.IsInitialised());
            Assert.True(Camera.IsSuspended());
            Assert.NotEqual(Ok, Camera.EnableUV(true, true, null));
            Assert.Equal(Ok, Camera.Resume(ref settings));
            Assert.False(Camera.IsSuspended());
            Assert.False(Camera.IsActive());

            bool found = false;
            // The placed passport is found by both locate calls.
            Assert.Equal(Ok, Camera.LocateDocument(false, false, ref box, ref found, ref settings, ref ocr, ref detect, true, null, ref position, ref image));
            Assert.True(found);
            found = false;
            Assert.Equal(Ok, Camera.LocateDocumentTwoSided(false, false, ref box, ref box2, ref found, ref settings, ref ocr, ref detect, true, null, ref position, ref position, ref image));
            Assert.True(found);
            var events = new List<string>();
            LowLevel.EventDelegate onFound = (aParam, aResult) => events.Add("found " + aResult);
            LowLevel.EventDelegate onRemoved = (aParam, aResult) => events.Add("removed");
            // The document is present, so DetectDocument raises onFound with a success result.
            Assert.Equal(Ok, Camera.DetectDocument(true, false, false, ref box, ref settings, ref ocr, ref detect, onFound, onRemoved,
                (IntPtr aParam, ref Box aBox) => true, IntPtr.Zero, null, ref position, ref image, 0));
            // With the zone file gone, the two-sided detection sees the document taken away and
            // raises onRemoved. The event list then holds exactly one event of each kind, in that
            // order.
            File.Delete(Path.Combine(window, "passport.mrz"));
            Assert.Equal(Ok, Camera.DetectDocumentTwoSided(true, false, false, ref box, ref box2, ref settings, ref ocr, ref detect, onFound, onRemoved,
                null, IntPtr.Zero, null, ref position, ref position, ref image, 0));
            Assert.Equal(new[] { "found NO_ERROR_OCCURRED", "removed" }, events);
            // Puts the zone file back for the snapshot and the later steps.
            Place(picture, "png");

            var data = new List<object>();
            BrightnessSettings brightness = new BrightnessSettings();
            // White light gives one image whose pixels equal the picture.
            Assert.Equal(Ok, Camera.TakeSnapshot(true, Camera.LIGHT_WHITE, Camera.LIGHT_BANK_ALL, ref brightness, ref settings, Collect(data), IntPtr.Zero, 3, null));
            AssertSamePixels(picture, (Bitmap)Assert.Single(data));
            // A UV snapshot is asserted to fail at this point.
            Assert.NotEqual(Ok, Camera.TakeSnapshot(true, Camera.LIGHT_UV, Camera.LIGHT_BANK_ALL, ref brightness, ref settings, Collect(data), IntPtr.Zero, 4, null));

            int warmup = -1;
            Assert.Equal(Ok, Camera.GetUVWarmupTime(ref settings, ref warmup));
            Assert.Equal(0, warmup);
            Assert.Equal(Ok, Camera.EnableUV(true, true, null));
            Assert.True(Camera.GetUVEnabledTime() >= 0);
            Camera.TurnOffIllum();
            // Turning the illumination off resets the UV enabled time to 0.
            Assert.Equal(0, Camera.GetUVEnabledTime());
            Assert.Equal(Ok, Camera.CancelQueue());
            Assert.Equal(Ok, Camera.EnableTwainScanners(false));
            // Suspend returns the camera to suspended, and Shutdown then leaves it uninitialised.
            Assert.Equal(Ok, Camera.Suspend());
            Assert.True(Camera.IsSuspended());
            Assert.Equal(Ok, Camera.Shutdown());
            Assert.False(Camera.IsInitialised());
        }

        [Fact]
        public void L10_Imaging()
        {
            Bitmap snapshot;
            // Imaging works on the camera's native image, which stays in use through the whole
            // test.
            IntPtr image = Snapshot(out snapshot);
            CameraSettings camera = new CameraSettings();
            DirtDetectSet dirt = new DirtDetectSet();
            ImgSettings settings = new ImgSettings();
            Assert.Equal(Ok, Imaging.Initialise(ref camera, null, ref dirt, ref settings));
            Assert.True(Imaging.IsInitialised());
            Assert.False(Imaging.IsActive());
            Assert.Equal(Ok, Imaging.CancelQueue());

            // The codeline is the bottom quarter of the picture, the photo its left third above.
            Box box = new Box(), box2 = new Box(), box3 = new Box(), box4 = new Box();
            IntPtr codeline = IntPtr.Zero, codelineEx = IntPtr.Zero, photo = IntPtr.Zero, face = IntPtr.Zero;
            PhotoSettings photoSettings = new PhotoSettings();
            int rotation = -1, eyes = -1;
            // The bottom quarter of 30 rows is 30 / 4 = 7 rows, so the codeline is rows 23–29, and
            // its pixels must equal the picture's from row 23.
            Assert.Equal(Ok, Imaging.CropToCodeline(image, ref codeline));
            AssertSamePixels(picture, Imaging.PtrToBitmap(codeline), 23);
            Assert.Equal(Ok, Imaging.CropToCodelineEx(image, ref codelineEx, ref box));
            // The Ex crop gives the same 40×7 size.
            Assert.Equal(new Size(40, 7), Imaging.PtrToBitmap(codelineEx).Size);
            Assert.Equal(Ok, Imaging.CropToPhoto(image, ref photo, ref photoSettings));
            // The photo is the left third of 40 columns, which is 13, over the 23 rows above the
            // codeline.
            Assert.Equal(new Size(13, 23), Imaging.PtrToBitmap(photo).Size);
            Assert.Equal(Ok, Imaging.CropToFace(image, ref face, true, 0, ref rotation, ref box, ref box2, ref box3, ref box4, true, 25000, ref eyes));
            // The face crop has the photo's size, and both rotation and eyes are written as 0.
            Assert.Equal(new Size(13, 23), Imaging.PtrToBitmap(face).Size);
            Assert.Equal(new[] { 0, 0 }, new[] { rotation, eyes });

            var read = new List<object>();
            OCRSettings ocr = new OCRSettings();
            OCRUserSettings user = new OCRUserSettings();
            DocPositionSettings position = new DocPositionSettings();
            bool tooLight = true, upsideDown = true, rear = true;
            int threshold = -1, dirtPosition = -1;
            // Each of the four read variants delivers the zone once through its callback, so the
            // list ends with four copies.
            Assert.Equal(Ok, Imaging.ReadCodeline(true, image, true, ref ocr, ref user, ref box, ref tooLight, ref upsideDown, ref threshold, Collect(read), IntPtr.Zero, 1, null, ref settings, ref position, ref dirtPosition));
            Assert.Equal(Ok, Imaging.ReadCodelineEx(true, image, true, ref ocr, ref user, ref box, ref tooLight, ref upsideDown, ref threshold, Collect(read), IntPtr.Zero, 2, null, ref settings, ref position, ref dirtPosition, ref box2));
            Assert.Equal(Ok, Imaging.ReadCodelineTwoSided(true, image, true, ref ocr, ref user, ref box, ref tooLight, ref upsideDown, ref threshold, Collect(read), IntPtr.Zero, 3, null, ref settings, ref position, ref dirtPosition, image, ref rear));
            Assert.Equal(Ok, Imaging.ReadCodelineTwoSidedEx(true, image, true, ref ocr, ref user, ref box, ref tooLight, ref upsideDown, ref threshold, Collect(read), IntPtr.Zero, 4, null, ref settings, ref position, ref dirtPosition, image, ref rear, ref box2));
            Assert.Equal(Enumerable.Repeat(Zone, 4), read);
            // For this upright front image none of the three flags is set, and the threshold is
            // written with a value strictly between 0 and 255.
            Assert.False(tooLight || upsideDown || rear);
            Assert.InRange(threshold, 1, 254);

            int flags = -1;
            // The unchanged zone passes the security check with no flags set.
            Assert.Equal(Ok, Imaging.PerformSecurityCheck(image, Zone, ref flags));
            Assert.Equal(0, flags);
            // Changing C36 to C35 breaks the document number's check digit 6. The overall digit at
            // the end also covers the document number field, so it fails too, and the flags hold
            // exactly those two bits.
            Assert.Equal(Ok, Imaging.ValidateCheckDigits(Line1 + "\n" + Line2.Replace("C36", "C35"), ref flags));
            Assert.Equal((1 << (int)CheckDigitType.CDT_DocID) | (1 << (int)CheckDigitType.CDT_Overall), flags);

            var processed = new List<object>();
            DocDetectSettings detect = new DocDetectSettings();
            // PP_NONE with factor 1.0 returns the image unchanged; each of the two calls delivers
            // one bitmap equal to the picture.
            Assert.Equal(Ok, Imaging.PostProcessImage(true, image, Camera.LIGHT_WHITE, Camera.LIGHT_BANK_ALL, true, Imaging.PP_NONE, 0, 0, 1.0f,
                ref camera, ref detect, ref box, Collect(processed), IntPtr.Zero, 5, null, ref position));
            Assert.Equal(Ok, Imaging.PostProcessImageTwoSided(true, image, Camera.LIGHT_WHITE, Camera.LIGHT_BANK_ALL, true, Imaging.PP_NONE, 0, 0, 1.0f,
                ref camera, ref detect, ref box, ref box2, Collect(processed), IntPtr.Zero, 6, null, ref position, ref position));
            Assert.Equal(2, processed.Count);
            foreach (Bitmap bitmap in processed)
                AssertSamePixels(picture, bitmap);

            Assert.Equal(Ok, Imaging.Shutdown());
            Assert.False(Imaging.IsInitialised());
        }

        [Fact]
        public void L11_ImagePlugins()
        {
            Bitmap snapshot;
            IntPtr image = Snapshot(out snapshot);
            string file = Path.Combine(window, "Barcode.plugin");
            // An empty file named Barcode.plugin in the window folder is enough for Load to
            // succeed and return a decoder handle.
            File.WriteAllText(file, "");
            IntPtr decoder;
            Assert.Equal(Ok, Plugins.Load(file, window, out decoder, window));
            ImageSettings settings;
            Assert.Equal(Ok, Plugins.GetImageSettings(decoder, out settings, 0));
            string names;
            Assert.Equal(Ok, Plugins.GetRequiredImages(decoder, "Barcode", out names));
            // The plugin asks for the visible image only.
            Assert.Equal("CD_IMAGEVIS", names);

            var asked = new List<string>();
            var decoded = new List<object>();
            // The callback is asked once, with the plugin's name, and answers false; the decoded
            // result is the zone that was passed in.
            Assert.Equal(Ok, Plugins.Decode(true, decoder, image, Zone, 0, "Barcode", Collect(decoded), IntPtr.Zero, 1, null,
                (aParam, aPluginName) => { asked.Add(aPluginName); return false; }));
            Assert.Equal("Barcode", Assert.Single(asked));
            Assert.Equal(Zone, Assert.Single(decoded));
            Assert.Equal(Ok, Plugins.Unload(decoder));
        }

        [Fact]
        public void GetRequiredImagesGivesAnEmptyStringOnFailure()
        {
            string names = null;
            Assert.NotEqual(Ok, Plugins.GetRequiredImages(IntPtr.Zero, "Barcode", out names));
            // On failure names is set to the empty string rather than left null.
            Assert.Equal("", names);
        }

        [Fact]
        public void L12_RFChip()
        {
            // The native side keeps these callbacks: they are held until the test ends.
            var bac = new List<string>();
            // Receives the key string the chip is opened with.
            LowLevel.BacDelegate onBac = (aParam, aBacString) => bac.Add(aBacString);
            Assert.Equal(Ok, RF.Initialise(new RFIDSettings(), onBac, null, true, true));
            Assert.True(RF.IsInitialised());
            // Initialised suspended, so Resume is needed before the reader count and info calls.
            Assert.True(RF.IsSuspended());
            Assert.Equal(Ok, RF.Resume());
            Assert.False(RF.IsSuspended() || RF.IsActive());
            Assert.Equal(1, RF.GetReaderCount());
            var data = new List<object>();
            Assert.Equal(Ok, RF.GetReaderInfo(true, 0, Collect(data), IntPtr.Zero, 0, null));
            // The single reader's description contains the window folder's path.
            Assert.Contains(window, (string)data[0]);
            RFProcessSettings process = new RFProcessSettings();
            Assert.Equal(Ok, RF.UpdateSettings(ref process));

            // The caller supplies the whole zone; the certificate and sign request callbacks answer.
            var certificates = new List<CertType>();
            // Supplies the full zone and picks the MRZ password method; returning true accepts.
            RFPasswordDelegate password = (ref RFAccessControlPasswords aPasswords, AllowedPasswordMethods aAllowed, ref AccessControlPasswordMethod aMethod, ref bool aRemoved) =>
            {
                aPasswords.puFullMRZ = Zone;
                aMethod = AccessControlPasswordMethod.PASSWORD_MRZ;
                return true;
            };
            // Writes one byte into the buffer the native side provides and reports a length of 1;
            // each certificate type asked for is recorded.
            CertificateDelegate certificate = (CertType aCertType, IntPtr aBuffer, ref int aLength) =>
            {
                certificates.Add(aCertType);
                Marshal.WriteByte(aBuffer, 0x30);
                aLength = 1;
                return true;
            };
            // Answers every sign request with a one-byte signature.
            SignRequestDelegate sign = (IntPtr aData, int aLength, IntPtr aSignature, ref int aSignatureLength) =>
            {
                Marshal.WriteByte(aSignature, 1);
                aSignatureLength = 1;
                return true;
            };
            Assert.Equal(Ok, RF.SetRFPasswordCallback(password));
            Assert.Equal(Ok, RF.SetCertificateCallback(certificate));
            Assert.Equal(Ok, RF.SetSignRequestCallback(sign));
            var opened = new List<ErrorCode>();
            // Open reports its result once through the event callback.
            Assert.Equal(Ok, RF.Open(true, "", AntennaMode.AM_SINGLE, 3, 0, true, (aParam, aResult) => opened.Add(aResult), IntPtr.Zero, null));
            Assert.Equal(Ok, Assert.Single(opened));
            // The BAC key is built from Line2: document number L898902C3 with check digit 6, birth
            // date 740812 with 2, and expiry 120415 with 9.
            Assert.Equal("L898902C3674081221204159", Assert.Single(bac));

            data.Clear();
            Assert.Equal(Ok, RF.GetFile(true, RFItem.RFID_DG1, Collect(data), IntPtr.Zero, 1, null));
            byte[] dg1 = (byte[])data[0];
            // DG1 starts with tag 0x61 and length 91, then tag 5F1F with length 88, which is the
            // two 44-character lines. 91 = 3 bytes of inner tag and length + 88.
            Assert.Equal(new byte[] { 0x61, 91, 0x5F, 0x1F, 88 }, dg1.Take(5));
            Assert.Equal(Line1 + Line2, Encoding.ASCII.GetString(dg1, 5, 88));
            Assert.Equal(Ok, RF.DecodeDataGroup(true, RFItem.RFID_DG1, Collect(data), IntPtr.Zero, 2, null));
            Assert.Equal(Ok, RF.ValidateDataGroup(true, RFItem.RFID_DG1, Collect(data), IntPtr.Zero, 3, null));
            Assert.Equal(Ok, RF.ValidateSignature(true, Collect(data), IntPtr.Zero, 4, null));
            Assert.Equal(Ok, RF.ValidateSignedAttributes(true, Collect(data), IntPtr.Zero, 5, null));
            Assert.Equal(Ok, RF.ValidateDocSignerCert(true, Collect(data), IntPtr.Zero, 6, null));
            Assert.Equal(Ok, RF.GetAirBaudRate(true, Collect(data), IntPtr.Zero, 7, null));
            Assert.Equal(Ok, RF.GetBacStatus(true, Collect(data), IntPtr.Zero, 8, null));
            Assert.Equal(Ok, RF.CheckActiveAuthentication(true, Collect(data), IntPtr.Zero, 9, null));
            Assert.Equal(Ok, RF.GetChipBytesRead(true, Collect(data), IntPtr.Zero, 10, null));
            Assert.Equal(Ok, RF.GetChipAuthenticationStatus(true, Collect(data), IntPtr.Zero, 11, null));
            Assert.Equal(Ok, RF.GetTerminalAuthenticationStatus(true, Collect(data), IntPtr.Zero, 12, null));
            int valid = (int)ValidationCode.RFID_VC_VALID;
            // data[0] is the DG1 bytes, so Skip(1) matches one value per later call, in call
            // order. They are the decoded zone, four validation codes, air baud rate, BAC status,
            // active authentication, bytes read (the DG1 length), then chip and terminal
            // authentication.
            Assert.Equal(new object[] { Zone, valid, valid, valid, valid, 106000, (int)TriState.TS_SUCCESS, (int)TriState.TS_NOT_PERFORMED,
                dg1.Length, (int)TriState.TS_NOT_PERFORMED, (int)TriState.TS_SUCCESS }, data.Skip(1));
            // Across those calls the certificate callback was asked four times, in this order.
            Assert.Equal("CT_DOC_SIGNER_CERT CT_DOC_SIGNER_CERT CT_DOC_SIGNER_CERT CT_COUNTRY_SIGNER_CERT", string.Join(" ", certificates));

            // A fresh list, so the chip id and the APDU time are data[0] and data[1].
            data.Clear();
            Assert.Equal(Ok, RF.GetChipId(true, Collect(data), IntPtr.Zero, 13, null));
            // Eight uppercase hexadecimal digits.
            Assert.Matches("^[0-9A-F]{8}$", (string)data[0]);
            Assert.Equal(Ok, RF.GetChipApduTime(true, Collect(data), IntPtr.Zero, 14, null));
            Assert.IsType<float>(data[1]);
            byte[] response = new byte[16];
            Assert.Equal(Ok, RF.SendAPDU(new byte[] { 0x00, 0xA4, 0x04, 0x0C }, ref response, null));
            // The 16-byte array comes back replaced by the two status bytes 90 00, which ISO 7816
            // uses for success.
            Assert.Equal(new byte[] { 0x90, 0x00 }, response);
            Assert.Equal(Ok, RF.ResetPassport());
            Assert.Equal(Ok, RF.CancelQueue());
            Assert.Equal(Ok, RF.Abort());

            // Removing the zone file lets WaitForRemoval see the passport taken away.
            File.Delete(Path.Combine(window, "passport.mrz"));
            Assert.Equal(Ok, RF.WaitForRemoval(true, 1000, (aParam, aResult) => opened.Add(aResult)));
            Assert.Equal(Ok, RF.PowerOff(true, (aParam, aResult) => opened.Add(aResult), IntPtr.Zero, null));
            // Open, removal and power-off are each reported once.
            Assert.Equal(3, opened.Count);
            Assert.Equal(Ok, RF.Suspend());
            Assert.Equal(Ok, RF.Shutdown());
            Assert.False(RF.IsInitialised());
            // Keeps all four delegates reachable up to here, so none is collected while native
            // code may still call it.
            GC.KeepAlive(new object[] { onBac, password, certificate, sign });
        }

        [Fact]
        public void L13_Signals()
        {
            Assert.Equal(Ok, Signals.Initialise(window, window));
            Assert.True(Signals.IsInitialised());
            Assert.Equal(Ok, Signals.SignalEvent(new SoundSettings(), new LedSettings(), Signal.SIGNAL_SUCCESS));
            Assert.Equal(Ok, Signals.LedEvent(Signal.MRZ_SCAN));
            Assert.Equal(Ok, Signals.SoundEvent(new SoundSettings(), Signal.SIGNAL_FAILURE));
            Assert.Equal(Ok, Signals.BGRSoundBuzzer(true));
            Assert.Equal(Ok, Signals.Shutdown());
            Assert.False(Signals.IsInitialised());
            // After Shutdown the module refuses calls.
            Assert.NotEqual(Ok, Signals.LedEvent(Signal.SIGNAL_MINIMAL));
        }

        [Fact]
        public void L14_Swipe()
        {
            var items = new List<KeyValuePair<Swipe.SwipeItem, object>>();
            var events = new List<EventCode>();
            Swipe.SwipeSettings settings = new Swipe.SwipeSettings();
            // Initialise reports SETTINGS_INITIALISED exactly once through the event callback.
            Assert.Equal(Ok, Swipe.Initialise(settings, (aItem, aData) => items.Add(new KeyValuePair<Swipe.SwipeItem, object>(aItem, aData)), aEvent => events.Add(aEvent)));
            Assert.Equal(EventCode.SETTINGS_INITIALISED, Assert.Single(events));
            Assert.True(Swipe.IsInitialised());
            Assert.Equal(Ok, Swipe.UpdateSettings(settings));

            Assert.Equal(Ok, Swipe.RTE_EnableDevice(Swipe.RTEProtocolDevice.OCR));
            // Inquire delivers one OCR_CODELINE item whose CodelineData is parsed from the zone.
            Assert.Equal(Ok, Swipe.RTE_Inquire(Swipe.RTEProtocolDevice.OCR, Swipe.RTEProtocolTrackValue.ALL_TRACKS));
            var item = Assert.Single(items);
            Assert.Equal(Swipe.SwipeItem.OCR_CODELINE, item.Key);
            CodelineData codeline = (CodelineData)item.Value;
            Assert.Equal("L898902C3", codeline.DocNumber);
            Assert.Equal(Line2, codeline.Line2);

            Assert.Equal(Ok, Swipe.RTE_OperateLED(Swipe.RTEProtocolDevice.OCR, Swipe.RTEProtocolLEDStatus.GREEN, Swipe.RTEProtocolLEDOperation.ON));
            Assert.Equal(Ok, Swipe.RTE_OperateBuzzer(Swipe.RTEProtocolBuzzerTone.PLAIN, 100));
            Assert.Equal(Ok, Swipe.RTE_DisableDevice(Swipe.RTEProtocolDevice.OCR));
            // Once the device is disabled, inquiring fails.
            Assert.NotEqual(Ok, Swipe.RTE_Inquire(Swipe.RTEProtocolDevice.OCR, Swipe.RTEProtocolTrackValue.ALL_TRACKS));
            Assert.Equal(Ok, Swipe.RTE_ResetDevice(Swipe.RTEProtocolDevice.OCR));
            Assert.Equal(Ok, Swipe.Shutdown());
            Assert.False(Swipe.IsInitialised());
        }

        [Fact]
        public void L15_UHF()
        {
            UHFSettings settings = new UHFSettings();
            Assert.Equal(Ok, UHF.Initialise(ref settings));
            Assert.True(UHF.IsInitialised());
            var data = new List<object>();
            var results = new List<ErrorCode>();
            LowLevel.EventDelegate done = (aParam, aResult) => results.Add(aResult);
            // The ASCII document number serves as the EPC that the tag calls take.
            byte[] epc = Encoding.ASCII.GetBytes("L898902C3");

            Assert.Equal(Ok, UHF.GetTagsInField(true, Collect(data), IntPtr.Zero, 1, null, done));
            Assert.Equal(Ok, UHF.GetEPC(true, Collect(data), IntPtr.Zero, 2, null, done));
            Assert.Equal(Ok, UHF.GetTagID(true, Collect(data), IntPtr.Zero, 3, null, done, epc));
            // Reads bank MB_USER from offset 2 with length 3: bytes 2–4 of the zone are "UTO",
            // since Line1 starts with "P<UTO".
            Assert.Equal(Ok, UHF.GetMemoryBankData(true, UHF.MemoryBank.MB_USER, 2, 3, Collect(data), IntPtr.Zero, 4, null, done, epc));
            Assert.Equal(Ok, UHF.GetTagMemoryFromMap(true, epc, Collect(data), IntPtr.Zero, 5, null, done));
            Assert.Equal(epc, data[0]);
            Assert.Equal(epc, data[1]);
            // The tag ID is 8 bytes long.
            Assert.Equal(8, ((byte[])data[2]).Length);
            Assert.Equal("UTO", Encoding.ASCII.GetString((byte[])data[3]));
            Assert.Equal(Zone, Encoding.ASCII.GetString((byte[])data[4]));
            // done is called once for each of the five calls, each time with success.
            Assert.Equal(Enumerable.Repeat(Ok, 5), results);
            // An EPC of two unknown bytes makes GetTagID fail.
            Assert.NotEqual(Ok, UHF.GetTagID(true, Collect(data), IntPtr.Zero, 6, null, done, new byte[] { 1, 2 }));

            Assert.Equal(Ok, UHF.Shutdown());
            Assert.False(UHF.IsInitialised());
        }

        [Fact]
        public void L16_AuthenticationCallbacks()
        {
            var snippets = new List<Bitmap>();
            var results = new List<string>();
            Bitmap whole = null;
            // The reader's own data is discarded; only the authentication callbacks are checked.
            StartReader(new List<object>());
            // The first callback receives two snippets per call, the second each result as a type
            // and its text, and the third the whole image.
            Assert.Equal(Ok, Authentication.SetCallbacks(
                (aDataType, aSnippet1, aThresh1, aSnippet2, aThresh2) => snippets.AddRange(new[] { aSnippet1, aSnippet2 }),
                (aResultType, aResult) => results.Add(aResultType + " " + aResult),
                (aImage, aProcessName, aItemName, aImageRect, aLightSource) => whole = aImage));
            Assert.Equal(Ok, Reader.ReadDocument());

            // The snippets are the photo (13×23) and the codeline (40×7), the same areas Imaging
            // crops.
            Assert.Equal(new[] { new Size(13, 23), new Size(40, 7) }, snippets.Select(s => s.Size));
            AssertSamePixels(picture, whole);
            // The document name matches the placed file's name.
            Assert.Contains("AUTH_RESULT_DOCUMENT_NAME passport", results);
            Assert.Contains("AUTH_RESULT_DOCUMENT_ID L898902C3", results);
            // The success result comes last.
            Assert.Equal("AUTH_RESULT_SUCCESS codeline check digits hold", results.Last());
        }

        [Fact]
        public void ToManagedBitmapGivesAnIndexedPictureAGreyPalette()
        {
            // An 8-bit indexed picture in which index i = y*16 + x holds the value i*2, so its 128
            // pixels cover 0–254 in steps of 2.
            Bitmap indexed = new Bitmap(16, 8, PixelFormat.Format8bppIndexed);
            BitmapData bits = indexed.LockBits(new Rectangle(0, 0, 16, 8), ImageLockMode.WriteOnly, indexed.PixelFormat);
            for (int y = 0; y < 8; ++y)
                Marshal.Copy(Enumerable.Range(y * 16, 16).Select(i => (byte)(i * 2)).ToArray(), 0, bits.Scan0 + y * bits.Stride, 16);
            indexed.UnlockBits(bits);
            Place(indexed, "png");

            Bitmap snapshot;
            Snapshot(out snapshot);
            // The snapshot keeps the indexed format, and each value shows as the grey of that
            // level. Pixel (1,0) holds 2, and pixel (15,7) holds 127*2 = 254.
            Assert.Equal(PixelFormat.Format8bppIndexed, snapshot.PixelFormat);
            Assert.Equal(Color.FromArgb(2, 2, 2).ToArgb(), snapshot.GetPixel(1, 0).ToArgb());
            Assert.Equal(Color.FromArgb(254, 254, 254).ToArgb(), snapshot.GetPixel(15, 7).ToArgb());
        }

        [Fact]
        public void ConvertFormatSizesItsOutputWithAFirstCall()
        {
            byte[] png = File.ReadAllBytes(Path.Combine(window, "passport.png")), bmp;
            // Converting the PNG with format 0 gives a BMP. It begins with "BM", and bytes 2–5
            // hold the file size, which must equal the array's length.
            Assert.Equal(Ok, Imaging.ConvertFormat((ImageFormats)0, png, out bmp));
            Assert.Equal("BM", Encoding.ASCII.GetString(bmp, 0, 2));
            Assert.Equal(bmp.Length, BitConverter.ToInt32(bmp, 2));
            AssertSamePixels(picture, new Bitmap(new MemoryStream(bmp)));
        }

        [Fact]
        public void ReaderGivesThePictureAsCD_IMAGEVIS()
        {
            var items = new List<object>();
            StartReader(items);
            Assert.Equal(Ok, Reader.ReadDocument());
            // ReadDocument delivers exactly one Bitmap, and its pixels equal the picture's.
            AssertSamePixels(picture, items.OfType<Bitmap>().Single());

            object image = null;
            // GetData returns the same image again after the read.
            Assert.Equal(Ok, Reader.GetData(DataType.CD_IMAGEVIS, ref image));
            AssertSamePixels(picture, (Bitmap)image);
        }

        [Fact]
        public void GetDataRetriesWithTheLengthAskedFor()
        {
            // At 24 bits, 420×400 gives 1260-byte rows (already a multiple of 4) × 400 = 504000
            // pixel bytes plus headers, above the 500000 asserted.
            Bitmap large = new Bitmap(420, 400, PixelFormat.Format24bppRgb);
            string file = Place(large, "bmp");
            Assert.True(new FileInfo(file).Length > 500000);
            StartReader(new List<object>());
            // The password callback accepts without filling in any password.
            Reader.SetRFPasswordCallback((ref RFAccessControlPasswords aPasswords, AllowedPasswordMethods aAllowed, ref AccessControlPasswordMethod aMethod, ref bool aRemoved) => true);
            Assert.Equal(Ok, Reader.ReadDocument());

            object photo = null, codeline = null;
            Assert.Equal(Ok, Reader.GetData(DataType.CD_SCDG2_PHOTO, ref photo));
            // The photo comes back byte for byte as the placed BMP file.
            Assert.Equal(File.ReadAllBytes(file), (byte[])photo);
            Assert.Equal(Ok, Reader.GetData(DataType.CD_SCDG1_CODELINE, ref codeline));
            Assert.Equal(Zone, codeline);
        }
    }
}
