/*
 * Hosts a scanning page that lists WIA scanners, scans pages to image files in a working folder,
 * previews them with paging and zoom, and prints them before shutting the application down. Every
 * scan action goes through StartScanning, which either appends a new file or, when the retake flag
 * is set, overwrites the file of the page being shown. The path list and the current index are the
 * shared state: ShowPage moves the index and refreshes the preview and counters, and
 * UpdatePagination derives button states from both. Starting a fresh scan first deletes every
 * existing page file.
 */
using dralaNor.commonFunctions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WIA;

namespace dralaNor.Views
{
    public partial class ScannerControl : Page
    {
        public event EventHandler CloseRequested;
        private List<string> scannedPagesPaths = new List<string>();
        /// <summary>
        /// Zero-based index of the page in the preview; -1 means no page is shown, which also
        /// disables the Done, Retake and Scan More buttons.
        /// </summary>
        private int currentPageIndex = -1;
        /// <summary>
        /// Set by Retake_Click just before StartScanning and cleared in that method's finally
        /// block, so it affects only one scan even if the scan fails.
        /// </summary>
        private bool isRetake = false;
        private string imageExtension = ".jpeg";
        private List<string> scannerList = new List<string>();
        private Scanner_services selectedScanner;
        /// <summary>
        /// Holds only scanner devices, in the same order their names are added to ScannerComboBox,
        /// so a combo box index picks the matching device.
        /// </summary>
        private List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

        public ScannerControl()
        {
            InitializeComponent();
            ListScanners();
            UpdatePagination();
        }

        private void ListScanners()
        {
            DeviceManager deviceManager = new DeviceManager();
            // WIA collections are 1-based, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= deviceManager.DeviceInfos.Count; i++)
            {
                DeviceInfo info = deviceManager.DeviceInfos[i];
                if (info.Type == WiaDeviceType.ScannerDeviceType)
                {
                    deviceInfos.Add(info);
                    ScannerComboBox.Items.Add(info.Properties["Name"].get_Value().ToString());
                }
            }
        }

