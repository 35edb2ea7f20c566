using System.IO;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    public class AppStartTests
    {
        // A file handed to a second start is a launcher command only with the .metro extension and a command line.
        [Theory]
        [InlineData(".metro", "see\nRun 1", "SEE", "Run 1")]
        [InlineData(".metro", "\nRun 1", null, null)]
        [InlineData(".brx", "SEE\nRun 1", null, null)]
        public void LauncherCommandFile(string extension, string text, string command, string experiment)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllText(path, text);
            try
            {
                var parsed = MetroCommandHelper.ParseMetroCommand(path);
                Assert.Equal(command, parsed?.Command);
                Assert.Equal(experiment, parsed?.ExperimentName);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
