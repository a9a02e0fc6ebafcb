/*
 * Lets the user pick the farm's web applications to deploy to. Open fills a checked list from the
 * content service once, so the ticks survive when the page is shown again. The number of ticked
 * items drives the Next button, and Close copies the ticked applications into the shared options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SharePoint.Administration;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Lists the farm's web applications; the ticked ones become InstallOptions.WebApplicationTargets.
    /// Next is enabled once at least one is ticked.
    /// </summary>
    public class DeploymentTargetsControl : InstallerControl
    {
        #region Constructor

        public DeploymentTargetsControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Control overrides

        protected internal override void Open(bool isPrev, InstallOptions options)
        {
            base.Open(isPrev, options);

            // Filling only an empty list keeps the user's earlier ticks when they come back with
            // Prev.
            if (webApplicationList.Items.Count == 0)
            {
                foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
                    webApplicationList.Items.Add(application);
            }
            Form.NextButton.Enabled = webApplicationList.CheckedItems.Count > 0;
        }

        protected internal override void Close(InstallOptions options)
        {
            // Replaces the options' list with a new list holding the ticked applications in list
            // order.
            options.WebApplicationTargets = webApplicationList.CheckedItems.Cast<SPWebApplication>().ToList();
        }

        /// <summary>
        /// Raised before the item's check state changes, so the new state is taken from the event.
        /// </summary>
        private void webApplicationList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // CheckedItems does not yet include this change, so it is applied by hand: with one
            // item ticked, unticking it gives 1 - 1 = 0, and Next is disabled.
            int checkedCount = webApplicationList.CheckedItems.Count + (e.NewValue == CheckState.Checked ? 1 : -1);
            Form.NextButton.Enabled = checkedCount > 0;
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.webApplicationList = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(8, 20);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Select the web applications to deploy the solutions to:";
            // 
            // webApplicationList
            // 
            this.webApplicationList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.webApplicationList.CheckOnClick = true;
            this.webApplicationList.DisplayMember = "Name";
            this.webApplicationList.Location = new System.Drawing.Point(8, 45);
            this.webApplicationList.Name = "webApplicationList";
            this.webApplicationList.Size = new System.Drawing.Size(536, 300);
            this.webApplicationList.TabIndex = 1;
            this.webApplicationList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.webApplicationList_ItemCheck);
            // 
            // DeploymentTargetsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webApplicationList);
            this.Controls.Add(this.labelTitle);
            this.Name = "DeploymentTargetsControl";
            this.Size = new System.Drawing.Size(555, 380);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.CheckedListBox webApplicationList;

        #endregion
    }
}
