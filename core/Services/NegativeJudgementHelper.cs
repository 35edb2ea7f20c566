using System.IO;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The program's default negative judgement, kept in NegativeJudgementSetting.xml in the data folder.</summary>
    public static class NegativeJudgementHelper
    {
        private static ModelFile<NegativeJudgementSetting> File =>
            ModelFileHelper.CreateModelFile<NegativeJudgementSetting>(Path.Combine(AppHelper.Config.GetDataDir(), "NegativeJudgementSetting.xml"));

        /// <summary>The stored default, or judgement by Ct with no reference value when none is stored.</summary>
        public static NegativeJudgementSetting GetDefaultSetting()
        {
            return File.Load() ?? new NegativeJudgementSetting { Judgement = NegativeJudgementTargets.Ct };
        }

        public static void SaveDefaultSetting(NegativeJudgementSetting setting)
        {
            File.Save(setting);
        }
    }
}
