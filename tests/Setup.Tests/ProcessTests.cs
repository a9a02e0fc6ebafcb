/*
 * Drives the installer wizard end to end inside a TestWorld, which supplies a fresh farm copy,
 * settings, packages and the current folder. Each test writes and loads its settings first, then
 * shows an InstallerForm and moves on with TestWorld.Next. Next asserts that the button is
 * enabled, so every step that unlocks it (accepting the licence, ticking a web application) must
 * come before the click. Afterwards the tests check the labels, the logs in the working folder and
 * the farm. The three helpers read the farm by reloading farm.xml on each call, so they see what
 * the run wrote to disk.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using CodePlex.SharePointInstaller;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Setup.Tests
{
    public class ProcessTests
    {
        /// <summary>
        /// IDs compared against the Id attribute of farm Solution elements and the WebApplication
        /// attribute of their DeployedTo children.
        /// </summary>
        private const string ShippedSolution = "15c3cfd9-fd3f-4969-8271-19876a32da2b";
        private const string WebApplication80 = "d41b9b8b-d9a6-4fc8-b76a-26ccf8b9b60e";
        private const string WebApplication8080 = "0bce402d-140b-425a-ac3f-125ca844cf6b";

        /// <summary>
        /// Returns null when no Solution carries this Id, which the uninstall test relies on;
        /// SingleOrDefault throws if two do.
        /// </summary>
        private static XElement Solution(TestWorld world, string id)
        {
            return world.Farm.Elements("Solution").SingleOrDefault(s => (string)s.Attribute("Id") == id);
        }

        /// <summary>
        /// The version is read from the farm's SolutionVersion_&lt;id&gt; property rather than from
        /// the Solution element, and is null when no such property exists.
        /// </summary>
        private static string RegisteredVersion(TestWorld world, string id)
        {
            return world.Farm.Elements("Property").Where(p => (string)p.Attribute("Key") == "SolutionVersion_" + id).Select(p => (string)p.Attribute("Value")).SingleOrDefault();
        }

        /// <summary>
        /// Needs the solution to be in the farm: Solution returns null otherwise and the Elements
        /// call then throws.
        /// </summary>
        private static string[] DeployedTo(TestWorld world, string id)
        {
            return Solution(world, id).Elements("DeployedTo").Select(d => (string)d.Attribute("WebApplication")).ToArray();
        }

        /// <summary>
        /// Accepts the licence and ticks one web application, as the user does, and runs the process.
        /// </summary>
        private static void AcceptAndTarget(InstallerForm form, int webApplication)
        {
            // Next stays disabled until the box is ticked, so ticking must come first. The index
            // follows the list order checked in the targets test: 0 is "SharePoint - 80" and 1 is
            // "SharePoint - 8080".
            TestWorld.Find<CheckBox>(form, "checkBoxAccept").Checked = true;
            TestWorld.Next(form);
            TestWorld.Find<CheckedListBox>(form, "webApplicationList").SetItemChecked(webApplication, true);
            TestWorld.Next(form);
        }

        [Fact]
        public void LicencePageShowsTheShippedTextAndNeedsItAccepted()
        {
            using (TestWorld world = new TestWorld())
            {
                world.ShippedSettings();
                // The licence text comes from the shipped EULA.txt that ShippedSettings copied
                // into the working folder.
                InstallerForm form = world.Show(new EULAControl(), new DeploymentTargetsControl());

                Assert.StartsWith("END-USER LICENCE AGREEMENT", TestWorld.Find<TextBox>(form, "textBoxEULA").Text);
                Assert.False(form.NextButton.Enabled);
                TestWorld.Find<CheckBox>(form, "checkBoxAccept").Checked = true;
                Assert.True(form.NextButton.Enabled);
            }
        }

        [Fact]
        public void TargetsPageListsTheFarmsWebApplicationsAndHandsOnTheTickedOnes()
        {
            // No settings are loaded, because the targets page only reads the farm's web
            // applications.
            using (new TestWorld())
            {
                DeploymentTargetsControl page = new DeploymentTargetsControl();
                InstallOptions options = new InstallOptions();
                // The form is built directly, so this using block disposes it instead of the
                // TestWorld.
                using (InstallerForm form = new InstallerForm())
                {
                    form.ContentControls.Add(page);
                    form.Show();
                    CheckedListBox list = TestWorld.Find<CheckedListBox>(form, "webApplicationList");

                    Assert.Equal(new[] { "SharePoint - 80", "SharePoint - 8080" }, list.Items.Cast<SPWebApplication>().Select(a => a.Name));
                    Assert.False(form.NextButton.Enabled);
                    list.SetItemChecked(1, true);
                    Assert.True(form.NextButton.Enabled);
                    // Close copies the ticked applications into options. That is why they can
                    // still be checked after the form is disposed.
                    page.Close(options);
                }
                Assert.Equal(new[] { "SharePoint - 8080" }, options.WebApplicationTargets.Select(a => a.Name));
            }
        }

        [Fact]
        public void InstallAddsDeploysAndRegistersTheSolution()
        {
            using (TestWorld world = new TestWorld())
            {
                world.ShippedSettings();
                // Only the setup page is added. The test expects the licence and targets pages to
                // be reached from it through the following Next clicks.
                InstallerForm form = world.Show(new SolutionSetupControl());
                TestWorld.Next(form);
                AcceptAndTarget(form, 0);

                Assert.StartsWith("Setup completed successfully", TestWorld.Find<Label>(form, "messageLabel").Text);
                Assert.Equal(new[] { WebApplication80 }, DeployedTo(world, ShippedSolution));
                Assert.Equal("1.0.0.0", RegisteredVersion(world, ShippedSolution));
                // One more Next after success hides the form.
                TestWorld.Next(form);
                Assert.False(form.Visible);

                // A second, fresh form has to find the solution already in the farm and report it
                // as Installed.
                form = world.Show(new SolutionSetupControl());
                Assert.Equal("Installed", SolutionSetupTests.Item(form, 0).Status);
            }
        }

        /// <summary>
        /// Upgrades solution A, installed at one version, to a new package at another, from the setup page on.
        /// </summary>
        private static InstallerForm Upgrade(TestWorld world, string systemVersion, string from, string to)
        {
            // The version is written to a static member, so it stays set for any later test that
            // doesn't set it again.
            SystemCheckControl.SystemCheck.VersionNumber = systemVersion;
            // The settings offer `to` while the farm holds `from`. Package then rewrites a.wsp
            // with a new Written value, so the file on disk is different from the package stored
            // by Installed.
            world.Settings(TestWorld.Solution(SolutionSetupTests.A, "a.wsp", to));
            world.Installed(SolutionSetupTests.A, "a.wsp", from);
            world.Package("a.wsp", SolutionSetupTests.A);
            InstallerForm form = world.Show(new SolutionSetupControl());
            TestWorld.Next(form);
            return form;
        }

        [Fact]
        public void UpgradeMovesTheWebPartsAndRegistersTheNewVersion()
        {
            using (TestWorld world = new TestWorld())
            {
                InstallerForm form = Upgrade(world, "12.0", "1.0", "1.1");

                Assert.StartsWith("Setup completed successfully", TestWorld.Find<Label>(form, "messageLabel").Text);
                string log = File.ReadAllText(Path.Combine(world.Folder, "upgrade.log"));
                Assert.Contains("Commencing RemoveOldWebParts", log);
                Assert.Contains("Processing Page search.aspx @ Pages/search.aspx", log);
                Assert.Contains("Processing site News @ http://portal/news", log);
                Assert.Contains("Commencing InsertNewWebParts", log);
                XElement package = XDocument.Load(Path.Combine(world.Folder, "a.wsp")).Root;
                // The farm's stored package now matches the rewritten a.wsp. This proves that the
                // new package, not the one from Installed, was pushed.
                Assert.Equal(package.ToString(), Solution(world, SolutionSetupTests.A).Element("Package").Element("Solution").ToString());
                Assert.Equal("1.1", RegisteredVersion(world, SolutionSetupTests.A));
            }
        }

        [Fact]
        public void UpgradeFromLaterVersionsSkipsTheWebPartsAndOn2010StopsAtTheLoggingCategory()
        {
            using (TestWorld world = new TestWorld())
            {
                // With 1.2 installed, the web part moves are skipped, as the logged message shows.
                InstallerForm form = Upgrade(world, "14.0", "1.2", "1.3");

                Assert.Contains("Upgrade Task is being skipped because the current installed version is 1.2", File.ReadAllText(Path.Combine(world.Folder, "upgrade.log")));
                Assert.StartsWith("Setup did not complete", TestWorld.Find<Label>(form, "messageLabel").Text);
                Assert.NotEmpty(TestWorld.Find<Label>(form, "errorLabel").Text);
                Assert.EndsWith("Failed.", (string)TestWorld.Find<ListBox>(form, "commandList").Items.Cast<object>().Last());
                // 1.3 is registered even though the run ends in failure.
                Assert.Equal("1.3", RegisteredVersion(world, SolutionSetupTests.A));
                Assert.True(form.NextButton.Enabled);
            }
        }

        [Fact]
        public void RepairRedeploysTheSolutionToTheChosenWebApplication()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Settings(TestWorld.Solution(SolutionSetupTests.A, "a.wsp", "1.0"));
                world.Installed(SolutionSetupTests.A, "a.wsp", "1.0");
                InstallerForm form = world.Show(new SolutionSetupControl());
                // Choosing Repair skips the licence page, so the first Next leads straight to the
                // targets list.
                SolutionSetupTests.Choose(form, 0, InstallOperation.Repair);
                TestWorld.Next(form);

                TestWorld.Find<CheckedListBox>(form, "webApplicationList").SetItemChecked(1, true);
                TestWorld.Next(form);

                Assert.StartsWith("Setup completed successfully", TestWorld.Find<Label>(form, "messageLabel").Text);
                // Only 8080 is listed. The earlier deployment to 80 made by Installed is gone
                // after the repair.
                Assert.Equal(new[] { WebApplication8080 }, DeployedTo(world, SolutionSetupTests.A));
                Assert.Equal("1.0", RegisteredVersion(world, SolutionSetupTests.A));
            }
        }

        [Fact]
        public void UninstallRemovesTheSolutionAndItsVersion()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Settings(TestWorld.Solution(SolutionSetupTests.A, "a.wsp", "1.0"));
                world.Installed(SolutionSetupTests.A, "a.wsp", "1.0");
                InstallerForm form = world.Show(new SolutionSetupControl());
                SolutionSetupTests.Choose(form, 0, InstallOperation.Uninstall);
                TestWorld.Next(form);

                // Uninstall asks for no licence or targets, so one Next reaches the process page
                // directly.
                Assert.IsType<InstallProcessControl>(TestWorld.Current(form));
                Assert.StartsWith("Setup completed successfully", TestWorld.Find<Label>(form, "messageLabel").Text);
                Assert.Null(Solution(world, SolutionSetupTests.A));
                Assert.Null(RegisteredVersion(world, SolutionSetupTests.A));
            }
        }

        [Fact]
        public void AFailingStepStopsTheRunAndShowsItsError()
        {
            using (TestWorld world = new TestWorld())
            {
                world.ShippedSettings();
                InstallerForm form = world.Show(new SolutionSetupControl());
                TestWorld.Next(form);
                // The solution is put into the farm only after the setup page has proposed
                // Install. Adding it again then fails as a duplicate.
                world.Installed(ShippedSolution, "other.wsp", null);
                AcceptAndTarget(form, 1);

                Assert.Contains("already exists", TestWorld.Find<Label>(form, "errorLabel").Text);
                // A single command entry shows that the run stopped after the first, failing step.
                Assert.Single(TestWorld.Find<ListBox>(form, "commandList").Items);
                // The deployment still points only at 80, from Installed. Nothing reached 8080,
                // the target ticked by AcceptAndTarget.
                Assert.Equal(new[] { WebApplication80 }, DeployedTo(world, ShippedSolution));
                Assert.Contains(" ERROR A solution with the same name", File.ReadAllText(Path.Combine(world.Folder, "setup.log")));
                Assert.True(form.NextButton.Enabled);
            }
        }
    }
}
