/*
 * Exception that carries a string exceeding a length limit, the limit itself and, optionally, the
 * field the string was meant for, with a localized message built from these values.
 */
using System;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.eValidator.Xpt.Exceptions {
    public class StringToLongException : Exception {
        public string InputString { get; }
        public long MaxLength { get; }
        public string Field { get; }

        /// <summary>
        /// Field stays null here, and the message uses the key that has no field placeholder.
        /// </summary>
        public StringToLongException(string inputString, long maxLength) : base(
            string.Format(I18N.L10N(LocalDef.I18N_TXT_RPT_ECTD_XPT_STRING_TO_LONG), inputString, maxLength)
        ) {
            InputString = inputString;
            MaxLength = maxLength;
        }

        /// <summary>
        /// The message pattern receives the string, the limit and the field as {0}, {1} and {2}.
        /// </summary>
        public StringToLongException(string inputString, long maxLength, string field) : base(
            string.Format(
                I18N.L10N(LocalDef.I18N_TXT_RPT_ECTD_XPT_STRING_TO_LONG_FOR_FIELD),
                inputString,
                maxLength,
                field
            )
        ) {
            InputString = inputString;
            MaxLength = maxLength;
            Field = field;
        }
    }
}
