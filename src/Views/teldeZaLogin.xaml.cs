/*
 * Code-behind for the login page. It checks that both fields are filled and that the email matches
 * a pattern, then runs a network check and the login call off the UI thread. The JSON reply is
 * read for status, message and data. Status "1" copies the user id and auth key into Constants and
 * saved settings, marks the user logged in and navigates to FaxWizard. Status "0" shows the
 * server's message and saves a logged-out flag. A password watermark is hidden while the box has
 * text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using dralaNor.commonFunctions;
using dralaNor.Helpers;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace dralaNor.Views
{
    /// <summary>
    /// Interaction logic for teldeZaLogin.xaml
    /// </summary>
    public partial class teldeZaLogin : Page
    {
        public teldeZaLogin()
        {
            InitializeComponent();
            // Every construction of this page resizes the shared main window to 400 by 400.
            MainPage.Instance.Height = 400;
            MainPage.Instance.Width = 400;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("Option");
        }
        private async void loginbutton_Click(object sender, RoutedEventArgs e)
        {
            object json = null;
            string email = emailtextBox.Text;
            string password = txtPassword.Password;

            if (email != "" && password != "")
            {
                if (IsValidEmail(email))
                {
                    // The lambda runs on a thread-pool thread and writes the captured json
                    // variable. Awaiting it returns to the UI thread, so the message boxes and
                    // navigation below run there. If no network is reported, the check says so,
                    // json stays null and the handler ends.
                    await Task.Run(async () =>
                    {
                        if (await commonFunctions.functions.isNetworkAvailable())
                        {
                            json = API_calls.login_api(email, password);
                        }
                    });

                    if (json != null)
                    {
                        #region API Response

                        JObject jsonData = JObject.Parse(json.ToString());
                        JToken message = jsonData["message"];
                        string body = message["desc"].ToString();
                        string title = message["title"].ToString();
                        string status = jsonData["status"].ToString();
                        // Status is compared as text; any value other than "1" or "0" leaves the
                        // settings unchanged.
                        if (status == "1")
                        {
                            body = "You have successfully logged in to your teldeZa account.";
                            MessageBox.Show(body, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // Each entry in data overwrites the same fields, so with several
                            // entries the last one's user_id and auth_key are kept.
                            foreach (JToken item in jsonData["data"].ToArray())
                            {
                                Constants.user_id = item["user_id"].ToString();
                                Constants.auth_key = item["auth_key"].ToString();
                                dralaNor.Properties.Settings.Default.user_id = Constants.user_id;
                                dralaNor.Properties.Settings.Default.auth_key = Constants.auth_key;
                                dralaNor.Properties.Settings.Default.Save();
                            }
                            Constants.isLogin = true;
                            Constants.Login_Email = email;
                            dralaNor.Properties.Settings.Default.isLogin = Constants.isLogin;
                            dralaNor.Properties.Settings.Default.Login_Email = Constants.Login_Email;
                            dralaNor.Properties.Settings.Default.Save();


                            logger.ApplicationLog("loginbutton_Click", "$ Login success");
                            logger.ApplicationLog("loginbutton_Click", "User Email Id : " + Constants.Login_Email);

                            NavigationHelper.Navigate("FaxWizard");
                        }
                        else if (status == "0")
                        {
                            // The stored user_id and auth_key are left as they were; only the
                            // logged-in flag is cleared and saved.
                            MessageBox.Show(body, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            Constants.isLogin = false;
                            dralaNor.Properties.Settings.Default.isLogin = Constants.isLogin;
                            dralaNor.Properties.Settings.Default.Save();
                        }
                        #endregion
                    }
                }
                else
                {
                    MessageBox.Show("Please enter valid teldeZa Email.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("Please enter Email and Password.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private bool IsValidEmail(string email)
        {
            string pattern = @"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$";
            return System.Text.RegularExpressions.Regex.IsMatch(email, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The watermark text sits under the transparent PasswordBox, so it shows only while
            // the box is empty.
            if (!string.IsNullOrEmpty(txtPassword.Password))
            {
                passwordWatermark.Visibility = Visibility.Collapsed;
            }
            else
            {
                passwordWatermark.Visibility = Visibility.Visible;
            }
        }
    }
}
