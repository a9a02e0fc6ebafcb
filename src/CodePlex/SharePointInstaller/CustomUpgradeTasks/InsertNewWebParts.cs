/*
 * Recreates web parts on pages from a list of WebPartInfo records, one new web part for each
 * record. The list comes in through the CustomContext setter, so it must be set before
 * ExecuteInternal runs. RemoveOldWebParts exposes records of this type through its CustomContext
 * getter. For each record, the code opens the site collection and web, finds the item by unique id
 * in the "Pages" list, and checks the page out if the list requires it. It then builds the web
 * part by reflection, adds it at the recorded zone and index, and checks the page back in only if
 * this call checked it out.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

namespace CodePlex.SharePointInstaller.CustomUpgradeTasks
{
	internal sealed class InsertNewWebParts : UpgradeTask
	{
		private const string _2007WebPartName = "Atlassian.Confluence.SharePoint.Version2007.WebParts.ConfluenceFederatedResultsWebPart, Atlassian.Confluence.SharePoint.Version2007, Version=1.0.0.0, Culture=neutral, PublicKeyToken=96f82bd35ec392e7";
		private const string _2010WebPartName = "Atlassian.Confluence.SharePoint.Version2010.WebParts.ConfluenceFederatedResultsWebPart, Atlassian.Confluence.SharePoint.Version2010, Version=1.0.0.0, Culture=neutral, PublicKeyToken=96f82bd35ec392e7";

		private IList<WebPartInfo> _memory;

		public InsertNewWebParts(InstallProcessControl parent)
			: base(parent)
		{
		}

		public override object CustomContext
		{
			get { throw new NotSupportedException(); }
			// Any value that is not an IList<WebPartInfo> becomes null here. The foreach in
			// ExecuteInternal would then throw on the null list.
			set { _memory = value as IList<WebPartInfo>; }
		}

		private string NewWebPartName
		{
			get
			{
				//	Choose the correct version of the web part depending on the SP dll that we're running against
				if (SystemCheckControl.SystemCheck.VersionNumber.Equals("12.0"))
					return _2007WebPartName;
				else
					return _2010WebPartName;
			}
		}

		internal override string Description
		{
			get { return "Performing Upgrade Task: Upgrading Confluence Federated Search Results Web Parts."; }
		}

		protected override bool ExecuteInternal()
		{
			Log.WriteLine();
			Log.WriteLine("**** Commencing InsertNewWebParts Task @ " + DateTime.Now.ToString());

			foreach (var webPartInfo in _memory)
			{
				using (var siteCollection = new SPSite(webPartInfo.SiteCollectionUrl))
				{
					using (var site = siteCollection.OpenWeb(webPartInfo.SiteUniqueID))
					{
						var pagesList = site.Lists["Pages"];
						// Items is indexed here by the page's unique id Guid, not by position, so
						// the stored id finds the same item again.
						var page = pagesList.Items[webPartInfo.PageUniqueID];
						var pageFile = page.File;

						Log.WriteLine(string.Format("Processing Page {0} in Site {1} at Site Collection URL {2}", pagesList.Title, site.Name, siteCollection.Url));

						bool requireCheckIn;
						// When the check-out is refused or cancelled, continue moves to the next
						// record and no web part is added to this page.
						if (!maybeCheckOutPage(Log, pageFile, pagesList, site, out requireCheckIn))
						{
							Log.WriteLine("\tSkipping this page because it couldn't be checked-out.");
							continue;
						}

						// The name is assembly-qualified, so Type.GetType can load the
						// version-specific assembly. The type is known only at run time, which is
						// why Location is set through reflection below.
						var webPartType = Type.GetType(this.NewWebPartName);
						var webPart = (Microsoft.SharePoint.WebPartPages.WebPart)Activator.CreateInstance(webPartType);
						webPart.Title = webPartInfo.WebPartTitle;
						webPartType.GetProperty("Location").SetValue(webPart, webPartInfo.FederatedSearchLocation, null);

						using (SPLimitedWebPartManager webPartManager = pageFile.GetLimitedWebPartManager(PersonalizationScope.Shared))
						{
							Log.WriteLine(string.Format("\t\t\tProcessing Web Part {0} (Location={1}, Zone={2}, ZoneIndex={3})", webPartInfo.WebPartTitle, webPartInfo.FederatedSearchLocation, webPartInfo.ZoneID, webPartInfo.ZoneIndex));
							// The part goes into the same zone id and zone index that
							// RemoveOldWebParts read from the old part.
							webPartManager.AddWebPart(webPart, webPartInfo.ZoneID, webPartInfo.ZoneIndex);
						}

						// Check-in happens only when maybeCheckOutPage reported that it checked
						// the page out itself.
						if (requireCheckIn)
							checkInPage(Log, pageFile);
					}
				}
			}

			return true;
		}
	}
}
