using System.Reflection;

[assembly: AssemblyTitle("CleanupUsers")]
[assembly: AssemblyVersion("1.0.0.0")]
// log4net reads its configuration from the program's App.config
[assembly: log4net.Config.XmlConfigurator(Watch = false)]
