/*
 * Checks what the solution setup page shows for each solution: its status, the operation it
 * proposes, errors in the configuration and an unreachable farm. Settings, farm contents and
 * package files are prepared through TestWorld before the form is shown, because the grid is built
 * when the form opens. The tests assume that grid rows follow the order of Solution elements in
 * Setup.xml. Choose changes a row through its Operation cell, so that the grid's own handling of
 * the change runs, including the cascade to dependents.
 */
using System;
using System.Windows.Forms;
using System.Xml.Linq;
using CodePlex.SharePointInstaller;
using Xunit;

namespace Setup.Tests
{
    public class SolutionSetupTests
    {
        /// <summary>
        /// Solution IDs shared with ProcessTests. D is used only here.
        /// </summary>
        internal const string A = "11111111-1111-1111-1111-111111111111";
        internal const string B = "22222222-2222-2222-2222-222222222222";
        internal const string C = "33333333-3333-3333-3333-333333333333";
        private const string D = "44444444-4444-4444-4444-444444444444";

        internal static XElement Requires(string file, string minimumVersion = null)
        {
            // When minimumVersion is null the attribute is a null content item, which XElement
            // ignores, so no MinimumVersion attribute is written.
            return new XElement("RequiredSolution", new XAttribute("File", file), minimumVersion == null ? null : new XAttribute("MinimumVersion", minimumVersion));
        }

        /// <summary>
        /// One shared instance is safe to reuse: LINQ to XML clones an attribute that already has a
        /// parent when it is added to another element.
        /// </summary>
        internal static readonly XAttribute InstallDefault = new XAttribute("InstallDefault", true);

        internal static DataGridView Grid(InstallerForm form)
        {
            return TestWorld.Find<DataGridView>(form, "solutionsGrid");
        }

        internal static SolutionSetupItem Item(InstallerForm form, int row)
        {
            // The row's bound SolutionSetupItem carries Status, Operation and the error fields
            // checked below.
            return (SolutionSetupItem)Grid(form).Rows[row].DataBoundItem;
        }

        /// <summary>
        /// Chooses an operation in a row the way the operation combo box does.
        /// </summary>
        internal static void Choose(InstallerForm form, int row, InstallOperation operation)
        {
            Grid(form).Rows[row].Cells["Operation"].Value = operation;
        }

        [Fact]
        public void SetupPageShowsEachSolutionsStatusAndProposesAnOperation()
        {
            using (TestWorld world = new TestWorld())
            {
                // A is installed at 1.0 and offered at 2.0. B is installed at the offered 1.0. C
                // is only a package with InstallDefault.
                world.Settings(
                    TestWorld.Solution(A, "a.wsp", "2.0"),
                    TestWorld.Solution(B, "b.wsp", "1.0", Requires("a.wsp")),
                    TestWorld.Solution(C, "c.wsp", "1.0", InstallDefault));
                world.Installed(A, "a.wsp", "1.0");
                world.Installed(B, "b.wsp", "1.0");
                world.Package("c.wsp", C);

                InstallerForm form = world.Show(new SolutionSetupControl());

                // Version(1, 0) equals the Version parsed from "1.0", because both have undefined
                // build and revision parts.
                Assert.Equal(new object[] { "Upgrade available", InstallOperation.Upgrade, new Version(1, 0) }, new object[] { Item(form, 0).Status, Item(form, 0).Operation, Grid(form).Rows[0].Cells["InstalledVersion"].Value });
                Assert.Equal(new object[] { "Installed", InstallOperation.Skip }, new object[] { Item(form, 1).Status, Item(form, 1).Operation });
                Assert.Equal(new object[] { "Not installed", InstallOperation.Install }, new object[] { Item(form, 2).Status, Item(form, 2).Operation });
                Assert.True(form.NextButton.Enabled);
            }
        }

        [Fact]
        public void RepairAndUninstallOfARequiredSolutionCascadeToItsDependents()
        {
            using (TestWorld world = new TestWorld())
            {
                // Nothing has InstallDefault. Both installed rows are current and C isn't
                // installed, so there is no work to do and Next starts disabled.
                world.Settings(
                    TestWorld.Solution(A, "a.wsp", "1.0"),
                    TestWorld.Solution(B, "b.wsp", "1.0", Requires("a.wsp")),
                    TestWorld.Solution(C, "c.wsp", "1.0", Requires("a.wsp")));
                world.Installed(A, "a.wsp", "1.0");
                world.Installed(B, "b.wsp", "1.0");
                world.Package("c.wsp", C);
                InstallerForm form = world.Show(new SolutionSetupControl());
                Assert.False(form.NextButton.Enabled);

                Choose(form, 0, InstallOperation.Repair);
                // Repairing A also repairs B, which is installed and requires a.wsp. C requires it
                // too but isn't installed, so it stays Skip.
                Assert.Equal(new[] { InstallOperation.Repair, InstallOperation.Repair, InstallOperation.Skip }, new[] { Item(form, 0).Operation, Item(form, 1).Operation, Item(form, 2).Operation });

                Choose(form, 0, InstallOperation.Uninstall);
                Assert.Equal(new[] { InstallOperation.Uninstall, InstallOperation.Uninstall, InstallOperation.Skip }, new[] { Item(form, 0).Operation, Item(form, 1).Operation, Item(form, 2).Operation });
                Assert.True(form.NextButton.Enabled);
            }
        }

