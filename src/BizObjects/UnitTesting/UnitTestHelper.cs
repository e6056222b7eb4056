using log4net;

namespace Veldabex.BizObjects.UnitTesting
{
    /// <summary>
    /// This class provides different support methods for unit testing
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class UnitTestHelper
    {

        /// <summary>
        /// Assigns through the Settings indexer so a test can change one setting of this mandator.
        /// </summary>
        public static void OverrideMandatorSetting(Mandator mandator, string key, string value)
        {
            mandator.Settings[key] = value;
        }

    }
}
