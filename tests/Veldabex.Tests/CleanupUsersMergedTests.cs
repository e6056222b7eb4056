/*
 * Starts the Debug net48 build of CleanupUsersMerged.exe under mono with no arguments and requires
 * it to end within 60 seconds with exit code 0; that build must already exist.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Veldabex.Tests
{
    public class CleanupUsersMergedTests
    {
        [Fact]
        public void StartsAndEndsWithExitCodeZero()
        {
            string exe = Path.Combine(SqlServerStandIn.RepositoryRoot(), "src", "CleanupUsersMerged", "bin", "Debug", "net48", "CleanupUsersMerged.exe");

            using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\"") { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
