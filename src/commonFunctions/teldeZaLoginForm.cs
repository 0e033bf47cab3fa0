/*
 * Signs a user in: the email and password are checked locally, then sent to a login call on a
 * background task, and the JSON reply decides what happens next. On status "1", every entry in the
 * reply's data array writes user_id and auth_key to shared Constants and saved settings. The fax
 * wizard is then shown, and this form stays hidden until the wizard closes, when it closes too. On
 * status "0", the service's message is shown and the login flag is cleared. The borderless window
 * is dragged by a thin top strip, ignores maximize, and asks before ending the application.
 */
namespace dralaNor.commonFunctions
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using dralaNor;
    using dralaNor.Views;
    using Newtonsoft.Json.Linq;

    public class teldeZaLoginForm : Form
    {
        /// <summary>
        /// Set by the drag strip's MouseDown and cleared on MouseUp; MouseMove moves the form only
        /// while it is true.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// Cursor position inside the drag strip at MouseDown, kept as the fixed grab offset for
        /// the whole drag.
        /// </summary>
        private Point lastLocation;

        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MAXIMIZE = 0xF030;

        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Panel panel4;
        private TextBox txtPassword;
        private TextBox emailtextBox;
        private Label userNameLabel;
        private Label password;
        private Button loginbutton;
        private Label label1;
        private Button closeButton;
        private Panel panel2;
        private PictureBox pictureBox1;
        private Button btn_cancel;

        protected override void WndProc(ref Message m)
        {
            // Maximize arrives as WM_SYSCOMMAND with SC_MAXIMIZE in WParam; returning without
            // calling the base procedure drops the message, so the fixed-size borderless layout is
            // never stretched.
            if (m.Msg == WM_SYSCOMMAND && (int)m.WParam == SC_MAXIMIZE)
            {
                return; // Ignore maximize attempts
            }
            base.WndProc(ref m);
        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams handleParam = base.CreateParams;
                // OR-ing the bit into ClassStyle keeps every class style the base already set.
                handleParam.ClassStyle = handleParam.ClassStyle | 0x00020000; //CS_DROPSHADOW
                return handleParam;
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        public teldeZaLoginForm()
        {
            // Designer controls must exist first, because the drag strip handlers and the
            // separator line below read panel1 and the text boxes.
            InitializeComponent();

            Panel topBar = new Panel();
            topBar.BackColor = Color.FromArgb(0, 159, 218);
            topBar.Dock = DockStyle.Top;
            topBar.Height = 10;
            this.Controls.Add(topBar);

            topBar.MouseDown += (sender, e) =>
            {
                isDragging = true;
                lastLocation = e.Location;
            };

            topBar.MouseMove += (sender, e) =>
            {
                if (isDragging)
                {
                    // The strip moves with the form, so e stays relative to the strip; grabbed at
                    // (30, 4) and moved to (50, 6), the form shifts by (20, 2), keeping the grab
                    // point under the cursor.
                    this.Location = new Point(
                        this.Location.X - lastLocation.X + e.X,
                        this.Location.Y - lastLocation.Y + e.Y);
                    // Update repaints invalidated areas at once so the window redraws during the
                    // drag rather than after it.
                    this.Update();
                }
            };

            topBar.MouseUp += (sender, e) =>
            {
                isDragging = false;
            };


            emailtextBox.ForeColor = Color.Gray;
            txtPassword.ForeColor = Color.Gray;
            emailtextBox.GotFocus += this.RemoveText;
            txtPassword.GotFocus += this.RemoveText;
            // Masking is on from the start, so the password is never shown as plain text while
            // typing.
            txtPassword.UseSystemPasswordChar = true;
            emailtextBox.LostFocus += this.AddText;
            txtPassword.LostFocus += this.AddText;
            Label lbl_line = new Label();
            lbl_line.BackColor = Color.Gray;   // Set line color
            lbl_line.Height = 1;            // 1px thick line
            lbl_line.Width = panel1.Width;  // Match panel1 width
            // Placed at panel1's lower edge with panel1's width, values that are only set once
            // InitializeComponent has run.
            lbl_line.Top = panel1.Top + panel1.Height; // Below panel1
            this.Controls.Add(lbl_line);

        }

        /// <summary>
        /// One handler serves both boxes by checking the sender's Name; a box is cleared only while
        /// it still holds exactly its placeholder text, and the email box turns black on focus so
        /// typed text stands apart from the gray it has while empty.
        /// </summary>
        public void RemoveText(object sender, EventArgs e)
        {
            Control ctrl = (Control)sender;
            if (ctrl.Name == "emailtextBox")
            {
                emailtextBox.ForeColor = Color.Black;
                if (emailtextBox.Text == "E-mail")
                {
                    emailtextBox.Text = "";
                }
            }
            if (ctrl.Name == "txtPassword" && txtPassword.Text == "Enter your password")
            {
                txtPassword.Text = "";
            }
        }

        /// <summary>
        /// Acts only when a box loses focus empty or whitespace: the email box turns gray again and
        /// password masking stays on; the text itself is not refilled.
        /// </summary>
        public void AddText(object sender, EventArgs e)
        {
            Control ctrl = (Control)sender;
            if (ctrl.Name == "emailtextBox" && string.IsNullOrWhiteSpace(emailtextBox.Text))
            {
                emailtextBox.ForeColor = Color.Gray;
            }
            if (ctrl.Name == "txtPassword" && string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                txtPassword.UseSystemPasswordChar = true;
            }
        }

        /// <summary>
        /// The fields are read on the UI thread before the await, and the code after the await
        /// resumes there too, so the message boxes and form changes run on the UI thread.
        /// </summary>
        private async void loginbutton_Click(object sender, EventArgs e)
        {
            object json = null;
            string email = emailtextBox.Text;
            string password = txtPassword.Text;
            // Empty fields stop here with an error; whitespace-only values pass this test and go
            // on to the email pattern.
            if (email != "" && password != "")
            {
                if (IsValidEmail(email))
                {
                    // The network check and login call run on a thread-pool task so the window
                    // stays responsive; if the network is unavailable the check says so and json
                    // stays null.
                    await Task.Run(async () =>
                    {
                        bool network = await functions.isNetworkAvailable();
                        if (network)
                        {
                            json = API_calls.login_api(email, password);
                        }
                    });
                    if (json != null)
                    {
                        // The result is reparsed from its string form, so the login call may hand
                        // back either a JSON string or a JSON object.
                        JObject json_object = JObject.Parse(json.ToString()); // save the content in json type object for latter use.
                        JToken message = json_object["message"];
                        var resultDescription = message["desc"].ToString();
                        var resultTitle = message["title"].ToString();


                        var status = json_object["status"].ToString();
                        if (status == "1")
                        {
                            // On success the service's description is replaced by fixed text,
                            // while the service's title is still used for the popup.
                            resultDescription = "You have successfully logged in to your teldeZa account.";
                            MessageBox.Show(resultDescription, resultTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);

                            // Each data entry overwrites Constants and saves settings in turn, so
                            // with several entries the last one's user_id and auth_key remain.
                            JToken[] loginData = json_object["data"].ToArray();
                            foreach (var item in loginData)
                            {
                                Constants.user_id = item["user_id"].ToString();
                                Constants.auth_key = item["auth_key"].ToString();

                                dralaNor.Properties.Settings.Default.user_id = Constants.user_id;
                                dralaNor.Properties.Settings.Default.auth_key = Constants.auth_key;
                                dralaNor.Properties.Settings.Default.Save(); // save the content of settings  
                            }
                            Constants.isLogin = true;
                            Constants.Login_Email = email;
                            dralaNor.Properties.Settings.Default.isLogin = Constants.isLogin;
                            dralaNor.Properties.Settings.Default.Login_Email = Constants.Login_Email;
                            dralaNor.Properties.Settings.Default.Save();

                            var form = new FaxWizard_new();       // Create a new instance
                            // The hidden login form closes only when the wizard it opened is
                            // closed.
                            form.Closed += (s, args) => this.Close();  // Close this form when the wizard closes
                            form.Show();
                            this.Hide(); // Hide the login form after successful login
                        }
                        else if (status == "0")
                        {
                            // Reached only for status "0"; any other status value shows nothing
                            // and leaves settings unchanged.
                            MessageBox.Show(resultDescription, resultTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            Constants.isLogin = false;
                            dralaNor.Properties.Settings.Default.isLogin = Constants.isLogin;
                            dralaNor.Properties.Settings.Default.Save();
                        }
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
            return Regex.IsMatch(email, pattern, RegexOptions.IgnoreCase);
        }
        private void teldeZaLoginForm_Load(object sender, EventArgs e)
        {
            // Load runs before the form is first displayed; Show, Activate and SetForegroundWindow
            // together bring the window in front of other applications when it opens.
            base.Show();
            this.Activate();
            SetForegroundWindow(this.Handle);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // Yes closes and disposes this form and then ends the application's message loops; No
            // leaves everything open.
            if (MessageBox.Show(Constants.msg_exitApp, Constants.App_name, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                this.Close();
                this.Dispose();
                Application.Exit();
            }
        }

        private void closeButton_MouseEnter(object sender, EventArgs e)
        {
            closeButton.BackColor = Color.Red;
            closeButton.ForeColor = Color.White;
        }

        private void closeButton_MouseLeave(object sender, EventArgs e)
        {
            closeButton.BackColor = Color.White;
            closeButton.ForeColor = Color.Black;
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // The option form gets its own message loop through Application.Run on a new thread,
            // so it keeps running after this form closes; the using block disposes it when that
            // loop ends.
            Thread optionFormThread = new Thread(() => // Create new thread
            {
                // Create and run the new form
                using (OptionForm optionForm = new OptionForm())
                {
                    optionForm.TopMost = true;
                    optionForm.TopLevel = true;
                    optionForm.BringToFront();
                    System.Windows.Forms.Application.Run(optionForm);
                }
            });
            optionFormThread.Start(); // Start the new form
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call; base disposal runs in both
            // cases.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(teldeZaLoginForm));
            this.panel1 = new Panel();
            this.pictureBox1 = new PictureBox();
            this.closeButton = new Button();
            this.label1 = new Label();
            this.panel4 = new Panel();
            this.txtPassword = new TextBox();
            this.emailtextBox = new TextBox();
            this.userNameLabel = new Label();
            this.password = new Label();
            this.loginbutton = new Button();
            this.panel2 = new Panel();
            this.btn_cancel = new Button();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.closeButton);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Margin = new Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(479, 105);
            this.panel1.TabIndex = 7;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(16, 23);
            this.pictureBox1.Margin = new Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(67, 62);
            this.pictureBox1.TabIndex = 14;
            this.pictureBox1.TabStop = false;
            // 
            // closeButton
            // 
            this.closeButton.BackColor = Color.Transparent;
            this.closeButton.FlatAppearance.BorderSize = 0;
            this.closeButton.FlatStyle = FlatStyle.Flat;
            this.closeButton.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.closeButton.ForeColor = SystemColors.ActiveCaptionText;
            this.closeButton.Location = new Point(423, 1);
            this.closeButton.Margin = new Padding(4);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(53, 49);
            this.closeButton.TabIndex = 15;
            this.closeButton.Text = "X";
            this.closeButton.UseVisualStyleBackColor = false;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            this.closeButton.MouseEnter += new EventHandler(this.closeButton_MouseEnter);
            this.closeButton.MouseLeave += new EventHandler(this.closeButton_MouseLeave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Calibri", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(91, 30);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(139, 37);
            this.label1.TabIndex = 1;
            this.label1.Text = "teldeZa Login";
            // 
            // panel4
            // 
            this.panel4.BackColor = SystemColors.AppWorkspace;
            this.panel4.Location = new Point(47, 316);
            this.panel4.Margin = new Padding(4);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(373, 1);
            this.panel4.TabIndex = 9;
            // 
            // txtPassword
            // 
            this.txtPassword.BackColor = SystemColors.Control;
            this.txtPassword.BorderStyle = BorderStyle.None;
            this.txtPassword.Font = new Font("Calibri", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword.HideSelection = false;
            this.txtPassword.Location = new Point(47, 279);
            this.txtPassword.Margin = new Padding(4);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(373, 33);
            this.txtPassword.TabIndex = 2;
            // 
            // emailtextBox
            // 
            this.emailtextBox.BackColor = SystemColors.Control;
            this.emailtextBox.BorderStyle = BorderStyle.None;
            this.emailtextBox.Cursor = Cursors.IBeam;
            this.emailtextBox.Font = new Font("Calibri", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.emailtextBox.Location = new Point(48, 180);
            this.emailtextBox.Margin = new Padding(4);
            this.emailtextBox.Name = "emailtextBox";
            this.emailtextBox.Size = new Size(373, 33);
            this.emailtextBox.TabIndex = 1;
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.BackColor = SystemColors.Control;
            this.userNameLabel.Font = new Font("Calibri", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.userNameLabel.ForeColor = SystemColors.ControlDarkDark;
            this.userNameLabel.Location = new Point(47, 155);
            this.userNameLabel.Margin = new Padding(4, 0, 4, 0);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new Size(51, 23);
            this.userNameLabel.TabIndex = 12;
            this.userNameLabel.Text = "Email";
            // 
            // password
            // 
            this.password.AutoSize = true;
            this.password.BackColor = SystemColors.Control;
            this.password.Font = new Font("Calibri", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.password.ForeColor = SystemColors.ControlDarkDark;
            this.password.Location = new Point(47, 254);
            this.password.Margin = new Padding(4, 0, 4, 0);
            this.password.Name = "password";
            this.password.Size = new Size(86, 23);
            this.password.TabIndex = 13;
            this.password.Text = "Password";
            // 
            // loginbutton
            // 
            this.loginbutton.BackColor = Color.FromArgb(0, 159, 218);
            this.loginbutton.FlatAppearance.BorderSize = 0;
            this.loginbutton.FlatStyle = FlatStyle.Flat;
            this.loginbutton.Font = new Font("Calibri", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.loginbutton.ForeColor = SystemColors.Control;
            this.loginbutton.Location = new Point(260, 355);
            this.loginbutton.Margin = new Padding(4);
            this.loginbutton.Name = "loginbutton";
            this.loginbutton.Size = new Size(160, 38);
            this.loginbutton.TabIndex = 3;
            this.loginbutton.Text = "Login";
            this.loginbutton.UseVisualStyleBackColor = false;
            this.loginbutton.Click += new EventHandler(this.loginbutton_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = SystemColors.AppWorkspace;
            this.panel2.Location = new Point(47, 218);
            this.panel2.Margin = new Padding(4);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(373, 1);
            this.panel2.TabIndex = 8;
            // 
            // btn_cancel
            // 
            this.btn_cancel.BackColor = Color.FromArgb(0, 159, 218);
            this.btn_cancel.FlatAppearance.BorderSize = 0;
            this.btn_cancel.FlatStyle = FlatStyle.Flat;
            this.btn_cancel.Font = new Font("Calibri", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btn_cancel.ForeColor = SystemColors.Control;
            this.btn_cancel.Location = new Point(47, 355);
            this.btn_cancel.Margin = new Padding(4);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new Size(160, 38);
            this.btn_cancel.TabIndex = 14;
            this.btn_cancel.Text = "Cancel";
            this.btn_cancel.UseVisualStyleBackColor = false;
            this.btn_cancel.Click += new EventHandler(this.btn_cancel_Click);
            // 
            // teldeZaLoginForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(479, 468);
            this.ControlBox = false;
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.loginbutton);
            this.Controls.Add(this.password);
            this.Controls.Add(this.userNameLabel);
            this.Controls.Add(this.emailtextBox);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "teldeZaLoginForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "teldeZa - Print to Fax";
            this.Load += new EventHandler(this.teldeZaLoginForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
