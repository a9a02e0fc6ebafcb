using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// The installer's settings, read from Setup.xml beside Setup.exe. Relative paths in it are
    /// taken from the settings file's folder.
    /// </summary>
    public static class InstallConfiguration
    {
        private const string SettingsFile = "Setup.xml";

        private static XElement settings;
        private static string folder;

        private static XElement Settings
        {
            get
            {
                if (settings == null)
                    Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SettingsFile));
                return settings;
            }
        }

        /// <summary>
        /// The configured solutions, in settings order.
        /// </summary>
        public static SolutionConfigurationList Solutions
        {
            get
            {
                SolutionConfigurationList solutions = new SolutionConfigurationList();
                solutions.AddRange(Settings.Elements("Solution").Select(e => new SolutionConfiguration(e)));
                return solutions;
            }
        }

        /// <summary>
        /// The path of the licence text; empty when no licence agreement is to be shown.
        /// </summary>
        public static string EULA
        {
            get
            {
                string eula = (string)Settings.Attribute("EULA");
                return string.IsNullOrEmpty(eula) ? string.Empty : GetPath(eula);
            }
        }

        /// <summary>
        /// The registered version of the first configured solution; null when none is registered.
        /// </summary>
        public static Version InstalledVersion
        {
            get { return Solutions[0].InstalledVersion; }
        }

        /// <summary>
        /// Reads the settings from path.
        /// </summary>
        internal static void Load(string path)
        {
            settings = XDocument.Load(path).Root;
            folder = Path.GetDirectoryName(Path.GetFullPath(path));
        }

        internal static string GetPath(string file)
        {
            return Path.Combine(folder, file);
        }
    }

    public class SolutionConfigurationList : List<SolutionConfiguration>
    {
    }

    /// <summary>
    /// One Solution element of the settings.
    /// </summary>
    public class SolutionConfiguration
    {
        /// <summary>
        /// The farm property under which the installed version of a solution is registered is this
        /// prefix followed by the solution id.
        /// </summary>
        private const string VersionPropertyPrefix = "SolutionVersion_";

        private readonly XElement element;

        internal SolutionConfiguration(XElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// Throws ArgumentNullException when the id is missing and FormatException when it is no
        /// GUID.
        /// </summary>
        public Guid SolutionId
        {
            get
            {
                string id = (string)element.Attribute("Id");
                if (string.IsNullOrEmpty(id))
                    throw new ArgumentNullException("Id", "The solution has no id.");
                return new Guid(id);
            }
        }

        /// <summary>
        /// The file name of the solution package.
        /// </summary>
        public string SolutionFile
        {
            get { return (string)element.Attribute("File"); }
        }

        internal string SolutionFilePath
        {
            get { return InstallConfiguration.GetPath(SolutionFile); }
        }

        public string SolutionTitle
        {
            get { return (string)element.Attribute("Title"); }
        }

        public Version SolutionVersion
        {
            get { return ParseVersion(element, "Version"); }
        }

        /// <summary>
        /// The oldest installed version that can be upgraded; null when any can.
        /// </summary>
        public Version UpgradableFrom
        {
            get { return ParseVersion(element, "UpgradableFrom"); }
        }

        public bool InstallDefault
        {
            get { return (bool?)element.Attribute("InstallDefault") ?? false; }
        }

        public bool IsInstallable
        {
            get { return (bool?)element.Attribute("Installable") ?? true; }
        }

        public RequiredSolutionInfo[] RequiredSolutions
        {
            get
            {
                return element.Elements("RequiredSolution")
                    .Select(r => new RequiredSolutionInfo((string)r.Attribute("File"), ParseVersion(r, "MinimumVersion")))
                    .ToArray();
            }
        }

        /// <summary>
        /// The version registered in the farm when this solution was installed or upgraded; null
        /// when none is registered. Setting null removes it.
        /// </summary>
        public Version InstalledVersion
        {
            get { return GetInstalledVersion(SolutionId); }
            set
            {
                SPFarm farm = SPFarm.Local;
                string key = VersionPropertyPrefix + SolutionId;
                if (value == null)
                    farm.Properties.Remove(key);
                else
                    farm.Properties[key] = value.ToString();
                farm.Update();
            }
        }

        public string FormatString(string format)
        {
            return format.Replace("{SolutionTitle}", SolutionTitle);
        }

        internal static Version GetInstalledVersion(Guid solutionId)
        {
            string version = SPFarm.Local.Properties[VersionPropertyPrefix + solutionId] as string;
            return string.IsNullOrEmpty(version) ? null : new Version(version);
        }

        private static Version ParseVersion(XElement element, string name)
        {
            string version = (string)element.Attribute(name);
            return string.IsNullOrEmpty(version) ? null : new Version(version);
        }
    }

    /// <summary>
    /// A solution that a configured solution requires, by file name.
    /// </summary>
    public class RequiredSolutionInfo
    {
        private readonly string filename;
        private readonly Version minimumVersion;

        public RequiredSolutionInfo(string filename, Version minimumVersion)
        {
            this.filename = filename;
            this.minimumVersion = minimumVersion;
        }

        public string Filename
        {
            get { return filename; }
        }

        public Version MinumumVersion
        {
            get { return minimumVersion; }
        }

        /// <summary>
        /// True when the farm holds a solution of this name.
        /// </summary>
        public bool Installed
        {
            get { return SPFarm.Local.Solutions[filename] != null; }
        }

        public bool SolutionFileExists
        {
            get { return File.Exists(InstallConfiguration.GetPath(filename)); }
        }

        /// <summary>
        /// The registered version of the installed solution of this name; null when it is not
        /// installed or has none.
        /// </summary>
        public Version InstalledVersion
        {
            get
            {
                SPSolution solution = SPFarm.Local.Solutions[filename];
                return solution == null ? null : SolutionConfiguration.GetInstalledVersion(solution.Id);
            }
        }
    }
}
