/*
 * Edits the list of experiment files in a gene study and shows the targets and samples that the
 * merged experiment brings. Reload reads every listed file it can, merges them into the study, and
 * lists files, targets and samples from the study. Adding skips paths already listed, ignoring
 * case. It also skips files without quantitative results, with a warning. Removing asks for
 * confirmation first, and both adding and removing end in Reload. LoadExperiments is also used by
 * the analysis page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>Gene-study setup: the experiment files of the study (with quantitative results) and the targets and samples they bring.</summary>
    public partial class GeneStudySetup_P : PcrSubPage
    {
        public GeneStudySetup_P()
        {
            InitializeComponent();
            txtNameLabel.Text = I18nHelper.GetMessage("GeneStudySetupPage.StudyName");
            btnAdd.Content = I18nHelper.GetMessage("GeneStudySetupPage.AddExperiments");
            btnRemove.Content = I18nHelper.GetMessage("GeneStudySetupPage.RemoveExperiments");
            grpTargets.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Target");
            grpSamples.Header = I18nHelper.GetMessage("SetupView.SetupPlate.Sample");
        }

        /// <summary>
        /// The cast throws unless DataContext is a GeneStudyInfoViewModel.
        /// </summary>
        private GeneStudyInfo Study => ((GeneStudyInfoViewModel)DataContext).StudyInfo;

        public override void Reload()
        {
            GeneStudyAnalyzer.Merge(Study, LoadExperiments(Study));
            // A fresh list is bound on each Reload, so the list box shows the current files.
            lstFiles.ItemsSource = Study.ExperimentFiles.ToList();
            lstTargets.ItemsSource = Study.MergedExperiment.Detectors;
            lstSamples.ItemsSource = Study.MergedExperiment.Samples;
        }

        /// <summary>The study's experiments that can be read; files that cannot are left out (and logged).</summary>
        internal static List<Experiment> LoadExperiments(GeneStudyInfo study)
        {
            var list = new List<Experiment>();
            foreach (var path in study.ExperimentFiles)
            {
                try
                {
                    list.Add(ExperimentFileHelper.Load(path));
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
                {
                    // Only IO, invalid-operation and access errors are logged and skipped; any
                    // other exception leaves this method.
                    AppHelper.Logger.Error("Gene study: cannot read " + path + ": " + ex.Message);
                }
            }
            return list;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            foreach (var path in FileNameGetter.GetOpenFileNames(I18nHelper.GetMessage("PcrFileFilter.Experiment")))
            {
                // The comparison ignores case, so the same path written in other letters is not
                // added twice.
                if (Study.ExperimentFiles.Contains(path, StringComparer.OrdinalIgnoreCase)) continue;
                var exp = ExperimentFileHelper.Load(path);
                // Only files with quantitative results join the study; the others are reported by
                // name and skipped.
                if (!exp.HasQuanResult())
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("GeneStudySetupPage.NoQuanResultA", Path.GetFileName(path)));
                    continue;
                }
                Study.ExperimentFiles.Add(path);
            }
            // Reload is needed after adding, because it merges the new files into the study's
            // targets and samples.
            Reload();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var picked = lstFiles.SelectedItems.Cast<string>().ToList();
            if (picked.Count == 0) return;
            if (MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("GeneStudySetupPage.ConfirmRemoveSelectedExperiments")) != MsgBoxResult.Yes) return;
            // The picked items are the list's own strings, so an exact match removes them.
            Study.ExperimentFiles.RemoveAll(picked.Contains);
            Reload();
        }
    }
}
