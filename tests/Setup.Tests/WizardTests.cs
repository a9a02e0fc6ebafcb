/*
 * Runs the installer wizard pages under test. Each test opens a disposable TestWorld, creates
 * registry keys through it and shows pages in an InstallerForm. It then drives Next, Prev, text
 * boxes and check boxes, asserting which page is current and when Next is enabled. The TrialStatus
 * helper reads the trial key status icon's tool tip through reflection, because the ToolTip is a
 * private field of DPTrialControl.
 */
using System.Reflection;
using System.Windows.Forms;
using CodePlex.SharePointInstaller;
using CodePlex.SharePointInstaller.Tools;
using Xunit;

namespace Setup.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// When both SharePoint keys exist, the system check test expects this 14.0 key to win and
        /// VersionNumber to read "14.0".
        /// </summary>
        private const string SharePoint2010Key = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0";
        private const string SharePoint2007Key = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0";

        [Fact]
        public void ProgramsWizardOpensTheSystemCheckAndMovesWithNextAndPrev()
        {
            using (TestWorld world = new TestWorld())
            {
                // Without a SharePoint key the system check page disables Next, so the wizard
                // could not move on to the trial page.
                TestWorld.RegistryKey(SharePoint2010Key);
                InstallerForm form = world.Show(Program.CreateInstallerForm());

                Assert.IsType<SystemCheckControl>(TestWorld.Current(form));
                // The first page has nothing before it, so Prev starts disabled.
                Assert.False(form.PrevButton.Enabled);
                TestWorld.Next(form);
                Assert.IsType<DPTrialControl>(TestWorld.Current(form));
                form.PrevButton.PerformClick();
                Assert.IsType<SystemCheckControl>(TestWorld.Current(form));
            }
        }

        [Fact]
        public void PagesAddedByAPageAreReplacedWhenItIsLeftAgain()
        {
            using (TestWorld world = new TestWorld())
            {
                // SolutionSetupControl adds the pages that follow it, and those pages come from
                // the settings prepared here.
                world.ShippedSettings();
                InstallerForm form = world.Show(new SolutionSetupControl());

                TestWorld.Next(form);
                Assert.IsType<EULAControl>(TestWorld.Current(form));
                form.PrevButton.PerformClick();
                // Going back and then forward again must not append a second set of pages. A count
                // of 4 shows that the pages added the first time were replaced: the setup page
                // plus EULA, targets and install.
                TestWorld.Next(form);

                Assert.Equal(4, form.ContentControls.Count);
                Assert.IsType<EULAControl>(form.ContentControls[1]);
                Assert.IsType<DeploymentTargetsControl>(form.ContentControls[2]);
                Assert.IsType<InstallProcessControl>(form.ContentControls[3]);
                Assert.Same(form.ContentControls[1], TestWorld.Current(form));
            }
        }

        [Fact]
        public void SystemCheckFindsSharePoint2010AndStopsWhenNoneIsFound()
        {
            using (TestWorld world = new TestWorld())
            {
                // No SharePoint key exists yet, so the check reports that neither version was
                // found and keeps Next disabled.
                InstallerForm form = world.Show(new SystemCheckControl(), new DPTrialControl());
                Assert.Contains("Neither SharePoint 2007 nor SharePoint 2010", TestWorld.Find<Label>(form, "labelResult").Text);
                Assert.False(form.NextButton.Enabled);

                TestWorld.RegistryKey(SharePoint2007Key);
                TestWorld.RegistryKey(SharePoint2010Key);
                // The form is built again so that the check runs against the two keys just
                // created.
                form = world.Show(new SystemCheckControl(), new DPTrialControl());
                Assert.Contains("SharePoint 2010 was found", TestWorld.Find<Label>(form, "labelResult").Text);
                Assert.Equal("14.0", SystemCheckControl.SystemCheck.VersionNumber);
                Assert.True(form.NextButton.Enabled);
            }
        }

        [Fact]
        public void TrialPageRefusesAWellFormedKey()
        {
            using (TestWorld world = new TestWorld())
            {
                DPTrialControl page = new DPTrialControl();
                InstallerForm form = world.Show(page, new SCPCheckControl());
                Assert.False(form.NextButton.Enabled);

                TestWorld.Find<TextBox>(form, "textBoxAccountName").Text = "admin";
                // A key in the upper-case letters, digits and hyphen pattern is still refused.
                TestWorld.Find<TextBox>(form, "textBoxTrialKey").Text = "ABC123-DEF456";

                Assert.Equal("Invalid trial key.", TrialStatus(page));
                Assert.False(form.NextButton.Enabled);
            }
        }

        [Fact]
        public void TrialPageJudgesAKeyOnlyWithAnAccountAndAFullKey()
        {
            using (TestWorld world = new TestWorld())
            {
                DPTrialControl page = new DPTrialControl();
                InstallerForm form = world.Show(page, new SCPCheckControl());
                TextBox account = TestWorld.Find<TextBox>(form, "textBoxAccountName");
                TextBox key = TestWorld.Find<TextBox>(form, "textBoxTrialKey");

                // While the account name is empty, the status icon stays hidden and no verdict is
                // given.
                key.Text = "ABC123-DEF456";
                Assert.Null(TrialStatus(page));
                account.Text = "admin";
                // Once an account is present, a lower-case key is judged and refused.
                key.Text = "abc123-def456";
                Assert.Equal("Invalid trial key.", TrialStatus(page));
                // A key with only one group counts as incomplete, so the icon is hidden again.
                // Next stays disabled throughout.
                key.Text = "ABC123";
                Assert.Null(TrialStatus(page));
                Assert.False(form.NextButton.Enabled);
            }
        }

        /// <summary>
        /// The tool tip of the key's status icon; null while the icon is hidden.
        /// </summary>
        private static string TrialStatus(DPTrialControl page)
        {
            PictureBox status = TestWorld.Find<PictureBox>(page, "pictureBoxTrialKeyStatus");
            if (!status.Visible)
                return null;
            // A visible icon must always carry an image.
            Assert.NotNull(status.Image);
            // GetField returns null if the private field is renamed or removed, and GetValue then
            // throws NullReferenceException.
            ToolTip toolTip = (ToolTip)typeof(DPTrialControl).GetField("toolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            return toolTip.GetToolTip(status);
        }

        [Fact]
        public void ProductPageShowsWhatIsInstalledAndNeedsTheAgreement()
        {
            using (TestWorld world = new TestWorld())
            {
                // A Version of 1.6 is below 1.7, so the title names the older product and the
                // required upgrade.
                TestWorld.RegistryKey(@"SOFTWARE\Contoso\WorkBox", "Version", "1.6");
                InstallerForm form = world.Show(new SCPCheckControl(), new SolutionSetupControl());
                Assert.Contains("WorkBox under 1.7", TestWorld.Find<Label>(form, "labelTitle").Text);
                Assert.False(form.NextButton.Enabled);

                CheckBox agree = TestWorld.Find<CheckBox>(form, "checkBoxAgree");
                // Next tracks the agreement check box in both directions.
                agree.Checked = true;
                Assert.True(form.NextButton.Enabled);
                agree.Checked = false;
                Assert.False(form.NextButton.Enabled);

                // Deleting the versioned product key leaves only the Standard key, which changes
                // the title.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Contoso\WorkBox");
                TestWorld.RegistryKey(@"SOFTWARE\Contoso\SharePoint Column Protector Standard");
                form = world.Show(new SCPCheckControl(), new SolutionSetupControl());
                Assert.Contains("SharePoint Column Protector Standard has been found", TestWorld.Find<Label>(form, "labelTitle").Text);
            }
        }

        [Fact]
        public void ProductTypeFollowsTheRegistry()
        {
            using (new TestWorld())
            {
                // An empty registry yields None.
                Assert.Equal(SetupTools.ProductTypes.None, SetupTools.GetProductTypeFromRegistry());
                TestWorld.RegistryKey(@"SOFTWARE\Contoso\WorkBox", "Version", "1.7");
                // The versioned key at 1.7 alone still yields None.
                Assert.Equal(SetupTools.ProductTypes.None, SetupTools.GetProductTypeFromRegistry());
                TestWorld.RegistryKey(@"SOFTWARE\Contoso\SharePoint Column Protector Standard");
                // Version 1.7 together with the Standard key gives WBAndSCPStandard.
                Assert.Equal(SetupTools.ProductTypes.WBAndSCPStandard, SetupTools.GetProductTypeFromRegistry());
                TestWorld.RegistryKey(@"SOFTWARE\Contoso\WorkBox", "Version", "1.6.5");
                // Overwriting Version with 1.6.5 switches the result to WBWithSCPStandardWSP, so
                // the version value decides between the two combined types.
                Assert.Equal(SetupTools.ProductTypes.WBWithSCPStandardWSP, SetupTools.GetProductTypeFromRegistry());
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Contoso\WorkBox");
                // With only the Standard key left, the result is SCPStandard.
                Assert.Equal(SetupTools.ProductTypes.SCPStandard, SetupTools.GetProductTypeFromRegistry());
            }
        }
    }
}
