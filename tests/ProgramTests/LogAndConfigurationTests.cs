using System;
using System.IO;
using System.Linq;
using ConfigurationLib;
using LogLib;
using Xunit;
using static ProgramTests.TestLog;

namespace ProgramTests
{
    public class LogAndConfigurationTests
    {
        [Fact]
        public void Log_WritesThroughNLogConfigOfEntryAssembly()
        {
            Log.Instance.Info("log test info");
            Log.Instance.Error("log test error", new InvalidOperationException("boom"));
            Log.Instance.Debug("log test debug");

            Assert.True(WaitFor(() => Lines().Any(l => l.StartsWith("Error log test error") && l.Contains("boom"))));
            Assert.Contains("Info log test info", Lines());
            Assert.DoesNotContain(Lines(), l => l.Contains("log test debug"));
        }

        [Fact]
        public void Configuration_ReadsSettingsOfEntryAssembly()
        {
            var configuration = new Configuration();

            Assert.Equal("Machine1", configuration.Get("Machines:0:id"));
            Assert.Equal(15320, configuration.Get<int>("Tcp:port"));
            Assert.Null(configuration.Get("Machines:0:missing"));
        }

        [Fact]
        public void Configuration_EmptyPathOrMissingFile_LogsAndGivesDefault()
        {
            Assert.Equal(0, new Configuration().Get<int>(""));
            Assert.Null(new Configuration("missing.config.json").Get("Tcp:host"));

            Assert.True(WaitFor(() => Lines().Any(l => l.StartsWith("Error") && l.Contains("Get<System.Int32>(\"Empty Path\")"))));
            Assert.True(WaitFor(() => Lines().Any(l => l.StartsWith("Fatal") && l.Contains("missing.config.json"))));
        }

        [Fact]
        public void Configuration_GetFullPathByRelativePath()
        {
            var currentDirectory = Directory.GetCurrentDirectory();

            Assert.Equal(Path.Combine(currentDirectory, "libs"), Path.GetFullPath(Configuration.GetFullPathByRelativePath("./libs")));
            Assert.Equal(Path.Combine(Directory.GetParent(currentDirectory).FullName, "libs"), Path.GetFullPath(Configuration.GetFullPathByRelativePath("../libs")));
            Assert.Equal("/opt/libs", Configuration.GetFullPathByRelativePath("/opt/libs"));
            Assert.Equal(currentDirectory, Configuration.GetFullPathByRelativePath(null));
        }
    }
}
