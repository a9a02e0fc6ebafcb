/*
 * Account picker and link control whose picker is a ManagedAccountPickerEx built for a given user
 * name.
 */
using Microsoft.SharePoint.WebControls;

namespace Evviria.WebReader.Intergration.Sharepoint.Helper
{
    public class AccountPickerAndLinkEx : AccountPickerAndLink
    {
        public AccountPickerAndLinkEx(string userName)
        {
            AccountPicker = new ManagedAccountPickerEx(userName);
        }
    }
}
