/*
 * A modal form that collects a serial number in three boxes, plus a user and an organization; the
 * user box is pre-filled with the owner name from the current user's registry. A mode method sets
 * Mode and shows the dialog. OK joins the boxes into Serial and, outside RPN mode, checks it with
 * SerialNumber.Validate before closing; the results are left in the public Serial, User and
 * Organization fields. OnClosing refuses to close until one of the two buttons has set OKPressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

namespace CyriLix
{
    internal class Registration : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button CancelBut;
        private System.Windows.Forms.Button OKBut;
        public System.Windows.Forms.TextBox SNBox1;
        public System.Windows.Forms.TextBox SNBox2;
        public System.Windows.Forms.TextBox SNBox3;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.TextBox OrgBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.MainMenu mainMenu1;
        public System.Windows.Forms.TextBox UserBox;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.Label CustomText;
        /// <summary>
        /// Set by either button; while false, OnClosing cancels every close request.
        /// </summary>
        private bool OKPressed = false;
        public String Serial = "";
        public String User = "";
        public String Organization = "";

        private enum mode
        {
            Activation,
            Registration,
            RPNRegistration,
            SerialNum
        }

        private mode Mode;

        public Registration()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Must come after InitializeComponent, because UserBox is created there.
            UserBox.Text = GetOwnerID();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.CancelBut = new System.Windows.Forms.Button();
            this.OKBut = new System.Windows.Forms.Button();
            this.SNBox1 = new System.Windows.Forms.TextBox();
            this.SNBox2 = new System.Windows.Forms.TextBox();
            this.SNBox3 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.OrgBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.UserBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.CustomText = new System.Windows.Forms.Label();
            // 
            // CancelBut
            // 
            this.CancelBut.Location = new System.Drawing.Point(152, 236);
            this.CancelBut.Size = new System.Drawing.Size(64, 24);
            this.CancelBut.Text = "Cancel";
            this.CancelBut.Click += new System.EventHandler(this.CancelBut_Click);
            // 
            // OKBut
            // 
            this.OKBut.Location = new System.Drawing.Point(16, 236);
            this.OKBut.Size = new System.Drawing.Size(64, 24);
            this.OKBut.Text = "OK";
            this.OKBut.Click += new System.EventHandler(this.OKBut_Click);
            // 
            // SNBox1
            // 
            this.SNBox1.Location = new System.Drawing.Point(4, 32);
            this.SNBox1.MaxLength = 8;
            this.SNBox1.Size = new System.Drawing.Size(72, 26);
            this.SNBox1.Text = "";
            // 
            // SNBox2
            // 
            this.SNBox2.Location = new System.Drawing.Point(82, 32);
            this.SNBox2.MaxLength = 8;
            this.SNBox2.Size = new System.Drawing.Size(72, 26);
            this.SNBox2.Text = "";
            // 
            // SNBox3
            // 
            this.SNBox3.Location = new System.Drawing.Point(160, 32);
            this.SNBox3.MaxLength = 8;
            this.SNBox3.Size = new System.Drawing.Size(72, 26);
            this.SNBox3.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(4, 8);
            this.label3.Size = new System.Drawing.Size(112, 20);
            this.label3.Text = "Serial Number:";
            // 
            // OrgBox
            // 
            this.OrgBox.Location = new System.Drawing.Point(104, 112);
            this.OrgBox.Size = new System.Drawing.Size(128, 26);
            this.OrgBox.Text = "";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 112);
            this.label2.Size = new System.Drawing.Size(92, 20);
            this.label2.Text = "Organization";
            // 
            // UserBox
            // 
            this.UserBox.Location = new System.Drawing.Point(104, 72);
            this.UserBox.Size = new System.Drawing.Size(128, 26);
            this.UserBox.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 72);
            this.label1.Size = new System.Drawing.Size(48, 20);
            this.label1.Text = "User";
            // 
            // CustomText
            // 
            this.CustomText.Location = new System.Drawing.Point(4, 152);
            this.CustomText.Size = new System.Drawing.Size(230, 80);
            // 
            // Registration
            // 
            this.Controls.Add(this.CustomText);
            this.Controls.Add(this.OKBut);
            this.Controls.Add(this.SNBox1);
            this.Controls.Add(this.SNBox2);
            this.Controls.Add(this.SNBox3);
            this.Controls.Add(this.UserBox);
            this.Controls.Add(this.OrgBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.CancelBut);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Text = "Registration";

        }
        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!OKPressed)
            {
                e.Cancel = true;
            }
        }

        public bool RegistrationMode()
        {
            Mode = mode.Registration;
            return (ShowDialog() == DialogResult.OK);
        }

        /// <summary>
        /// Only the first box stays visible, and OK takes its text as the serial without checking
        /// it.
        /// </summary>
        public bool RPNRegistrationMode()
        {
            Mode = mode.RPNRegistration;
            SNBox2.Visible = false;
            SNBox3.Visible = false;
            return (ShowDialog() == DialogResult.OK);
        }

        /// <summary>
        /// Returns an empty string if the key cannot be opened. A string value is used as is; any
        /// other value is treated as UTF-16 bytes, decoded, and stripped of NUL characters at both
        /// ends.
        /// </summary>
        private String GetOwnerID()
        {
            IntPtr hkeyRoot = IntPtr.Zero;
            String user = "";
            if (Registry.OpenRegKey((uint)Registry.REG_ROOT.HKEY_CURRENT_USER, "ControlPanel\\Owner", ref hkeyRoot))
            {
                object val;
                UInt32 type;
                Registry.QueryRegValue(hkeyRoot, "Owner", out type, out val);
                if (val is String)
                    user = (String)val;
                else // must be byte[] 
                {
                    byte[] ba = (byte[])val;
                    user = Encoding.Unicode.GetString(ba, 0, ba.Length);
                    user = user.Trim(new char[] { (char)0 });
                }
            }
            return user;
        }

        /// <summary>
        /// Three boxes of up to eight hex digits each join as "XXXXXXXX-XXXXXXXX-XXXXXXXX", which
        /// is the 12 bytes SerialNumber.Validate expects. An invalid serial shows a message and
        /// returns early, so the dialog stays open.
        /// </summary>
        private void OKBut_Click(object sender, System.EventArgs e)
        {
            User = UserBox.Text;
            Organization = OrgBox.Text;
            if (Mode == mode.RPNRegistration)
            {
                Serial = SNBox1.Text;
            }
            else
            {
                StringBuilder sn = new StringBuilder(100);
                sn.Append(SNBox1.Text);
                sn.Append("-");
                sn.Append(SNBox2.Text);
                sn.Append("-");
                sn.Append(SNBox3.Text);
                Serial = sn.ToString();
                // The trial result is not used here.
                bool trial = false;
                if (!SerialNumber.Validate(Serial, ref trial))
                {
                    MessageBox.Show("Serial number is not valid", "Error");
                    return;
                }
            }
            OKPressed = true;
            DialogResult = DialogResult.OK;
        }

        private void CancelBut_Click(object sender, System.EventArgs e)
        {
            // Also set on Cancel so that OnClosing lets the dialog close.
            OKPressed = true;
            DialogResult = DialogResult.Cancel;
        }
    }
}
