/*
 * Builds the Analyze and Analysis Settings buttons for one PcrDocument and hands them to the
 * analysis page group. The class derives from Button, and its FindResource call looks up
 * AnalysisButtonStyle from this instance's resource scope. The document passed to the constructor
 * is captured by both click handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI
{
    public class NavigateOtherButtonProvider :Button
    {
        PcrDocument document = null;

        public NavigateOtherButtonProvider(PcrDocument doc)
        {
            // A null document is rejected here because both click handlers dereference it later.
            if (doc == null)
            {
                throw new ArgumentNullException("PcrDocument");
            }
            document = doc;
        }

        public void CreateAnalysisButtons(ICollection<PageGroup> PageGroups)
        {

            StackPanel sptransver = new StackPanel();
            sptransver.Orientation = Orientation.Horizontal;
           

            var btnAnalysis = new Button();
            // FindResource throws ResourceNotFoundException if AnalysisButtonStyle cannot be found
            // from this element's scope.
            btnAnalysis.Style = (Style)this.FindResource("AnalysisButtonStyle");
            btnAnalysis.Margin = new Thickness(0, 0, 10, 0);
            btnAnalysis.Height = 25;
            btnAnalysis.Width = 100;
            btnAnalysis.Content = I18nHelper.GetMessage("Analysis.Analysis");
            btnAnalysis.Click += (s, e) =>
            {
                // Analysis runs only when the experiment already has a result; otherwise the click
                // does nothing.
                if (!document.Experiment.HasResult())
                {
                    return;
                }
                UIAnalysisHelper.Analyze(document, null, false);
            };
            sptransver.Children.Add(btnAnalysis);

            var btnSetting = new Button();
            btnSetting.Style = (Style)this.FindResource("AnalysisButtonStyle");
            btnSetting.Margin = new Thickness(0, 0, 10, 0);
            btnSetting.Height = 25;
            btnSetting.Width = 120;
            btnSetting.Content = I18nHelper.GetMessage("Analysis.AnalysisSetting");
            btnSetting.Click += (ss, ee) =>
            {
                UIAnalysisHelper.ShowAnalysisSettings(document);
            };
            sptransver.Children.Add(btnSetting);

            // If no page group has the analysis group name, the panel and both buttons are built
            // but attached nowhere.
            var analysisGroup = PageGroups.FirstOrDefault(pg => pg.GroupName == UIConsts.GroupName_Analysis);
            if(analysisGroup!=null)
            {
                // The settings button is stored on the group on its own as well as inside the
                // panel, and the group's content is then made visible.
                analysisGroup.AnalysisSettingButton = btnSetting;
                analysisGroup.OtherElement = sptransver;
                analysisGroup.GroupContentVisibility = true;
            }
        }
    }
}
