using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using dralaNor;
using dralaNor.Properties;
using dralaNor.Views;
using Xunit;

namespace teldeZa.Tests
{
    public class FaxWizardTests : IDisposable
    {
        public void Dispose()
        {
            TestApp.CloseAll();
        }

        [Fact]
        public void PrintJobBecomesTheWizardsPdf()
        {
            // Converting a file that is not PostScript must throw ExternalException. The error is
            // recorded instead of failing the test, and the main PDF is deleted so the next
            // conversion has to recreate it.
            string notAJob = Path.Combine(TestApp.Folder, "notajob.ps");
            File.WriteAllText(notAJob, "hello, this is not a print job\n");
            Exception error = Record.Exception(() => Program.ConvertPrintJob(notAJob));
            File.Delete(Program.MainPdfPath);

            // Rebuilding from TestApp's job after the failure proves a failed conversion does not
            // block a later one; that job has two showpage operators, hence two pages.
            Program.ConvertPrintJob(TestApp.PrintJob);

            Assert.IsType<ExternalException>(error);
            Assert.Equal(2, FaxWizard_new.PageCount(Program.MainPdfPath));
        }

        [Fact]
        public void SendsThePrintedDocumentAsAFax()
        {
            FaxWizard_new wizard = TestApp.SignIn();
            Stubs.FaxService.Account account = TestApp.Service.FindAccount("demo@example.com");
            // Credit is read before sending so that the charge can be checked as a difference:
            // exactly 2 credits must be taken for this fax.
            int credit = account.Credit;
            TestApp.SetText(wizard, "txt_faxNumber", "+4930123456");
            TestApp.SetText(wizard, "txt_countryId", "49");
            TestApp.SetText(wizard, "txt_recipientName", "Bob");
            TestApp.SetText(wizard, "txt_senderName", "Alice");

            TestApp.Click(wizard, "btn_send");

            TestApp.WaitFor(() => TestApp.GetText(wizard, "lbl_status") == "Fax status: sent");
            Stubs.FaxService.Fax fax = TestApp.Service.Faxes.Last();
            Assert.True(fax.Sent);
            Assert.Equal("+4930123456", fax.FaxNumber);
            Assert.Equal("Bob", fax.Recipient);
            Assert.Equal(File.ReadAllBytes(Program.MainPdfPath), fax.Document);
            Assert.Equal(credit - 2, account.Credit);
        }

        [Fact]
        public void AFaxTheServiceRefusesShowsItsMessageAndStops()
        {
            FaxWizard_new wizard = TestApp.SignIn();
            int faxes = TestApp.Service.Faxes.Count();

            // Nothing is typed into this fresh wizard, so the send is refused with that message,
            // no fax is added and the status label stays empty.
            TestApp.Click(wizard, "btn_send");

            Assert.Equal("Please enter a valid fax number.", TestApp.Answer("OK"));
            Assert.Equal(faxes, TestApp.Service.Faxes.Count());
            Assert.Equal("", TestApp.GetText(wizard, "lbl_status"));
        }

        [Fact]
        public void LogoutUnlinksTheDeviceAndShowsTheLoginForm()
        {
            FaxWizard_new wizard = TestApp.SignIn();

            TestApp.Click(wizard, "btn_logout");

            Assert.Equal(Constants.msg_logout, TestApp.Answer("Yes"));
            TestApp.Find<dralaNor.commonFunctions.teldeZaLoginForm>();
            Assert.False(Settings.Default.isLogin);
            Assert.Equal("", Settings.Default.auth_key);
            Assert.Equal("", Constants.user_id);
            Assert.Null(TestApp.Service.FindAccount("demo@example.com").AuthKey);
        }
    }
}
