/*
 * Finds old connector web parts across every site of the given web applications, records where
 * each one sat, and deletes them. The search is depth-first: each web's lists are processed before
 * its child webs. Only lists titled exactly "Pages" are examined, and a web part matches only when
 * its type's full name equals the old name. Each match is stored as a WebPartInfo in _memory,
 * which DetectedWebParts and the CustomContext getter expose. On each page, matching parts are
 * deleted together after a check-out, and the whole task is skipped when the installed version is
 * 1.2 or later.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace CodePlex.SharePointInstaller.CustomUpgradeTasks
{
	internal sealed class RemoveOldWebParts : UpgradeTask
	{
		private const string _oldWebPartName =
			"Atlassian.Confluence.SharePoint.UI.WebControls.WebParts.ConfluenceFederatedResultsWebPart";

		private readonly ICollection<SPWebApplication> _deployedApplications;
		/// <summary>
		/// The list is never cleared, so records accumulate for the life of this object.
		/// </summary>
		private List<WebPartInfo> _memory = new List<WebPartInfo>();

		public RemoveOldWebParts(InstallProcessControl parent, ICollection<SPWebApplication> deployedApplications)
			: base(parent)
		{
			_deployedApplications = deployedApplications;
		}

		public override object CustomContext
		{
			get { return DetectedWebParts; }
			set { throw new NotSupportedException(); }
		}

		public IList<WebPartInfo> DetectedWebParts
		{
			get { return _memory; }
		}

		internal override string Description
		{
			get { return "Performing Upgrade Task: Locating Confluence Federated Search Results Web Parts in need of upgrade."; }
		}

		protected override bool ExecuteInternal()
		{
			var currentVersion = InstallConfiguration.InstalledVersion;
			// For example, 1.1 runs the task, while 1.2 and 2.0 skip it. Both paths return true.
			if (currentVersion.Major > 1
				|| (currentVersion.Major == 1
					&& currentVersion.Minor >= 2))
			{
				Log.WriteLine();
				Log.WriteLine("**** Upgrade Task is being skipped because the current installed version is " + currentVersion + " @ " + DateTime.Now);

				return true;
			}

			Log.WriteLine();
			Log.WriteLine("**** Commencing RemoveOldWebParts Task @ " + DateTime.Now.ToString());

			foreach (var deployedApplication in _deployedApplications)
			{
				// Each SPSite from the enumeration is disposed after its whole tree has been
				// processed.
				foreach (SPSite siteCollection in deployedApplication.Sites)
				{
					Log.WriteLine("Processing sites in Site Collection @ " + siteCollection.Url);

					// RootWeb is disposed here, child webs in recurseSites and the site collection last.
					using (var rootSite = siteCollection.RootWeb)
						recurseSites(rootSite);
					siteCollection.Dispose();
				}
			}

			return true;
		}

		private void recurseSites(SPWeb site)
		{
			Log.WriteLine("Processing site " + site.Name + " @ " + site.Url);

			foreach (SPList list in site.Lists)
			{
				processList(list, site);
			}

			// Each child web is disposed right after its own subtree finishes.
			foreach (SPWeb childSite in site.Webs)
			{
				recurseSites(childSite);
				childSite.Dispose();
			}
		}

		private void processList(SPList list, SPWeb parentSite)
		{
			// The comparison is ordinal, so a list titled "pages" or "Pages Library" is ignored.
			if (!list.Title.Equals("Pages", StringComparison.Ordinal))
				return;

			Log.WriteLine("\tProcessing Pages list");

			foreach (SPListItem listItem in list.Items)
			{
				processListItem(listItem, list, parentSite);
			}
		}

		private void processListItem(SPListItem item, SPList parentList, SPWeb parentSite)
		{
			var page = item.File;

			Log.WriteLine("\t\tProcessing Page " + page.Name + " @ " + page.Url);

			using (SPLimitedWebPartManager webPartManager = page.GetLimitedWebPartManager(PersonalizationScope.Shared))
			{
				var webPartsToDelete = new List<WebPart>();
				foreach (WebPart webPart in webPartManager.WebParts)
				{
					//	Don't delete the web part just yet, because we need the page to be
					//	checked out and we can't check it out if we're already checked out.
					if (processWebPart(webPart, page, parentList, parentSite))
						webPartsToDelete.Add(webPart);
				}

				// The file and list are read again through the manager's own Web. This way the
				// check-out and the DeleteWebPart calls go through the same SPWeb as the manager,
				// and that Web is disposed afterwards.
				deleteWebParts(webPartsToDelete, webPartManager, webPartManager.Web.GetFile(page.UniqueId), webPartManager.Web.Lists[parentList.ID], webPartManager.Web);
				webPartManager.Web.Dispose();
			}
		}

		/// <summary>
		/// Returns true only for an exact full-name match, and it records the part before any
		/// deletion is attempted. Parts of every other type are only logged.
		/// </summary>
		private bool processWebPart(WebPart webPart, SPFile parentPage, SPList parentList, SPWeb parentSite)
		{
			var webPartType = webPart.GetType();
			if (!webPartType.FullName.Equals(_oldWebPartName))
			{
				Log.WriteLine("\t\t\tIgnoring Web Part " + webPart.Title + " (" + webPartType.FullName + ")");
				return false;
			}

			var zoneIndex = webPart.ZoneIndex;
			var zoneId = webPart.Zone.ID;
			var title = webPart.Title;
			// The old type is not referenced at compile time, so Location is read through
			// reflection and cast to string.
			var location = (string)webPartType.GetProperty("Location").GetValue(webPart, null);
			Log.WriteLine(string.Format("\t\t\tProcessing Web Part {0} (Location={1}, Zone={2}, ZoneIndex={3})", title, location, zoneId, zoneIndex));

			_memory.Add(new WebPartInfo(parentSite.Site.Url, parentSite.ID,
				parentPage.UniqueId, title, location, zoneId, zoneIndex));

			return true;
		}

		private void deleteWebParts(List<WebPart> webPartsToDelete, SPLimitedWebPartManager webPartManager, SPFile page, SPList parentList, SPWeb parentSite)
		{
			// A page with no matches returns before any check-out is attempted.
			if (webPartsToDelete.Count <= 0) return;

			bool requireCheckin;
			if (!maybeCheckOutPage(Log, page, parentList, parentSite, out requireCheckin))
				return;

			// The foreach casts each collected part to the SharePoint WebPart type that
			// DeleteWebPart takes.
			foreach (Microsoft.SharePoint.WebPartPages.WebPart webPart in webPartsToDelete)
			{
				Log.WriteLine("\t\t\tDetails stored for Web Part " + webPart.Title + ", it is now being removed from the page.");
				webPartManager.DeleteWebPart(webPart);
			}

			// Update runs before the check-in, while the page is still checked out.
			page.Update();

			if (requireCheckin)
				checkInPage(Log, page);
		}
	}

	/// <summary>
	/// Immutable record of one removed web part. The site collection URL, web id and page unique id
	/// let InsertNewWebParts find the page again. The title, location, zone id and zone index let
	/// it rebuild the part in the same position.
	/// </summary>
	internal sealed class WebPartInfo
	{
		private string _siteCollectionUrl;
		private Guid _siteUniqueId;
		private Guid _pageUniqueId;
		private string _webPartTitle;
		private string _federatedSearchLocation;
		private string _zoneId;
		private int _zoneIndex;

		public WebPartInfo(string siteCollectionUrl, Guid siteUniqueId, Guid pageUniqueId, string webPartTitle, string federatedSearchLocation, string zoneId, int zoneIndex)
		{
			_siteCollectionUrl = siteCollectionUrl;
			_siteUniqueId = siteUniqueId;
			_pageUniqueId = pageUniqueId;
			_webPartTitle = webPartTitle;
			_federatedSearchLocation = federatedSearchLocation;
			_zoneId = zoneId;
			_zoneIndex = zoneIndex;
		}

		public string SiteCollectionUrl
		{
			get { return _siteCollectionUrl; }
		}

		public Guid SiteUniqueID
		{
			get { return _siteUniqueId; }
		}

		public Guid PageUniqueID
		{
			get { return _pageUniqueId; }
		}

		public string WebPartTitle
		{
			get { return _webPartTitle; }
		}

		public string FederatedSearchLocation
		{
			get { return _federatedSearchLocation; }
		}

		public string ZoneID
		{
			get { return _zoneId; }
		}

		public int ZoneIndex
		{
			get { return _zoneIndex; }
		}
	}
}
