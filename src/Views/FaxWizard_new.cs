/*
 * Sends the printed document as a fax. The document is TeldeZaMainPDF.pdf, which Program made in
 * the working folder, and its page count is that PDF's. Send prepares the fax with the service,
 * uploads the PDF to the address that the prepare reply gives, sends the fax with what that reply
 * returned and shows the status that the service then reports. A reply with status "0" shows the
 * service's message, as the login form does, and the sending stops there. Logout unlinks this
 * device from the account, clears the saved session and shows the login form again.
 */
namespace dralaNor.Views
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using dralaNor.commonFunctions;
    using dralaNor.Helpers;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The send handler chains prepare, upload, send and status. Each service call goes through
    /// CallService and each reply through IsAccepted; any failed step returns early, and the
    /// finally block turns Send back on. Form fields and the page count are copied into locals
    /// before the first await, so edits made during a send don't reach it. The first data entry of
    /// the prepare reply supplies the ob_id, upload address, credit and payment values that the
    /// later steps reuse.
    /// </summary>
    public class FaxWizard_new : Form
    {
        private Label label1;
        private Label lbl_faxNumber;
        private TextBox txt_faxNumber;
        private Label lbl_countryId;
        private TextBox txt_countryId;
        private Label lbl_recipientName;
        private TextBox txt_recipientName;
        private Label lbl_senderName;
        private TextBox txt_senderName;
        private Label lbl_pages;
        private Label lbl_status;
        private Button btn_send;
        private Button btn_logout;

        public FaxWizard_new()
        {
            InitializeComponent();
            // Counted once, when the form is built; the send handler counts again, so the service
            // gets the count of the file as it is at that moment.
            lbl_pages.Text = "Pages: " + PageCount(Program.MainPdfPath);
        }

        /// <summary>
        /// Counts the page objects of the PDF; a missing PDF has none.
        /// </summary>
        internal static int PageCount(string pdfPath)
        {
            if (!File.Exists(pdfPath))
            {
                return 0;
            }
            // ISO-8859-1 maps every byte to exactly one char, so binary streams decode without
            // errors and the regex below can scan the raw bytes.
            string pdf = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(pdfPath));
            // The negative lookahead drops the page-tree nodes: "/Type /Page" and "/Type/Page"
            // match, but "/Type /Pages" does not, because the s after Page is a letter.
            return Regex.Matches(pdf, @"/Type\s*/Page(?![A-Za-z])").Count;
        }

        private async void btn_send_Click(object sender, EventArgs e)
        {
            string faxNumber = txt_faxNumber.Text;
            string countryId = txt_countryId.Text;
            string recipientName = txt_recipientName.Text;
            string senderName = txt_senderName.Text;
            string pdfPath = Program.MainPdfPath;
            string pages = PageCount(pdfPath).ToString();
            // Disabled before the first await so a second click can't start a parallel send; the
            // finally block re-enables it on every exit path, early returns included.
            btn_send.Enabled = false;
            try
            {
                // The lambda uses the locals captured above, not the text boxes, since CallService
                // runs it on a pool thread where WinForms controls must not be touched.
                JObject reply = await CallService(() => API_calls.Fax_prepare(faxNumber, pages, "", countryId));
                if (!IsAccepted(reply))
                {
                    return;
                }
                // Only the first data entry is read; its ob_id ties the upload, send and status
                // calls to the same fax.
                JToken prepared = reply["data"][0];
                string obId = prepared["ob_id"].ToString();

                HttpStatusCode uploaded;
                try
                {
                    uploaded = await API_calls.Upload_fileAsync(prepared["upload_url"].ToString(), pdfPath);
                }
                catch (Exception)
                {
                    // A thrown upload becomes a non-OK status, so it ends in the same message box
                    // as a refused one.
                    uploaded = HttpStatusCode.ServiceUnavailable;
                }
                if (uploaded != HttpStatusCode.OK)
                {
                    MessageBox.Show("The document could not be uploaded. Please try again.", Constants.App_name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                string localFaxId = DateTime.Now.Ticks.ToString();
                reply = await CallService(() => API_calls.Send_Fax(faxNumber, pages, obId, countryId, senderName, recipientName,
                    localFaxId, prepared["required_credit"].ToString(), prepared["payment_by"].ToString()));
                if (!IsAccepted(reply))
                {
                    return;
                }

                reply = await CallService(() => API_calls.Fax_status(obId));
                if (IsAccepted(reply))
                {
                    lbl_status.Text = "Fax status: " + reply["data"][0]["status"];
                }
            }
            finally
            {
                btn_send.Enabled = true;
            }
        }

        /// <summary>
        /// Runs a service call off the UI thread; no answer gives null.
        /// </summary>
        private static async Task<JObject> CallService(Func<object> call)
        {
            // The blocking call runs on the thread pool, and the await resumes on the UI thread,
            // so callers can update controls afterwards. The result is turned into text and
            // reparsed, so both a JSON string and an object whose ToString gives JSON are
            // accepted.
            object json = await Task.Run(call);
            return json == null ? null : JObject.Parse(json.ToString());
        }

        /// <summary>
        /// True for status "1"; for status "0" the service's message is shown first.
        /// </summary>
        private static bool IsAccepted(JObject reply)
        {
            if (reply == null)
            {
                return false;
            }
            // Only "1" passes and only "0" shows a message; a status of "2", for example, returns
            // false with nothing shown.
            string status = reply["status"].ToString();
            if (status == "0")
            {
                JToken message = reply["message"];
                MessageBox.Show(message["desc"].ToString(), message["title"].ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return status == "1";
        }

        private async void btn_logout_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Constants.msg_logout, Constants.App_name, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // The call's return value is ignored; once it returns, the local session is cleared
            // whatever the service answered.
            await Task.Run(() => API_calls.logout_api());

            Constants.user_id = "";
            Constants.auth_key = "";
            Constants.isLogin = false;
            dralaNor.Properties.Settings.Default.user_id = Constants.user_id;
            dralaNor.Properties.Settings.Default.auth_key = Constants.auth_key;
            dralaNor.Properties.Settings.Default.isLogin = Constants.isLogin;
            dralaNor.Properties.Settings.Default.Save();

            // The login form gets a thread and message loop of its own, so it stays open after
            // Close ends the loop this form runs in.
            NavigationHelper.Show(() => new teldeZaLoginForm());
            Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.lbl_faxNumber = new Label();
            this.txt_faxNumber = new TextBox();
            this.lbl_countryId = new Label();
            this.txt_countryId = new TextBox();
            this.lbl_recipientName = new Label();
            this.txt_recipientName = new TextBox();
            this.lbl_senderName = new Label();
            this.txt_senderName = new TextBox();
            this.lbl_pages = new Label();
            this.lbl_status = new Label();
            this.btn_send = new Button();
            this.btn_logout = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Calibri", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(43, 20);
            this.label1.Name = "label1";
            this.label1.Text = "Send a fax";
            // 
            // fields: a label above each text box
            // 
            AddField(this.lbl_faxNumber, this.txt_faxNumber, "lbl_faxNumber", "txt_faxNumber", "Fax number", 80);
            AddField(this.lbl_countryId, this.txt_countryId, "lbl_countryId", "txt_countryId", "Country id", 145);
            AddField(this.lbl_recipientName, this.txt_recipientName, "lbl_recipientName", "txt_recipientName", "Recipient name", 210);
            AddField(this.lbl_senderName, this.txt_senderName, "lbl_senderName", "txt_senderName", "Sender name", 275);
            // 
            // lbl_pages
            // 
            this.lbl_pages.AutoSize = true;
            this.lbl_pages.Font = new Font("Calibri", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbl_pages.Location = new Point(47, 345);
            this.lbl_pages.Name = "lbl_pages";
            // 
            // lbl_status
            // 
            this.lbl_status.AutoSize = true;
            this.lbl_status.Font = new Font("Calibri", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbl_status.Location = new Point(47, 375);
            this.lbl_status.Name = "lbl_status";
            // 
            // btn_logout
            // 
            this.btn_logout.BackColor = Color.FromArgb(0, 159, 218);
            this.btn_logout.FlatAppearance.BorderSize = 0;
            this.btn_logout.FlatStyle = FlatStyle.Flat;
            this.btn_logout.Font = new Font("Calibri", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btn_logout.ForeColor = SystemColors.Control;
            this.btn_logout.Location = new Point(47, 415);
            this.btn_logout.Name = "btn_logout";
            this.btn_logout.Size = new Size(160, 38);
            this.btn_logout.TabIndex = 9;
            this.btn_logout.Text = "Logout";
            this.btn_logout.UseVisualStyleBackColor = false;
            this.btn_logout.Click += new EventHandler(this.btn_logout_Click);
            // 
            // btn_send
            // 
            this.btn_send.BackColor = Color.FromArgb(0, 159, 218);
            this.btn_send.FlatAppearance.BorderSize = 0;
            this.btn_send.FlatStyle = FlatStyle.Flat;
            this.btn_send.Font = new Font("Calibri", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btn_send.ForeColor = SystemColors.Control;
            this.btn_send.Location = new Point(260, 415);
            this.btn_send.Name = "btn_send";
            this.btn_send.Size = new Size(160, 38);
            this.btn_send.TabIndex = 8;
            this.btn_send.Text = "Send";
            this.btn_send.UseVisualStyleBackColor = false;
            this.btn_send.Click += new EventHandler(this.btn_send_Click);
            // 
            // FaxWizard_new
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(479, 480);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lbl_pages);
            this.Controls.Add(this.lbl_status);
            this.Controls.Add(this.btn_send);
            this.Controls.Add(this.btn_logout);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = dralaNor.Properties.Resources.iFaxicon;
            this.MaximizeBox = false;
            this.Name = "FaxWizard_new";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "teldeZa - Print to Fax";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void AddField(Label label, TextBox textBox, string labelName, string textBoxName, string caption, int top)
        {
            label.AutoSize = true;
            label.Font = new Font("Calibri", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label.ForeColor = SystemColors.ControlDarkDark;
            label.Location = new Point(47, top);
            label.Name = labelName;
            label.Text = caption;
            textBox.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            textBox.Location = new Point(47, top + 25);
            textBox.Name = textBoxName;
            textBox.Size = new Size(373, 27);
            // TabIndex is the control count before this pair is added, so it rises by two per
            // call. InitializeComponent calls AddField before adding label1 and the buttons, so
            // the four boxes get 0, 2, 4 and 6, and the buttons then take 8 and 9.
            textBox.TabIndex = this.Controls.Count;
            this.Controls.Add(label);
            this.Controls.Add(textBox);
        }
    }
}
