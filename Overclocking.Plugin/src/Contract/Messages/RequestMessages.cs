/*
 * Request bodies that clients send as JSON. System.Text.Json ignores unknown members by default,
 * so any JSON object, such as {}, deserializes to the empty classes.
 */
namespace Overclocking.Contract.Messages
{
    public class RequestEchoMessage
    {
        public string message;
    }

    public class RequestGetPlatformCompatibilityMessage
    {
    }

    public class RequestTurnOnOverclockingMessage
    {
    }

    public class RequestTurnOffAutoOverclockingMessage
    {
    }

    public class RequestGetSettingValueMessage
    {
        public string SettingName;
        public int DefaultValue;
    }

    public class RequestAddUpdateSettingMessage
    {
        public string SettingName;
        public int SettingValue;
    }

    public class RequestSuspendResumeXTUMessage
    {
        /// <summary>
        /// True asks to suspend XTU, false to resume it.
        /// </summary>
        public bool IsSuspend;
    }
}
