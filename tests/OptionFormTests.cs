using System;
using System.IO;
using System.Linq;
using dralaNor;
using dralaNor.commonFunctions;
using dralaNor.Views;
using Xunit;

namespace teldeZa.Tests
{
    public class OptionFormTests : IDisposable
    {
        public void Dispose()
        {
            TestApp.CloseAll();
        }

        [Fact]
        public void CancelThenSendFromTheWebUploadsThePdfThenLoginReturns()
        {
            // The count is taken first so that the wait looks for exactly one newly kept file.
            int kept = TestApp.Service.KeptFiles.Count;
            teldeZaLoginForm login = TestApp.Open(() => new teldeZaLoginForm());

            TestApp.Click(login, "btn_cancel");
            OptionForm options = TestApp.Find<OptionForm>();
            TestApp.Click(options, "btn_sendWeb");

            TestApp.WaitFor(() => TestApp.Service.KeptFiles.Count == kept + 1);
            Assert.Equal(File.ReadAllBytes(Program.MainPdfPath), TestApp.Service.KeptFiles.Last());

            TestApp.Click(options, "btn_login");
            TestApp.Find<teldeZaLoginForm>();
        }

        [Fact]
        public void AFailedUploadShowsAMessage()
        {
            string uploadUrl = Constants.fileUploadUrl;
            Constants.fileUploadUrl = TestApp.Service.BaseUrl + "outbound/noSuchCall";
            try
            {
                OptionForm options = TestApp.Open(() => new OptionForm());

                TestApp.Click(options, "btn_sendWeb");

                Assert.Equal("The document could not be uploaded. Please try again.", TestApp.Answer("OK"));
            }
            finally
            {
                Constants.fileUploadUrl = uploadUrl;
            }
        }
    }
}
