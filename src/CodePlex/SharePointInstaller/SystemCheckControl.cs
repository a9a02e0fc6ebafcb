/*
 * The first wizard page checks for SharePoint each time it is opened and lets the wizard go on
 * only when a supported version is found. It records which version in the static
 * SystemCheck.VersionNumber for later steps. The result comes back through the detector's
 * DetectionComplete event, whose handler shows the outcome and re-enables Next.
 */
using System;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// First page: finds SharePoint 2007 or 2010 on this system with SharePointDetector.
    /// </summary>
    public class SystemCheckControl : InstallerControl
    {
        /// <summary>
        /// What the check found, for the steps that run later.
        /// </summary>
        public static class SystemCheck
        {
            /// <summary>
            /// "14.0" for SharePoint 2010, "12.0" for SharePoint 2007.
            /// </summary>
            public static string VersionNumber { get; internal set; }
        }

        #region Constructor

        public SystemCheckControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Control overrides

        /// <summary>
        /// Runs the detection. Next stays disabled unless a SharePoint version is found.
        /// </summary>
        protected internal override void Open(bool isPrev, InstallOptions options)
        {
            base.Open(isPrev, options);

            // Next is disabled on every open, including a return with Previous, so it cannot be
            // used before this detection run reports success.
            Form.NextButton.Enabled = false;
            SharePointDetector detector = new SharePointDetector();
            // A new detector is made on each open, so handlers never pile up on one instance. The
            // handler is attached before Detect, so a result raised during the call is not missed.
            detector.DetectionComplete += new SharePointDetector.SharePointDetectionEventHandler(detector_DetectionComplete);
            detector.Detect();
        }

        private void detector_DetectionComplete(object sender, SharePointDetector.SharePointDetection detectionResult)
        {
            // On failure Next stays disabled, and VersionNumber keeps whatever an earlier run
            // stored, or null.
            if (detectionResult.ErrorThatOccurred != null)
            {
                labelResult.Text = "The check for SharePoint failed: " + detectionResult.ErrorThatOccurred.Message;
                return;
            }

            // 2010 is tested first, so a system reporting both versions gets "14.0".
            if (detectionResult.SharePoint2010IsInstalled)
            {
                SystemCheck.VersionNumber = "14.0";
                labelResult.Text = "SharePoint 2010 was found on this system. Click Next to continue.";
            }
            else if (detectionResult.SharePoint2007IsInstalled)
            {
                SystemCheck.VersionNumber = "12.0";
                labelResult.Text = "SharePoint 2007 was found on this system. Click Next to continue.";
            }
            else
            {
                // VersionNumber is left unchanged here, and Next stays disabled.
                labelResult.Text = "Neither SharePoint 2007 nor SharePoint 2010 was found on this system. Setup cannot continue.";
                return;
            }

            // Reached only after one of the two versions has been found and recorded.
            Form.NextButton.Enabled = true;
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelResult = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelTitle.Location = new System.Drawing.Point(8, 20);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "System check";
            // 
            // labelResult
            // 
            this.labelResult.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelResult.Location = new System.Drawing.Point(8, 55);
            this.labelResult.Name = "labelResult";
            this.labelResult.Size = new System.Drawing.Size(536, 46);
            this.labelResult.TabIndex = 1;
            this.labelResult.Text = "Checking for SharePoint...";
            // 
            // SystemCheckControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelResult);
            this.Controls.Add(this.labelTitle);
            this.Name = "SystemCheckControl";
            this.Size = new System.Drawing.Size(555, 250);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelResult;

        #endregion
    }
}
