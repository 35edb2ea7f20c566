using System.IO;
using System.Linq;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.Models
{
    /// <summary>The dyes the program offers (customisable), kept in Dyes.xml in the data folder.</summary>
    public static class DyeHelper
    {
        private static DyeCollection usedDyes;

        private static ModelFile<DyeCollection> File => ModelFileHelper.CreateModelFile<DyeCollection>(Path.Combine(AppHelper.Config.GetDataDir(), "Dyes.xml"));

        /// <summary>The saved list, or FAM, VIC, ROX and CY5 on channels 1 to 4 when none is saved.</summary>
        public static DyeCollection UsedDyes
        {
            get
            {
                if (usedDyes == null)
                {
                    var saved = File.Load();
                    usedDyes = saved != null && saved.Count > 0 ? saved : Defaults();
                }
                return usedDyes;
            }
        }

        public static void Save()
        {
            File.Save(UsedDyes);
        }

        private static DyeCollection Defaults()
        {
            var dyes = new DyeCollection();
            dyes.AddRange(new[] { "FAM", "VIC", "ROX", "CY5" }.Select((n, i) => new Dye { Name = n, Channel = (byte)(i + 1) }));
            return dyes;
        }
    }
}
