using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Base of the wizard's pages. The form opens a page when it shows it and closes it when the
    /// user moves on with Next.
    /// </summary>
    public class InstallerControl : UserControl
    {
        private InstallerForm form;

        /// <summary>
        /// The window showing this page; set before the page is opened.
        /// </summary>
        public InstallerForm Form
        {
            get { return form; }
            internal set { form = value; }
        }

        /// <summary>
        /// Called each time the page is shown; isPrev is true when the user came back with Prev.
        /// </summary>
        protected internal virtual void Open(bool isPrev, InstallOptions options)
        {
        }

        /// <summary>
        /// Called when the user leaves the page with Next. Pages added to Form.ContentControls
        /// here follow this page.
        /// </summary>
        protected internal virtual void Close(InstallOptions options)
        {
        }
    }
}
