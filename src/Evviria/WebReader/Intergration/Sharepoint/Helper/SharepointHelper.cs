/*
 * Stores the product's database settings in the local farm's property bag and creates the database
 * and its ConversionTask table on SQL Server. CheckEvviriaDataBase connects through master,
 * creates the database if it is missing and then creates the table, returning an error message
 * rather than throwing for most failures. UpdateDatabseSettings writes the settings through
 * SetSettingValue, encrypts the password with EvviriaHttpUtils, and saves them with farm.Update.
 * GetSettingValue reads a setting back as a typed value. The file also has helpers for localized
 * resource strings and for tracing to SharePoint.
 */
using System;

using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Threading;

using System.Security.Principal;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;

using Microsoft.Win32;


using System.Net.Sockets;

using System.Management;

using System.ServiceProcess;
using System.Configuration.Install;



using System.Data.SqlClient;
using System.Data;

using Evviria.WebReader.Common.Utils;


namespace Evviria.WebReader.Intergration.Sharepoint.Helper
{
    public static class SharepointHelper
    {
        /// <summary>
        /// These are property names in the farm property bag. The value stored under
        /// DataBaseUserPasswordKey is Base64 ciphertext and needs
        /// EvviriaHttpUtils.DecryptQueryString after it is read.
        /// </summary>
        public static readonly string DataSourceKey = "EvviriaWebReader_DataSource";

        public static readonly string DataBaseKey = "EvviriaWebReader_DataBase";

        public static readonly string DataBaseUserNameKey = "EvviriaWebReader_DataBaseUserName";

        public static readonly string DataBaseUserPasswordKey = "EvviriaWebReader_DataBaseUserPassword";

        public static readonly string DatabaseAuthenticationType = "EvviriaWebReader_DataBaseAuthenticationType";

        public static readonly string DefaultEvviriaDatabaseName = "Sharepoint_EvviriaPDFWebReader";

        /// <summary>
        /// These values are stored under DatabaseAuthenticationType. CheckEvviriaDataBase rejects
        /// WindowAuthentication and treats every other number as SQL authentication.
        /// </summary>
        public static readonly int WindowAuthentication = 0;

        public static readonly int SqlAuthentication = 1;

        /// <summary>
        /// Read once, when the class is first used, and reused on every later call that asks for
        /// the server language.
        /// </summary>
        static int _serverLCID = SPRegionalSettings.GlobalServerLanguage.LCID;

        public static string GetLocalizedString(string resourceId, bool useServerLanguage)
        {
            int lcid;
            if (useServerLanguage)
            {
                lcid = _serverLCID;
            }
            else
            {
                lcid = Thread.CurrentThread.CurrentUICulture.LCID;
            }

            return SPUtility.GetLocalizedString(resourceId, null, (uint)lcid);
        }

