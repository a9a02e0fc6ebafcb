/*
 * Managed account picker that keeps an SPManagedAccount holding a given user name and selects its
 * own first list entry during construction.
 */
using System;

using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Evviria.WebReader.Intergration.Sharepoint.Helper
{
    public class ManagedAccountPickerEx : ManagedAccountPicker
    {
        private SPManagedAccount _account;

        public ManagedAccountPickerEx(string userName)
        {
            _account = new SPManagedAccount();

            _account.Username = userName;

            SPFarmManagedAccountCollection managedAccounts = new SPFarmManagedAccountCollection(SPFarm.Local);

            // Runs the base initialization from the constructor so that the next line can read
            // Items. If Items is still empty, indexing it throws ArgumentOutOfRangeException.
            base.OnInit(EventArgs.Empty);

            this.SelectedValue = this.Items[0].Value;
        }

        /// <summary>
        /// Returns the account built from the constructor's user name, not the entry chosen in the
        /// list.
        /// </summary>
        public SPManagedAccount ManagedAccount
        {
            get
            {
                return _account;
            }
        }
    }
}
