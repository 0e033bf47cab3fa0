/*
 * The start. Started with a file (the print job that the fax printer hands over), it converts the
 * job to TeldeZaMainPDF.pdf in a working folder of its own and opens the fax wizard when the user
 * is already signed in, else the login form; a job that Ghostscript can't convert is reported and
 * the program ends. Started with no file, it opens the scan screen.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using dralaNor.commonFunctions;
using dralaNor.Views;

namespace dralaNor
{
    static class Program
    {
        /// <summary>
        /// This run's working folder under the user's temp folder: the converted print job and
        /// the scanned pages are written there.
        /// </summary>
        public static string newSubdirectoryPath;

        public static string MainPdfPath
        {
            get { return Path.Combine(newSubdirectoryPath, "TeldeZaMainPDF.pdf"); }
        }

        [STAThread]
        static void Main(string[] args)
        {
            newSubdirectoryPath = Path.Combine(Path.GetTempPath(), "teldeZa_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(newSubdirectoryPath);

            functions.getUserData();
            Constants.HardwareId = functions.DeviceID();
            try
            {
                functions.GetWindowsOS_WINRT();
            }
            catch (Exception)
            {
                // Off Windows there is no WinRT type to ask; Constants.DeviceVersion keeps its default.
            }

            string apiUrl = Environment.GetEnvironmentVariable("TELDEZA_API_URL");
            if (!string.IsNullOrEmpty(apiUrl))
            {
                Constants.MainUrl_2 = apiUrl.TrimEnd('/') + "/";
                Constants.fileUploadUrl = Constants.MainUrl_2 + "outbound/getFileUrl";
            }

            if (args.Length == 0)
            {
                RunScanScreen();
                return;
            }

            try
            {
                ConvertPrintJob(args[0]);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The print job could not be converted to PDF: " + ex.Message, Constants.App_name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (Constants.isLogin)
            {
                API_calls.auto_login().Wait();
                Application.Run(new FaxWizard_new());
            }
            else
            {
                Application.Run(new teldeZaLoginForm());
            }
        }

        /// <summary>
        /// Writes the print job as TeldeZaMainPDF.pdf in the working folder; throws when Ghostscript
        /// can't.
        /// </summary>
        public static void ConvertPrintJob(string printJobPath)
        {
            GhostScript64.CallAPI(new[]
            {
                "gs", "-q", "-dNOPAUSE", "-dBATCH", "-dSAFER", "-sDEVICE=pdfwrite",
                "-sOutputFile=" + MainPdfPath, printJobPath
            });
        }

        /// <summary>
        /// Kept apart so that the print-job path never loads WPF, which Mono lacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunScanScreen()
        {
            new System.Windows.Application().Run(new MainPage());
        }
    }
}
