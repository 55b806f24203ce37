using Intel.IntelConnect.Utils.Logging.Types;
using System;

namespace Intel.IntelConnect.Utils.Logging
{
    public static class PiiExtensions
    {
        /// <summary>
        /// One redactor is shared process-wide; SetRedactor replaces it for every caller.
        /// </summary>
        private static IPiiRedactor? _redactor;

        private static IPiiRedactor PiiRedactor
        {
            // Throws until SetRedactor has been called, so both RedactPii overloads fail rather
            // than return unredacted text.
            get => _redactor ?? throw new InvalidOperationException(
                $@"{nameof(RedactPii)} failed: PiiRedactor is not set, call {nameof(SetRedactor)} first.");
        }

        /// <summary>
        /// Set PII redactor instance.
        /// </summary>
        /// <param name="redactor">Instance of IPiiRedactor.</param>
        public static void SetRedactor(IPiiRedactor redactor)
        {
            _redactor = redactor;
        }

        /// <summary>
        /// The extension method on "object" types that redacts PII in strings using PII redaction service.
        /// Result is the serialized and redacted object. Object is converted to string first.
        /// </summary>
        /// <param name="input">Object to serialize and redact</param>
        /// <returns>Serialized and redacted object string</returns>
        public static string? RedactPii(this Object? input) => PiiRedactor.RedactPii(input);

        /// <summary>
        /// The extension method that redacts PII in strings using PII redaction service.
        /// </summary>
        /// <param name="input">String to redact.</param>
        /// <returns>Redacted string.</returns>
        public static string? RedactPii(this string? input) => PiiRedactor.RedactPii(input);
    }
}
