/*
 * Prints images to a named printer, one per portrait A4 page with zero margins. PrintImages stores
 * the list and resets the shared page index before calling Print, which raises PrintPageHandler
 * once per page. The handler scales the current image to fit, advances the index and asks for
 * another page until every image is drawn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace dralaNor
{
    public class ScanToPrint
    {
        /// <summary>
        /// Index of the next image to draw. PrintPageHandler shares it, and PrintImages resets it
        /// so each new print job starts again at the first image.
        /// </summary>
        private int _printPageIndex;
        private List<Image> scannedPages_images = new List<Image>();
        public void PrintImages(List<Image> images, string printerName)
        {
            try
            {
                if (images == null || images.Count == 0)
                {
                    MessageBox.Show("No scanned pages available for printing.", "Print Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                scannedPages_images = images;
                _printPageIndex = 0;

                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = printerName;

                // Set A4 size in hundredths of an inch: 8.27 x 11.69 inches
                PaperSize paperSize = new PaperSize("A4", 827, 1169);  // 8.27 x 11.69 inches
                pd.DefaultPageSettings.PaperSize = paperSize;
                pd.DefaultPageSettings.Landscape = false;  // Portrait mode
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pd.PrintPage += new PrintPageEventHandler(PrintPageHandler);
                // Prints without the progress dialog that the default controller shows.
                pd.PrintController = new StandardPrintController();
                pd.Print();
            }
            catch(Exception ex)
            {
                MessageBox.Show("teldeZa: Print to fax drivers are not installed.Please reinstall it and try again", "Oops!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void PrintPageHandler(object sender, PrintPageEventArgs e)
        {
            if (_printPageIndex < scannedPages_images.Count)
            {
                Image image = scannedPages_images[_printPageIndex];

                // Get the available print area (after margins)
                Rectangle printArea = e.MarginBounds;

                // Compares aspect ratios to choose which side limits the image. Example: a 1000 x
                // 2000 image on an 827 x 1169 area gives 0.5 against about 0.71, so the else
                // branch keeps the height at 1169 and sets the width to 584. The image is drawn
                // from the area's top-left corner.
                if ((double)image.Width / image.Height > (double)printArea.Width / printArea.Height)
                {
                    // Image is wider than the area: fit to the width
                    printArea.Height = (int)((double)image.Height / image.Width * printArea.Width);
                }
                else
                {
                    // Image is taller than the area: fit to the height
                    printArea.Width = (int)((double)image.Width / image.Height * printArea.Height);
                }
                e.Graphics.DrawImage(image, printArea);
                _printPageIndex++;
                e.HasMorePages = _printPageIndex < scannedPages_images.Count;
            }
            else
            {
                e.HasMorePages = false;
            }
        }

    }
}
