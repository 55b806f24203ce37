/*
 * Static string fields holding fixed result markers, such as initialize failure, exception failure
 * and overclocking success.
 */
namespace Overclocking.Plugin
{
    static class Constant
    {
        public static string InitalizeFailReturn = "InitializeFail";
        public static string ExceptionFailReturn = "ExceptionFail";
        public static string OCSuccessReturn = "OCSuccess";
        public static string ToggleSpeedOptimizerFailureReturn = "ToggleSpeedOptimizerFail";
    }
}
