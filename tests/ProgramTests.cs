/*
 * Starts the program's web host the way Program builds it and checks what it does end to end. Each
 * test points TORRADOR_WINDOW at a new temporary folder, places MRZ text files there and watches
 * the results in three places: the Document service, the tray icon's balloon and the
 * /DocumentReader endpoint. StartHost resets the tray's static fields through reflection before
 * each host, so one test's tray cannot leak into the next. The exit test runs this assembly again
 * as a child process through its own Main, because clicking Exit must end the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using eDocumentReader;
using eDocumentReader.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using TORRADOR.Readers.FullPage;
using Xunit;

namespace Tests
{
    using Reader = TORRADOR.Readers.FullPage.Reader;

    /// <summary>
    /// The program's jobs, through the host that Program builds, on documents placed on the
    /// stand-in reader's window.
    /// </summary>
    public class ProgramTests
    {
        // A Romanian identity card (TD2): OptionalData1 holds the CNP's first digit and last six.
        const string CardLine1 = "IDROUPOPESCU<<ION<ANDREI<<<<<<<<<<<<";
        const string CardLine2 = "RX123456<9ROU8703053M310305011234566";

        /// <summary>
        /// CodeBase is a URI, so it goes through Uri.LocalPath to get a file-system folder before
        /// Path.GetDirectoryName is used.
        /// </summary>
        static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(ProgramTests).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// Private static fields of ConsoleNotifyIcon, read and cleared through reflection because
        /// the class keeps one tray for the whole process.
        /// </summary>
        static readonly FieldInfo TrayIconField = typeof(ConsoleNotifyIcon).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly FieldInfo TrayContextField = typeof(ConsoleNotifyIcon).GetField("trayContext", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Gives a started host and the base URL it listens on. The tray fields and TORRADOR_WINDOW
        /// are process-wide, so they are set again here for each test.
        /// </summary>
        IWebHost StartHost(out string aUrl)
        {
            // Clearing both fields lets the new host create its own tray, and lets the wait below
            // see that tray's context appear rather than the previous host's.
            TrayIconField.SetValue(null, null);
            TrayContextField.SetValue(null, null);
            // The tray loads ./jalvonia.ico, which the build copies beside the program.
            Directory.SetCurrentDirectory(Folder);
            // A new folder for each host, so documents placed by an earlier test are never on this
            // host's window.
            string window = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(window);
            Environment.SetEnvironmentVariable("TORRADOR_WINDOW", window);

            // Binding to port 0 makes the OS pick a free port. The listener is stopped so that
            // Kestrel can bind the same port through --urls.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            aUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            IWebHost host = Program.CreateWebHostBuilder(new[] { "--urls", aUrl }).Build();
            host.Start();
            // Stopping the host disposes the tray icon, which needs the tray's thread running.
            ReaderTests.WaitFor(() => TrayContextField.GetValue(null) != null);
            return host;
        }

        /// <summary>
        /// Null until the tray thread has created its icon.
        /// </summary>
        static NotifyIcon TrayIcon()
        {
            return (NotifyIcon)TrayIconField.GetValue(null);
        }

        /// <summary>
        /// Before any scan the endpoint already answers with an empty document, the tray shows its
        /// text and Exit menu item, and the reader is initialised and enabled.
        /// </summary>
        [Fact]
        public void StartListensShowsTheTrayAndInitialisesTheReader()
        {
            string url;
            using (IWebHost host = StartHost(out url))
            {
                using (var client = new WebClient())
                    Assert.Contains("\"cnp\":null", client.DownloadString(url + "/DocumentReader"));

                ReaderTests.WaitFor(() => TrayIcon() != null && TrayIcon().Visible);
                Assert.Equal("Cursor is locked to primary screen", TrayIcon().Text);
                Assert.Equal("Exit", ConsoleNotifyIcon.TrayContextMenu.MenuItems[0].Text);
                Assert.True(Reader.IsInitialised());
                Assert.Equal(ReaderState.READER_ENABLED, Reader.GetState());
            }
        }

        /// <summary>
        /// A valid card fills every Document field and the balloon. A card that fails a check digit
        /// leaves both unchanged. A valid card with a filler in its birth day is still accepted.
        /// </summary>
        [Fact]
        public void ScanFillsTheDocumentAndTheBalloonAndAFailedScanChangesNothing()
        {
            string url;
            using (IWebHost host = StartHost(out url))
            {
                // The same singleton that the reader's callbacks fill, so its properties show what
                // a scan did.
                Document document = host.Services.GetService<Document>();
                ReaderTests.Place("card", CardLine1, CardLine2);
                // A non-null CNP is the sign that the scan has been copied into the document.
                ReaderTests.WaitFor(() => document.CNP != null);

                Assert.Equal("POPESCU", document.LastName);
                Assert.Equal("ION ANDREI", document.FirstName);
                Assert.Equal("ID", document.DocType);
                Assert.Equal("RX123456", document.DocNumber);
                Assert.Equal("1123456", document.OptionalData1);
                Assert.Equal("M", document.Sex);
                Assert.Equal("ROU", document.Nationality);
                Assert.Equal("1870305123456", document.CNP);
                // The date of birth is given in full as day/month/year, while the expiry keeps the
                // two-digit day-month-year form.
                Assert.Equal("05/03/1987", document.DateOfBirth);
                Assert.Equal("05-03-31", document.ExpirationDate);
                ReaderTests.WaitFor(() => TrayIcon() != null && TrayIcon().BalloonTipText == "1870305123456");
                Assert.Equal("POPESCU ION ANDREI", TrayIcon().BalloonTipTitle);

                // The same card with a wrong date-of-birth check digit.
                int read = Reader.GetDocumentCount();
                // Changing the birth date's last digit to 4 makes it disagree with its check digit
                // 3. The new surname would show if the document were overwritten anyway.
                ReaderTests.Place("other", CardLine1.Replace("POPESCU", "IONESCU"), CardLine2.Replace("8703053", "8703054"));
                // The document count rises once the reader has processed the card, so the wait
                // ends after the read even though the Document never changes.
                ReaderTests.WaitFor(() => Reader.GetDocumentCount() > read);
                // Extra time for any handler that runs after the count has changed, so that an
                // unwanted overwrite would have happened before the asserts.
                Thread.Sleep(300);
                Assert.Equal("POPESCU", document.LastName);
                Assert.Equal("1870305123456", document.CNP);

                // A valid card whose birth day is unknown keeps "??" in its date and shows its balloon.
                ReaderTests.Place("partial", CardLine1.Replace("POPESCU", "LUPESCU"), CardLine2.Replace("8703053", "8703<<8"));
                // The check digit of 8703<< is 8 (8·7+7·3+0+3·7 = 98), so this card passes
                // validation even though its day is filler.
                ReaderTests.WaitFor(() => TrayIcon().BalloonTipTitle == "LUPESCU ION ANDREI");
                Assert.Equal("??-03-87", document.DateOfBirth);
            }
        }

        /// <summary>
        /// GET /DocumentReader hands out the latest scan in camelCase JSON, then clears it, so a
        /// second GET without a new scan gets nulls.
        /// </summary>
        [Fact]
        public void ReadReturnsTheLastScanOnceThenNulls()
        {
            string url;
            using (IWebHost host = StartHost(out url))
            using (var client = new WebClient())
            {
                ReaderTests.Place("card", CardLine1, CardLine2);
                ReaderTests.WaitFor(() => host.Services.GetService<Document>().CNP != null);

                string first = client.DownloadString(url + "/DocumentReader");
                Assert.Contains("\"lastName\":\"POPESCU\"", first);
                Assert.Contains("\"cnp\":\"1870305123456\"", first);
                Assert.Contains("\"dateOfBirth\":\"05/03/1987\"", first);

                string second = client.DownloadString(url + "/DocumentReader");
                Assert.Contains("\"lastName\":null", second);
                Assert.Contains("\"cnp\":null", second);
            }
        }

        /// <summary>
        /// Runs this test assembly as a program under mono, with Folder as the working directory so
        /// the tray can find its icon. Exit code 0 within 30 seconds means Exit ended the process,
        /// because Main itself returns 2.
        /// </summary>
        [Fact]
        public void ExitFromTheTrayMenuEndsTheProcess()
        {
            // The path is quoted because it may contain spaces.
            var start = new ProcessStartInfo("mono", "\"" + typeof(ProgramTests).Assembly.Location + "\" exit")
            {
                UseShellExecute = false,
                WorkingDirectory = Folder,
            };
            using (Process child = Process.Start(start))
            {
                Assert.True(child.WaitForExit(30000));
                Assert.Equal(0, child.ExitCode);
            }
        }

        /// <summary>
        /// The child process of ExitFromTheTrayMenuEndsTheProcess: shows the tray icon and clicks
        /// its Exit item. Returning at all means Exit did not end the process.
        /// </summary>
        public static int Main(string[] args)
        {
            ConsoleNotifyIcon.GenerateTrayIcon();
            // Waits up to 200 × 50 ms, about 10 seconds, for the tray to become visible. The menu
            // is used either way once the time runs out.
            for (int i = 0; i < 200 && (TrayIcon() == null || !TrayIcon().Visible); ++i)
                Thread.Sleep(50);
            MenuItem exit = ConsoleNotifyIcon.TrayContextMenu.MenuItems[0];
            // MenuItem.OnClick is protected, so reflection is the way to raise Click as a real
            // click would.
            typeof(MenuItem).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(exit, new object[] { EventArgs.Empty });
            return 2;
        }

        /// <summary>
        /// Calls the reader wrapper's private power handler directly, with a null sender, instead
        /// of waiting for a real power event. Suspend must set the reader to READER_SUSPENDED and
        /// Resume must set it back to READER_ENABLED.
        /// </summary>
        [Fact]
        public void PowerSuspendStoresAndSuspendsAndResumeRestores()
        {
            string url;
            using (IWebHost host = StartHost(out url))
            {
                // The wrapper is reached through the one BackgroundPrinter registered as a hosted
                // service and its private _DocumentReader field.
                BackgroundPrinter printer = host.Services.GetServices<IHostedService>().OfType<BackgroundPrinter>().Single();
                object documentReader = typeof(BackgroundPrinter).GetField("_DocumentReader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(printer);
                MethodInfo onPower = documentReader.GetType().GetMethod("OnPowerModeChanged", BindingFlags.NonPublic | BindingFlags.Instance);

                onPower.Invoke(documentReader, new object[] { null, new PowerModeChangedEventArgs(PowerModes.Suspend) });
                Assert.Equal(ReaderState.READER_SUSPENDED, Reader.GetState());

                onPower.Invoke(documentReader, new object[] { null, new PowerModeChangedEventArgs(PowerModes.Resume) });
                Assert.Equal(ReaderState.READER_ENABLED, Reader.GetState());
            }
        }

        /// <summary>
        /// Stopping and disposing the host must shut the reader down and dispose the tray icon.
        /// </summary>
        [Fact]
        public void StoppingTheHostShutsTheReaderDownAndDisposesTheTrayIcon()
        {
            string url;
            IWebHost host = StartHost(out url);
            Assert.True(Reader.IsInitialised());

            // The host is stopped and waited for before anything is checked.
            host.StopAsync().Wait();
            // The icon is taken before Dispose so that it can still be checked after the host has
            // released it.
            NotifyIcon icon = TrayIcon();
            host.Dispose();
            Assert.False(Reader.IsInitialised());
            // Mono's NotifyIcon forgets its icon once disposed.
            Assert.Null(icon.Icon);
        }
    }
}
