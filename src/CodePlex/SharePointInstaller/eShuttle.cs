using System;
using System.Data;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Reflection;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Xml.XPath;
using DotNetRemoting;


namespace CodePlex.SharePointInstaller
{
    // Utility class to do the file/directory deployments
    class eShuttle
    {
        #region Variables Declaration
        public static string CurrentVerion = "10.6";
        private string _docIconFilePath;
        private static Microsoft.SharePoint.SPSecurity.CodeToRunElevated codeToRunElevated;
        #endregion

        #region Uninstall eShuttleHelp
        public void UninstalleShuttleHelp()
        {
            Logger.Debug(this.GetType(), "Uninstall eshuttle help started.");
            
            // Windows locale identifiers: 1033 en-US, 1031 de-DE, 1036 fr-FR, 1043 nl-NL, 3082
            // es-ES (modern sort).
            System.UInt32 English = 1033;
            System.UInt32 German = 1031;
            System.UInt32 French = 1036;
            System.UInt32 Dutch = 1043;
            System.UInt32 Spanish = 3082;

            UnInstallHelp(English);
            Logger.Debug(this.GetType(), "Uninstall English help complete.");
            UnInstallHelp(German);
            Logger.Debug(this.GetType(), "Uninstall german help complete.");
            UnInstallHelp(French);
            Logger.Debug(this.GetType(), "Uninstall french help complete.");
            UnInstallHelp(Dutch);
            Logger.Debug(this.GetType(), "Uninstall Dutch help complete.");
            UnInstallHelp(Spanish);
            Logger.Debug(this.GetType(), "Uninstall Spanish help complete.");
            ResetIIs();
            Logger.Debug(this.GetType(), "IISReset complete.");
        }

        #endregion

        #region Install eShuttleHelp
        public void InsatlleShuttleHelp()
        {
            Logger.Debug(this.GetType(), "Uninstall eshuttle help started.");

            System.UInt32 English = 1033;
            System.UInt32 German = 1031;
            System.UInt32 French = 1036;
            System.UInt32 Dutch = 1043;
            System.UInt32 Spanish = 3082;

            //Installing help language as per sharepoint's language for now Sharepoint 2013 supports Only English Pack.
            // As well will install for all language packs that we support but need to undderstand the implication of that if there is an user with not supported language for eshuttle.
            if (SystemCheckControl.sharePointInstalledVersion.StartsWith("14"))
            {
                // Only for the 14 version is the OS install UI language used, and only when it is
                // one of the five supported LCIDs. Otherwise English is used. Other versions
                // install all five.
                System.UInt32 shareptLang = (UInt32)System.Globalization.CultureInfo.InstalledUICulture.LCID;
                // Deault English help as of now chances are not to install help for any language then.
                if (shareptLang != English && shareptLang != German && shareptLang != French && shareptLang != Dutch && shareptLang != Spanish)
                {
                    shareptLang = English;
                }
                InsatllHelp(shareptLang);
            }
            else
            {
                // Install help for all the language packs that we support
                InsatllHelp(English);
                InsatllHelp(German);
                InsatllHelp(French);
                InsatllHelp(Dutch);
                InsatllHelp(Spanish);
            }
            ResetIIs();
        }

        private void InsatllHelp(System.UInt32 LanguageID)
        {
        }

        private void UnInstallHelp(System.UInt32 LanguageID)
        {
        }

        #endregion

