/*
 * Shows the licence text from the configured file and ties the Next button to the accept box, so
 * the user can only go on after accepting.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Shows the licence agreement that InstallConfiguration.EULA names. Next is enabled only while
    /// the agreement is accepted.
    /// </summary>
    public class EULAControl : InstallerControl
    {
        #region Constructor

        public EULAControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Control overrides

        protected internal override void Open(bool isPrev, InstallOptions options)
        {
            base.Open(isPrev, options);

            // The file is read only on the first Open, and later Opens keep the loaded text.
            if (textBoxEULA.TextLength == 0)
                textBoxEULA.Text = File.ReadAllText(InstallConfiguration.EULA);
            // The form enables Next before each Open, so it is set again here to match the box,
            // which keeps its earlier state after Prev.
            Form.NextButton.Enabled = checkBoxAccept.Checked;
        }

        private void checkBoxAccept_CheckedChanged(object sender, EventArgs e)
        {
            Form.NextButton.Enabled = checkBoxAccept.Checked;
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.textBoxEULA = new System.Windows.Forms.TextBox();
            this.checkBoxAccept = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // textBoxEULA
            // 
            this.textBoxEULA.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxEULA.Location = new System.Drawing.Point(8, 20);
            this.textBoxEULA.Multiline = true;
            this.textBoxEULA.Name = "textBoxEULA";
            this.textBoxEULA.ReadOnly = true;
            this.textBoxEULA.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxEULA.Size = new System.Drawing.Size(536, 320);
            this.textBoxEULA.TabIndex = 0;
            // 
            // checkBoxAccept
            // 
            this.checkBoxAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxAccept.AutoSize = true;
            this.checkBoxAccept.Location = new System.Drawing.Point(8, 350);
            this.checkBoxAccept.Name = "checkBoxAccept";
            this.checkBoxAccept.TabIndex = 1;
            this.checkBoxAccept.Text = "I accept the terms of the licence agreement";
            this.checkBoxAccept.UseVisualStyleBackColor = true;
            this.checkBoxAccept.CheckedChanged += new System.EventHandler(this.checkBoxAccept_CheckedChanged);
            // 
            // EULAControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxAccept);
            this.Controls.Add(this.textBoxEULA);
            this.Name = "EULAControl";
            this.Size = new System.Drawing.Size(555, 380);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox textBoxEULA;
        private System.Windows.Forms.CheckBox checkBoxAccept;

        #endregion
    }
}
