/*
 * Checks that dyes edited through DyeHelper and then saved land in Dyes.xml under the configured
 * data folder, by reading that file back directly.
 */
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    /// <summary>
    /// Shares a collection with other tests that replace the static AppHelper.Config, so xUnit runs
    /// them one at a time.
    /// </summary>
    [Collection("AppHelper.Config")]
    public class ViewModelsTests
    {
        [Fact]
        public void CustomizedDyesAreKeptInTheDataFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dyes-" + Path.GetRandomFileName());
            var config = AppConfig.Load(Path.Combine(dir, "AppConfig.xml"));
            config.Setting.DataDir = dir;
            AppHelper.Config = config;

            var dyes = DyeHelper.UsedDyes;
            Assert.Equal(new[] { "FAM:1", "VIC:2", "ROX:3", "CY5:4" }, dyes.Select(d => d.Name + ":" + d.Channel));

            // Index 1 is VIC, and Add appends, so HEX ends up last.
            dyes.RemoveAt(1);
            dyes.Add(new Dye { Name = "HEX", Channel = 2 });
            DyeHelper.Save();

            var saved = ModelFileHelper.CreateModelFile<DyeCollection>(Path.Combine(dir, "Dyes.xml")).Load();
            Assert.Equal(new[] { "FAM:1", "ROX:3", "CY5:4", "HEX:2" }, saved.Select(d => d.Name + ":" + d.Channel));
        }
    }
}
