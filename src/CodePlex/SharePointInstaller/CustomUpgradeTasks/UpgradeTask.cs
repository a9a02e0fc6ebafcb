/*
 * Base class for upgrade steps. The sealed Execute opens "upgrade.log" in the current directory,
 * appending if the file exists and creating it otherwise. It exposes the writer through Log only
 * while ExecuteInternal and then the base Execute run, and disposes it afterwards. Tasks hand data
 * to one another through CustomContext. The class also provides check-out and check-in helpers
 * that report problems in message boxes and let the user retry or cancel.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.SharePoint;
using System;
using System.Threading;

namespace CodePlex.SharePointInstaller.CustomUpgradeTasks
{
	internal abstract class UpgradeTask : InstallProcessControl.Command
	{
		private const string _checkedOutToAnotherUserMessage =
			"The Page {0} is already checked-out by {1}, and cannot be upgraded by the installer.";
		private const string _checkOutFailedMessage =
			"The Page {0} could not be checked-out due to an error ({1}).";
		private const string _checkInFailedMessage =
			"The Page {0} could not be checked-in due to an error ({1}). This page must be checked-in manually.";

		private StreamWriter _log;

		protected UpgradeTask(InstallProcessControl parent)
			: base(parent)
		{
		}

		public abstract object CustomContext { get; set; }

		protected StreamWriter Log
		{
			get { return _log; }
		}

		protected internal sealed override bool Execute()
		{
			bool result;
			// FileShare.None keeps the log open exclusively, so nothing else can open the file
			// while a task runs.
			using (FileStream stream = File.Exists("upgrade.log") ?
				File.Open("upgrade.log", FileMode.Append, FileAccess.Write, FileShare.None) :
				File.Open("upgrade.log", FileMode.Create, FileAccess.Write, FileShare.None))
			using (_log = new StreamWriter(stream))
			{
				// The single & evaluates both sides, so base.Execute runs even when
				// ExecuteInternal returns false. For example, false & true gives false.
				result = ExecuteInternal() & base.Execute();
			}
			return result;
		}

		protected abstract bool ExecuteInternal();

		protected void checkInPage(StreamWriter log, SPFile page)
		{
			try
			{
				// A failed check-in does not throw. It is logged and shown in a message box, and
				// the page stays checked out.
				page.CheckIn("Confluence Federated Search Results Web Part automatically updated by Atlassian SharePoint Connector during upgrade.");
				Log.WriteLine("\t\t\tPage Checked-in successfully.");
			}
			catch (Exception ex)
			{
				Log.WriteLine("\t\t\tFailed to check-in page: " + page.Url + Environment.NewLine + ex.ToString());
				MessageBox.Show(string.Format(_checkInFailedMessage, page.Url, ex.Message));
			}
		}

		/// <summary>
		/// Returns true when the caller may edit the page, and sets requireCheckIn only when this
		/// call performed the check-out. If the list does not force check-out, or the page is
		/// already checked out to the current user, it returns true without a check-in. A page
		/// checked out to another user, or any exception, shows a Retry/Cancel box: Cancel returns
		/// false, and Retry calls this method again with a freshly read file.
		/// </summary>
		protected bool maybeCheckOutPage(StreamWriter log, SPFile page, SPList parentList, SPWeb parentSite, out bool requireCheckIn)
		{
			bool result;
			try
			{
				if (!parentList.ForceCheckout)
				{
					requireCheckIn = false;
					result = true;
				}
				else
				{
					switch (page.CheckOutStatus)
					{
						case SPFile.SPCheckOutStatus.None:
							page.CheckOut();
							Thread.Sleep(2000);
							log.WriteLine("\t\t\tPage Checked-out successfully.");
							requireCheckIn = true;
							result = true;
							break;
						default:
							// Users are compared by their user tokens, not by display name.
							if (page.CheckedOutBy.UserToken.CompareUser(parentSite.CurrentUser.UserToken))
							{
								log.WriteLine("\t\t\tPage is already checked-out to the current user.");
								requireCheckIn = false;
								result = true;
							}
							else
							{
								if (MessageBox.Show(string.Format(_checkedOutToAnotherUserMessage, page.Url, page.CheckedOutBy.Name), "Cannot Check-out", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
								{
									log.WriteLine("\t\t\tWARNING: Page is already checked out to user " + page.CheckedOutBy.Name + " and will be skipped.");
									requireCheckIn = false;
									result = false;
								}
								else
								{
									log.WriteLine("\t\t\tPage is already checked out to user " + page.CheckedOutBy.Name + " but will try again.");
									// Retry recurses with no limit and reads the page again, so the user
									// can keep choosing Retry until the other user releases the page or
									// Cancel is chosen.
									result = maybeCheckOutPage(log, parentSite.GetFile(page.UniqueId), parentList, parentSite, out requireCheckIn);
								}
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				if (MessageBox.Show(string.Format(_checkOutFailedMessage, page.Url, ex.Message), "Cannot Check-out", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
				{
					log.WriteLine("\t\t\tFailed to check-out page: " + page.Url + Environment.NewLine + ex.ToString());
					requireCheckIn = false;
					result = false;
				}
				else
				{
					log.WriteLine("\t\t\tFailed to check-out page: " + page.Url + " but will try again.");
					// A retry after an exception also reads the file again through GetFile, so a
					// new check-out status is seen.
					result = maybeCheckOutPage(log, parentSite.GetFile(page.UniqueId), parentList, parentSite, out requireCheckIn);
				}
			}
			return result;
		}
	}
}
