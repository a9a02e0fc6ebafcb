/*
 * Covers two helpers. RegistryHelper saves the install state with web application and site
 * collection IDs and reads them back; on reading, IDs that no longer match the farm are left out
 * and a malformed site value throws. EvviriaHttpUtils encrypts a query string and then decrypts it
 * to the same text, and splits a query string into name-value pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using CodePlex.SharePointInstaller;
using Evviria.WebReader.Common.Utils;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using Xunit;

namespace Setup.Tests
{
    public class RegistryHelperTests
    {
        [Fact]
        public void SavedStateReadsBackFromTheRegistry()
        {
            using (new TestWorld())
            {
                RegistryHelper helper = new RegistryHelper();
                // Clears entries from any earlier run so the read-back reflects only this test.
                helper.DeleteAllEntries();
                IList<SPWebApplication> applications = SPWebService.ContentService.WebApplications.ToList();
                SPSite site = applications[0].Sites[0];

                Assert.True(helper.SaveAllState("Installed", applications, new List<SPSite> { site }));

                Assert.Equal("Installed", helper.GetState());
                Assert.Equal(applications.Select(a => a.Id), helper.GetWebAppList().Select(a => a.Id));
                Assert.Equal(new[] { site.ID }, helper.GetSitesList().Select(s => s.ID));
                Assert.True(helper.DeleteAllEntries());
                // After deletion the state reads back as an empty string, not null.
                Assert.Equal(string.Empty, helper.GetState());
            }
        }

        [Fact]
        public void ReadingBackLeavesOutWhatIsGoneAndRefusesWhatIsNoId()
        {
            using (TestWorld world = new TestWorld())
            {
                RegistryHelper helper = new RegistryHelper();
                helper.DeleteAllEntries();
                try
                {
                    Assert.True(helper.SaveAllState("Empty", new List<SPWebApplication>(), new List<SPSite>()));
                    Assert.Empty(helper.GetWebAppList());
                    Assert.Empty(helper.GetSitesList());

                    helper.SaveAllState("Saved", SPWebService.ContentService.WebApplications.ToList(), new List<SPSite>());
                    XDocument farm = XDocument.Load(world.FarmFile);
                    // Removing the last web application from farm.xml leaves one saved ID with
                    // nothing to match, and the read-back drops it.
                    farm.Root.Elements("WebApplication").Last().Remove();
                    farm.Save(world.FarmFile);
                    Assert.Equal(new[] { "SharePoint - 80" }, helper.GetWebAppList().Select(a => a.Name));

                    // The site IDs are stored as a semicolon-separated value under this HKCU key.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Weltetia"))
                        key.SetValue("SiteCollectionIDs", "c3c02710-ac5a-4750-859c-740e6b09a730;");
                    Assert.Throws<FormatException>(() => helper.GetSitesList());
                }
                finally
                {
                    // TestWorld.Dispose clears only HKLM SOFTWARE, so this HKCU value has to be
                    // removed here even when an assertion fails.
                    helper.DeleteAllEntries();
                }
            }
        }
    }

    public class EvviriaHttpUtilsTests
    {
        [Fact]
        public void AnEncryptedQueryStringDecryptsToTheSameText()
        {
            // The input includes ':', '/', '&', '=', a backslash and 200 extra characters.
            string text = "site=http://portal/news&list=Pages&user=CONTOSO\\administrator&item=" + new string('x', 200);

            string encrypted = EvviriaHttpUtils.EncryptQueryString(text);

            // The encrypted form must not contain the plain host name.
            Assert.DoesNotContain("portal", encrypted);
            Assert.Equal(text, EvviriaHttpUtils.DecryptQueryString(encrypted));
        }

        [Fact]
        public void AQueryStringSplitsIntoItsNameValuePairs()
        {
            // "c" has no '=' and yields no key. "d=x0==" splits at its first '=' only, so the
            // value keeps its trailing "==".
            NameValueCollection values = EvviriaHttpUtils.String2NameValueCollection("a=1&b=2&c&d=x0==");

            Assert.Equal(new[] { "a", "b", "d" }, values.AllKeys);
            Assert.Equal(new[] { "1", "2", "x0==" }, new[] { values["a"], values["b"], values["d"] });
        }
    }
}
