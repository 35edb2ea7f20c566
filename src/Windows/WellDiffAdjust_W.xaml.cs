/*
 * Builds a per-well correction from loaded experiment files and saves it for the instrument. The
 * user adds experiment files that have quantification results to experList, which backs dgExper,
 * and may remove the selected rows. CheckEnabled keeps the create and delete buttons off while the
 * list is empty. CreateWellAdjust joins each well's raw intensities from every experiment into one
 * series and takes the median across wells at each point as a reference. It then fits each well
 * against that reference by least squares and saves one slope and intercept per well, at a path
 * chosen by the instrument serial number.
 */
using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.UI.Common;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// WellDiffAdjust_W.xaml 的交互逻辑
    /// </summary>
    public partial class WellDiffAdjust_W : Window
    {
        public WellDiffAdjust_W()
        {
            InitializeComponent();

            // The buttons are first set once content has rendered, so they start disabled while
            // the list is empty.
            this.ContentRendered += new EventHandler(CurrentSettingWindow_ContentRendered);
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

        }

        private void CurrentSettingWindow_ContentRendered(object sender, EventArgs e)
        {
            CheckEnabled();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 标题栏移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Experiments in the order they were added. CreateWellAdjust reads their raw data in this
        /// order and takes the well count from the first one.
        /// </summary>
        private ObservableCollection<ExperimentV> experList = new ObservableCollection<ExperimentV>();

        public class ExperimentV
        {
            public Experiment Experiment { get; set; }
            public string FileName { get; set; }
            public string ExperimentType { get; set; }
            public int DetectorCount { get; set; }
            public string SaveTime { get; set; }
            public string FilePath { get; set; }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The dialog can return several paths, and each one is loaded inside the waiting
            // scope, which ends when the using block exits, even after an error.
            var filePaths = FileNameGetter.GetOpenFileNames(I18nHelper.GetMessage("PcrFileFilter.Experiment"));

            using (ProcessWaiting.Start(this, true))
            {
                try
                {
                    foreach (var filePath in filePaths)
                    {
                        //判断该实验是否已经在其中
                        var searchCount = experList.Where(c => c.FilePath.Equals(filePath)).Count();
                        if (searchCount != 0) continue;

                        var experiment = ExperimentFileHelper.Load(filePath);
                        // Files without quantification results are dropped without a message.
                        if (experiment.HasQuanResult())
                        {

                            var expV = (new ExperimentV()
                            {
                                Experiment = experiment,
                                FileName = Path.GetFileNameWithoutExtension(experiment.Experiment_Property.Name),
                                ExperimentType = I18nHelper.GetEnumText(experiment.Experiment_Property.ExperimentType),
                                SaveTime = experiment.RunInfo.StartTime.ToString(),
                                FilePath = experiment.FileName,

                            });
                            experList.Add(expV);
                        }
                    }
                    // The same ObservableCollection is assigned each time, so later additions and
                    // removals appear without rebinding.
                    if (experList.Count() > 0)
                    {
                        this.dgExper.ItemsSource = experList;
                    }
                    CheckEnabled();
                }
                catch (Exception ex)
                {
                    AppHelper.Logger.Error(ex);
                    MsgBoxHelper.MsgBox.ShowError(ex.Message);
                }
            }
        }

        private void CheckEnabled()
        {
            btnDiff.IsEnabled = experList.Count() > 0;
            btnDel.IsEnabled = experList.Count() > 0;
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {

            // The selected rows are copied to a list first, so removing them from experList does
            // not change the sequence being walked.
            var del_list = dgExper.SelectedItems.OfType<ExperimentV>().ToList();
            if (del_list.Count() == 0) return;
            MsgBoxResult ret = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("GeneStudySetupPage.ConfirmRemoveSelectedExperiments"));
            if (ret != MsgBoxResult.Yes) return;
            foreach (var item in del_list)
            {
                experList.Remove(item);
            }
            CheckEnabled();

        }

        private void btnDiff_Click(object sender, RoutedEventArgs e)
        {
            WaitBoxHelper.WaitBox.Process(delegate (IWaitBoxProcessing x)
            {
                Action refreshDisplay = delegate
                {
                    this.CreateWellAdjust();
                    MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("WellDiffAdjustWindow.CreateSuccess"));
                };
                // Invoke blocks until the UI thread has run CreateWellAdjust and shown the success
                // message, so experList is read on the UI thread.
                Application.Current.Dispatcher.Invoke(refreshDisplay, System.Windows.Threading.DispatcherPriority.Normal);
            }, I18nHelper.GetMessage("WaitBox.WellDiffAdjust"));

        }

        private void CreateWellAdjust()
        {
            if (experList.Count == 0) return;
            // Each experiment must have at least this many entries in Intensities[0] of every raw
            // data item, or the indexing below fails.
            var WELL_COUNT = experList[0].Experiment.Plate.PlateType.WellCount;
            var result = new double[WELL_COUNT][];
            string serial_no = "";
            foreach (var itm in experList)
            {
                var exp = itm.Experiment;
                serial_no = exp.RunInfo.SerialNo;
                var data = exp.RawData;
                var data_refer = new double[WELL_COUNT][];
                for (int i = 0; i < WELL_COUNT; i++)
                {
                    // For well i, one value is taken from Intensities[0] per raw data entry, and
                    // experiments are appended in list order. Two experiments with 40 entries each
                    // give every well an 80-value series, so all wells share one series length.
                    data_refer[i] = data.Select(x => x.Intensities[0][i]).ToList().ToArray();
                    result[i] = result[i] == null ? data_refer[i] : result[i].Concat(data_refer[i]).ToArray();
                }
            }
            // The reference series is, at each position, the median over all wells, rounded to two
            // decimals. With four wells reading 10, 30, 20 and 40, the sorted list is 10, 20, 30,
            // 40; indices 2 and 1 give 30 and 20, and the median is 25. An odd well count takes
            // the middle element. Empty raw data makes this array empty, and Average below then
            // throws InvalidOperationException.
            var averReferternal = new double[result[0].Count()];
            for (int i = 0; i < result[0].Count(); i++)
            {
                var signalList = new List<double>();
                for (int j = 0; j < WELL_COUNT; j++)
                {
                    signalList.Add(result[j][i]);
                }
                signalList.Sort();
                var middle = 0.0;
                if (WELL_COUNT % 2 == 0)
                {
                    var uppperInt = signalList[WELL_COUNT / 2];
                    var lowerInt = signalList[WELL_COUNT / 2 - 1];
                    middle = (double)(uppperInt + lowerInt) / 2;
                }
                else
                    middle = signalList[WELL_COUNT / 2];

                averReferternal[i] = Math.Round(middle, 2);
            }
            var avgRefFlr = averReferternal.Average();
            double AverageWell = 0;
            double nume = 0;
            double denom = 0;
            double BottomAddTop = 0;
            double top_p = 0;
            double bottom_p = 0;

            // The fitted line runs through the point of means: the reference mean here and each
            // well's own mean in top_p.
            BottomAddTop = avgRefFlr;
            var collection = new WellDiffAdjustCollection();

            foreach (var rsItem in result)
            {
                AverageWell = rsItem.Average();

                top_p = AverageWell;
                int cy = 0;
                nume = 0;
                denom = 0;
                bottom_p = 0;


                foreach (var item in rsItem)
                {
                    // nume and denom are the sums for a least-squares fit of the reference on the
                    // well. bottom_p sums the reference's squared deviations.
                    nume += (item - AverageWell) * (averReferternal[cy] - avgRefFlr);
                    denom += (item - AverageWell) * (item - AverageWell);
                    bottom_p += (averReferternal[cy] - avgRefFlr) * (averReferternal[cy] - avgRefFlr);
                    cy++;
                }
                var adjust = new WellDiffAdjust();
                // Slop and Intercept map a well's value onto the reference. For a well reading 1,
                // 2, 3 against a reference of 2, 4, 6, the means are 2 and 4, nume is 4 and denom
                // is 2. That gives Slop 2 and Intercept 4 - 2 × 2 = 0. A well whose values are all
                // equal gives 0 / 0, so its Slop is NaN.
                adjust.Slop = nume / denom;
                adjust.Intercept = BottomAddTop - adjust.Slop * top_p;
                collection.Add(adjust);

            }
            // serial_no ends as the last experiment's serial number, so the file is named for that
            // instrument. The collection holds one entry per well, in well-index order.
            var fullName = AppHelper.Config.GetWellDiffAdjustFilePath(serial_no);
            var file = ModelFileHelper.CreateModelFile<WellDiffAdjustCollection>(fullName);
            file.Save(collection);
        }
    }
}
