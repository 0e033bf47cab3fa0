using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using dralaNor;
using dralaNor.commonFunctions;
using WIA;
using Xunit;

namespace teldeZa.Tests
{
    public class ScanTests
    {
        private const string JpegFormat = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";

        [Fact]
        public void ScannedPagesAreLoadedForPrintingAndTheirFilesCanGo()
        {
            // Two blank pages, one portrait (120x170) and one landscape (170x120), so that their
            // order can be checked. The variable is set before DeviceManager is built because its
            // constructor reads it, and the feeder sorts by name, so 1.png comes first.
            string feeder = Directory.CreateDirectory(Path.Combine(TestApp.Folder, "feeder")).FullName;
            new Bitmap(120, 170).Save(Path.Combine(feeder, "1.png"), ImageFormat.Png);
            new Bitmap(170, 120).Save(Path.Combine(feeder, "2.png"), ImageFormat.Png);
            Environment.SetEnvironmentVariable("TELDEZA_SCANNER_DIR", feeder);
            DeviceInfo scanner = new DeviceManager().DeviceInfos[1];
            List<string> paths = new List<string>();

            for (int page = 1; page <= 2; page++)
            {
                // A new Scanner_services is made for each page, but the same DeviceInfo keeps its
                // count of pages taken, so the second scan gets 2.png.
                ImageFile image = new Scanner_services(scanner).ScanImage(JpegFormat);
                paths.Add(Path.Combine(TestApp.Folder, "teldeZaScan_" + page + ".jpeg"));
                image.SaveFile(paths.Last());
            }
            List<Image> images = functions.ConvertPathsToImages(paths);
            // The files are deleted before the images are used. The final Bitmap copy checks that
            // the loaded images no longer need their files.
            paths.ForEach(File.Delete);

            Assert.Equal(new[] { new Size(120, 170), new Size(170, 120) }, images.Select(i => i.Size));
            Assert.Equal(ImageFormat.Jpeg.Guid, images[0].RawFormat.Guid);
            Assert.Equal(120, new Bitmap(images[0]).Width);
        }

        [Fact]
        public void PrintingToAMissingFaxPrinterShowsTheDriversMessage()
        {
            // PrintImages is expected to show a message box and wait for it, so the answer is
            // started on another task beforehand. The text is then compared character for
            // character.
            Task<string> message = TestApp.AnswerLater("OK");

            new ScanToPrint().PrintImages(new List<Image> { new Bitmap(10, 10) }, "teldeZa - Print to Fax");

            Assert.Equal("teldeZa: Print to fax drivers are not installed.Please reinstall it and try again", message.Result);
        }
    }
}
