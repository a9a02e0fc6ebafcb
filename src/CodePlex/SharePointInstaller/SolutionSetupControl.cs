/*
 * Shows every configured SharePoint solution in a grid, detects whether each one is in the local
 * farm, and proposes a default operation for it. The user can then change each row's operation. On
 * the first Open, InitializeSetupItems builds one SolutionSetupItem per configuration entry, binds
 * the list to the grid and runs CheckSetupItem on each item. Editing a row goes through
 * CellBeginEdit, which narrows the choices, then cmb_SelectedIndexChanged, which writes the
 * Operation cell bound to the item. Item operation changes reach setupItem_OperationChanged, which
 * checks requirements, adjusts related items and refreshes the Next button. Close turns the chosen
 * operations into the follow-up wizard pages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.SharePoint.Administration;
using System.Reflection;
using CodePlex.SharePointInstaller.Properties;
using System.Resources;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// A wizard page derived from InstallerControl; its state lives in setupItems plus three flags
    /// that stop the event handlers from re-entering each other.
    /// </summary>
    public class SolutionSetupControl : InstallerControl
    {
        /// <summary>
        /// Receives grid data errors and every InstallException caught while checking items or
        /// handling operation changes.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Null until the first Open, which is how Open knows to build the list only once; it is
        /// also the grid's DataSource, so row index N is item N.
        /// </summary>
        private SolutionSetupItemList setupItems;
        /// <summary>
        /// Resolved in the Load handler from the column names; RowPostPaint and the edit handlers
        /// read them, so they must be set before rows paint. Being static, they are shared by every
        /// instance.
        /// </summary>
        private static int statusColumnIndex;
        private static int operationColumnIndex;
        private static int solutionColumnIndex;
        /// <summary>
        /// True while CellBeginEdit replaces a combo cell's item list, so any SelectedIndexChanged
        /// raised during that swap does not write a value back.
        /// </summary>
        private bool freezeSelectedIndexChanged;
        /// <summary>
        /// True while CheckSetupItems runs, so setupItem_OperationChanged does not recompute the
        /// Next button once per item; Open does that once afterwards.
        /// </summary>
        private bool onInitCheck;
        /// <summary>
        /// Re-entrancy guard: operations assigned to other items inside setupItem_OperationChanged
        /// may raise OperationChanged again, and those nested calls return at once.
        /// </summary>
        private bool operationChanged;

        public SolutionSetupControl()
        {
            InitializeComponent();

            // Grid events and column setup wait for Load, after InitializeComponent has created
            // the columns.
            Load += new EventHandler( SolutionSetupControl_Load );
        }

        private void SolutionSetupControl_Load( object sender, EventArgs e )
        {
            // Grid binding
            solutionsGrid.RowPostPaint += new DataGridViewRowPostPaintEventHandler( solutionsGrid_RowPostPaint );
            solutionsGrid.CellBeginEdit += new DataGridViewCellCancelEventHandler( solutionsGrid_CellBeginEdit );
            solutionsGrid.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler( solutionsGrid_EditingControlShowing );
            solutionsGrid.DataError += new DataGridViewDataErrorEventHandler( solutionsGrid_DataError );

            // Initialize combobox column
            statusColumnIndex = solutionsGrid.Columns[ "Status" ].Index;
            operationColumnIndex = solutionsGrid.Columns[ "Operation" ].Index;
            solutionColumnIndex = solutionsGrid.Columns[ "Solution" ].Index;
            DataGridViewComboBoxColumn comboBoxColumn = ( DataGridViewComboBoxColumn ) solutionsGrid.Columns[ operationColumnIndex ];
            // The column-wide list holds every InstallOperation value, so any bound value can be
            // displayed; CellBeginEdit narrows the list per cell only while editing.
            comboBoxColumn.DataSource = Enum.GetValues( typeof( InstallOperation ) );
            // Makes the cell value the enum itself, which cmb_SelectedIndexChanged relies on when
            // it casts SelectedValue to InstallOperation.
            comboBoxColumn.ValueType = typeof( InstallOperation );
            comboBoxColumn.HeaderText = "Operation";
        }

        #region Events

        /// <summary>
        /// The error is only logged; nothing is rethrown and the edit goes on.
        /// </summary>
        private void solutionsGrid_DataError( object sender, DataGridViewDataErrorEventArgs e )
        {
            // Log any data error
            log.Error( string.Format( "Data error in row {0}, column {1}", e.RowIndex, e.ColumnIndex ), e.Exception );
        }

        /// <summary>
        /// Before a combo cell opens, this replaces its items with the operations allowed for that
        /// row. For example, a row that is not installed but has an installable file gets Skip and
        /// Install.
        /// </summary>
        private void solutionsGrid_CellBeginEdit( object sender, DataGridViewCellCancelEventArgs e )
        {
            DataGridViewRow row = solutionsGrid.Rows[ e.RowIndex ];
            DataGridViewCell cell = row.Cells[ e.ColumnIndex ];
            if ( cell is DataGridViewComboBoxCell )
            {
                DataGridViewComboBoxCell comboBoxCell = ( DataGridViewComboBoxCell ) cell;
                // Indexes setupItems by the grid row index, which holds because the grid is bound
                // directly to this list.
                SolutionSetupItem setupItem = setupItems[ e.RowIndex ];
                // The try/finally clears the flag even if building the operation list throws, so
                // later selections are not ignored for good.
                freezeSelectedIndexChanged = true;
                try
                {
                    comboBoxCell.DataSource = GetAvailableInstallOperations( setupItem );
                }
                finally
                {
                    freezeSelectedIndexChanged = false;
                }
            }
        }

        /// <summary>
        /// The editing ComboBox can be reused across cells, so the handler is removed before it is
        /// added. This keeps exactly one subscription and stops the handler from running twice per
        /// selection.
        /// </summary>
        private void solutionsGrid_EditingControlShowing( object sender, DataGridViewEditingControlShowingEventArgs e )
        {
            if ( e.Control is ComboBox )
            {
                ComboBox combo = ( ComboBox ) e.Control;
                combo.SelectedIndexChanged -= new EventHandler( cmb_SelectedIndexChanged );
                combo.SelectedIndexChanged += new EventHandler( cmb_SelectedIndexChanged );
            }
        }

        /// <summary>
        /// Writes the picked operation into the current row's Operation cell at once, instead of
        /// waiting for the edit to end.
        /// </summary>
        private void cmb_SelectedIndexChanged( object sender, EventArgs e )
        {
            if ( !freezeSelectedIndexChanged )
            {
                try
                {
                    ComboBox comboBox = ( ComboBox ) sender;
                    if ( comboBox != null && comboBox.SelectedValue != null )
                    {
                        // The combo carries no row of its own, so the row comes from CurrentCell;
                        // with EditOnEnter the editing cell is the current one.
                        int selectedRowIndex = solutionsGrid.CurrentCell.RowIndex;
                        InstallOperation operation = ( InstallOperation ) comboBox.SelectedValue;
                        solutionsGrid.Rows[ selectedRowIndex ].Cells[ operationColumnIndex ].Value = operation;
                    }
                }
                catch ( Exception ex )
                {
                    // Any failure while writing the value is shown as the full exception text and
                    // not rethrown.
                    MessageBox.Show( ex.ToString() );
                }
            }
        }

        /// <summary>
        /// Reapplies the error styling and the status colour on every repaint: HotPink when
        /// installed with an upgrade available, Green when installed without one, Gray when not
        /// installed.
        /// </summary>
        private void solutionsGrid_RowPostPaint( object sender, DataGridViewRowPostPaintEventArgs e )
        {
            DataGridViewRow row = solutionsGrid.Rows[ e.RowIndex ];
            // The cast assumes the row is bound to a SolutionSetupItem from setupItems.
            SolutionSetupItem setupItem = ( SolutionSetupItem ) row.DataBoundItem;
            // Gestione riga attivata su evento rowPostPaint dovuto problema proprietà bindata non disponibile
            HandleSetupItemRowError( row, setupItem );

            DataGridViewCell cell_StatoSoluzione = row.Cells[ statusColumnIndex ];
            if ( setupItem.Installed )
            {
                if ( setupItem.UpgradeAvailable )
                {
                    cell_StatoSoluzione.Style.ForeColor = Color.HotPink;
                }
                else
                {
                    cell_StatoSoluzione.Style.ForeColor = Color.Green;
                }
            }
            else
            {
                cell_StatoSoluzione.Style.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Checks and spreads a new operation on one item. Install, Repair and Upgrade need the
        /// item's own file and every listed required solution to pass CheckRequiredSolution.
        /// Install also switches each installable required item to Install. Repair, Uninstall and
        /// Skip then walk the items returned by GetDependencies for this solution file. Any
        /// InstallException becomes the item's ErrorText, and success clears it.
        /// </summary>
        private void setupItem_OperationChanged( OperationChangedArgs operationChangedArgs )
        {
            // Se già in elaborazione esce per evitare loop
            if ( operationChanged )
            {
                return;
            }
            // Set before any other item is changed, so OperationChanged raised by those changes is
            // ignored.
            operationChanged = true;

            SolutionSetupItem settingsItem = operationChangedArgs.Item;
            SolutionConfiguration settings = settingsItem.Config;
            RequiredSolutionInfo[] requireSolutionInfos = settings.RequiredSolutions;
            // The operation is read from the item itself, not from the event arguments.
            InstallOperation operation = settingsItem.Operation;

            try
            {
                // check for required solutions
                switch ( operation )
                {
                    case InstallOperation.Install:
                    case InstallOperation.Repair:
                    case InstallOperation.Upgrade:
                        if ( !settingsItem.SolutionFileExists )
                        {
                            throw new InstallException( string.Format( "Missing solution file '{0}'.", settings.SolutionFile ) );
                        }

                        // check for required solutions
                        foreach ( RequiredSolutionInfo rs in requireSolutionInfos )
                        {
                            // check solution status, and SV
                            CheckRequiredSolution( settingsItem, rs );

                            // check if required solution needs to be installed
                            if ( operation == InstallOperation.Install )
                            {
                                // Null when the required solution has no entry in this installer's
                                // configuration; it is then left alone.
                                SolutionSetupItem requiredSettingsItem = setupItems[ rs.Filename ];
                                if ( requiredSettingsItem != null && AllowInstall( requiredSettingsItem ) )
                                {
                                    // set operation
                                    requiredSettingsItem.Operation = InstallOperation.Install;
                                }
                            }
                        }
                        break;
                }

                // check for dependency solutions
                switch ( operation )
                {
                    case InstallOperation.Repair:
                    case InstallOperation.Uninstall:
                    case InstallOperation.Skip:
                        // The Skip case only clears operations on dependency items that are not
                        // installed; installed ones keep theirs.
                        SolutionSetupItem[] dependencyItems = setupItems.GetDependencies( settings.SolutionFile );
                        foreach ( SolutionSetupItem dependencyItem in dependencyItems )
                        {
                            switch ( operation )
                            {
                                case InstallOperation.Repair:
                                    // Only skipped items are promoted to Repair, so an Install or
                                    // Upgrade already chosen is kept.
                                    if ( dependencyItem.Operation == InstallOperation.Skip && AllowRepair( dependencyItem ) )
                                    {
                                        dependencyItem.Operation = InstallOperation.Repair;
                                    }
                                    break;
                                case InstallOperation.Uninstall:
                                    // Uninstall overrides any earlier choice: installed items
                                    // follow with Uninstall, and the others are forced to Skip.
                                    dependencyItem.Operation = AllowUninstall( dependencyItem ) ? InstallOperation.Uninstall : InstallOperation.Skip;
                                    break;
                                default:
                                    if ( !dependencyItem.Installed )
                                    {
                                        dependencyItem.Operation = InstallOperation.Skip;
                                    }
                                    break;
                            }
                        }
                        break;
                }
                // Reached only when no rule threw, so a corrected choice clears an earlier error
                // message.
                settingsItem.ErrorText = string.Empty;
            }
            catch ( InstallException ex )
            {
                log.Error( ex.Message, ex );
                settingsItem.ErrorText = ex.Message;
            }

            // During the first check pass this is skipped; Open calls HandleNextButton once all
            // items are checked.
            if ( !onInitCheck )
            {
                // check if we have any work
                HandleNextButton();
            }

            // Cleared at the end so the next user change is processed.
            operationChanged = false;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The first call builds and checks the items while both buttons are disabled;
        /// CheckSetupItems re-enables Prev. Later calls keep the existing items and their chosen
        /// operations. isPrev and options are not used here.
        /// </summary>
        protected internal override void Open( bool isPrev, InstallOptions options )
        {
            if ( setupItems == null )
            {
                Form.NextButton.Enabled = false;
                Form.PrevButton.Enabled = false;
                // Inizializza la varie informazioni
                InitializeSetupItems();
            }
            // veririca lo stato dei controlli
            HandleNextButton();
        }

        /// <summary>
        /// Leaving the page turns the chosen operations into the following wizard pages.
        /// </summary>
        protected internal override void Close( InstallOptions options )
        {
            ConfigureControls();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Items follow the configuration order. Handlers are attached before CheckSetupItems
        /// assigns default operations, so any OperationChanged raised by those assignments is
        /// handled, while onInitCheck keeps the Next button untouched.
        /// </summary>
        private void InitializeSetupItems()
        {
            setupItems = new SolutionSetupItemList();

            SolutionConfigurationList settingsList = InstallConfiguration.Solutions;
            foreach ( SolutionConfiguration settings in settingsList )
            {
                SolutionSetupItem setupItem = new SolutionSetupItem( settings );
                setupItems.Add( setupItem );
                // Impostaziona evento su cambio operazione per abilitare/disabilitare altri componenti
                setupItem.OperationChanged += new OperationChangedHandler( setupItem_OperationChanged );
            }

            // binding grid
            solutionsGrid.AutoGenerateColumns = false;
            solutionsGrid.DataSource = setupItems;

            // Verifica stato setupItems
            CheckSetupItems();
        }

        private void CheckSetupItems()
        {
            // flag used to avoid concurrent checks and check of next button
            onInitCheck = true;
            // check all items

            for ( int index = 0; index < setupItems.Count; index++ )
            {
                // Each item is checked on its own; an error on one item is stored on it and does
                // not stop the loop.
                CheckSetupItem( index );
            }
            // Next is left to HandleNextButton, which Open calls after this returns.
            Form.PrevButton.Enabled = true;
            // flag used to avoid concurrent checks and check of next button
            onInitCheck = false;
        }

        /// <summary>
        /// Sets Installed, UpgradeAvailable, Status and a default Operation from the farm state and
        /// versions. For example, with installed 1.0, new 1.1, no UpgradableFrom and no rename, the
        /// item gets the upgrade status and Upgrade if its file exists. With UpgradableFrom 1.2 it
        /// gets the non-upgradable status and Repair. With installed 1.2 and new 1.1 it gets the
        /// newer-installed status and Skip. When a condition fails, Operation keeps its current
        /// value.
        /// </summary>
        private void CheckSetupItem( int index )
        {
            SolutionSetupItem setupItem = setupItems[ index ];
            SolutionConfiguration settings = setupItem.Config;
            try
            {
                // Resetting ErrorText and Status first means a recheck does not keep an earlier
                // result.
                setupItem.ErrorText = string.Empty;
                // Set default status
                setupItem.Status = Resources.SolutionStatusDefault;
                Guid solutionId = Guid.Empty;
                try
                {
                    // The getter's two failure cases, a missing id and a malformed id, are turned
                    // into readable configuration errors naming the solution.
                    solutionId = settings.SolutionId;
                }
                catch ( ArgumentNullException )
                {
                    throw new InstallException( settings.FormatString( "Configuration Error! Missing Solution ID for the {SolutionTitle}." ) );
                }
                catch ( FormatException )
                {
                    throw new InstallException( settings.FormatString( "Configuration Error! Invalid Solution ID for the {SolutionTitle}." ) );
                }
                // Check if installed
                SPSolution spSolution = null;
                try
                {
                    // A null result is treated as not installed in the farm.
                    spSolution = SPFarm.Local.Solutions[solutionId];

                    if ( spSolution != null )
                    {
                        setupItem.Installed = true;

                        Version installedSpVersion = settings.InstalledVersion;
                        Version newSpVersion = settings.SolutionVersion;
                        Version upgradableFromSpVersion = settings.UpgradableFrom;
                        log.Info(string.Format("Solution={0}, installedVersion={1}, newVersion={2}, upgradableFrom={3}", spSolution.Name, installedSpVersion, newSpVersion, upgradableFromSpVersion));

                        // Verifica se il pacchetto è installabile come aggiornamento
                        if ( installedSpVersion != null && newSpVersion != null && 
                            newSpVersion > installedSpVersion)
                        {
                            //Pacchetto aggiornabile
                            // Se la versione upgradable è null oppure se uguale o maggiore della versione installata, e il pacchetto non è rinominato
                            if ( ( upgradableFromSpVersion == null || installedSpVersion >= upgradableFromSpVersion ) && !IsSolutionRenamed(settings) )
                            {
                                setupItem.UpgradeAvailable = true;
                                setupItem.Status = Resources.SolutionStatusUpgradeAvailable;
                                if ( AllowUpgrade( setupItem ) )
                                {
                                    setupItem.Operation = InstallOperation.Upgrade;
                                }//if
                            }
                            //Pacchetto non aggiornabile per non allineamento o rinominato
                            else
                            {
                                setupItem.Status = Resources.SolutionStatusNonUpgradableInstalled;
                                if ( AllowRepair( setupItem ) )
                                {
                                    setupItem.Operation = InstallOperation.Repair;
                                }//if
                            }//if 

                        }
                        else
                        {
                            // installed
                            setupItem.Status = ( installedSpVersion == null || ( newSpVersion != null && newSpVersion < installedSpVersion ) ) 
                                ? Resources.SolutionStatusNewerInstalled 
                                : Resources.SolutionStatusInstalled;

                            if ( AllowSkip( setupItem ) )
                            {
                                setupItem.Operation = InstallOperation.Skip;
                            }//if
                        }
                    }
                    else
                    {
                        // not installed
                        setupItem.Status = Resources.SolutionStatusNotInstalled;
                        // A not-installed item gets Install only when it is installable and its
                        // configuration asks for it by default.
                        if ( AllowInstall( setupItem ) && settings.InstallDefault)
                        {
                             setupItem.Operation = InstallOperation.Install;
                        }//if
                    }
                }
                catch ( NullReferenceException )
                {
                    // A null reference inside this block, such as a null SPFarm.Local, is reported
                    // as a database connection failure.
                    throw new InstallException( "SharePoint was unable to connect to the database server." );
                }
                catch ( Exception e )
                {
                    // Any other failure is wrapped with its message kept, so the outer handler
                    // stores it as the item's error.
                    throw new InstallException( e.Message, e );
                }//try-catch
            }
            catch ( InstallException ex )
            {
                // The error is logged and stored on the item, which then shows in pink and blocks
                // the Next button.
                log.Error( ex.Message, ex );
                setupItem.ErrorText = ex.Message;
            }//try-catch
        }

        /// <summary>
        /// Treats a farm solution whose name differs from the configured SolutionFile, ignoring
        /// case, as renamed, which rules out Upgrade. A solution not in the farm is never renamed.
        /// </summary>
        private bool IsSolutionRenamed(SolutionConfiguration sc)
        {
            SPFarm farm = SPFarm.Local;
            SPSolution spSolution = farm.Solutions[sc.SolutionId];
            if (spSolution == null)
            {
                return false;
            }
            FileInfo fileInfo = new FileInfo(sc.SolutionFile);

            return !spSolution.Name.Equals(sc.SolutionFile, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Throws on the first failed rule, checked in this order: missing file for a solution not
        /// installed, self-reference, no configuration for a solution not installed, then minimum
        /// version. For example, with minimum 2.0 and installed 1.5, a configured version of 2.1
        /// passes and 1.9 throws. With installed 2.0 the version rule does not apply.
        /// </summary>
        private void CheckRequiredSolution( SolutionSetupItem setupItem, RequiredSolutionInfo rs )
        {
            string requiredSolutionFile = rs.Filename;
            // Verifica filename 
            if ( !rs.Installed && !rs.SolutionFileExists )
            {
                throw new InstallException( string.Format( "Missing solution file '{0}'.", requiredSolutionFile ) );
            }

            // Confronta il nome del file wsp del pacchetto richiesto o in fase di installazione 
            //  con quello del filepath in fase di installazione (self-referencing)
            if ( string.Compare( rs.Filename, setupItem.Config.SolutionFile ) == 0 )
            { 
                throw new InstallException( string.Format( "Error because of self-referencing of the solution '{0}'.", requiredSolutionFile ) );
            }

            // Recupera, se presente, l'item relativo alla soluzioneda verificare
            SolutionSetupItem requiredSetupItem = setupItems[ requiredSolutionFile ];
            if ( !rs.Installed && requiredSetupItem == null )
            {
                throw new InstallException( string.Format( "Missing required solution configuration for the '{0}'.", requiredSolutionFile ) );
            }

            // Verifica versione del pacchetto
            Version requiredMinVersion = rs.MinumumVersion;
            if ( requiredMinVersion != null )
            {
                Version installedRequiredVersion = rs.InstalledVersion;
                // Goes on to check the configured version when the required solution is not
                // installed or is installed below the minimum.
                if ( ( installedRequiredVersion != null && ( requiredMinVersion ).CompareTo( installedRequiredVersion ) > 0 ) || installedRequiredVersion == null )
                {
                    // se non è previsto un aggiornamento del pacchetto (SolutionItem non presente) 
                    // oppure se è presente ma la sua versione è < di quella richiesta 
                    // stampa errore
                    if ( requiredSetupItem == null || ( requiredSetupItem != null && ( requiredSetupItem.Config.SolutionVersion == null || requiredMinVersion.CompareTo( requiredSetupItem.Config.SolutionVersion ) > 0 ) ) )
                    {
                        throw new InstallException( string.Format( "The required solution '{0}' must be upgraded to version {1}, which is not supplied.", rs.Filename, rs.MinumumVersion ) );
                    }
                }
            }
        }

        /// <summary>
        /// Copies the item's error onto the row and the Status cell, and paints every cell pink on
        /// error or white otherwise, so a cleared error also resets the colour.
        /// </summary>
        private void HandleSetupItemRowError( DataGridViewRow row, SolutionSetupItem setupItem )
        {
            DataGridViewCell cell = row.Cells[ solutionColumnIndex ];

            row.ErrorText = setupItem.ErrorText;

            foreach ( DataGridViewCell tmpCell in row.Cells )
            {
                // Button status color
                if ( setupItem.IsError )
                {                    
                    tmpCell.Style.BackColor = Color.Pink;
                }
                else
                {
                    tmpCell.Style.BackColor = Color.White;
                }

                if ( tmpCell.ColumnIndex == statusColumnIndex )
                {
                    tmpCell.ErrorText = setupItem.ErrorText;
                }
            }
        }

        /// <summary>
        /// The grid is refreshed first, so RowPostPaint reapplies the error and status styling. Any
        /// item in error disables Next and shows the error text, no matter what the other items are
        /// set to. Otherwise Next is enabled only if at least one item is not Skip; for example,
        /// Skip and Install enables it, and Skip for all leaves it disabled.
        /// </summary>
        private void HandleNextButton()
        {
            // abilita il next in caso di operazioni attive
            bool enable = false;
            bool error = false;

            solutionsGrid.Refresh();
            foreach ( SolutionSetupItem setupItem in setupItems )
            {
                if ( setupItem.IsError )
                {
                    enable = false;
                    error = true;
                    break;
                }
                if ( setupItem.Operation != InstallOperation.Skip )
                {
                    enable = true;
                }
            }
            if ( error )
            {
                messageLabel.Text = "Error! Please correct the above errors before installation.";
            }
            else if ( enable )
            {
                messageLabel.Text = "Detecting solutions succeeded. Please configure install menu and click Next to proceed with the installation.";

            }
            else
            {
                messageLabel.Text = "Please click Next to proceed with the installation.";
            }
            Form.NextButton.Enabled = enable;
        }

        /// <summary>
        /// Collects items whose operation is Install, Repair, Upgrade or Uninstall. When there is
        /// any such item, the pages are added in order: the EULA only for an Install with a
        /// non-empty EULA path, deployment targets for any Install or Repair, then the process page
        /// with those items.
        /// </summary>
        private void ConfigureControls()
        {
            bool installExists = false;
            bool repairExists = false;

            SolutionSetupItemList actionableItems = new SolutionSetupItemList();
            foreach ( SolutionSetupItem item in setupItems )
            {
                switch ( item.Operation )
                {
                    case InstallOperation.Install:
                    case InstallOperation.Repair:
                    case InstallOperation.Upgrade:
                    case InstallOperation.Uninstall:
                        if ( item.Operation == InstallOperation.Install )
                        {
                            installExists = true;
                        }
                        if ( ( item.Operation == InstallOperation.Install ) || ( item.Operation == InstallOperation.Repair ) )
                        {
                            repairExists = true;
                        }
                        actionableItems.Add( item );
                        break;
                }
            }

            if ( actionableItems.Count > 0 )
            {
                if ( installExists )
                {
                    string eulaStringPath = InstallConfiguration.EULA;
                    if ( !string.IsNullOrEmpty( eulaStringPath ) )
                    {
                        Form.ContentControls.Add( Program.CreateEULAControl() );
                    }
                }

                if ( repairExists )
                {
                    Form.ContentControls.Add( Program.CreateDeploymentTargetsControl() );
                }

                Form.ContentControls.Add( Program.CreateProcessControl( actionableItems ) );
            }
        }

        /// <summary>
        /// Choices are listed as Skip, Install, Upgrade, Repair, Uninstall, keeping the allowed
        /// ones. For example, an installed item with its file present and an upgrade available gets
        /// Skip, Upgrade, Repair and Uninstall.
        /// </summary>
        private InstallOperation[] GetAvailableInstallOperations( SolutionSetupItem setupItem )
        {
            List<InstallOperation> operations = new List<InstallOperation>();
            if ( AllowSkip( setupItem ) )
            {
                operations.Add( InstallOperation.Skip );
            }
            if ( AllowInstall( setupItem ) )
            {
                operations.Add( InstallOperation.Install );
            }
            if ( AllowUpgrade( setupItem ) )
            {
                operations.Add( InstallOperation.Upgrade );
            }
            if ( AllowRepair( setupItem ) )
            {
                operations.Add( InstallOperation.Repair );
            }
            if ( AllowUninstall( setupItem ) )
            {
                operations.Add( InstallOperation.Uninstall );
            }
            return operations.ToArray();
        }

        private bool AllowInstall( SolutionSetupItem setupItem )
        {
            // Install needs a solution not yet in the farm, with its file present and marked
            // installable.
            if ( setupItem.Installed || !setupItem.SolutionFileExists || !setupItem.IsInstallable )
            {
                return false;
            }
            return true;
        }

        private bool AllowRepair( SolutionSetupItem setupItem )
        {
            // Verifica se il pacchetto è installato e se in caso presente il source wsp (non possibile riparare un pacchetto "remote")
            if ( setupItem.Installed && setupItem.SolutionFileExists )
            {
                return true;
            }
            return false;
        }

        private bool AllowUpgrade( SolutionSetupItem setupItem )
        {
            // Upgrade adds UpgradeAvailable, set by CheckSetupItem, on top of the Repair
            // conditions.
            if ( setupItem.Installed && setupItem.SolutionFileExists && setupItem.UpgradeAvailable )
            {
                return true;
            }
            return false;
        }

        private bool AllowUninstall( SolutionSetupItem setupItem )
        {
            // Uninstall needs no solution file, only a solution that is in the farm.
            if ( setupItem.Installed )
            {
                return true;
            }
            return false;
        }

        private bool AllowSkip( SolutionSetupItem setupItem )
        {
            // Skip is always allowed, so every combo list has at least one entry.
            return true;
        }

        #endregion

        #region Designer

        protected override void Dispose( bool disposing )
        {
            // components is only disposed when it was assigned, since InitializeComponent leaves
            // it null.
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout. The column Name values must match the strings looked up in the Load
        /// handler, and the DataPropertyName values must match SolutionSetupItem properties.
        /// EditOnEnter starts editing as soon as a cell is entered, which raises CellBeginEdit.
        /// Operation is the only column that is not read-only.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.solutionsLabel = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.solutionsGrid = new System.Windows.Forms.DataGridView();
            this.Solution = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.InstalledVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Version = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Operation = new System.Windows.Forms.DataGridViewComboBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.solutionsGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // solutionsLabel
            // 
            this.solutionsLabel.AutoSize = true;
            this.solutionsLabel.Location = new System.Drawing.Point( 15, 15);
            this.solutionsLabel.Name = "solutionsLabel";
            this.solutionsLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.solutionsLabel.Size = new System.Drawing.Size(53, 16);
            this.solutionsLabel.TabIndex = 6;
            this.solutionsLabel.Text = "Solutions:";
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point( 15, 340);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.messageLabel.Size = new System.Drawing.Size(446, 40);
            this.messageLabel.TabIndex = 7;
            this.messageLabel.Text = "Please wait...";
            // 
            // solutionsGrid
            // 
            this.solutionsGrid.AllowUserToAddRows = false;
            this.solutionsGrid.AllowUserToDeleteRows = false;
            this.solutionsGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.solutionsGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.solutionsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.solutionsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Solution,
            this.InstalledVersion,
            this.Version,
            this.Status,
            this.Operation});

            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.solutionsGrid.DefaultCellStyle = dataGridViewCellStyle2;
            this.solutionsGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.solutionsGrid.Location = new System.Drawing.Point( 15, 31);
            this.solutionsGrid.MultiSelect = false;
            this.solutionsGrid.Name = "solutionsGrid";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.solutionsGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.solutionsGrid.RowHeadersVisible = false;
            this.solutionsGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.solutionsGrid.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.solutionsGrid.Size = new System.Drawing.Size(466, 310);
            this.solutionsGrid.TabIndex = 8;
            // 
            // Solution
            // 
            this.Solution.DataPropertyName = "Solution";
            this.Solution.HeaderText = "Solution";
            this.Solution.Name = "Solution";
            this.Solution.ReadOnly = true;
            this.Solution.Width = 210;
            // 
            // InstalledVersion
            // 
            this.InstalledVersion.DataPropertyName = "InstalledVersion";
            this.InstalledVersion.HeaderText = "Installed Version";
            this.InstalledVersion.Name = "InstalledVersion";
            this.InstalledVersion.ReadOnly = true;
            this.InstalledVersion.Width = 90;
            // 
            // Version
            // 
            this.Version.DataPropertyName = "Version";
            this.Version.HeaderText = "Latest Version";
            this.Version.Name = "Version";
            this.Version.ReadOnly = true;
            this.Version.Width = 80;
            // 
            // Status
            // 
            this.Status.DataPropertyName = "Status";
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            this.Status.ReadOnly = true;
            this.Status.Width = 120;
            // 
            // Operation
            // 
            this.Operation.DataPropertyName = "Operation";
            this.Operation.HeaderText = "Operation";
            this.Operation.Name = "Operation";
            this.Operation.Width = 82;
            // 
            // SolutionSetupControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.solutionsGrid);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.solutionsLabel);
            this.Name = "SolutionSetupControl";
            this.Padding = new System.Windows.Forms.Padding(30, 30, 20, 20);
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.Size = new System.Drawing.Size(496, 400);
            ((System.ComponentModel.ISupportInitialize)(this.solutionsGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label solutionsLabel;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.DataGridView solutionsGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn Solution;
        private System.Windows.Forms.DataGridViewTextBoxColumn InstalledVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn Version;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewComboBoxColumn Operation;

        #endregion Designer
    }
}
