/*
 * Starts the installer as a Windows Forms application whose main window is the wizard built by
 * CreateInstallerForm. The other factory methods each build a new page for a single step; they
 * take no state except the setup items handed to the process page.
 */
using System;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for COM-based features
        /// such as the clipboard and common dialogs.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            // Both settings must come before the first control is created:
            // SetCompatibleTextRenderingDefault throws once a window exists, and
            // CreateInstallerForm creates controls.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateInstallerForm());
        }

        /// <summary>
        /// The wizard with its fixed pages. The setup page adds the pages that follow it.
        /// </summary>
        internal static InstallerForm CreateInstallerForm()
        {
            InstallerForm form = new InstallerForm();
            form.ContentControls.Add(new SystemCheckControl());
            form.ContentControls.Add(new DPTrialControl());
            form.ContentControls.Add(new SCPCheckControl());
            form.ContentControls.Add(new SolutionSetupControl());
            return form;
        }

        internal static InstallerControl CreateEULAControl()
        {
            return new EULAControl();
        }

        internal static InstallerControl CreateDeploymentTargetsControl()
        {
            return new DeploymentTargetsControl();
        }

        internal static InstallerControl CreateProcessControl(SolutionSetupItemList setupItems)
        {
            return new InstallProcessControl(setupItems);
        }
    }
}
