using System.Configuration;

namespace Veldabex.Scorm
{
    /// <summary>
    /// Settings of the SCORM run-time sessions.
    /// </summary>
    internal static class ScormSession
    {
        /// <summary>
        /// With several web servers behind a load balancer the sessions and their values are kept in the
        /// database (tblScormSessions, tblSCORMSessionValues) instead of in memory.
        /// Set by appSettings key "Scorm.UseLoadBalancer" (true/false, default true: only false keeps them in memory).
        /// </summary>
        internal static bool UseLoadBalancer
        {
            get
            {
                bool useLoadBalancer;
                string setting = ConfigurationManager.AppSettings["Scorm.UseLoadBalancer"];
                return setting == null || (bool.TryParse(setting, out useLoadBalancer) && useLoadBalancer);
            }
        }
    }
}