        #region ResetIIs Immediately
        /// <summary>
        /// Resetting the IIS
        /// </summary>
        public void ResetIIs()
        {
            Logger.Debug(this.GetType(), "IISReset started.");
            Process IISProcess = new Process();
            // The path comes from the System folder, so the iisreset.exe under the Windows system
            // directory is run.
            IISProcess.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\iisreset.exe";
            IISProcess.Start();
            Logger.Debug(this.GetType(), "Process IISReset started.");
            // iisreset runs as a console process, so this call usually has no main window to
            // close. The loop below is what actually waits.
            IISProcess.CloseMainWindow();
            Logger.Debug(this.GetType(), "Process IISReset close window complete.");
            // Busy-waits on HasExited with no sleep and no timeout, so the caller blocks, using
            // CPU, until iisreset finishes, and never returns if it hangs.
            do
            {
            } while (IISProcess.HasExited == false);
            IISProcess.Dispose();
        }
        #endregion
        #region AddeShuttleCustomPagesNavigation
        /// <summary>
        /// Add custome navigation links for help
        /// </summary>
        public void AddeShuttleCustomPagesNavigation()
        {
            try
            {
                Logger.Debug(this.GetType(), "AddeShuttleCustomPagesNavigation started.");
                // Runs under the application pool identity, so the farm-level call does not depend
                // on the installing user's rights.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    //Admin navigation
                    SPWebService oServices = SPFarm.Local.Services.GetValue<SPWebService>();
                    // Copies application content to the local server's layout folders. Errors are
                    // logged and not rethrown.
                    oServices.ApplyApplicationContentToLocalServer();
                });
                Logger.Debug(this.GetType(), "AddeShuttleCustomPagesNavigation complete.");
            }
            catch (System.Exception ex)
            {
                Logger.Error(this.GetType(), "Error occured in AddeShuttleCustomPagesNavigation", ex);
            }
        }
        #endregion

        #region PATCH for AddeShuttleIcons
        public void AddeShuttleIcons()
        {
            try
            {
                Logger.Debug(this.GetType(), "AddeShuttleIcons started.");
                WriteDocIconXML("txr", "txr.ico");
                Logger.Debug(this.GetType(), "txr ico complete.");

                WriteDocIconXML("txr(multi)", "txr_multi.ico");
                Logger.Debug(this.GetType(), "txr(multi) ico complete.");

                WriteDocIconXML("txr(link)", "txr_link.ico");
                Logger.Debug(this.GetType(), "txr(link) ico complete.");

                WriteDocIconXML("qsq", "qsq.ico");
                Logger.Debug(this.GetType(), "qsq ico complete.");

                WriteDocIconXML("qsq(link)", "qsq_link.ico");
                Logger.Debug(this.GetType(), "qsq(link) ico complete.");

                Logger.Debug(this.GetType(), "AddeShuttleIcons exiting.");
            }
            catch (System.Exception ex)
            {
                Logger.Error(this.GetType(), "AddeShuttleIcons started.", ex);
            }
        }

        /// <summary>
        /// Doc Icon file path
        /// </summary>
        private string DocIconFilePath
        {
            get
            {
                // The path is cached after the first call, but the 14-to-15 replace runs on every
                // access. Once the path holds \15\, the replace no longer changes anything.
                if (_docIconFilePath == null)
                    _docIconFilePath = Path.Combine(SPUtility.GetGenericSetupPath(@"TEMPLATE\XML"), "DOCICON.XML");
                //Patch for sharepoint 2013
                if (InstallConfiguration.SP2013UIVersion.Equals("15", StringComparison.InvariantCultureIgnoreCase))
                {
                    // GetGenericSetupPath yields the 14 hive. Under the 2013 UI version the
                    // segment is rewritten to point at the 15 hive.
                    _docIconFilePath = _docIconFilePath.Replace("\\14\\", "\\15\\");
                }
                return _docIconFilePath;
            }
        }

        private void WriteDocIconXML(string pstrFileExt, string pstrFileIcon)
        {
            Logger.Debug(this.GetType(), "WriteDocIconXML started.");
            XmlDocument xmlDocument = new XmlDocument();
            // Disabling the resolver stops the load from fetching external DTDs or entities.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(DocIconFilePath);
            Logger.Debug(this.GetType(), "xmlDocument Load complete.");
            XmlNode documentElement = xmlDocument.DocumentElement;
            Logger.Debug(this.GetType(), "documentElement creation complete.");

            // The extension is concatenated into the XPath, so a key containing an apostrophe
            // would break the query. The keys passed in are fixed literals without one.
            XmlNode xeNew = documentElement.SelectSingleNode("ByExtension/Mapping[@Key='" + pstrFileExt + "']");
            // An existing mapping for the extension is left unchanged and the file is not
            // rewritten. This makes repeated installs a no-op for that key.
            if (xeNew == null)
            {
                Logger.Debug(this.GetType(), "Xml Node null.");
                xeNew = xmlDocument.CreateElement("Mapping");
                Logger.Debug(this.GetType(), "Xml Node created successfully.");
                xeNew.Attributes.Append(xmlDocument.CreateAttribute("Key")).Value = pstrFileExt;
                xeNew.Attributes.Append(xmlDocument.CreateAttribute("Value")).Value = pstrFileIcon;
                xeNew.Attributes.Append(xmlDocument.CreateAttribute("EditText")).Value = "";
                xeNew.Attributes.Append(xmlDocument.CreateAttribute("OpenControl")).Value = "";
                Logger.Debug(this.GetType(), "Xml Node attributes created successfully.");

                bool pasted = false;
                XmlNode oParent = documentElement.SelectSingleNode("ByExtension");
                // Inserts before the first key that sorts after the new one, which keeps an
                // already sorted ByExtension list sorted. CompareTo is culture-sensitive. A child
                // without a Key attribute, or a non-element child such as a comment, would throw
                // here.
                foreach (XmlNode node in oParent.ChildNodes)
                {
                    if (node.Attributes["Key"].Value.CompareTo(pstrFileExt) > 0)
                    {
                        oParent.InsertBefore(xeNew, node);
                        pasted = true;
                        break;
                    }
                }
                if (!pasted)
                    oParent.AppendChild(xeNew);

                xmlDocument.Save(DocIconFilePath);
                Logger.Debug(this.GetType(), "File saved successfully.");
            }
        }
        #endregion

        #region Update DLL in global assembly cache
        /// <summary>
        /// Updates the Data Visualization DLL in Global Assembly Cache.
        /// </summary>
        public void UpdateDLLInGAC()
        {
            try
            {
                GACInstaller gac = new GACInstaller();
                // The paths are taken from setup's own folder, whatever the working directory.
                // Failures are logged and installation goes on.
                gac.Install(Path.Combine(Application.StartupPath, @"Resources\DataVisualization\System.Web.DataVisualization.dll"));
                gac.Install(Path.Combine(Application.StartupPath, @"Resources\DataVisualization\System.Web.DataVisualization.Design.dll"));
            }
            catch (Exception ex)
            {
                Logger.Error(this.GetType(), "Error occurred in UpdateDLLInGAC", ex);
            }
        }
        #endregion
        #region RESET Timer Job Service
        /// <summary>
        /// RESET the Sharepoint Timer Job Service
        /// </summary>
        public void RESETTimerService()
        {
            try
            {
                Logger.Debug(this.GetType(), "RESETTimerService started.");
                string svcTimerName = string.Empty;
                // The 14 and 15 versions share the V4 timer service name. Any other version string
                // falls back to the V3 name.
                if (SystemCheckControl.sharePointInstalledVersion.StartsWith("14"))
                {
                    Logger.Debug(this.GetType(), "Sharepoint version 14.");
                    svcTimerName = "SPTimerV4";
                }
                else if (SystemCheckControl.sharePointInstalledVersion.StartsWith("15"))
                {
                    svcTimerName = "SPTimerV4";
                    Logger.Debug(this.GetType(), "Sharepoint version 15.");
                }
                else
                {
                    Logger.Debug(this.GetType(), "Sharepoint version 12.");
                    svcTimerName = "SPTimerV3";
                }
                // A 60-second limit applies to each wait. If it elapses, WaitForStatus throws
                // System.ServiceProcess.TimeoutException, which the catch below reports.
                TimeSpan timeout = new TimeSpan(0, 0, 60);
                ServiceController svcController = new ServiceController(svcTimerName);
                // The service is stopped only when it is currently running. In a pending state,
                // Start may throw and land in the catch.
                if (svcController.Status == ServiceControllerStatus.Running)
                {
                    Logger.Debug(this.GetType(), "Service Controller Status running.");
                    svcController.Stop();
                    Logger.Debug(this.GetType(), "Service Controller stopped.");
                    svcController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }

                svcController.Start();
                Logger.Debug(this.GetType(), "Service Controller started.");
                svcController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                Logger.Debug(this.GetType(), "RESETTimerService complete.");
            }
            catch (Exception ex)
            {
                Logger.Error(this.GetType(), "Error occurred.", ex);
                // The failure is shown to the user instead of rethrown, so the installation
                // continues without a restarted timer service.
                MessageBox.Show("Not able to RESET Sharepoint Timer job Service. " +
                   "Following is the Exception Occured while RESET the Service \n \n" + ex.Message + "\n\n" +
                   " Please RESET the Sharepoint Timer job Service Manually After Completion the Installation. "  
                   );
            }
        }
        #endregion

        #region Database upgradation / cronjob

        /// <summary>
        /// Checks if eShuttle connection string is available in installation directory as well in farm directory.
        /// </summary>
        /// <returns> true or false </returns>
        internal bool CheckDBConStringFarmLevel()
        {
            Logger.Debug(this.GetType(), "CheckDBConStringFarmLevel started.");
            bool blnConnExists = false;
            //Getting DB connection string from Sharepoint Farm level.

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                if (SPFarm.Local.Properties.Contains("eShuttleConnectionString"))
                {
                    Logger.Debug(this.GetType(), "eShuttleConnectionString property found.");
                    blnConnExists = true;
                }
                else
                {
                    blnConnExists = false;
                }
            });
            Logger.Debug(this.GetType(), "CheckDBConStringFarmLevel complete.");
            return blnConnExists;
        }

        /// <summary>
        /// Returns an empty string when the farm property is missing. SQL calls with that value
        /// then fail when they try to connect.
        /// </summary>
        private string GetDBConStringFarmLevel()
        {
            Logger.Debug(this.GetType(), "GetDBConStringFarmLevel started.");
            string strConn = string.Empty;
            //Getting DB connection string from Sharepoint Farm level.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                if (SPFarm.Local.Properties.Contains("eShuttleConnectionString"))
                {
                    Logger.Debug(this.GetType(), "eShuttleConnectionString property found.");
                    // The stored value is encrypted and must be decrypted before use as a
                    // connection string.
                    strConn = EncryptEngine.Decrypt(SPFarm.Local.Properties["eShuttleConnectionString"].ToString(), true);
                }
            });
            Logger.Debug(this.GetType(), "GetDBConStringFarmLevel complete.");
            return strConn;
        }

        /// <summary>
        /// Upgrades the Database Scripts. 
        /// Compares with the current Version and runs the corresponding upgradation class.
        /// </summary>
        internal void UpgradeDatabaseScripts()
        {
            try
            {
                Logger.Debug(this.GetType(), "UpgradeDatabaseScripts started.");
                // GetEshuttleversion rethrows a failed read, so the catch below reports it and no
                // later step runs.
                string strVersion = GetEshuttleversion();

                // The version comparisons are exact string matches and each branch runs every
                // later step in order. A database at 10.3 passes through 10.3.1, 10.4 and 10.5 to
                // reach 10.6. Any other value, including 10.6 itself or an empty Versions table,
                // runs no script steps. Only the master page update then runs.
                if (strVersion == "10.3")
                {
                    Logger.Debug(this.GetType(), "DBVersion 10.3.");
                    // Create new Tables first.
                    UpgradeDatabseScripts103to1031();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts103to1031 complete.");
                    UpgradeDatabseScripts1031to104();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts1031to104 complete.");
                    UpgradeDatabseScripts104to105();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts104to105 complete.");
                    UpgradeDatabseScripts105to106();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts105to106 complete.");
                }
                else if (strVersion == "10.3.1")
                {
                    Logger.Debug(this.GetType(), "DBVersion 10.3.1");
                    UpgradeDatabseScripts1031to104();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts1031to104 complete.");
                    UpgradeDatabseScripts104to105();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts104to105 complete.");
                    UpgradeDatabseScripts105to106();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts105to106 complete.");
                }
                else if (strVersion == "10.4")
                {
                    Logger.Debug(this.GetType(), "DBVersion 10.4");
                    UpgradeDatabseScripts104to105();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts104to105 complete.");
                    UpgradeDatabseScripts105to106();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts105to106 complete.");
                }
                else if (strVersion == "10.5")
                {
                    Logger.Debug(this.GetType(), "DBVersion 10.5");
                    UpgradeDatabseScripts105to106();
                    Logger.Debug(this.GetType(), "UpgradeDatabseScripts105to106 complete.");
                }
                // Update Master page configuration
                UpdateMasterPageConfiguration();
                Logger.Debug(this.GetType(), "UpgradeDatabaseScripts complete.");
            }
            catch (Exception ex)
            {
                Logger.Error(this.GetType(), "Error occurred.", ex);
                MessageBox.Show("Error Occurred while upgrading the Database: " + ex.Message);
            }
        }

        /// <summary>
        /// Converts a DateTime from the current system to ISO standard in UTC time.
        /// </summary>
        /// <param name="pdtToConvert">
        /// DateTime to convert to ISO standard.
        /// </param>
        /// <returns>
        /// String format in ISO standard.
        /// </returns>
        public string GetISO8601FormattedString(DateTime pdtToConvert)
        {
            return SPUtility.CreateISO8601DateTimeFromSystemDateTime(pdtToConvert);
        }


        #region Update encryption method in sap credential table

        /// <summary>
        /// update DES to AES Credential
        /// </summary>
        internal void UpdateCredentialDESToAES()
        {
            try
            {
                Logger.Debug(this.GetType(), "UpdateCredentialDESToAES started.");
                SqlParameter[] param;
                DataSet dstRecords;
                string userName, sapPassword, sapCredentialid;
                string strConnection = GetDBConStringFarmLevel();

                string strSQL = "SELECT SAPCREDENTIALSID, PASSWORD FROM SAPCREDENTIALS";
                dstRecords = SqlHelper.ExecuteDataset(strConnection, CommandType.Text, strSQL);

                // Only the first table of the result is read.
                if (dstRecords != null)
                {
                    DataTable dtRecord = dstRecords.Tables[0];
                    int failedRows = 0;
                    foreach (DataRow userdr in dtRecord.Rows)
                    {
                        sapPassword = userdr["PASSWORD"].ToString();
                        sapCredentialid = userdr["SAPCREDENTIALSID"].ToString();
                        // Empty passwords are skipped and keep their stored value.
                        if (!String.IsNullOrEmpty(sapPassword))
                        {
                            try
                            {
                                userName = "System Upgrade";
                                DateTime currentTime = System.DateTime.Now;
                                // The modification time is stored as an ISO 8601 string of the UTC
                                // time.
                                string modifiedOn = this.GetISO8601FormattedString(currentTime.ToUniversalTime());
                                Cryptor des = new Cryptor();
                                // The stored value is decrypted with the older cipher and re-encrypted
                                // with the newer one. Running this twice would feed an already
                                // re-encrypted value to the old decryptor.
                                string plainTextPassword = des.Decrypt(sapPassword);
                                string encryptedAESPassword = Talberen.UtilityFunctions.EncryptionDecryption.EncryptionHandler.EncryptString(plainTextPassword);
                                string strUpdate = "UPDATE SAPCREDENTIALS SET PASSWORD = @PASSWORD," +
                                        "  MODIFIEDBY = @MODIFIEDBY," +
                                        "  MODIFIEDON = @MODIFIEDON" +
                                        " WHERE SAPCREDENTIALSID = @SAPCREDENTIALSID";
                                param = new SqlParameter[4];
                                param[0] = new SqlParameter("@PASSWORD", encryptedAESPassword);
                                param[1] = new SqlParameter("@MODIFIEDBY", userName);
                                param[2] = new SqlParameter("@MODIFIEDON", modifiedOn);
                                param[3] = new SqlParameter("@SAPCREDENTIALSID", sapCredentialid);

                                // The ID is passed as the text read from the row and is matched as a
                                // parameter, not concatenated into the SQL.
                                int updated = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnection, CommandType.Text, strUpdate, param));

                                if (updated > 0)
                                {
                                    Logger.Debug(this.GetType(), "user SapCredentialId " + sapCredentialid + " Password updated to AES encryption");
                                }
                                else
                                {
                                    Logger.Error(this.GetType(), "user SapCredentialId " + sapCredentialid + " Password not updated to AES encryption");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing row is logged and counted, and the loop goes on with the next one.
                                failedRows++;
                                Logger.Error(this.GetType(), "user SapCredentialId " + sapCredentialid + " Password not updated to AES encryption", ex);
                            }
                        }
                    }
                    if (failedRows > 0)
                        throw new InstallException(failedRows + " credential passwords were not updated to AES encryption.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(this.GetType(), "Error Occurred while upgrading the Credentials:", ex);
                throw;
            }
        }
        #endregion
        /// <summary>
        /// Upgrade Database for version 10.3 to 10.3.1 (11.0). Place update for new table  and All SP's.
        /// </summary>
        internal void UpgradeDatabseScripts103to1031()
        {
            Logger.Debug(this.GetType(), "UpgradeDatabseScripts103to1031 started.");
            bool blnSuccess;

            #region Create new Tables
            // Getting the script from 103to1031 folder will depricate the file if we use Upgrade SP folder.
            FileInfo sqlFile = new FileInfo(GetScriptsFilePath(@"103to1031\Create_103.sql"));
            string strScript;
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                strScript = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");
                if (!string.IsNullOrEmpty(strScript))
                {
                    // Form valid script before any execution
                    strScript = this.CleanSQLScript(strScript);
                    // Add new tables to DB
                    blnSuccess = this.AddNewTables(strScript);
                    Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                }
            }
            #endregion

            #region Insert Data into New table or Exsisting Table.
            // Getting the script from 103to1031 folder will depricate the file if we use Upgrade SP folder.
            sqlFile = new FileInfo(GetScriptsFilePath(@"103to1031\Insert_1031.sql"));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                strScript = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");
                if (!string.IsNullOrEmpty(strScript))
                {
                    // Add new tables to DB
                    blnSuccess = this.AddNewTables(strScript);
                    Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                }
            }
            #endregion

            #region Insert Email Templates.

            // Getting the script from 103to1031 folder will depricate the file if we use Upgrade SP folder.
            sqlFile = new FileInfo(GetScriptsFilePath(@"103to1031\Insert_Emails_1031.sql"));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                strScript = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");
                if (!string.IsNullOrEmpty(strScript))
                {
                    // Add new tables to DB
                    blnSuccess = this.AddNewTables(strScript);
                    Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                }
            }
            # endregion

            #region Update all the stored procedures
            // Update the O Part stored procedures and insert some data into DB
            // Getting the script from 103to1031 folder will depricate the file if we use Upgrade SP folder.
            sqlFile = new FileInfo(GetScriptsFilePath(@"103to1031\SP_1031.Sql"));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                string strAll = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");

                if (!string.IsNullOrEmpty(strAll))
                {
                    // The split token is matched case-sensitively, so only the exact text <GO>
                    // separates batches. Empty pieces between adjacent tokens are dropped.
                    string[] spliterString = { @"<GO>" };

                    // Splitting the stings as the file ServerSPs.SQL contains all the SPs end with the keyword "<Go>"
                    string[] strArray = strAll.Split(spliterString, StringSplitOptions.RemoveEmptyEntries);

                    // Execute all the stored procedures one by one
                    foreach (string batch in strArray)
                    {
                        // Add new tables to DB
                        blnSuccess = this.AddNewTables(batch);
                        Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                    }
                }
            }
            #endregion

            #region Create New Trigger
            sqlFile = new FileInfo(GetScriptsFilePath(@"103to1031\Trigger_1031.Sql"));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                string strTrigger = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");

                if (!string.IsNullOrEmpty(strTrigger))
                {
                    string[] spliterString = { @"<GO>" };

                    // Splitting the stings as the file ServerSPs.SQL contains all the SPs end with the keyword "<Go>"
                    string[] strArray = strTrigger.Split(spliterString, StringSplitOptions.RemoveEmptyEntries);

                    // Execute all the stored procedures one by one
                    foreach (string batch in strArray)
                    {
                        // Add new tables to DB
                        blnSuccess = this.AddNewTables(batch);

                        Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                    }
                }
            }
            #endregion

            Logger.Debug(this.GetType(), "UpgradeDatabseScripts103to1031 complete.");
        }

        /// <summary>
        /// Upgrade Database for version 10.3.1 to 10.4. Place update for new table  and All SP's.
        /// </summary>
        internal void UpgradeDatabseScripts1031to104()
        {
            Logger.Debug(this.GetType(), "UpgradeDatabseScripts1031to104 started.");
            bool blnSuccess;

            #region Create new Tables
            // Getting the script from 1031to104 folder will depricate the file if we use Upgrade SP folder.
            FileInfo sqlFile = new FileInfo(GetScriptsFilePath(@"1031to104\Create_104.sql"));
            string strScript;
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                strScript = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");
                if (!string.IsNullOrEmpty(strScript))
                {
                    // Form valid script before any execution
                    strScript = this.CleanSQLScript(strScript);
                    // Add new tables to DB
                    blnSuccess = this.AddNewTables(strScript);
                    Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                }
            }
            #endregion

            #region Insert Data into New table or Exsisting Table.
            // Getting the script from 1031to104 folder will depricate the file if we use Upgrade SP folder.
            sqlFile = new FileInfo(GetScriptsFilePath(@"1031to104\Insert_104.sql"));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                strScript = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");
                if (!string.IsNullOrEmpty(strScript))
                {
                    // Add new tables to DB
                    blnSuccess = this.AddNewTables(strScript);
                    Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                }
            }
            #endregion

            #region Insert Email Templates.

            // Getting the script from 1031to104 folder will depricate the file if we use Upgrade SP folder.
            sqlFile = new FileInfo(GetScriptsFilePath(@"1031to104\Insert_Emails_104.sql"));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                strScript = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");
                if (!string.IsNullOrEmpty(strScript))
                {
                    // Add new tables to DB
                    blnSuccess = this.AddNewTables(strScript);
                    Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                }
            }
            # endregion

            #region Update all the stored procedures
            // Update the O Part stored procedures and insert some data into DB
            // Getting the script from 1031to104 folder will depricate the file if we use Upgrade SP folder.
            sqlFile = new FileInfo(GetScriptsFilePath(@"1031to104\SP_104.Sql"));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                string strAll = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");

                if (!string.IsNullOrEmpty(strAll))
                {
                    string[] spliterString = { @"<GO>" };

                    // Splitting the stings as the file ServerSPs.SQL contains all the SPs end with the keyword "<Go>"
                    string[] strArray = strAll.Split(spliterString, StringSplitOptions.RemoveEmptyEntries);

                    // Execute all the stored procedures one by one
                    foreach (string batch in strArray)
                    {
                        // Add new tables to DB
                        blnSuccess = this.AddNewTables(batch);
                        Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                    }
                }
            }
            #endregion

            #region Create New Trigger
            sqlFile = new FileInfo(GetScriptsFilePath(@"1031to104\Trigger_104.Sql"));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                string strTrigger = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");

                if (!string.IsNullOrEmpty(strTrigger))
                {
                    string[] spliterString = { @"<GO>" };

                    // Splitting the stings as the file ServerSPs.SQL contains all the SPs end with the keyword "<Go>"
                    string[] strArray = strTrigger.Split(spliterString, StringSplitOptions.RemoveEmptyEntries);

                    // Execute all the stored procedures one by one
                    foreach (string batch in strArray)
                    {
                        // Add new tables to DB
                        blnSuccess = this.AddNewTables(batch);

                        Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                    }
                }
            }
            #endregion

            Logger.Debug(this.GetType(), "UpgradeDatabseScripts1031to104 complete.");
        }


        /// <summary>
        /// Upgrade Database for version 10.4 to 10.5. Place update for new table  and All SP's.
        /// </summary>
        internal void UpgradeDatabseScripts104to105()
        {
            Logger.Debug(this.GetType(), "UpgradeDatabseScripts104to105 started.");
            bool blnSuccess;

            #region Create new Tables
            // Getting the script from 104to105 folder will depricate the file if we use Upgrade SP folder.
            FileInfo sqlFile = new FileInfo(GetScriptsFilePath(@"104to105\Update_105.sql"));
            string strScript;

            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                strScript = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");
                if (!string.IsNullOrEmpty(strScript))
                {
                    // Form valid script before any execution
                    strScript = this.CleanSQLScript(strScript);
                    // Add new tables to DB
                    blnSuccess = this.AddNewTables(strScript);
                    Logger.Debug(this.GetType(), "Update_105 added." + blnSuccess);
                }
            }
            #endregion

            #region Update all the stored procedures
            // Update the O Part stored procedures and insert some data into DB
            // Getting the script from 104to105 folder will depricate the file if we use Upgrade SP folder.
            sqlFile = new FileInfo(GetScriptsFilePath(@"104to105\SP_105.sql"));

            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                string strAll = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");

                if (!string.IsNullOrEmpty(strAll))
                {
                    string[] spliterString = { @"<GO>" };

                    // Splitting the stings as the file ServerSPs.SQL contains all the SPs end with the keyword "<Go>"
                    string[] strArray = strAll.Split(spliterString, StringSplitOptions.RemoveEmptyEntries);

                    // Execute all the stored procedures one by one
                    foreach (string batch in strArray)
                    {
                        // Add new tables to DB
                        blnSuccess = this.AddNewTables(batch);
                        Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                    }
                }
            }
            #endregion
        }


        /// <summary>
        /// Upgrade Database for version 10.5 to 10.6. Place update for new table  and All SP's.
        /// </summary>
        internal void UpgradeDatabseScripts105to106()
        {
            Logger.Debug(this.GetType(), "UpgradeDatabseScripts105to106 started.");
            bool blnSuccess;

            #region Create new Tables
            // Getting the script from 105to106 folder will depricate the file if we use Upgrade SP folder.
            FileInfo sqlFile = new FileInfo(GetScriptsFilePath(@"105to106\Update_106.sql"));
            string strScript;

            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                strScript = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");
                if (!string.IsNullOrEmpty(strScript))
                {
                    // Form valid script before any execution
                    strScript = this.CleanSQLScript(strScript);
                    // Add new tables to DB
                    blnSuccess = this.AddNewTables(strScript);
                    Logger.Debug(this.GetType(), "Update_105 added." + blnSuccess);
                }
            }
            #endregion

            #region Update all the stored procedures
            // Update the O Part stored procedures and insert some data into DB
            // Getting the script from 105to106 folder will depricate the file if we use Upgrade SP folder.
            sqlFile = new FileInfo(GetScriptsFilePath(@"105to106\SP_106.sql"));

            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                string strAll = File.ReadAllText(sqlFile.FullName);
                Logger.Debug(this.GetType(), "Read to end success.");

                if (!string.IsNullOrEmpty(strAll))
                {
                    string[] spliterString = { @"<GO>" };

                    // Splitting the stings as the file ServerSPs.SQL contains all the SPs end with the keyword "<Go>"
                    string[] strArray = strAll.Split(spliterString, StringSplitOptions.RemoveEmptyEntries);

                    // Execute all the stored procedures one by one
                    foreach (string batch in strArray)
                    {
                        // Add new tables to DB
                        blnSuccess = this.AddNewTables(batch);
                        Logger.Debug(this.GetType(), "new tables added." + blnSuccess);
                    }
                }
            }
            #endregion
        }


        /// <summary>
        /// Update the MasterPage Configuration
        /// </summary>
        private void UpdateMasterPageConfiguration()
        {
            Logger.Debug(this.GetType(), "UpdateMasterPageConfiguration complete.");

            // The master page keys are updated only for version 12 installations. Other versions
            // leave the configuration unchanged.
            if (SystemCheckControl.sharePointInstalledVersion.StartsWith("12"))
            {
                Logger.Debug(this.GetType(), "Sharepoint version starts with 12.");
                // 12 cannonical version for sharepoint 2007
                string strCentralDefaultAppMaster = "Talberenapplication.master";
                string strCentralDefaultMaster = "TalberenDefault.master";
                string strCentralDefaultTaskMaster = "TalberenTask.master";

                //update reqd values in lookup
                UpdateKeyValue("CentralDefaultAppMaster", strCentralDefaultAppMaster);
                Logger.Debug(this.GetType(), "Key Valus updated CentralDefaultAppMaster.");
                UpdateKeyValue("CentralDefaultMaster", strCentralDefaultMaster);
                Logger.Debug(this.GetType(), "Key Valus updated CentralDefaultMaster.");
                UpdateKeyValue("CentralDefaultTaskMaster", strCentralDefaultTaskMaster);
                Logger.Debug(this.GetType(), "Key Valus updated CentralDefaultTaskMaster.");
            }
            Logger.Debug(this.GetType(), "UpdateMasterPageConfiguration complete.");
        }

        private string GetScriptsFilePath(string strFileName)
        {
            Logger.Debug(this.GetType(), "GetScriptsFilePath started.");
            string FilePath = Path.Combine(SPUtility.GetGenericSetupPath(@"TEMPLATE\LAYOUTS\TALBEREN.ESHUTTLE\UPGRADESQLSCRIPTS\"), strFileName);
            //Patch for sharepoint 2013
            if (InstallConfiguration.SP2013UIVersion.Equals("15", StringComparison.InvariantCultureIgnoreCase))
            {
                // The same hive rewrite as DocIconFilePath. It relies on the path containing the
                // literal segment \14\.
                FilePath = FilePath.Replace("\\14\\", "\\15\\");
            }
            Logger.Debug(this.GetType(), "GetScriptsFilePath complete.");
            return FilePath;
        }
        /// <summary>
        /// Adds new tables to the existing DB. Always this file will have only Create statement with default Data inserted into some tables.
        /// </summary>
        /// <param name="pstrSQLScript">SQl scripts to run on applicable database</param>
        /// <returns>True or false based on the execution of Queries.</returns>
        private bool AddNewTables(string pstrSQLScript)
        {
            Logger.Debug(this.GetType(), "AddNewTables started.");
            // The connection string is read and decrypted from the farm properties again for every
            // batch.
            string strConnection = GetDBConStringFarmLevel();
            bool blnSuccess = false;
            // With NOCOUNT on, or for DDL, the affected-row count can be -1 or 0, so false here
            // does not by itself mean the script failed. SQL errors surface as exceptions, which
            // propagate to UpgradeDatabaseScripts and stop the remaining steps.
            int intUpdated = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnection, CommandType.Text, pstrSQLScript));

            if (intUpdated > 0)
            {
                blnSuccess = true;
            }
            Logger.Debug(this.GetType(), "blnSuccess." + blnSuccess);
            Logger.Debug(this.GetType(), "AddNewTables complete.");
            return blnSuccess;
        }

        private bool RunUpgradeSP(string pstrSQLSP)
        {
            Logger.Debug(this.GetType(), "RunUpgradeSP started.");
            string strConnection = GetDBConStringFarmLevel();
            bool blnSuccess = false;

            // The argument is the stored procedure name. No parameters are passed.
            int intUpdated = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, pstrSQLSP));

            if (intUpdated > 0)
            {
                blnSuccess = true;
            }
            Logger.Debug(this.GetType(), "blnSuccess." + blnSuccess);
            Logger.Debug(this.GetType(), "RunUpgradeSP complete.");
            return blnSuccess;
        }

        /// <summary>
        /// Gets current eShuttle version from Download.aspz.cs where as latest eShuttle version from DB.
        /// </summary>
        /// <returns> latest eShuttle Version from server DB.</returns>
        internal string GetEshuttleversion()
        {
            Logger.Debug(this.GetType(), "GetEshuttleversion started.");
            string strVersion = string.Empty;
            try
            {
                string strConnection = GetDBConStringFarmLevel();
                string strQuery = " select VersionNumber from Versions ";
                // ExecuteScalar returns the first column of the first row only. If the Versions
                // table held several rows, which one is returned depends on the server. A null or
                // DBNull result becomes an empty string.
                strVersion = Convert.ToString(SqlHelper.ExecuteScalar(strConnection, CommandType.Text, strQuery));
                Logger.Debug(this.GetType(), "strVersion ." + strVersion);
            }
            catch (Exception ex)
            {
                Logger.Error(this.GetType(), "Error occured.", ex);
                throw;
            }
            Logger.Debug(this.GetType(), "GetEshuttleversion complete.");
            return strVersion;
        }

        private void ExecuteSPScript(string ScriptName)
        {
            Logger.Debug(this.GetType(), "ExecuteSPScript started.");
            FileInfo sqlFile = new FileInfo(GetScriptsFilePath(ScriptName));
            if (sqlFile.Exists)
            {
                Logger.Debug(this.GetType(), "File exists true.");
                string strScript = File.ReadAllText(sqlFile.FullName);
                // The whole file is sent as one batch without splitting on <GO> or cleaning.
                bool blnSuccess = this.AddNewTables(strScript);
                Logger.Debug(this.GetType(), "bolSuccess." + blnSuccess);
            }
            Logger.Debug(this.GetType(), "ExecuteSPScript complete.");
        }

        /// <summary>
        /// Cleans a given script removes all the comments, new lines and so on and clensup any input SQLscript
        /// </summary>
        /// <param name="pstrSQLscript">Script of query to cleanup</param>
        /// <returns>cleanedup script</returns>
        private string CleanSQLScript(string pstrSQLscript)
        {
            Logger.Debug(this.GetType(), "CleanSQLScript started.");
            // Clean the comments
            pstrSQLscript = Regex.Replace(pstrSQLscript, "([/*][*]).*?([*][/])", string.Empty);

            // Remove unwanted extra spaces and tabs
            pstrSQLscript = Regex.Replace(pstrSQLscript, "[ \\t]{2,}", " ");

            // Remove all the tabs
            pstrSQLscript = Regex.Replace(pstrSQLscript, "\t", " ");

            Logger.Debug(this.GetType(), "CleanSQLScript complete.");
            return pstrSQLscript;
        }

        private string ReplaceEx(string original, string pattern, string replacement)
        {
            Logger.Debug(this.GetType(), "ReplaceEx started.");
            int count = 0, position0, position1 = 0;
            string upperString = original.ToUpper();
            string upperPattern = pattern.ToUpper();
            // Sizes the output buffer for the worst case of every non-overlapping match being
            // replaced. For example, a 10-char original, a 2-char pattern and a 5-char replacement
            // give inc = (10/2)*(5-2) = 15, so 25 chars. When the replacement is shorter, inc is
            // negative and Math.Max keeps the buffer at the original length.
            int inc = (original.Length / pattern.Length) * (replacement.Length - pattern.Length);
            char[] chars = new char[original.Length + Math.Max(0, inc)];
            // Matching is case-insensitive because both sides are upper-cased, but the copied text
            // comes from the original, so unmatched text keeps its casing. Upper-casing must not
            // change the string length, or positions in upperString would not line up with
            // original.
            while ((position0 = upperString.IndexOf(upperPattern, position1)) != -1)
            {
                for (int i = position1; i < position0; ++i)
                {
                    chars[count++] = original[i];
                }
                for (int i = 0; i < replacement.Length; ++i)
                {
                    chars[count++] = replacement[i];
                }
                // Resumes the search just past the match, so matches never overlap and a
                // replacement that contains the pattern is not rescanned.
                position1 = position0 + pattern.Length;
            }

            // position1 stays 0 only when nothing matched, so the original instance is returned
            // untouched.
            if (position1 == 0)
            {
                return original;
            }

            // Copies the tail after the last match.
            for (int i = position1; i < original.Length; ++i)
            {
                chars[count++] = original[i];
            }
            Logger.Debug(this.GetType(), "ReplaceEx complete.");
            return new string(chars, 0, count);
        }
        #endregion

        #region To Sync the SQL Server Timezone setting with the Sharepoint's Time zone
        private void AdjustDateTimeOffset()
        {
            try
            {
                Logger.Debug(this.GetType(), "AdjustDateTimeOffset started.");
                string strConnection = GetDBConStringFarmLevel();
                SqlParameter[] param = new SqlParameter[1];
                // The web server's local time is sent as an ISO 8601 string, so the stored
                // procedure can compare it with SQL Server's clock.
                string strCurrentTime = SPUtility.CreateISO8601DateTimeFromSystemDateTime(System.DateTime.Now);

                param[0] = new SqlParameter("@CurrentTimeOnServer", strCurrentTime);
                string strSPName = "AdjustDateTimeOffset";

                SqlHelper.ExecuteNonQuery(strConnection, CommandType.StoredProcedure, strSPName, param);
                Logger.Debug(this.GetType(), "AdjustDateTimeOffset complete.");
            }
            catch (Exception ex)
            {
                Logger.Error(this.GetType(), "Error occurred .", ex);
            }
        }

        #endregion
        #region UpdateKeyValue

        /// <summary>
        /// To update Key and Value in the configuration table
        /// </summary>
        /// <param name="pstrKey">Key Value as per  pstrKey.</param>
        /// <param name="pstrValue">Value to be updated in VALUE as per pstrValue.</param>
        private void UpdateKeyValue(string pstrKey, string pstrValue)
        {
            Logger.Debug(this.GetType(), "UpdateKeyValue started.");
            string strConnection = GetDBConStringFarmLevel();
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@KEY", pstrKey);
            param[1] = new SqlParameter("@VALUE", pstrValue);
            // A key with no existing row is not inserted, so the update silently affects zero
            // rows.
            string strSQL = "UPDATE Configuration SET VALUE = @VALUE WHERE [KEY]= @KEY";
            SqlHelper.ExecuteNonQuery(strConnection, CommandType.Text, strSQL, param);
            Logger.Debug(this.GetType(), "UpdateKeyValue complete.");
        }

        #endregion
    }

}
