using System;

namespace Intel.IntelConnect.Utils.Logging.Types
{
    /// <summary>
    /// Interface for PiiRedactor. All services that expose PII redaction capabilities need to implement
    /// this interface.
    /// </summary>
    public interface IPiiRedactor
    {
        /// <summary>
        /// The method that takes in "object" and serializes it and redacts PII using PII redaction service.
        /// </summary>
        /// <param name="input">The object that need to be serialized and redacted.</param>
        /// <returns>Redacted string.</returns>
        string? RedactPii(object? input);

        /// <summary>
        /// The method that redacts PII in strings using PII redaction service.
        /// </summary>
        /// <param name="input">String to redact.</param>
        /// <returns>Redacted string.</returns>
        string? RedactPii(string? input);
    }
}
