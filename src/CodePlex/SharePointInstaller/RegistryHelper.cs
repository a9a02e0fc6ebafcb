/*
 * Keeps installer progress in the current user's registry under one fixed key: a state name, plus
 * the IDs of the target SharePoint web applications and site collections as semicolon-joined
 * strings. Saving turns the target lists into ID strings and writes up to three values. Loading
 * reads those strings back and turns them into live objects: web applications by scanning every
 * web service in the local farm, and site collections by building an SPSite from each GUID.
 * WindowsRegistry does the raw reads and writes against HKEY_CURRENT_USER and opens the key for
 * each call. A missing key or value reads as an empty string, which loads as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CodePlex.SharePointInstaller
{
    public class RegistryHelper
    {
        private const string REGKEY_WELTETIA = @"SOFTWARE\Weltetia";
        private const string REGKEY_WEBAPPSID = "WebApplicationIDs";
        private const string REGKEY_SITECOLLSID = "SiteCollectionIDs";
        private const string REGKEY_CURRENTSTATE = "State";

        public bool DeleteAllEntries()
        {
            // DeleteSubKey throws if the key is absent or still has subkeys, and RemoveKey turns
            // that into false.
            return WindowsRegistry.RemoveKey(REGKEY_WELTETIA);
        }


        /// <summary>
        /// Writes the state, then the web application IDs, then the site collection IDs; if a write
        /// throws, the method returns false and the values already written stay in place.
        /// </summary>
        public bool SaveAllState(string StateName, IList<SPWebApplication> WebApplicationTargets, IList<SPSite> SiteCollectionTargets) 
        {
            string WebAppString = GetWebAppList(WebApplicationTargets);
            string SiteCollsString = GetSiteCollectionList(SiteCollectionTargets);

            try
            {
                WindowsRegistry.CreateKey(REGKEY_WELTETIA, REGKEY_CURRENTSTATE, StateName);
                WindowsRegistry.CreateKey(REGKEY_WELTETIA, REGKEY_WEBAPPSID, WebAppString);
                WindowsRegistry.CreateKey(REGKEY_WELTETIA, REGKEY_SITECOLLSID, SiteCollsString);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SaveState(string StateName)
        {
            try
            {
                WindowsRegistry.CreateKey(REGKEY_WELTETIA, REGKEY_CURRENTSTATE, StateName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when the key or value is absent or when the read throws.
        /// </summary>
        public string GetState()
        {
            string State = string.Empty;
            try
            {
                State = WindowsRegistry.ReadKey(REGKEY_WELTETIA, REGKEY_CURRENTSTATE);
            }
            catch
            {
                //return default.
            }
            return State;
        }

        private string GetWebFromRegistry()
        {
            // An empty value name reads the key's default, unnamed value.
            return WindowsRegistry.ReadKey(REGKEY_WELTETIA, "");
        }

       

        public IList<SPWebApplication> GetWebAppList()
        {
            string WebAppString = WindowsRegistry.ReadKey(REGKEY_WELTETIA, REGKEY_WEBAPPSID);
           return GetWebAppAsList(WebAppString);
        }

        public IList<SPSite> GetSitesList()
        {
            string SiteCollsString = WindowsRegistry.ReadKey(REGKEY_WELTETIA, REGKEY_SITECOLLSID);
            return GetSiteCollectionsAsList(SiteCollsString);
        }

        /// <summary>
        /// Web applications with IDs A and B give "A;B"; an empty list gives an empty string.
        /// </summary>
        private string GetWebAppList(IList<SPWebApplication> WebApplications)
        {
            string[] ids = WebApplications.Select(i => i.Id.ToString()).ToArray();

            return string.Join(";", ids);
        }

        private string GetSiteCollectionList(IList<SPSite> SiteCollections)
        {
            string[] ids = SiteCollections.Select(i => i.ID.ToString()).ToArray();

            return string.Join(";", ids);
        }

        /// <summary>
        /// The stored IDs are matched against every web application in the farm, so IDs no longer
        /// in the farm are dropped and the result follows farm order, not stored order.
        /// </summary>
        private IList<SPWebApplication> GetWebAppAsList(string WebAppString)
        {
            IList<SPWebApplication> apps = new List<SPWebApplication>();

            // A blank string returns early, because Split would otherwise yield one empty ID.
            if (WebAppString.Trim().Length == 0)
                return apps;

            string[] ids = WebAppString.Split(';');
            SPWebServiceCollection serviceCollection = new SPWebServiceCollection(SPFarm.Local);

            foreach (SPWebService service in serviceCollection)
            {
                foreach (SPWebApplication webApp in service.WebApplications)
                {
                    // Lets the Windows Forms UI process messages during the farm scan.
                    Application.DoEvents();

                    if (ids.Contains(webApp.Id.ToString()))
                        apps.Add(webApp);
                }
            }

            return apps;
        }

        /// <summary>
        /// Results keep the stored order; new Guid throws FormatException on a malformed ID and
        /// ends the whole load.
        /// </summary>
        private IList<SPSite> GetSiteCollectionsAsList(string SiteCollsString)
        {
            IList<SPSite> sites = new List<SPSite>();

            if (SiteCollsString.Trim().Length == 0)
                return sites;

            string[] ids = SiteCollsString.Split(';');

            foreach (string id in ids)
            {
                Application.DoEvents();

                SPSite site = new SPSite(new Guid(id));

                sites.Add(site);

            }
            return sites;
        }
    }

    internal static class WindowsRegistry
    {
        public static bool CreateKey(string SubKey, string Key, string Value)
        { 
            // CreateSubKey opens the key or creates it if it is absent; SetValue overwrites any
            // existing value of that name.
            using (RegistryKey KeySoftware = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                KeySoftware.SetValue(Key, Value);
                KeySoftware.Close();
            }
            return true;
        }    

        public static string ReadKey(string SubKey, string KeyToRead)
        {
            string sRet = string.Empty;

            // OpenSubKey opens read-only and returns null when the key is absent.
            using (RegistryKey KeySoftware = Registry.CurrentUser.OpenSubKey(SubKey))
            {
                if (KeySoftware != null)
                {
                    object value = KeySoftware.GetValue(KeyToRead);
                    // A non-string registry value is returned through ToString.
                    sRet = value != null ? value.ToString() : string.Empty;
                    KeySoftware.Close();
                }
            }
            return sRet;
         }

        public static bool RemoveKey(string KeyToRemove)
        {
            try
            {
                Registry.CurrentUser.DeleteSubKey(KeyToRemove);
                return true;
            }
            catch
            {
                return false;
            }
        }         

    }
}
