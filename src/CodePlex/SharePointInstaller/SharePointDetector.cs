/*
 * Reports which SharePoint versions are present by testing whether the registry keys for 12.0
 * (2007) and 14.0 (2010) exist under Web Server Extensions in HKLM. Detect raises
 * DetectionComplete synchronously with a SharePointDetection value. Any exception is stored in
 * that value instead of being thrown.
 */
using System;
using Microsoft.Win32;

namespace CodePlex.SharePointInstaller
{
    class SharePointDetector {
        private const string _sharepointRootKey = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\";
        private const string _sharepoint2007Key = @"12.0";
        private const string _sharepoint2010Key = @"14.0";

        public struct SharePointDetection {
            public bool SharePoint2007IsInstalled;
            public bool SharePoint2010IsInstalled;
            public Exception ErrorThatOccurred;
        }

        public delegate void SharePointDetectionEventHandler(object sender, SharePointDetection detectionResult);

        public event SharePointDetectionEventHandler DetectionComplete;

        public void Detect() {
            RegistryKey key2007 = null, key2010 = null;
            SharePointDetection result = new SharePointDetection();

            try {
                key2007 = Registry.LocalMachine.OpenSubKey(_sharepointRootKey + _sharepoint2007Key);
                // OpenSubKey returns null for a missing key, which is read here as "not
                // installed".
                result.SharePoint2007IsInstalled = (key2007 != null);

                key2010 = Registry.LocalMachine.OpenSubKey(_sharepointRootKey + _sharepoint2010Key);
                result.SharePoint2010IsInstalled = (key2010 != null);
            } catch (Exception ex) {
                // A flag already set before the exception keeps its value, and the remaining flag
                // stays false.
                result.ErrorThatOccurred = ex;
            } finally {
                if (key2007 != null)
                    key2007.Close();
                if (key2010 != null)
                    key2010.Close();
            }

            // The event is raised even when an error occurred. When nothing is subscribed, the
            // result is discarded.
            if (DetectionComplete != null)
                DetectionComplete(this, result);
        }
    }
}
