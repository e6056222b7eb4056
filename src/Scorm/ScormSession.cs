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
        /// Set by appSettings key "Scorm.UseLoadBalancer" (true/false, default false).
        /// </summary>
        internal static bool UseLoadBalancer
        {
            get
            {
                bool useLoadBalancer;
                return bool.TryParse(ConfigurationManager.AppSettings["Scorm.UseLoadBalancer"], out useLoadBalancer) && useLoadBalancer;
            }
        }
    }
}
