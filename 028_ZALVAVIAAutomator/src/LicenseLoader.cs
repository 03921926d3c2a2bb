/*
 * Returns the license as a string map from the Foundation service connection, after checking that
 * Foundation's servicehosts.xml config file exists; without that file it throws instead.
 */
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALVAVIA.Automator
{
    public static class LicenseLoader
    {
        public static IDictionary<string, string> LoadLicense()
        {
            if (!IsFoundationAvailable(FoundationClientHelper.GetConnector()))
            {
                throw new Exception("Foundation is not available.");
            }

            return FoundationClientHelper
                .GetServiceConnection()
                .GetLicense();
        }

        private static bool IsFoundationAvailable(docuBridge.Connector connector)
        {
            // Availability means only that the file exists; its contents are not read.
            return File.Exists(Path.Combine(connector.GetZalvaviaConfigPath(), @"Foundation\CurrentConfig", "servicehosts.xml"));
        }
    }
}
