/*
 * Adapts the static I18N class to the ILocalization contract, so callers can hold an instance
 * instead of calling the static class. Each member passes its arguments unchanged to the I18N
 * method of the same name and returns that result. The class keeps no state of its own, so
 * translations, fallbacks and culture handling all come from I18N.
 */
using ZALVAVIA.Automator.LocalizationContract;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Implements the localization contract using I18N.
    /// </summary>
    public class StaticClassBasedLocalization : ILocalization
    {
        public string L10N(string code)
        {
            return I18N.L10N(code);
        }

        public string L10NEx(string code, string defaultTranslation)
        {
            return I18N.L10NEx(code, defaultTranslation);
        }

        public string L10N(string code, string culture)
        {
            return I18N.L10N(code, culture);
        }

        public string L10NwithContext(string code, string culture, string context)
        {
            return I18N.L10NwithContext(code, culture, context);
        }

        public string L10NWrapper(string wrappedI18NCode)
        {
            return I18N.L10NWrapper(wrappedI18NCode);
        }

        public string L10N<T>(T t)
        {
            return I18N.L10N<T>(t);
        }

        public string L10N<T>(T t, string fallbackText)
        {
            return I18N.L10N<T>(t, fallbackText);
        }

        /// <summary>
        /// The default shortText of true applies only when the call is made through this class's
        /// type. C# binds optional values by the static type, so a call through an ILocalization
        /// reference uses the interface's own default.
        /// </summary>
        public string GetI18N<T>(T t, bool shortText = true)
        {
            return I18N.GetI18N<T>(t, shortText);
        }

        public string AddWrapper(string code, params string[] parameters)
        {
            return I18N.AddWrapper(code, parameters);
        }

        public string AddWrapperWithDefault(string code, string defaultTranslation, params string[] parameters)
        {
            return I18N.AddWrapperWithDefault(code, defaultTranslation, parameters);
        }
    }
}
