using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// The operations offered for a solution; Skip is the default.
    /// </summary>
    public enum InstallOperation
    {
        Skip,
        Install,
        Upgrade,
        Repair,
        Uninstall
    }

    public delegate void OperationChangedHandler(OperationChangedArgs operationChangedArgs);

    public class OperationChangedArgs : EventArgs
    {
        private readonly SolutionSetupItem item;

        public OperationChangedArgs(SolutionSetupItem item)
        {
            this.item = item;
        }

        public SolutionSetupItem Item
        {
            get { return item; }
        }
    }

    /// <summary>
    /// One row of the solution setup grid: a configured solution, its state in the farm and the
    /// operation chosen for it.
    /// </summary>
    public class SolutionSetupItem
    {
        private readonly SolutionConfiguration config;
        private InstallOperation operation;
        private string errorText = string.Empty;

        public event OperationChangedHandler OperationChanged;

        public SolutionSetupItem(SolutionConfiguration config)
        {
            this.config = config;
        }

        public SolutionConfiguration Config
        {
            get { return config; }
        }

        public string Solution
        {
            get { return config.SolutionTitle; }
        }

        /// <summary>
        /// The registered version; null while the solution is not known to be installed.
        /// </summary>
        public Version InstalledVersion
        {
            get { return Installed ? config.InstalledVersion : null; }
        }

        public Version Version
        {
            get { return config.SolutionVersion; }
        }

        public string Status { get; set; }

        /// <summary>
        /// Raises OperationChanged when the value changes.
        /// </summary>
        public InstallOperation Operation
        {
            get { return operation; }
            set
            {
                if (operation == value)
                    return;
                operation = value;
                if (OperationChanged != null)
                    OperationChanged(new OperationChangedArgs(this));
            }
        }

        public bool Installed { get; set; }

        public bool UpgradeAvailable { get; set; }

        public bool SolutionFileExists
        {
            get { return File.Exists(config.SolutionFilePath); }
        }

        public bool IsInstallable
        {
            get { return config.IsInstallable; }
        }

        public string ErrorText
        {
            get { return errorText; }
            set { errorText = value; }
        }

        public bool IsError
        {
            get { return !string.IsNullOrEmpty(errorText); }
        }
    }

    public class SolutionSetupItemList : List<SolutionSetupItem>
    {
        /// <summary>
        /// The item of this solution file; null when there is none.
        /// </summary>
        public SolutionSetupItem this[string solutionFile]
        {
            get { return Find(i => string.Equals(i.Config.SolutionFile, solutionFile, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// The items that require this solution file.
        /// </summary>
        public SolutionSetupItem[] GetDependencies(string solutionFile)
        {
            return this.Where(i => i.Config.RequiredSolutions.Any(r => string.Equals(r.Filename, solutionFile, StringComparison.OrdinalIgnoreCase))).ToArray();
        }
    }
}
