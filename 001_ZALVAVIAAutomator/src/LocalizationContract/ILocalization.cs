namespace ZALVAVIA.Automator.LocalizationContract
{
    /// <summary>
    /// Localization contract handed to extensions; implemented by StaticClassBasedLocalization.
    /// </summary>
    public interface ILocalization
    {
        string L10N(string code);
        string L10NEx(string code, string defaultTranslation);
        string L10N(string code, string culture);
        string L10NwithContext(string code, string culture, string context);
        string L10NWrapper(string wrappedI18NCode);
        string L10N<T>(T t);
        string L10N<T>(T t, string fallbackText);
        string GetI18N<T>(T t, bool shortText = true);
        string AddWrapper(string code, params string[] parameters);
        string AddWrapperWithDefault(string code, string defaultTranslation, params string[] parameters);
    }
}
