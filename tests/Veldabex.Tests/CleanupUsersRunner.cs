/*
 * Gives each test its own temporary copy of the test output's .dll and .exe files, with a
 * generated CleanupUsers.exe.config, and runs CleanupUsers.exe there under mono, returning what it
 * printed. The constructor creates the folder that WriteFile and Run use, and Dispose removes it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Veldabex.Tests
{
    /// <summary>
    /// Starts the built CleanupUsers.exe under Mono as its users do, from a folder of its own with its own config.
    /// </summary>
    public sealed class CleanupUsersRunner : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance, so runners used together never share files.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "cleanupusers-" + Guid.NewGuid().ToString("N"));

        public CleanupUsersRunner(string connectionString, string appSettings)
        {
            Directory.CreateDirectory(Folder);
            // CleanupUsers.exe and its libraries must be in the test's output folder.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                if (file.EndsWith(".dll") || file.EndsWith(".exe"))
                {
                    File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
                }
            }
            // Both arguments go into the XML unescaped. log4net writes INFO and above to the
            // console, which is how log lines reach the text Run returns.
            File.WriteAllText(Path.Combine(Folder, "CleanupUsers.exe.config"),
$@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""log4net"" type=""log4net.Config.Log4NetConfigurationSectionHandler, log4net"" />
  </configSections>
  <connectionStrings><add name=""DefaultDB"" connectionString=""{connectionString}"" /></connectionStrings>
  <appSettings>{appSettings}</appSettings>
  <log4net>
    <appender name=""Console"" type=""log4net.Appender.ConsoleAppender"">
      <layout type=""log4net.Layout.PatternLayout""><conversionPattern value=""%-5level %message%newline"" /></layout>
    </appender>
    <root><level value=""INFO"" /><appender-ref ref=""Console"" /></root>
  </log4net>
</configuration>");
        }

        public string WriteFile(string name, string content)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Runs the program with the arguments and returns what it printed.</summary>
        public string Run(params string[] args)
        {
            // Arguments are joined with single spaces and are not quoted.
            var start = new ProcessStartInfo("mono", "CleanupUsers.exe " + string.Join(" ", args))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Close();
                // Both streams are read while the process runs, because waiting first could leave
                // the child blocked on a full pipe.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("CleanupUsers did not end");
                }
                return output.Result + error.Result;
            }
        }

        public void Dispose()
        {
            // An IOException, such as a file still in use, is ignored and the folder stays.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
