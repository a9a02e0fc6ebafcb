/*
 * Runs the chosen setup operations as the wizard's final page. CreateCommands turns each
 * SolutionSetupItem into an ordered run of commands according to its operation, and Run executes
 * them, listing each with its result. Farm jobs started by deploy, upgrade and retract are waited
 * for by polling, and message pumping keeps the window repainting meanwhile. The options filled in
 * by earlier pages supply the web applications to deploy to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Forms;
using CodePlex.SharePointInstaller.CustomUpgradeTasks;
using Microsoft.SharePoint.Administration;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// Last page: installs, upgrades, repairs or uninstalls the chosen solutions, one command after
    /// another on the window's thread. The first command that fails stops the run.
    /// </summary>
    public class InstallProcessControl : InstallerControl
    {
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// The items to act on, in the order their commands are built.
        /// </summary>
        private readonly SolutionSetupItemList setupItems;
        /// <summary>
        /// Kept from Open so the deploy commands, which run later, can read the chosen web
        /// applications.
        /// </summary>
        private InstallOptions options;
        /// <summary>
        /// Set on the first Open so the commands are never built or run a second time.
        /// </summary>
        private bool started;

        #region Constructor

        public InstallProcessControl(SolutionSetupItemList setupItems)
        {
            this.setupItems = setupItems;
            InitializeComponent();
        }

        #endregion

        #region Control overrides

        /// <summary>
        /// Runs the commands on the first Open only; Next then closes the window.
        /// </summary>
        protected internal override void Open(bool isPrev, InstallOptions options)
        {
            base.Open(isPrev, options);
            if (started)
                return;
            started = true;
            this.options = options;

            // Both buttons stay off during the run because Run pumps messages and clicks would
            // otherwise be handled mid-run; Next is turned back on only once Run returns.
            Form.PrevButton.Enabled = false;
            Form.NextButton.Enabled = false;
            messageLabel.Text = Run(CreateCommands())
                ? "Setup completed successfully. Click Next to close."
                : "Setup did not complete. Click Next to close.";
            Form.NextButton.Enabled = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The commands of each item, in list order.
        /// </summary>
        private List<Command> CreateCommands()
        {
            List<Command> commands = new List<Command>();
            foreach (SolutionSetupItem item in setupItems)
            {
                switch (item.Operation)
                {
                    case InstallOperation.Install:
                        AddInstallCommands(commands, item);
                        break;
                    case InstallOperation.Upgrade:
                        // The deployed web applications are read now, while the commands are
                        // built, so they reflect the farm before the upgrade. insertNewWebParts is
                        // handed removeOldWebParts' CustomContext before either step runs.
                        RemoveOldWebParts removeOldWebParts = new RemoveOldWebParts(this, GetSolution(item.Config).DeployedWebApplications);
                        InsertNewWebParts insertNewWebParts = new InsertNewWebParts(this);
                        insertNewWebParts.CustomContext = removeOldWebParts.CustomContext;
                        commands.Add(removeOldWebParts);
                        // Upgrade uses the package at the configured path, and the command waits
                        // for the farm job so that the steps after it see the upgraded solution.
                        commands.Add(new SolutionCommand(this, item, "Upgrading {SolutionTitle}.", c =>
                        {
                            GetSolution(c).Upgrade(c.SolutionFilePath);
                            WaitForJob(c);
                        }));
                        commands.Add(insertNewWebParts);
                        commands.Add(CreateRegisterVersionCommand(item, item.Config.SolutionVersion));
                        commands.Add(new RegisterLoggingCategory(this));
                        break;
                    // Repair retracts from wherever the solution is deployed now, then deploys to
                    // the web applications ticked on this run.
                    case InstallOperation.Repair:
                        AddRemoveCommands(commands, item);
                        AddInstallCommands(commands, item);
                        break;
                    case InstallOperation.Uninstall:
                        AddRemoveCommands(commands, item);
                        // A null version makes the last command delete the registered version
                        // property.
                        commands.Add(CreateRegisterVersionCommand(item, null));
                        break;
                }
            }
            return commands;
        }

        /// <summary>
        /// Adds the solution to the farm, deploys it to the chosen web applications and registers
        /// its version.
        /// </summary>
        private void AddInstallCommands(List<Command> commands, SolutionSetupItem item)
        {
            // The delegate runs only when Run executes the command, not here, and SolutionFilePath
            // is resolved against the settings file's folder.
            commands.Add(new SolutionCommand(this, item, "Adding {SolutionTitle} to the farm.", c => SPFarm.Local.Solutions.Add(c.SolutionFilePath)));
            commands.Add(new SolutionCommand(this, item, "Deploying {SolutionTitle}.", c =>
            {
                // Reads the ticked web applications from options at run time; DateTime.Now
                // schedules the deployment job for the present.
                GetSolution(c).Deploy(DateTime.Now, true, new Collection<SPWebApplication>(options.WebApplicationTargets), true);
                WaitForJob(c);
            }));
            commands.Add(CreateRegisterVersionCommand(item, item.Config.SolutionVersion));
        }

        /// <summary>
        /// Retracts the solution from every web application and removes it from the farm.
        /// </summary>
        private void AddRemoveCommands(List<Command> commands, SolutionSetupItem item)
        {
            commands.Add(new SolutionCommand(this, item, "Retracting {SolutionTitle}.", c =>
            {
                SPSolution solution = GetSolution(c);
                // Retracts from every web application the solution is deployed to at that moment,
                // whatever was ticked on this run.
                solution.Retract(DateTime.Now, solution.DeployedWebApplications);
                WaitForJob(c);
            }));
            // Deletion comes after the retract command, which has already waited for its job to
            // finish.
            commands.Add(new SolutionCommand(this, item, "Removing {SolutionTitle} from the farm.", c => GetSolution(c).Delete()));
        }

        /// <summary>
        /// Registers the version in the farm; a null version removes the registered one.
        /// </summary>
        private Command CreateRegisterVersionCommand(SolutionSetupItem item, Version version)
        {
            string description = version == null
                ? "Removing the registered version of {SolutionTitle}."
                : "Registering version " + version + " of {SolutionTitle}.";
            // The lambda captures version, so each command writes the value it was created with
            // when it runs.
            return new SolutionCommand(this, item, description, c => c.InstalledVersion = version);
        }

        private static SPSolution GetSolution(SolutionConfiguration config)
        {
            return SPFarm.Local.Solutions[config.SolutionId];
        }

        private static void WaitForJob(SolutionConfiguration config)
        {
            // Polls every half second until the solution has no pending job; DoEvents lets the
            // window repaint between checks.
            while (GetSolution(config).JobExists)
            {
                Application.DoEvents();
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Shows each command and its result; returns false at the first command that returns
        /// false or throws.
        /// </summary>
        private bool Run(List<Command> commands)
        {
            foreach (Command command in commands)
            {
                // The line is added before the step runs so the user sees which step is in
                // progress; the index lets its text be replaced with the result.
                int index = commandList.Items.Add(command.Description);
                // Lets the list repaint before the step blocks the thread.
                Application.DoEvents();
                log.Info(command.Description);
                try
                {
                    // A false result is turned into an exception so both kinds of failure take the
                    // same path below.
                    if (!command.Execute())
                        throw new InstallException("The step did not complete: " + command.Description);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                    // The failed step is marked, its message shown under the list, and no later
                    // command runs.
                    commandList.Items[index] = command.Description + " Failed.";
                    errorLabel.Text = ex.Message;
                    return false;
                }
                commandList.Items[index] = command.Description + " Done.";
                Application.DoEvents();
            }
            return true;
        }

        #endregion

        #region Commands

        /// <summary>
        /// One step of the run.
        /// </summary>
        public abstract class Command
        {
            private readonly InstallProcessControl parent;

            protected Command(InstallProcessControl parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Shown in the list and written to the log before the step runs.
            /// </summary>
            internal abstract string Description { get; }

            /// <summary>
            /// Returns false, or throws, when the step failed.
            /// </summary>
            protected internal virtual bool Execute()
            {
                // The default step does nothing and counts as done.
                return true;
            }
        }

        /// <summary>
        /// One farm step for a solution: its description (with {SolutionTitle}) and its action.
        /// </summary>
        private sealed class SolutionCommand : Command
        {
            private readonly SolutionConfiguration config;
            private readonly string description;
            private readonly Action<SolutionConfiguration> action;

            public SolutionCommand(InstallProcessControl parent, SolutionSetupItem item, string description, Action<SolutionConfiguration> action)
                : base(parent)
            {
                config = item.Config;
                this.description = description;
                this.action = action;
            }

            internal override string Description
            {
                // The solution's title is filled in each time the text is read.
                get { return config.FormatString(description); }
            }

            protected internal override bool Execute()
            {
                // Any exception from the action goes to Run, which treats it as a failure;
                // otherwise the step counts as done.
                action(config);
                return true;
            }
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.commandList = new System.Windows.Forms.ListBox();
            this.errorLabel = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // commandList
            // 
            this.commandList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.commandList.IntegralHeight = false;
            this.commandList.Location = new System.Drawing.Point(8, 20);
            this.commandList.Name = "commandList";
            this.commandList.Size = new System.Drawing.Size(536, 270);
            this.commandList.TabIndex = 0;
            // 
            // errorLabel
            // 
            this.errorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.errorLabel.ForeColor = System.Drawing.Color.Red;
            this.errorLabel.Location = new System.Drawing.Point(8, 295);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new System.Drawing.Size(536, 45);
            this.errorLabel.TabIndex = 1;
            // 
            // messageLabel
            // 
            this.messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.messageLabel.Location = new System.Drawing.Point(8, 345);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(536, 30);
            this.messageLabel.TabIndex = 2;
            this.messageLabel.Text = "Please wait...";
            // 
            // InstallProcessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.errorLabel);
            this.Controls.Add(this.commandList);
            this.Name = "InstallProcessControl";
            this.Size = new System.Drawing.Size(555, 380);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox commandList;
        private System.Windows.Forms.Label errorLabel;
        private System.Windows.Forms.Label messageLabel;

        #endregion
    }
}
