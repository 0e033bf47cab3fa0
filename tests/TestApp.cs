using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using dralaNor;
using dralaNor.commonFunctions;
using dralaNor.Views;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace teldeZa.Tests
{
    /// <summary>
    /// What Program sets up at start, for the tests: a working folder holding a two-page print job
    /// converted to TeldeZaMainPDF.pdf, and the service pointed at the fax service stand-in on a
    /// loopback port.
    /// </summary>
    static class TestApp
    {
        private static Control ui;
        public static readonly Stubs.FaxService Service;
        public static readonly string Folder;
        public static readonly string PrintJob;

        static TestApp()
        {
            // Program's main thread: the forms run under its message loop, and under Mono the
            // awaits of every form return to it, as to the thread that made the first control.
            Control control = null;
            Thread main = new Thread(() =>
            {
                Control created = new Control();
                created.CreateControl();
                control = created;
                Application.Run();
            });
            main.IsBackground = true;
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            WaitFor(() => control != null);
            ui = control;

            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "teldeZa_tests_" + Guid.NewGuid().ToString("N"))).FullName;
            Program.newSubdirectoryPath = Folder;
            PrintJob = Path.Combine(Folder, "job.ps");
            File.WriteAllText(PrintJob, "%!PS\n/Helvetica findfont 24 scalefont setfont\n72 720 moveto (Page one) show showpage\n72 720 moveto (Page two) show showpage\n");
            Program.ConvertPrintJob(PrintJob);

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Service = new Stubs.FaxService(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt"));
            Service.Start();
            Constants.MainUrl_2 = Service.BaseUrl;
            Constants.fileUploadUrl = Service.BaseUrl + "outbound/getFileUrl";
        }

        /// <summary>
        /// Shows the form on the main thread.
        /// </summary>
        public static T Open<T>(Func<T> create) where T : Form
        {
            return (T)ui.Invoke((Func<T>)(() =>
            {
                T form = create();
                form.Show();
                return form;
            }));
        }

        /// <summary>
        /// Signs in to the demo account on the login form, answers the success message and gives
        /// back the fax wizard that the login form opens.
        /// </summary>
        public static FaxWizard_new SignIn()
        {
            SubmitLogin("demo@example.com", "secret123");
            Assert.Equal("You have successfully logged in to your teldeZa account.", Answer("OK"));
            return Find<FaxWizard_new>();
        }

        public static void SubmitLogin(string email, string password)
        {
            teldeZaLoginForm login = Open(() => new teldeZaLoginForm());
            SetText(login, "emailtextBox", email);
            SetText(login, "txtPassword", password);
            Click(login, "loginbutton");
        }

        public static T Find<T>() where T : Form
        {
            T form = null;
            WaitFor(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null);
            return form;
        }

        public static void SetText(Form form, string name, string text)
        {
            form.Invoke((Action)(() => form.Controls.Find(name, true)[0].Text = text));
        }

        public static string GetText(Form form, string name)
        {
            return (string)form.Invoke((Func<string>)(() => form.Controls.Find(name, true)[0].Text));
        }

        public static void Click(Form form, string buttonName)
        {
            form.BeginInvoke((Action)(() => ((Button)form.Controls.Find(buttonName, true)[0]).PerformClick()));
        }

        /// <summary>
        /// Waits for a message box, presses its button of that caption and gives back its text.
        /// </summary>
        public static string Answer(string button)
        {
            Form box = null;
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible)) != null);
            Type type = box.GetType();
            string text = (string)type.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            Button[] buttons = (Button[])type.GetField("buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            box.BeginInvoke((Action)(() => buttons.First(b => b != null && b.Text == button).PerformClick()));
            WaitFor(() => !box.Visible);
            return text;
        }

        public static Task<string> AnswerLater(string button)
        {
            return Task.Run(() => Answer(button));
        }

        public static void WaitFor(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("The program did not get there in time.");
                }
                Thread.Sleep(50);
            }
        }

        public static void CloseAll()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated).ToList())
            {
                form.BeginInvoke((Action)form.Close);
            }
            WaitFor(() => !Application.OpenForms.Cast<Form>().Any(f => f.Visible));
        }
    }
}
