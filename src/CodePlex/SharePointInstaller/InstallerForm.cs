/*
 * Drives a wizard over a list of InstallerControl pages, showing one at a time in the content
 * panel. Next closes the current page, which may insert further pages into ContentControls, and
 * then opens the following page or closes the window after the last one. Prev reopens the page
 * before. Every page gets the same InstallOptions instance. The pages each page inserted are
 * remembered, so closing that page again first removes and disposes what it added the time before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// The wizard window. It shows one page of ContentControls at a time and hands the same
    /// InstallOptions to every page.
    /// </summary>
    public class InstallerForm : Form
    {
        #region Private fields

        private readonly List<InstallerControl> contentControls = new List<InstallerControl>();
        /// <summary>
        /// The pages each page added when it was closed, so that they can be removed before it is
        /// closed again.
        /// </summary>
        private readonly Dictionary<InstallerControl, List<InstallerControl>> addedControls = new Dictionary<InstallerControl, List<InstallerControl>>();
        private readonly InstallOptions options = new InstallOptions();
        /// <summary>
        /// Stays -1 until the first page is shown.
        /// </summary>
        private int currentIndex = -1;

        #endregion

        #region Constructor

        public InstallerForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Public properties

        public Button NextButton
        {
            get { return nextButton; }
        }

        public Button PrevButton
        {
            get { return prevButton; }
        }

        /// <summary>
        /// The pages in the order they are shown.
        /// </summary>
        public IList<InstallerControl> ContentControls
        {
            get { return contentControls; }
        }

        #endregion

        #region Event handlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With no pages nothing is shown.
            if (contentControls.Count > 0)
                ShowControl(0, false);
        }

        /// <summary>
        /// Closes the current page and opens the next one; on the last page it closes the window.
        /// </summary>
        private void nextButton_Click(object sender, EventArgs e)
        {
            InstallerControl current = contentControls[currentIndex];
            List<InstallerControl> added;
            // Drops the pages this page added on its last Close, so going back to it and pressing
            // Next again does not add them twice.
            if (addedControls.TryGetValue(current, out added))
            {
                foreach (InstallerControl control in added)
                {
                    contentControls.Remove(control);
                    control.Dispose();
                }
            }

            // The snapshot lets Except find exactly the pages Close inserted. For example, with
            // pages A and B, if A's Close inserts C after A the list becomes A, C, B, C is
            // recorded for A, and C is shown next.
            List<InstallerControl> before = new List<InstallerControl>(contentControls);
            current.Close(options);
            addedControls[current] = contentControls.Except(before).ToList();

            // Checked after Close so that any pages it inserted count toward the end of the list.
            if (currentIndex + 1 < contentControls.Count)
                ShowControl(currentIndex + 1, false);
            else
                Close();
        }

        private void prevButton_Click(object sender, EventArgs e)
        {
            ShowControl(currentIndex - 1, true);
        }

        #endregion

        #region Private methods

        private void ShowControl(int index, bool isPrev)
        {
            InstallerControl control = contentControls[index];
            currentIndex = index;

            // Detaches the previous page from the panel; it stays in ContentControls for Prev.
            contentPanel.Controls.Clear();
            // Form is set before Open, which uses it to reach the buttons.
            control.Form = this;
            control.Dock = DockStyle.Fill;
            contentPanel.Controls.Add(control);

            prevButton.Enabled = index > 0;
            // Next is turned on for every page before Open, so a page that needs it off has to
            // disable it in Open.
            nextButton.Enabled = true;
            control.Open(isPrev, options);
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.contentPanel = new System.Windows.Forms.Panel();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.prevButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.TabIndex = 0;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.prevButton);
            this.buttonPanel.Controls.Add(this.nextButton);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(560, 45);
            this.buttonPanel.TabIndex = 1;
            // 
            // prevButton
            // 
            this.prevButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.prevButton.Location = new System.Drawing.Point(380, 10);
            this.prevButton.Name = "prevButton";
            this.prevButton.Size = new System.Drawing.Size(80, 25);
            this.prevButton.TabIndex = 0;
            this.prevButton.Text = "< Prev";
            this.prevButton.Click += new System.EventHandler(this.prevButton_Click);
            // 
            // nextButton
            // 
            this.nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nextButton.Location = new System.Drawing.Point(466, 10);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(80, 25);
            this.nextButton.TabIndex = 1;
            this.nextButton.Text = "Next >";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // InstallerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 445);
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.buttonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "InstallerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SharePoint Column Protector 2007 Setup";
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button prevButton;
        private System.Windows.Forms.Button nextButton;

        #endregion
    }
}
