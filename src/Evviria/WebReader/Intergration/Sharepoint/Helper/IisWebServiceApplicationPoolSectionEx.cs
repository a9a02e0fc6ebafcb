/*
 * Builds a SharePoint application pool section with its controls already set in code. The account
 * picker gets the given user name, the account list holds only NetworkService, "use existing pool"
 * is unchecked, the predefined-account choice follows the flag, and the new pool name defaults to
 * EvviriaAPPPoolName.
 */
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;

namespace Evviria.WebReader.Intergration.Sharepoint.Helper
{
    public class IisWebServiceApplicationPoolSectionEx : IisWebServiceApplicationPoolSection
    {
        /// <summary>
        /// This field is public, static and writable, so a change made before construction changes
        /// the default pool name text.
        /// </summary>
        public static string EvviriaAPPPoolName = "Evviria PDF Web Reader Application Pool";
        public IisWebServiceApplicationPoolSectionEx(string userName, bool bPredefineAccount)
        {
            SecurityIdentifier processAccountSid = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
            SPManagedAccount predefinedProcessAccount = SPProcessAccount.LookupManagedAccount(processAccountSid);

            AccountPickerPlusLink = new AccountPickerAndLinkEx(userName);

            DdlAppPoolAccounts = new DropDownList();
            // NetworkService is the list's only item, so index 0 selects it.
            DdlAppPoolAccounts.Items.Add("NetworkService");
            DdlAppPoolAccounts.SelectedIndex = 0;

            RadUseExistingAppPool = new Microsoft.SharePoint.WebControls.InputFormRadioButton();
            RadUseExistingAppPool.Checked = false;

            RadPredefinedAppPoolAccount = new Microsoft.SharePoint.WebControls.InputFormRadioButton();
            RadPredefinedAppPoolAccount.Checked = bPredefineAccount;

            TxtAppPoolId = new TextBox();
            TxtAppPoolId.Text = EvviriaAPPPoolName;
        }
    }
}
