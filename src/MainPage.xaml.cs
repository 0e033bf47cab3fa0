/*
 * The program's WPF window: started with no file, Program runs it, and it shows the scan screen.
 * Pages reach it through Instance. Runs on Windows only.
 */
using System.Windows;
using dralaNor.Views;

namespace dralaNor
{
    public partial class MainPage : Window
    {
        public static MainPage Instance { get; private set; }

        public MainPage()
        {
            InitializeComponent();
            Instance = this;
            MainFrame.Navigate(new ScannerControl());
        }
    }
}
