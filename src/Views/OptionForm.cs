/*
 * The options screen that the login form's Cancel opens: the two ways on. Login opens the login
 * form again. Send from the web uploads the converted print job without signing in here and opens
 * the service's web page with it attached in the browser.
 */
namespace dralaNor.Views
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using dralaNor.commonFunctions;
    using dralaNor.Helpers;

    /// <summary>
    /// Login hands over to a login form on its own thread and closes this one. Send from the web
    /// keeps this form open, uploads Program.MainPdfPath and, given a non-empty address back, opens
    /// Constants.fileAttachUrl with that address appended.
    /// </summary>
    public class OptionForm : Form
    {
        private Label label1;
        private Button btn_login;
        private Button btn_sendWeb;

        public OptionForm()
        {
            InitializeComponent();
        }

        private void btn_login_Click(object sender, EventArgs e)
        {
            NavigationHelper.Show(() => new teldeZaLoginForm());
            Close();
        }

        private async void btn_sendWeb_Click(object sender, EventArgs e)
        {
            // Nothing after the upload touches this form, so it goes on off the UI thread: under
            // Mono the awaits of a form return to the first UI thread, which may be gone by now.
            string fileUrl;
            try
            {
                fileUrl = await API_calls.Send_file_server(Program.MainPdfPath).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A thrown upload is folded into the empty-address case, so both end in the same
                // error message.
                fileUrl = "";
            }
            if (fileUrl == "")
            {
                MessageBox.Show("The document could not be uploaded. Please try again.", Constants.App_name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            try
            {
                // UseShellExecute lets the shell open the address in the default browser; without
                // it the URL would be taken as a program to run.
                Process.Start(new ProcessStartInfo { FileName = Constants.fileAttachUrl + fileUrl, UseShellExecute = true });
            }
            catch (Exception) { }
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.btn_login = new Button();
            this.btn_sendWeb = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Calibri", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(43, 20);
            this.label1.Name = "label1";
            this.label1.Text = "How do you want to send?";
            // 
            // btn_login
            // 
            this.btn_login.BackColor = Color.FromArgb(0, 159, 218);
            this.btn_login.FlatAppearance.BorderSize = 0;
            this.btn_login.FlatStyle = FlatStyle.Flat;
            this.btn_login.Font = new Font("Calibri", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btn_login.ForeColor = SystemColors.Control;
            this.btn_login.Location = new Point(47, 90);
            this.btn_login.Name = "btn_login";
            this.btn_login.Size = new Size(373, 38);
            this.btn_login.TabIndex = 1;
            this.btn_login.Text = "Login";
            this.btn_login.UseVisualStyleBackColor = false;
            this.btn_login.Click += new EventHandler(this.btn_login_Click);
            // 
            // btn_sendWeb
            // 
            this.btn_sendWeb.BackColor = Color.FromArgb(0, 159, 218);
            this.btn_sendWeb.FlatAppearance.BorderSize = 0;
            this.btn_sendWeb.FlatStyle = FlatStyle.Flat;
            this.btn_sendWeb.Font = new Font("Calibri", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btn_sendWeb.ForeColor = SystemColors.Control;
            this.btn_sendWeb.Location = new Point(47, 145);
            this.btn_sendWeb.Name = "btn_sendWeb";
            this.btn_sendWeb.Size = new Size(373, 38);
            this.btn_sendWeb.TabIndex = 2;
            this.btn_sendWeb.Text = "Send from the web";
            this.btn_sendWeb.UseVisualStyleBackColor = false;
            this.btn_sendWeb.Click += new EventHandler(this.btn_sendWeb_Click);
            // 
            // OptionForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(479, 220);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btn_login);
            this.Controls.Add(this.btn_sendWeb);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = dralaNor.Properties.Resources.iFaxicon;
            this.MaximizeBox = false;
            this.Name = "OptionForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "teldeZa - Print to Fax";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