        private void StartScanning()
        {
            // Covers no selection (index -1) as well as an index with no matching device.
            if (ScannerComboBox.SelectedIndex < 0 || ScannerComboBox.SelectedIndex >= deviceInfos.Count)
            {
                MessageBox.Show("Please select a scanner device.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            selectedScanner = new Scanner_services(deviceInfos[ScannerComboBox.SelectedIndex]);
            try
            {
                ImageFile image = selectedScanner.ScanImage("{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}");
                if (image == null) return;

                string imagePath;
                // A retake reuses the current page's path; the old file is deleted first so
                // SaveFile can write under the same name and the page keeps its position.
                if (isRetake && currentPageIndex >= 0 && currentPageIndex < scannedPagesPaths.Count)
                {
                    imagePath = scannedPagesPaths[currentPageIndex];
                    if (File.Exists(imagePath))
                    {
                        File.Delete(imagePath);
                    }
                }
                else
                {
                    // New pages are numbered from the count, e.g. with two pages stored the next
                    // file gets suffix 3, is appended and becomes the current page.
                    imagePath = Path.Combine(Program.newSubdirectoryPath, "teldeZaScan_" + (scannedPagesPaths.Count + 1) + imageExtension);
                    scannedPagesPaths.Add(imagePath);
                    currentPageIndex = scannedPagesPaths.Count - 1;
                }

                image.SaveFile(imagePath);
                ShowPage(currentPageIndex);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Scanning failed: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                isRetake = false;
            }
        }

        private void ShowPage(int index)
        {
            if (index < 0 || index >= scannedPagesPaths.Count) return;
            currentPageIndex = index;


            // Reading the bytes into memory with OnLoad caching decodes the whole image before the
            // stream is disposed, so no handle stays on the file and it can later be deleted or
            // overwritten by a retake or clear.
            using (var stream = new MemoryStream(File.ReadAllBytes(scannedPagesPaths[index])))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
                PreviewImage.Source = bitmap;
            }
            RenderOptions.SetBitmapScalingMode(PreviewImage, BitmapScalingMode.HighQuality);

            currentLabel.Text = (currentPageIndex + 1).ToString();
            totalPages.Text = scannedPagesPaths.Count.ToString();
            UpdatePagination();
        }

        private void UpdatePagination()
        {
            // With three pages at index 0, Previous is off and Next is on; with no pages and index
            // -1 both are off, since -1 is not less than -1.
            PreviousButton.IsEnabled = currentPageIndex > 0;
            NextButton.IsEnabled = currentPageIndex < scannedPagesPaths.Count - 1;
            DoneButton.IsEnabled = RetakeButton.IsEnabled = ScanMoreButton.IsEnabled = scannedPagesPaths.Count > 0;
        }

        private void StartScan_Click(object sender, RoutedEventArgs e)
        {
            // A new scan session discards earlier pages and their files before scanning page one.
            if (scannedPagesPaths.Count > 0)
            {
                ClearAllScans();
            }
            StartScanning();
        }

        private void ClearAllScans()
        {
            try
            {
                if (PreviewImage.Source != null)
                {
                    PreviewImage.Source = null;
                }

                foreach (string path in scannedPagesPaths)
                {
                    // A file that can't be deleted is logged and skipped, so the remaining files
                    // are still removed and the list is still cleared.
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                    catch (Exception exFile)
                    {
                        Console.WriteLine("Failed to delete " + path + ": " + exFile.Message);
                    }
                }

                scannedPagesPaths.Clear();
                // Both counters show "0" after clearing, because the count is taken from the
                // emptied list.
                currentLabel.Text = totalPages.Text = scannedPagesPaths.Count.ToString();

                currentPageIndex = -1;
                UpdatePagination();
                isRetake = false;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Failed to clear scans: " + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void Retake_Click(object sender, RoutedEventArgs e)
        {

            if (currentPageIndex < 0)
            {
                System.Windows.Forms.MessageBox.Show("Please scan a document first.", "Scan Required", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // The preview stays empty while the page is rescanned; ShowPage fills it again only if
            // the scan succeeds.
            if (PreviewImage.Source != null)
            {
                PreviewImage.Source = null;
            }
            isRetake = true;
            StartScanning();
        }

        private void ScanMore_Click(object sender, RoutedEventArgs e)
        {
            if (currentPageIndex < 0)
            {
                MessageBox.Show("Please scan a document first.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            StartScanning();
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            if (scannedPagesPaths.Count == 0)
            {
                MessageBox.Show("Please scan a document first.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // PrintImage reads scannedPagesPaths, so it has to run before the list is cleared; the
            // application is then shut down.
            PrintImage();
            scannedPagesPaths.Clear();
            PreviewImage.Source = null;
            System.Windows.Application.Current.Shutdown();
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(currentPageIndex - 1);
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(currentPageIndex + 1);
        }

        private void PrintImage()
        {
            var printer = new ScanToPrint();
            var bitmaps = commonFunctions.functions.ConvertPathsToImages(scannedPagesPaths);
            printer.PrintImages(bitmaps, "teldeZa - Print to Fax");
        }

        private double _currentScale = 1.0;
        private void PreviewImage_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Ctrl+wheel zooms in 0.1 steps; zooming out is applied only while the scale is
                // above 1.0, e.g. 1.2 drops to 1.1 and then to about 1.0, where further zoom-out
                // is ignored.
                if (e.Delta > 0) { _currentScale += 0.1; }
                else if (e.Delta < 0 && _currentScale > 1.0) { _currentScale -= 0.1; }
                PreviewImage.LayoutTransform = new System.Windows.Media.ScaleTransform(_currentScale, _currentScale);
                // Marking the event handled keeps the Ctrl+wheel from also being processed by
                // parent elements.
                e.Handled = true;
            }
        }

        private void btn_prinKB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help page in the default browser through the shell; any launch error
                // is silently ignored.
                Process.Start(new ProcessStartInfo { FileName = "https://www.help-center.example/print-to-fax-from-windows/", UseShellExecute = true });
            }
            catch (Exception) { }
        }

        private void btn_scanKB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the print help button, for the scanning help page.
                Process.Start(new ProcessStartInfo { FileName = "https://www.help-center.example/how-to-scan-and-send-a-fax/", UseShellExecute = true });
            }
            catch (Exception) { }
        }
    }
}
