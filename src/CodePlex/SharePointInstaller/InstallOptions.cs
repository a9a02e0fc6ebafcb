using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// What one page hands on to the next. The form holds one instance for the whole run.
    /// </summary>
    public class InstallOptions
    {
        private IList<SPWebApplication> webApplicationTargets = new List<SPWebApplication>();

        /// <summary>
        /// The web applications the solutions are deployed to, chosen on the deployment targets page.
        /// </summary>
        public IList<SPWebApplication> WebApplicationTargets
        {
            get { return webApplicationTargets; }
            set { webApplicationTargets = value; }
        }
    }
}
