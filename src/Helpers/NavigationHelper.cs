/*
 * Opens a screen by the name that the WPF pages use: "Option" and "FaxWizard" are the Windows Forms
 * screens OptionForm and FaxWizard_new. Show runs a form on a thread of its own, as the login form
 * opens OptionForm, so that it outlives the screen that opened it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using dralaNor.Views;

namespace dralaNor.Helpers
{
    public static class NavigationHelper
    {
        private static readonly Dictionary<string, Func<Form>> screens = new Dictionary<string, Func<Form>>
        {
            { "Option", () => new OptionForm() },
            { "FaxWizard", () => new FaxWizard_new() }
        };

        public static void Navigate(string screen)
        {
            Show(screens[screen]);
        }

        public static void Show(Func<Form> create)
        {
            Thread formThread = new Thread(() => Application.Run(create()));
            formThread.SetApartmentState(ApartmentState.STA);
            formThread.Start();
        }
    }
}
