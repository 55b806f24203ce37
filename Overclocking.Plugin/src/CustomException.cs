using Overclocking.Plugin.Contract.DataObjects;
using System;

namespace Overclocking.Plugin
{
    /// <summary>
    /// CustomException
    /// </summary>
    public sealed class CustomException : Exception
    {
        /// <summary>
        /// Gets or sets the AutoOverclockingPageData.
        /// </summary>
        public AutoOverclockingPageData AutoOverclockingPageData
        {
            // Private setter: the page data is fixed when the exception is built, so catch
            // handlers see the state passed in at throw time.
            get; private set;
        }

        /// <summary>
        /// Initializes a new instance of the Class.
        /// </summary>
        /// <param name="autoOverclockingPageData"></param>
        /// <param name="Message"></param>
        /// <param name="InnerException"></param>
        public CustomException(AutoOverclockingPageData autoOverclockingPageData, string Message, Exception InnerException) : base(Message, InnerException)
        {
            AutoOverclockingPageData = autoOverclockingPageData;
        }
    }
}
