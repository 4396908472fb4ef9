using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TORRADOR.Readers;
using Reader;
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Security.Authentication;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace eDocumentReader.Infrastructure
{
    /// <summary>
    /// Hosted service that turns each scan with valid check digits into the shared Document and a
    /// tray balloon; scans that fail validation change nothing.
    /// </summary>
    public class BackgroundPrinter : IHostedService, IDisposable
    {
        private readonly ILogger<BackgroundPrinter> logger;
        private readonly Document _Document;
        private NotifyIcon _Icon;
        private DocumentReader _DocumentReader;

        public BackgroundPrinter(ILogger<BackgroundPrinter> logger, Document document)
        {
            this.logger = logger;

            _Document = document;
        }

        public void Dispose()
        {
            _DocumentReader.ShutDown();
            // The tray's Exit has already disposed the icon, and waits on this stop.
            if (!ConsoleNotifyIcon.IsAppCloseRequest)
                ConsoleNotifyIcon.Dispose();
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            ConsoleNotifyIcon.GenerateTrayIcon();

            _DocumentReader = new DocumentReader();
            _DocumentReader.ProcessDataCompleted += (sender, data) =>
            {
                // The controller copies and clears the document under the same lock, so it never
                // gets half of a scan.
                lock (_Document)
                if (data.CodelineValidationResult == CheckDigitResult.CDR_Valid)
                {
                    // Throws on an empty OptionalData1, since the first character is needed for
                    // both the CNP and the century; read first, so such a scan changes nothing.
                    var first = data.OptionalData1.Substring(0, 1);

                    // The reader marks an unknown date part as -1; only an all-unknown date
                    // becomes an empty string, a partial one keeps "??" in its place.
                    if (data.DateOfBirth.Day == -1 && data.DateOfBirth.Month == -1 &&
                        data.DateOfBirth.Year == -1)
                        _Document.DateOfBirth = "";
                    else
                    {
                        // Builds "dd-MM-yy", e.g. day 5, month 3, year 87 gives "05-03-87"; the
                        // year parse below depends on this dash order.
                        string day = data.DateOfBirth.Day == -1 ? "??-" : data.DateOfBirth.Day.ToString("00") + "-";
                        string month = data.DateOfBirth.Month == -1 ? "??-" : data.DateOfBirth.Month.ToString("00") + "-";
                        string year = data.DateOfBirth.Year == -1 ? "??" : data.DateOfBirth.Year.ToString("00");

                        _Document.DateOfBirth = day + month + year;
                    }

                    if (data.ExpiryDate.Day == -1 && data.ExpiryDate.Month == -1 &&
                        data.ExpiryDate.Year == -1)
                        _Document.ExpirationDate = "";
                    else
                    {
                        string day = data.ExpiryDate.Day == -1 ? "??-" : data.ExpiryDate.Day.ToString("00") + "-";
                        string month = data.ExpiryDate.Month == -1 ? "??-" : data.ExpiryDate.Month.ToString("00") + "-";
                        string year = data.ExpiryDate.Year == -1 ? "??" : data.ExpiryDate.Year.ToString("00");

                        _Document.ExpirationDate = day + month + year;
                    }

                    _Document.LastName = data.Surname ?? "";
                    _Document.FirstName = data.Forenames ?? "";
                    _Document.DocType = data.DocType ?? "";
                    _Document.DocNumber = data.DocNumber ?? "";
                    _Document.OptionalData1 = data.OptionalData1 ?? "";
                    _Document.Sex = Convert.ToChar(data.ShortSex).ToString() ?? "";
                    _Document.Nationality = data.Nationality ?? "";
                    // CNP is that first digit, then yyMMdd of the birth date, then the rest of
                    // OptionalData1: "1", 87-03-05 and "123456" give "1870305123456".
                    _Document.CNP = $"{first}{data.DateOfBirth.Year:00}{data.DateOfBirth.Month:00}{data.DateOfBirth.Day:00}{data.OptionalData1.Substring(1)}";

                    string century = "";

                    // The first CNP digit picks the century: 1 or 2 for 1900s, 3 or 4 for 1800s, 5
                    // or 6 for 2000s. Any other digit leaves century empty, so the year parses as
                    // two digits only.
                    if (first == "1" || first=="2")
                    {
                        century = "19";
                    }
                    if (first == "3" || first == "4")
                    {
                        century = "18";
                    }
                    if (first == "5" || first == "6")
                    {
                        century = "20";
                    }

                    // A date with an unknown part keeps its "??" or empty form; only a whole date
                    // is parsed.
                    if (data.DateOfBirth.Day != -1 && data.DateOfBirth.Month != -1 && data.DateOfBirth.Year != -1)
                    {
                        var dateParts = _Document.DateOfBirth.Split('-');

                        var dateOfBirth = new DateTime(int.Parse(century + dateParts[2]), int.Parse(dateParts[1]), int.Parse(dateParts[0]));

                        // Rewrites DateOfBirth from "dd-MM-yy" to "dd/MM/yyyy" with the full year,
                        // e.g. "05/03/1987".
                        _Document.DateOfBirth = dateOfBirth.ToString("dd/MM/yyyy");
                    }

                    ConsoleNotifyIcon.AddMessage(_Document.CNP, $"{_Document.LastName} {_Document.FirstName}");

                }
            };
            // The handler is attached before Init so the first scan is not missed.
            _DocumentReader.Init();

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

    }

    public class ConsoleNotifyIcon
    {
        private static NotifyIcon trayIcon;
        private static ContextMenu trayContextMenu;
        // The tray thread's context: Mono shows the balloon and disposes the icon only there.
        private static SynchronizationContext trayContext;
        public static bool IsAppCloseRequest;
        [STAThread]
        public static void GenerateTrayIcon()
        {
            // The tray icon runs its own message loop through Application.Run on a background
            // STA thread, so StartAsync returns without waiting.
            var trayThread = new Thread(StartTrayIcon) { IsBackground = true };
            trayThread.SetApartmentState(ApartmentState.STA);
            trayThread.Start();
        }
        private static void StartTrayIcon()
        {
            // Create a simple tray menu with only one item.
            TrayContextMenu = new ContextMenu();
            TrayContextMenu.MenuItems.Add(0, new MenuItem("Exit", Exit_Click));

            // Create a tray icon from the application's icon file.
            trayIcon = new NotifyIcon
            {
                // Add menu to tray icon and show it.
                ContextMenu = TrayContextMenu,
                Icon = new Icon("./jalvonia.ico"),
                Text = "Cursor is locked to primary screen",
                Visible = true,

            };
            trayContext = SynchronizationContext.Current;
            // Blocks this thread for the life of the tray icon; the menu and balloon depend on
            // this loop.
            Application.Run();
        }

        public static ContextMenu TrayContextMenu { get => trayContextMenu; set => trayContextMenu = value; }

        private static void Exit_Click(object sender, EventArgs e)
        {
            Dispose();
            IsAppCloseRequest = true;
            // Environment.Exit does not return, so the lines after it never run; Dispose above has
            // already released the icon.
            Environment.Exit(0);
            // Hide tray icon, otherwise it will remain shown until user mouses over it.
            trayIcon.Dispose();
        }

        /// <summary>
        /// Requires StartTrayIcon to have made the icon first, otherwise this throws.
        /// </summary>
        public static void AddMessage(string cnp, string name)
        {
            trayContext.Post(_ =>
            {
                trayIcon.BalloonTipText = cnp;
                trayIcon.BalloonTipTitle = name;
                trayIcon.BalloonTipIcon = ToolTipIcon.Info;
                trayIcon.ShowBalloonTip(2000);
            }, null);
        }


        public static void Dispose()
        {
            trayContext.Send(_ =>
            {
                trayIcon.Icon?.Dispose();
                trayIcon.Dispose();
                TrayContextMenu.Dispose();
            }, null);
        }
    }
}
