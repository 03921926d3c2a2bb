/*
 * Holds the lookup keys for localized error messages shown when the default browser cannot be
 * used.
 */
namespace eValidator.SharedLib.WinForms
{
    public static class LocalizationKeys
    {
        public const string DEFAULT_BROWSER_NOT_ALLOWED = "i18n_default_browser_not_allowed";
        public const string DEFAULT_BROWSER_NOT_FOUND = "i18n_default_browser_not_found";
    }
}
