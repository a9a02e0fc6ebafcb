using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using CodePlex.SharePointInstaller;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
    /// <summary>
    /// What one test runs in: a working folder holding a copy of the sample farm (SHAREPOINT_FARM),
    /// settings and packages, an empty HKLM (MONO_REGISTRY_PATH), and the windows it opened.
    /// </summary>
    internal sealed class TestWorld : IDisposable
    {
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        private readonly List<Form> forms = new List<Form>();

        static TestWorld()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid()));
        }

        public TestWorld()
        {
            Folder = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(BaseDirectory, "stubs", "farm.xml"), FarmFile);
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", FarmFile);
            Environment.CurrentDirectory = Folder;
        }

        public string Folder { get; private set; }

        public string FarmFile
        {
            get { return Path.Combine(Folder, "farm.xml"); }
        }

        public XElement Farm
        {
            get { return XDocument.Load(FarmFile).Root; }
        }

        /// <summary>
        /// Writes Setup.xml with these Solution elements and a licence text, and loads it.
        /// </summary>
        public void Settings(params XElement[] solutions)
        {
            File.WriteAllText(Path.Combine(Folder, "EULA.txt"), "Test licence text.");
            new XElement("Setup", new XAttribute("EULA", "EULA.txt"), solutions).Save(Path.Combine(Folder, "Setup.xml"));
            InstallConfiguration.Load(Path.Combine(Folder, "Setup.xml"));
        }

        /// <summary>
        /// Loads the shipped settings with the stand-in package beside them, as the start command does.
        /// </summary>
        public void ShippedSettings()
        {
            foreach (string file in new[] { "Setup.xml", "EULA.txt", "stubs/SharePointColumnProtector2007.wsp" })
                File.Copy(Path.Combine(BaseDirectory, file), Path.Combine(Folder, Path.GetFileName(file)));
            InstallConfiguration.Load(Path.Combine(Folder, "Setup.xml"));
        }

        public static XElement Solution(string id, string file, string version, params object[] more)
        {
            return new XElement("Solution", new XAttribute("Id", id), new XAttribute("File", file),
                new XAttribute("Title", Path.GetFileNameWithoutExtension(file)), new XAttribute("Version", version), more);
        }

        /// <summary>
        /// Writes a stand-in package: the solution manifest.
        /// </summary>
        public string Package(string file, string id)
        {
            string path = Path.Combine(Folder, file);
            new XElement("Solution", new XAttribute("SolutionId", id), new XAttribute("Written", Guid.NewGuid())).Save(path);
            return path;
        }

        /// <summary>
        /// Puts a solution into the farm as an earlier run left it: added, deployed to the first web
        /// application and, unless version is null, its version registered.
        /// </summary>
        public void Installed(string id, string file, string version)
        {
            SPSolution solution = SPFarm.Local.Solutions.Add(Package(file, id));
            solution.Deploy(DateTime.Now, true, new Collection<SPWebApplication> { SPWebService.ContentService.WebApplications[0] }, true);
            if (version != null)
                InstallConfiguration.Solutions.Find(s => s.SolutionId == new Guid(id)).InstalledVersion = new Version(version);
        }

        public static void RegistryKey(string path, string name = null, string value = null)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                if (name != null)
                    key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Shows a wizard with these pages.
        /// </summary>
        public InstallerForm Show(params InstallerControl[] pages)
        {
            InstallerForm form = new InstallerForm();
            foreach (InstallerControl page in pages)
                form.ContentControls.Add(page);
            return Show(form);
        }

        public InstallerForm Show(InstallerForm form)
        {
            forms.Add(form);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// The page the wizard shows now.
        /// </summary>
        public static Control Current(InstallerForm form)
        {
            return Find<Panel>(form, "contentPanel").Controls[0];
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true)[0];
        }

        public static void Next(InstallerForm form)
        {
            Assert.True(form.NextButton.Enabled, "Next is disabled");
            form.NextButton.PerformClick();
            Application.DoEvents();
        }

        public void Dispose()
        {
            foreach (Form form in forms)
                form.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Environment.CurrentDirectory = BaseDirectory;
            Directory.Delete(Folder, true);
        }
    }
}
