/*
 * Presents an installer wizard page that keeps the Next button disabled until a trial key is
 * accepted, unless the licensing tool reports the product as already present. Open either shows a
 * single "not required" message with Next enabled, or shows the account-name and key inputs with
 * Next disabled. Both text boxes share one TextChanged handler. It re-validates the pair on every
 * keystroke, shows a pass or fail icon with a tooltip, and sets Next from the result. The link
 * label opens a site in the program registered to open HTML files.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CodePlex.SharePointInstaller.Properties;
using Datapolis.Utilities.Licensing.ClientLicensing;
using Microsoft.Win32;
namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Trial licensing control.
    /// </summary>
    public class DPTrialControl : InstallerControl
    {
        #region Private fields

        private IContainer components;
        private System.Windows.Forms.Label labelAccountName;
        private System.Windows.Forms.LinkLabel linkLabelPartnerSite;
        private System.Windows.Forms.TextBox textBoxAccountName;
        private System.Windows.Forms.Label labelInformation;
        private System.Windows.Forms.Label labelTrialKey;
        private System.Windows.Forms.TextBox textBoxTrialKey;
        private System.Windows.Forms.Label labelTrialKeyNotRequired;
        private PictureBox pictureBoxTrialKeyStatus;
        private ToolTip toolTip;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new DPTrialControl.
        /// </summary>
        public DPTrialControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Control overrides

        /// <summary>
        /// Performs setup/initialization on the control.
        /// </summary>
        /// <param name="options">User provided installation parameters.</param>
        protected internal override void Open(bool isPrev, InstallOptions options)
        {
            base.Open(isPrev, options);

            // When the product is already present, every input is hidden and only the not-required
            // label is shown, so the user can go on without a key.
            if (ClientLicensingTool.DoesProductExists("SharePoint Column Protector Pro"))
            {
                labelAccountName.Visible = false;
                labelTrialKey.Visible = false;
                textBoxAccountName.Visible = false;
                textBoxTrialKey.Visible = false;
                labelInformation.Visible = false;
                linkLabelPartnerSite.Visible = false;
                pictureBoxTrialKeyStatus.Visible = false;

                // The label text holds the {ProductName} placeholder twice, and Replace
                // substitutes both. Once replaced, the placeholder is gone, so opening the page
                // again changes nothing.
                labelTrialKeyNotRequired.Text = labelTrialKeyNotRequired.Text.Replace("{ProductName}", "SharePoint Column Protector 2007");
                labelTrialKeyNotRequired.Location = new System.Drawing.Point(8, 20);
                labelTrialKeyNotRequired.Visible = true;

                Form.NextButton.Enabled = true;
            }
            else
            {
                labelInformation.Text = labelInformation.Text.Replace("{ProductName}", "SharePoint Column Protector 2007");
                labelInformation.Location = new System.Drawing.Point(8, 20);
                // The link sits directly below the information label: its top (20) plus its
                // height. With the designer height of 46, that gives y = 66.
                linkLabelPartnerSite.Location = new System.Drawing.Point(8, 20 + labelInformation.Height);
                labelAccountName.Visible = true;
                labelTrialKey.Visible = true;
                textBoxAccountName.Visible = true;
                textBoxTrialKey.Visible = true;
                labelInformation.Visible = true;
                linkLabelPartnerSite.Visible = true;
                // The status icon stays hidden until the key or account text changes.
                pictureBoxTrialKeyStatus.Visible = false;

                // Next stays disabled until textBoxTrialKey_TextChanged accepts an account and key
                // pair.
                Form.NextButton.Enabled = false;
            }
        }

        /// <summary>
        /// Raised when the customer site link has been clicked.
        /// </summary>
        private void linkLabelPartnerSite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Any failure here, such as a missing registry key or a command with no quoted part,
            // is swallowed, so the click just does nothing.
            try
            {
                // The default open command for HTML files under HKEY_CLASSES_ROOT is used to find
                // the program that will open the site.
                const string Key = @"htmlfile\shell\open\command";
                RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(Key, false);
                // Splitting on quote marks and taking index 1 returns the text inside the first
                // pair of quotes. For example, "C:\b\x.exe" -nohome yields C:\b\x.exe.
                string value = ((string)regKey.GetValue(null, null)).Split('\"')[1];

                if (value != null)
                    Process.Start(value, "https://partner.contoso.example");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised when trial key has been changed.
        /// </summary>
        private void textBoxTrialKey_TextChanged(object sender, EventArgs e)
        {
            // These defaults mean no icon and Next disabled unless a branch below changes them.
            bool enableNextButton = false;
            Image image = null;
            string tooltip = string.Empty;

            // With an empty account name, nothing is checked: the icon is hidden and Next is
            // disabled.
            if (!string.IsNullOrEmpty(textBoxAccountName.Text))
            {
                // The pattern is two groups of six digits or uppercase letters joined by a hyphen,
                // 13 characters in all. That equals the box's MaxLength, so a match needs the full
                // key typed.
                Regex regex = new Regex(@"[0-9A-Z]{6}-[0-9A-Z]{6}");

                if (regex.IsMatch(textBoxTrialKey.Text))
                {
                    // Only a key of the right shape is passed to the licensing check, together
                    // with the account name.
                    if (ClientLicensingTool.VerifyTrialKey("SharePoint Column Protector Pro", textBoxAccountName.Text, textBoxTrialKey.Text))
                    {
                        enableNextButton = true;
                        image = Resources.CheckOk;
                        tooltip = "Your trial key is valid.";
                    }
                    else
                    {
                        image = Resources.CheckFail;
                        tooltip = "Invalid trial key.";
                    }
                }
                else if (textBoxTrialKey.Text.Length == textBoxTrialKey.MaxLength)
                {
                    // Text that doesn't fit the pattern is marked as failed only once it reaches
                    // the 13-character limit, so partial input shows no icon.
                    image = Resources.CheckFail;
                    tooltip = "Invalid trial key.";
                }
            }

            if (image == null)
            {
                pictureBoxTrialKeyStatus.Visible = false;
            }
            else
            {
                toolTip.SetToolTip(pictureBoxTrialKeyStatus, tooltip);
                pictureBoxTrialKeyStatus.Image = image;
                pictureBoxTrialKeyStatus.Visible = true;
            }

            // This runs on changes to either box. Editing the account name after a valid key
            // re-checks the pair and can disable Next again.
            Form.NextButton.Enabled = enableNextButton;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the tooltip, so disposing it releases the tooltip too.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DPTrialControl));
            this.labelAccountName = new System.Windows.Forms.Label();
            this.linkLabelPartnerSite = new System.Windows.Forms.LinkLabel();
            this.textBoxAccountName = new System.Windows.Forms.TextBox();
            this.labelInformation = new System.Windows.Forms.Label();
            this.labelTrialKey = new System.Windows.Forms.Label();
            this.textBoxTrialKey = new System.Windows.Forms.TextBox();
            this.labelTrialKeyNotRequired = new System.Windows.Forms.Label();
            this.pictureBoxTrialKeyStatus = new System.Windows.Forms.PictureBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTrialKeyStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // labelAccountName
            // 
            this.labelAccountName.AutoSize = true;
            this.labelAccountName.Location = new System.Drawing.Point(8, 130);
            this.labelAccountName.Name = "labelAccountName";
            this.labelAccountName.Size = new System.Drawing.Size(76, 13);
            this.labelAccountName.TabIndex = 0;
            this.labelAccountName.Text = "Account name";
            this.labelAccountName.Visible = false;
            // 
            // linkLabelPartnerSite
            // 
            this.linkLabelPartnerSite.AutoSize = true;
            this.linkLabelPartnerSite.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkLabelPartnerSite.Location = new System.Drawing.Point(8, 101);
            this.linkLabelPartnerSite.Name = "linkLabelPartnerSite";
            this.linkLabelPartnerSite.Size = new System.Drawing.Size(145, 13);
            this.linkLabelPartnerSite.TabIndex = 1;
            this.linkLabelPartnerSite.TabStop = true;
            this.linkLabelPartnerSite.Text = "Go to Contoso customer site";
            this.toolTip.SetToolTip(this.linkLabelPartnerSite, "Click here to go to the Contoso cutomer site.");
            this.linkLabelPartnerSite.Visible = false;
            this.linkLabelPartnerSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelPartnerSite_LinkClicked);
            // 
            // textBoxAccountName
            // 
            this.textBoxAccountName.Location = new System.Drawing.Point(8, 146);
            this.textBoxAccountName.Name = "textBoxAccountName";
            this.textBoxAccountName.Size = new System.Drawing.Size(206, 20);
            this.textBoxAccountName.TabIndex = 2;
            this.toolTip.SetToolTip(this.textBoxAccountName, "Please enter here your account name from Contoso customer site.");
            this.textBoxAccountName.Visible = false;
            this.textBoxAccountName.TextChanged += new System.EventHandler(this.textBoxTrialKey_TextChanged);
            // 
            // labelInformation
            // 
            this.labelInformation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInformation.Location = new System.Drawing.Point(8, 55);
            this.labelInformation.Name = "labelInformation";
            this.labelInformation.Size = new System.Drawing.Size(536, 46);
            this.labelInformation.TabIndex = 3;
            this.labelInformation.Text = resources.GetString("labelInformation.Text");
            this.labelInformation.Visible = false;
            // 
            // labelTrialKey
            // 
            this.labelTrialKey.AutoSize = true;
            this.labelTrialKey.Location = new System.Drawing.Point(8, 178);
            this.labelTrialKey.Name = "labelTrialKey";
            this.labelTrialKey.Size = new System.Drawing.Size(118, 13);
            this.labelTrialKey.TabIndex = 4;
            this.labelTrialKey.Text = "Product verification key";
            this.labelTrialKey.Visible = false;
            // 
            // textBoxTrialKey
            // 
            this.textBoxTrialKey.Location = new System.Drawing.Point(8, 194);
            this.textBoxTrialKey.MaxLength = 13;
            this.textBoxTrialKey.Name = "textBoxTrialKey";
            this.textBoxTrialKey.Size = new System.Drawing.Size(206, 20);
            this.textBoxTrialKey.TabIndex = 5;
            this.toolTip.SetToolTip(this.textBoxTrialKey, "Please enter here your trial unlock key.");
            this.textBoxTrialKey.Visible = false;
            this.textBoxTrialKey.TextChanged += new System.EventHandler(this.textBoxTrialKey_TextChanged);
            // 
            // labelTrialKeyNotRequired
            // 
            this.labelTrialKeyNotRequired.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTrialKeyNotRequired.Location = new System.Drawing.Point(8, 20);
            this.labelTrialKeyNotRequired.Name = "labelTrialKeyNotRequired";
            this.labelTrialKeyNotRequired.Size = new System.Drawing.Size(536, 34);
            this.labelTrialKeyNotRequired.TabIndex = 6;
            this.labelTrialKeyNotRequired.Text = "Previous installation of {ProductName} has been detected. You don\'t need to provi" +
                "de a trial unlock key. Please click Next to proceed with the installation of {Pr" +
                "oductName}.";
            this.labelTrialKeyNotRequired.Visible = false;
            // 
            // pictureBoxTrialKeyStatus
            // 
            this.pictureBoxTrialKeyStatus.Location = new System.Drawing.Point(220, 196);
            this.pictureBoxTrialKeyStatus.Name = "pictureBoxTrialKeyStatus";
            this.pictureBoxTrialKeyStatus.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxTrialKeyStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxTrialKeyStatus.TabIndex = 7;
            this.pictureBoxTrialKeyStatus.TabStop = false;
            // 
            // DPTrialControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBoxTrialKeyStatus);
            this.Controls.Add(this.labelTrialKeyNotRequired);
            this.Controls.Add(this.textBoxTrialKey);
            this.Controls.Add(this.labelTrialKey);
            this.Controls.Add(this.linkLabelPartnerSite);
            this.Controls.Add(this.labelInformation);
            this.Controls.Add(this.textBoxAccountName);
            this.Controls.Add(this.labelAccountName);
            this.Name = "DPTrialControl";
            this.Size = new System.Drawing.Size(555, 250);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTrialKeyStatus)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
