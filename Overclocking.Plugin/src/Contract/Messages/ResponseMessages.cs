/*
 * Response bodies that the executers return. Each takes its single value through a primary
 * constructor and exposes it as a get-only property. When reading, System.Text.Json binds a
 * constructor parameter to the property of the same name regardless of case, for example message
 * to Message.
 */
using Overclocking.Plugin.Contract.DataObjects;

namespace Overclocking.Contract.Messages
{
    public class ResponseEchoMessage(string message)
    {
        public string Message { get; } = message;
    }

    public class ResponseGetPlatformCompatibilityMessage(PlatformCompatibility platformCompatibility)
    {
        public PlatformCompatibility PlatformCompatibility { get; } = platformCompatibility;
    }

    public class ResponseTurnOnOverclockingMessage(AutoOverclockingResult autoOverclockingResult)
    {
        public AutoOverclockingResult AutoOverclockingResult { get; } = autoOverclockingResult;
    }

    /// <summary>
    /// Has the same shape as the turn-on response, so the two differ only in their type.
    /// </summary>
    public class ResponseTurnOffAutoOverclockingMessage(AutoOverclockingResult autoOverclockingResult)
    {
        public AutoOverclockingResult AutoOverclockingResult { get; } = autoOverclockingResult;
    }

    public class ResponseGetSettingValueMessage(int settingValue)
    {
        public int SettingValue { get; } = settingValue;
    }

    public class ResponseAddUpdateSettingMessage(bool isSuccess)
    {
        public bool IsSuccess { get; } = isSuccess;
    }

    public class ResponseSuspendResumeXTUMessage(bool isSuccess)
    {
        public bool IsSuccess { get; } = isSuccess;
    }
}