        [Fact]
        public void ConfigurationErrorsMarkTheirRowAndKeepNextDisabled()
        {
            using (TestWorld world = new TestWorld())
            {
                // The rows after A break the configuration in different ways: B requires a file
                // that is never supplied, C requires itself, D needs a.wsp at 3.0 while only 2.0
                // is offered, E has no Id and f's Id is not a GUID.
                world.Settings(
                    TestWorld.Solution(A, "a.wsp", "2.0"),
                    TestWorld.Solution(B, "b.wsp", "1.0", InstallDefault, Requires("missing.wsp")),
                    TestWorld.Solution(C, "c.wsp", "1.0", InstallDefault, Requires("c.wsp")),
                    TestWorld.Solution(D, "d.wsp", "1.0", InstallDefault, Requires("a.wsp", "3.0")),
                    new XElement("Solution", new XAttribute("File", "e.wsp"), new XAttribute("Title", "E")),
                    TestWorld.Solution("not-a-guid", "f.wsp", "1.0"));
                world.Installed(A, "a.wsp", "1.0");
                world.Package("b.wsp", B);
                world.Package("c.wsp", C);
                world.Package("d.wsp", D);

                InstallerForm form = world.Show(new SolutionSetupControl());

                // A requires nothing and is valid. The error is reported on D, which asks too much
                // of A.
                Assert.False(Item(form, 0).IsError);
                Assert.Equal("Missing solution file 'missing.wsp'.", Item(form, 1).ErrorText);
                Assert.Equal("Error because of self-referencing of the solution 'c.wsp'.", Item(form, 2).ErrorText);
                Assert.Equal("The required solution 'a.wsp' must be upgraded to version 3.0, which is not supplied.", Item(form, 3).ErrorText);
                Assert.Equal("Configuration Error! Missing Solution ID for the E.", Item(form, 4).ErrorText);
                // The title "f" comes from the file name, because TestWorld.Solution sets Title to
                // f.wsp without its extension.
                Assert.Equal("Configuration Error! Invalid Solution ID for the f.", Item(form, 5).ErrorText);
                Assert.False(form.NextButton.Enabled);
                Assert.StartsWith("Error!", TestWorld.Find<Label>(form, "messageLabel").Text);
            }
        }

        [Fact]
        public void InstalledSolutionsThatCannotBeUpgradedAreOfferedForRepairOrLeftAlone()
        {
            using (TestWorld world = new TestWorld())
            {
                // A is installed at 1.0, below its UpgradableFrom of 1.5. B is installed from
                // old-b.wsp while the settings name b.wsp. C is installed at 2.0, above the
                // offered 1.0. D is in the farm with no registered version.
                world.Settings(
                    TestWorld.Solution(A, "a.wsp", "2.0", new XAttribute("UpgradableFrom", "1.5")),
                    TestWorld.Solution(B, "b.wsp", "2.0"),
                    TestWorld.Solution(C, "c.wsp", "1.0"),
                    TestWorld.Solution(D, "d.wsp", "1.0"));
                world.Installed(A, "a.wsp", "1.0");
                world.Installed(B, "old-b.wsp", "1.0");
                world.Package("b.wsp", B);
                world.Installed(C, "c.wsp", "2.0");
                world.Installed(D, "d.wsp", null);

                InstallerForm form = world.Show(new SolutionSetupControl());

                Assert.Equal(new object[] { "Installed, not upgradable", InstallOperation.Repair }, new object[] { Item(form, 0).Status, Item(form, 0).Operation });
                Assert.Equal(new object[] { "Installed, not upgradable", InstallOperation.Repair }, new object[] { Item(form, 1).Status, Item(form, 1).Operation });
                Assert.Equal(new object[] { "Newer version installed", InstallOperation.Skip }, new object[] { Item(form, 2).Status, Item(form, 2).Operation });
                // Only the status is checked for D.
                Assert.Equal("Newer version installed", Item(form, 3).Status);
            }
        }

        [Fact]
        public void AFarmThatCannotBeReachedIsReportedOnEachRow()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Settings(TestWorld.Solution(A, "a.wsp", "1.0", InstallDefault));
                // Clearing the variable that the TestWorld constructor set leaves the farm
                // unreachable. The next TestWorld sets it again.
                Environment.SetEnvironmentVariable("SHAREPOINT_FARM", null);

                InstallerForm form = world.Show(new SolutionSetupControl());

                Assert.Equal("SharePoint was unable to connect to the database server.", Item(form, 0).ErrorText);
                Assert.False(form.NextButton.Enabled);
            }
        }
    }
}