        /// <summary>
        /// Returns true only if the key exists and its value is of type T. A missing key leaves
        /// objectValue null, and null never passes "is T", so the result is false with value set to
        /// default. For example, an authentication type stored as int reads back with T = int but
        /// not with T = string.
        /// </summary>
        public static bool GetSettingValue<T>(SPFarm farm, string settingKey, out T value)
        {
            value = default(T);
            object objectValue = null;

            if (farm == null)
            {
                throw new NullReferenceException("The farm is null.");
            }

            if (farm.Properties.ContainsKey(settingKey))
            {
                objectValue = farm.Properties[settingKey];
            }

            if (objectValue is T)
            {
                value = (T)objectValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Changes only the in-memory Properties, so the caller must call farm.Update() to persist
        /// them, as UpdateDatabseSettings does.
        /// </summary>
        public static void SetSettingValue(SPFarm farm, string settingKey, object value)
        {
            if (farm == null)
            {
                throw new NullReferenceException("The farm is null.");
            }

            if (farm.Properties.ContainsKey(settingKey))
            {
                farm.Properties[settingKey] = value;
            }
            else
            {
                farm.Properties.Add(settingKey, value);
            }
        }

        /// <summary>
        /// Any exception during tracing is swallowed, so a logging failure never reaches the
        /// caller. Each call creates a new category named after source.
        /// </summary>
        public static void LogToSharepoint(string source, TraceSeverity traceSeverity, EventSeverity eventSeverity, string logMessage)
        {
            try
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory(source, traceSeverity, eventSeverity), traceSeverity, logMessage, null);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Check if the Evviria database exist, if not create one.
        /// </summary>
        public static bool CheckEvviriaDataBase(string dataSource, ref string dataBase, string user, string password, int authenticationType
            , ref string errMsg)
        {
            string connectionString = "";
            if (string.IsNullOrEmpty(dataSource))
            {
                errMsg = "DataSource cannot be empty!";
                return false;
                
            }

            // Only the value 0 is rejected. Any other number, such as 2, goes on to build a SQL
            // login connection.
            if (authenticationType == WindowAuthentication)
            {
                errMsg = "Window Authentication is not supported.";
                return false;
            }
            else
            {
                SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
                connectionBuilder.DataSource = dataSource;
                // Connects to master because the target database may not exist yet.
                connectionBuilder.InitialCatalog = "master";
                connectionBuilder.UserID = user ?? "";
                connectionBuilder.Password = password ?? "";
                connectionString = connectionBuilder.ConnectionString;
            }

            // The name is quoted two ways. For the identifier, "]" is doubled, so my]db becomes
            // [my]]db]. For the N'' literal in the lookup, "'" is doubled. A null name is treated
            // as empty.
            string quotedDataBase = "[" + (dataBase ?? "").Replace("]", "]]") + "]";
            string literalDataBase = (dataBase ?? "").Replace("'", "''");

            string strcreatedatabase = @"if not Exists(select 1 from sysdatabases where [name]=N'{0}')  
                                begin  
                                CREATE DATABASE {1} 
                                end ";
            // {0} receives the literal form for the sysdatabases lookup, and {1} receives the
            // bracketed form for CREATE DATABASE.
            strcreatedatabase = string.Format(strcreatedatabase, literalDataBase, quotedDataBase);

            string strcreateTable = "BEGIN USE " + quotedDataBase + @" 
                CREATE TABLE [dbo].[ConversionTask](
	                [TaskID] [nvarchar](256)  NOT NULL,
	                [TaskState] [smallint] NOT NULL,
	                [CreationDate] [datetime] NOT NULL,
	                [ClosedDate] [datetime] NULL,
	                [TaskDescription] [nvarchar](256)  NOT NULL,
                    [LastActivedTime] [datetime] NOT NULL,
	                [TaskHash] [nvarchar](max) NOT NULL,
	                [RetryedTimes] [smallint] NOT NULL,
	                [EnableRetryWihleFailed] [bit] NOT NULL,
	                [TaskType] [smallint] NOT NULL,
                    [ProcessServerUrl] [nvarchar](256) NOT NULL,
	                [LocalCachePath] [nvarchar](256) NOT NULL,
                  CONSTRAINT [PK_ConversionTask] PRIMARY KEY CLUSTERED 
                (
	                [TaskID] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                )  ON [PRIMARY]
                
                ALTER TABLE [dbo].[ConversionTask] ADD  CONSTRAINT [DF_ConversionTask_RetryedTimes]  DEFAULT ((0)) FOR [RetryedTimes]
                
                END";
            // The final script is "USE db if not exists(...) BEGIN USE db CREATE TABLE ... END".
            // The BEGIN block, table and RetryedTimes default included, therefore runs only when
            // no user table named ConversionTask exists, so running the script again does nothing.
            strcreateTable = "USE " + quotedDataBase + " if not exists(select * from sysobjects where name ='ConversionTask' and type='U')" + strcreateTable;


            SqlConnection cn = new SqlConnection(connectionString);
            try
            {
                cn.Open();
            }
            catch (SqlException e)
            {
                // Only SqlException is turned into an error message here; other exceptions from
                // Open propagate.
                errMsg = e.Message;
                return false;
            }
            

            SqlCommand cmd = null;
            try
            {
                // Both scripts run in order on one connection, because the table script's USE
                // needs the database that the first script may create.
                cmd = new SqlCommand("", cn);
                cmd.CommandText = strcreatedatabase;
                cmd.ExecuteNonQuery();

                cmd.CommandText = strcreateTable;
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Any failure in either script is returned as a message with false, and it may
                // come after the database has already been created.
                errMsg = e.Message;
                return false;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                cmd.Dispose();

                // Close is called only on an open connection.
                if (cn.State == ConnectionState.Open)
                {
                    cn.Close();
                }
                
            }

            // True means the database and the table either already existed or were just created.
            return true;
        }

        /// <summary>
        /// Update the Evviria database settings in Sharepoint configuration.
        /// </summary>
        public static void UpdateDatabseSettings(string dataSource, string dataBase, string user, string password, int authenticationType)
        {
            try
            {
                //Get the Sharepoint local farm
                SPFarm farm = SPFarm.Local;

                //Save the database settings
                SetSettingValue(farm, DataSourceKey, dataSource);
                // The values are stored as given; none is checked here.
                SetSettingValue(farm, DataBaseKey, dataBase);
                SetSettingValue(farm, DataBaseUserNameKey, user);

                // The password is stored only as Base64 ciphertext. A null password throws inside
                // the encryption call, and the catch block throws it again.
                password = EvviriaHttpUtils.EncryptQueryString(password);
                SetSettingValue(farm, DataBaseUserPasswordKey, password);
                // Stored as a boxed int, so it reads back with GetSettingValue<int>.
                SetSettingValue(farm, DatabaseAuthenticationType, authenticationType);

                //Update the farm configuration.
                farm.Update();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
