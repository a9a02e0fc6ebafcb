/*
 * Shows an installer wizard page that warns about an earlier installation found in the registry,
 * and holds Next until the user ticks the agreement box. Open reads the installed product type
 * from Tools.SetupTools.GetProductTypeFromRegistry and loads one of two title and description
 * pairs. Any other type keeps the designer text. Each Open unchecks the box and disables Next, so
 * the user must agree again after coming back to the page. checkBoxAgree_CheckedChanged then
 * copies the box's state onto Next.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Check control page for SCP install.
    /// </summary>
    public class SCPCheckControl : InstallerControl
    {
        #region Private fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelInformation;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.CheckBox checkBoxAgree;
        private System.Windows.Forms.Label labelDescription;

        /// <summary>
        /// These are the title and description pairs that Open chooses between by product type.
        /// </summary>
        private String scpStandardTitle = "An installation of SharePoint Column Protector Standard has been found on this system.";
        private String scpStandardDescription = "SharePoint Column Protector Standard will be removed during installion of SharePoint Column Protector 2007. \r\nNote that all columns permission settings made with SCP Standard on selected site collections will be preserved. Contoso does not recommend upgrading SCP Standard to SCP 2007 if you are not convinced to purchase a license for the latter. \r\nReinstalling SCP Stanadard will cause the permissions to work improperly. If you want to test our product, choose an enviroment without SCP Standard.  ";
        private String workBoxTitle = "An installation of WorkBox under 1.7 version has been found on this system.";
        private String workBoxDescription = "This version on Workbox delivers SCP Standard feature, which will be removed during installation of SharePoint Column Protector 2007. \r\nContoso recommends that after installing SCP 2007 you download and install Workox version 1.7 or higher, which is fully compatible with SCP 2007. More information on the subject can be found in SCP 2007 User Guide available on our Contoso Web site.";

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new SCPCheckControl.
        /// </summary>
        public SCPCheckControl()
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

            Tools.SetupTools.ProductTypes productType = Tools.SetupTools.GetProductTypeFromRegistry();

            // A standalone standard install and the combined type share the same message.
            if (productType == Tools.SetupTools.ProductTypes.SCPStandard || productType == Tools.SetupTools.ProductTypes.WBAndSCPStandard)
            {
                DisplaySCPStandardOnlyMessage();
            }
            else if (productType == Tools.SetupTools.ProductTypes.WBWithSCPStandardWSP)
            {
                // Only this product type gets the second message pair.
                DisplayWorkBoxWithSCPStandardMessage();
            }

            // This reset runs for every product type. Unchecking raises CheckedChanged only if the
            // box was checked, and that handler also disables Next, so Next always ends disabled.
            Form.NextButton.Enabled = false;
            checkBoxAgree.Checked = false;
        }

        void DisplaySCPStandardOnlyMessage()
        {
            labelTitle.Text = scpStandardTitle;
            labelDescription.Text = scpStandardDescription;
        }

        void DisplayWorkBoxWithSCPStandardMessage()
        {
            labelTitle.Text = workBoxTitle;
            labelDescription.Text = workBoxDescription;
        }

        void checkBoxAgree_CheckedChanged(object sender, EventArgs e)
        {
            // Next follows the box: checked enables it, unchecked disables it.
            if (checkBoxAgree.Checked == true)
                Form.NextButton.Enabled = true;
            else
                Form.NextButton.Enabled = false;
        }

        private void labelTitle_Click(object sender, EventArgs e)
        {
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the tooltip, so disposing it releases the tooltip as
            // well.
            if (disposing && (components != null))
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
            this.labelInformation = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxAgree = new System.Windows.Forms.CheckBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelInformation
            // 
            this.labelInformation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInformation.Location = new System.Drawing.Point(8, 55);
            this.labelInformation.Name = "labelInformation";
            this.labelInformation.Size = new System.Drawing.Size(536, 46);
            this.labelInformation.TabIndex = 3;
            this.labelInformation.Visible = false;
            // 
            // labelTitle
            // 
            this.labelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTitle.Location = new System.Drawing.Point(8, 20);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(536, 49);
            this.labelTitle.TabIndex = 6;
            this.labelTitle.Text = "An installation of standard SharePoint Column Protector has been detected on this" +
                " system !";
            this.labelTitle.Click += new System.EventHandler(this.labelTitle_Click);
            // 
            // checkBoxAgree
            // 
            this.checkBoxAgree.AutoSize = true;
            this.checkBoxAgree.Location = new System.Drawing.Point(11, 212);
            this.checkBoxAgree.Name = "checkBoxAgree";
            this.checkBoxAgree.Size = new System.Drawing.Size(353, 17);
            this.checkBoxAgree.TabIndex = 7;
            this.checkBoxAgree.Text = "Check this box if you agree and want to procced with the installation. ";
            this.checkBoxAgree.UseVisualStyleBackColor = true;
            this.checkBoxAgree.CheckedChanged += new System.EventHandler(this.checkBoxAgree_CheckedChanged);
            // 
            // labelDescription
            // 
            this.labelDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelDescription.Location = new System.Drawing.Point(8, 69);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(508, 132);
            this.labelDescription.TabIndex = 8;
            this.labelDescription.Text = "Installation of SharePoint Column Protector Standard will be removed prior to ins" +
                "talling the current SharePoint Column Protector 2007 product.";
            // 
            // SCPCheckControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.checkBoxAgree);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelInformation);
            this.Name = "SCPCheckControl";
            this.Size = new System.Drawing.Size(555, 250);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
