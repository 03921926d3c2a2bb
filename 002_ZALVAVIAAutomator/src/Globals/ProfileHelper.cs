/*
 * Reads profile XML files kept under the Profiles folder of Config.ConfigPath and derives facts
 * from them: the display name, a flag code from pics.xml, a signature check, a session type, a
 * severity list and whether PDF rendering is permitted. Most methods take a file name and resolve
 * it against that folder themselves, while GetName and GetSeverities can instead work on an
 * already loaded XElement. No state is shared between calls, and every file is reopened on each
 * call.
 */
using ZALVAVIA.Automator.Globals;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// A profile helper.
    /// </summary>
    public static class ProfileHelper
    {
        /// <summary>
        /// Gets the profile as XML element
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns></returns>
        public static XElement GetXElement(string profile)
        {
            // Because Path.Combine returns a rooted second argument unchanged, an absolute profile
            // path is used as is; a missing file yields null rather than an exception.
            string profilePath = Path.Combine(Config.ConfigPath, "Profiles", profile);
            if (File.Exists(profilePath))
                return XElement.Load(profilePath);
            return null;
        }

        /// <summary>
        /// Gets the profile name.
        /// </summary>
        /// <param name="xProfile">The x profile.</param>
        /// <returns></returns>
        public static string GetName(XElement xProfile)
        {
            // Null-conditional access means a null element or a missing name attribute both give
            // null.
            return xProfile?.Attribute("name")?.Value;
        }

        /// <summary>
        /// Gets the name of the profile by the path. Does not load the whole xml file
        /// </summary>
        /// <param name="profilePath">The profile path. Either absolut or relative to config/Profiles</param>
        /// <returns></returns>
        public static string GetName(string profilePath)
        {
            if (!Path.IsPathRooted(profilePath))
                profilePath = Path.Combine(Config.ConfigPath, "Profiles", profilePath);
            if (File.Exists(profilePath))
            {
                using (XmlReader reader = XmlReader.Create(profilePath))
                {
                    // Only the root element's start tag is read, so large profiles cost no more
                    // than their first element.
                    reader.MoveToContent();
                    if (reader.HasAttributes)
                    {
                        reader.MoveToAttribute("name");
                        return reader.Value;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Gets the flag.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns></returns>
        public static string GetFlagCode(string profile)
        {
            var pictures = XElement.Load(Path.Combine(Config.ConfigPath, "Profiles", @"pics.xml"));
            var lowerProfile = profile.ToLower();
            // Picks the first picture whose profile attribute appears in the lowered profile name;
            // for example "Profile_DE.xml" becomes "profile_de.xml" and matches profile="de". A
            // picture without the attribute compares against an empty string, which every name
            // contains. If nothing matches, the picture marked 'other' is used.
            var picture = pictures.DescendantsAndSelf("picture").FirstOrDefault((element) => lowerProfile.Contains((string)element.Attribute("profile") ?? string.Empty)) ?? pictures.XPathSelectElement(@"//picture[@profile='other']");
            if (picture == null)
            {
                return null;
            }
            return picture.Attribute("code")?.Value;
        }

        /// <summary>
        /// Determines whether the specified profile is protected.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns></returns>
        public static bool IsProtected(string profile)
        {
            // Delegates to XmlHelper.VerifyXmlFile with the resolved path and an RSA public key
            // embedded in XML key form.
            return XmlHelper.VerifyXmlFile(Path.Combine(Config.ConfigPath, "Profiles", profile), @"<RSAKeyValue><Modulus>7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7BIUIg+QWEeDn4cgy9IH8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", true, true);
        }

        /// <summary>
        /// Gets the type of the session.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns></returns>
        public static string GetSessionType(string profile)
        {
            // The match is a case-insensitive substring test on the whole path, so
            // "x/Profile_Checklist_A.xml" gives "checklist"; any other path gives "evalidator".
            if (profile.IndexOf("profile_checklist", System.StringComparison.InvariantCultureIgnoreCase) >= 0)
                return "checklist";
            else
                return "evalidator";
        }
        
        public static XElement GetSeverities(XElement xProfile)
        {
            var result = new XElement("result");
            var severities = xProfile.Element("severities")?.Elements("severity");
            if (severities != null)
            {
                foreach (var element in severities)
                {
                    // The absolute XPath starts at the root of xProfile's tree; for severity
                    // name="error" it looks for data named "i18n_severity_error". When that entry
                    // is missing, the value is an empty string, and the same text fills both the
                    // i18n and name attributes.
                    string i18n = (string)xProfile.XPathSelectElement("/resx/root/data[@name=\"i18n_severity_" + (string)element.Attribute("name") + "\"]/value") ?? string.Empty;
                    result.Add(new XElement("severity", new XAttribute("level", (string)element.Attribute("level")), new XAttribute("i18n", i18n), new XAttribute("name", i18n)));
                }
            }
            return result;
        }
        public static bool IsPdfRenderingAllowed(string profilePath, string profileBlacklist = null)
        {
            // Only a null argument falls back to the app setting, so an explicit empty string
            // means no profile is blacklisted.
            profileBlacklist = profileBlacklist ?? Config.GetAppSetting("r_profile_blacklist_pdf_rendition", string.Empty);
            var profileName = Path.GetFileName(profilePath);
            var blacklist = profileBlacklist.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries).Select((profile) => { return profile.Trim(); }).ToArray(); 
            // A "*" entry blocks every profile. Otherwise the last backslash-separated part of the
            // file name is compared case-insensitively, so "C:\p\Bar.xml" is blocked by " bar.xml
            // ".
            return !blacklist.Contains("*") && !blacklist.Contains(profileName.Split(new char[] { '\\' }).Last(), System.StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
