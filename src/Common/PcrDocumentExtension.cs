/*
 * Extension methods that save and close PCR documents, which hold either an experiment or a study.
 * Save checks the name and writes to FilePath. Without a path, it calls SaveAs, which asks for
 * one, stores it and calls Save again, and paths ending in ".abfq" are redirected to SaveAndroid.
 * Saving an experiment that has results also inserts or updates its record in the experiment file
 * index, keyed by path. SaveAsAndroid and SaveAndroid mirror the experiment path using the Android
 * writer, and Close asks whether to save changes and returns whether the document may close.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// PCR文档相关的Helper
    /// </summary>
    public static class PcrDocumentExtension
    {
        #region 保存相关


        /// <summary>
        /// 保存
        /// </summary>
        /// <returns>true:成功保存 false:保存失败</returns>
        public static bool Save(this PcrDocument doc, bool saveAsIfPathNotExists = true)
        {
            // Any exception from here through the write is caught below and shown to the user, and
            // the method returns false.
            try
            {
                if (null != doc.Experiment)
                {
                    // Set on the experiment before any branch, so it is part of whatever gets
                    // written.
                    doc.Experiment.Experiment_Property.Properties.Set("isProfessionalVersion", "true");
                }
                // Experiment documents are checked first, so a document holding both view models
                // saves as an experiment.
                if (doc.ExperimentViewModel != null)
                {
                    if (string.IsNullOrWhiteSpace(doc.Experiment.Experiment_Property.Name))//检查实验名是否为空
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("File.ExperNameNotNull"));
                        return false;
                    }

                    doc.ExperimentViewModel.OnContentChanged();


                    // Without a path and with saveAsIfPathNotExists false, nothing is written, yet
                    // this branch still returns true at the end.
                    if (string.IsNullOrEmpty(doc.FilePath))//保存文件 按照相应的路径 没数据就另存为
                    {
                        if (saveAsIfPathNotExists)
                        {
                            // SaveAs sets FilePath and calls Save again, which then takes the path
                            // branch below.
                            string fileNameWithoutExt = ExperimentFileHelper.GetSaveFileName(doc.Experiment);
                            return doc.SaveAs(fileNameWithoutExt);
                        }
                    }
                    else
                    {
                        // The extension check is culture-sensitive and case-sensitive, so ".ABFQ"
                        // still goes through the normal writer.
                        if (doc.FilePath.EndsWith(".abfq"))
                        {
                            return doc.SaveAndroid();
                        }
                        var exper = doc.ExperimentViewModel.Experiment;
                        //更新数据前保存值
                        bool isNeedAnalyzeAgain = exper.Analysis.IsNeedAnalyzeAgain;
                        // IsNeedAnalyzeAgain is overwritten only for the write; finally restores
                        // the in-memory value even when saving throws.
                        try
                        {
                            // The stored flag records whether the analysis settings differ from
                            // their last accepted state.
                            exper.Analysis.IsNeedAnalyzeAgain = doc.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged();
                            UIServiceDataProvider.SaveExperiment(exper, doc.FilePath);
                            // Only experiments with results are indexed; the lookup by path picks
                            // insert or update, so each path keeps one record.
                            if (exper.HasResult())//包含结果的数据，
                            {
                                ExperService service = new ExperService();
                                ExperFileInfo info = service.findExperInfoByPath(doc.FilePath); //查询数据存不存在
                                // An experiment without a run serial number is indexed with an
                                // empty string.
                                string serialNO = "";
                                if (exper.RunInfo.SerialNo != null)
                                {
                                    serialNO = exper.RunInfo.SerialNo;
                                }
                                var expInfo = ExperManagementHelper.SetExperFileInfo(exper, true, serialNO); //把该次实验的结果基本数据设置到文件管理里面
                                expInfo.ExperFullPath = doc.FilePath;

                                if (null == info)
                                {
                                    service.InsertExperData(expInfo);
                                }
                                else
                                {
                                    service.updateExperDataByPath(expInfo);
                                }
                            }
                            doc.ExperimentViewModel.FireIsArchivedChanged();
                            doc.ExperimentViewModel.AcceptChange();

                            //更新文件名(实验管理中可以删除、导出实验，导致当前开启实验文件路径不存在，标题显示没有更新)
                            (Application.Current.MainWindow as IMainWindow).ResetDocumentPath();
                        }
                        finally
                        {
                            exper.Analysis.IsNeedAnalyzeAgain = isNeedAnalyzeAgain;
                        }
                    }
                    // Also reached when the path was empty and save-as was not requested.
                    return true;
                }
                else if (doc.StudyViewModel != null)
                {
                    if (string.IsNullOrWhiteSpace(doc.StudyViewModel.StudyName))//检查方案名是否为空
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("File.StudyNameNotNull"));
                        return false;
                    }

                    if (string.IsNullOrEmpty(doc.FilePath))//保存文件 按照相应的路径 没数据就另存为
                    {
                        if (saveAsIfPathNotExists)
                        {
                            string fileNameWithoutExt = GeneStudyFileHelper.GetSaveFileName(doc.StudyViewModel.StudyInfo);
                            return doc.SaveAs(fileNameWithoutExt);
                        }
                    }
                    else
                    {
                        // Studies are written by GeneStudyFileHelper whatever their extension; the
                        // ".abfq" redirect applies only to experiments.
                        GeneStudyFileHelper.Save(doc.FilePath, doc.StudyViewModel.StudyInfo);
                        doc.StudyViewModel.AcceptChange();
                        //更新文件名(实验管理中可以删除、导出实验，导致当前开启实验文件路径不存在，标题显示没有更新)
                        (Application.Current.MainWindow as IMainWindow).ResetDocumentPath();
                        return true;
                    }
                }

                // Reached when the document has neither view model, or for a study with no path
                // when save-as was not requested.
                return false;
            }
            catch (Exception ex)
            {
                // I/O and access errors, such as a read-only target file, show the system message;
                // anything else is logged and shown as a generic failure.
                if (ex is IOException || ex is UnauthorizedAccessException)//手动设置只读文件窗口保存是抛出的异常
                    MsgBox.ShowError(ex.Message);
                else
                {
                    logger.Error(ex);
                    MsgBox.ShowError(I18nHelper.GetMessage("File.SaveFileFialed"));
                }

                return false;
            }
        }

        /// <summary>
        /// 创建实验文件信息头
        /// </summary>
        /// <param name="exper"></param>
        /// <returns></returns>
        private static ExperFileInfo createExperFileInfo(Experiment exper)
        {
            ExperFileInfo info = new ExperFileInfo();
            return info;
        }

        //选择一个保存文件的文件名
        public static bool SaveAs(this PcrDocument doc, string defaultFileName = "")
        {
            // The file dialog filter depends on the document kind; with neither view model it
            // stays null.
            string filterType = null;

            if (doc.ExperimentViewModel != null)
            {
                if (string.IsNullOrWhiteSpace(doc.Experiment.Experiment_Property.Name))//检查实验名是否为空
                {
                    MsgBox.ShowError(I18nHelper.GetMessage("File.ExperNameNotNull"));
                    return false;
                }
                filterType = I18nHelper.GetMessage("PcrFileFilter.Experiment");
            }
            else if (doc.StudyViewModel != null)
            {
                // For studies a non-empty default file name becomes the study name before
                // validation; an empty one keeps the current study name.
                if (!string.IsNullOrEmpty(defaultFileName))
                    doc.StudyViewModel.StudyName = defaultFileName;
                if (string.IsNullOrWhiteSpace(doc.StudyViewModel.StudyName))//检查方案名是否为空
                {
                    MsgBox.ShowError(I18nHelper.GetMessage("File.StudyNameNotNull"));
                    return false;
                }
                filterType = I18nHelper.GetMessage("StudyFileFilter");
            }


            string filePath = FileNameGetter.GetSaveFileName(filterType, x => x.DefaultFileName = defaultFileName);
            // An empty result means the dialog was cancelled: FilePath stays unchanged and false
            // is returned.
            if (!string.IsNullOrEmpty(filePath))
            {
                // FilePath is set before Save so it writes there without prompting; the experiment
                // is renamed after the file, so "D:\runs\A1.pcr" gives "A1".
                doc.FilePath = filePath;
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                if (doc.ExperimentViewModel != null)
                    doc.ExperimentViewModel.BaseInfoViewModel.ExperimentName = fileName;

                // Save re-checks the extension, so choosing an ".abfq" name here still ends in
                // SaveAndroid.
                return doc.Save();
            }

            return false;
        }



        /// <summary>
        /// 另存为
        /// </summary>
        /// <returns></returns>
        public static bool SaveAsAndroid(this PcrDocument doc, string defaultFileName = "")
        {
            // Same steps as SaveAs, except for the Android file filter and ending in SaveAndroid.
            string filterType = null;

            if (doc.ExperimentViewModel != null)
            {
                if (string.IsNullOrWhiteSpace(doc.Experiment.Experiment_Property.Name))//检查实验名是否为空
                {
                    MsgBox.ShowError(I18nHelper.GetMessage("File.ExperNameNotNull"));
                    return false;
                }
                filterType = I18nHelper.GetMessage("PcrFileFilter.Android");
            }
            else if (doc.StudyViewModel != null)
            {
                if (!string.IsNullOrEmpty(defaultFileName))
                    doc.StudyViewModel.StudyName = defaultFileName;
                if (string.IsNullOrWhiteSpace(doc.StudyViewModel.StudyName))//检查方案名是否为空
                {
                    MsgBox.ShowError(I18nHelper.GetMessage("File.StudyNameNotNull"));
                    return false;
                }
                filterType = I18nHelper.GetMessage("StudyFileFilter");
            }

            string filePath = FileNameGetter.GetSaveFileName(filterType, x => x.DefaultFileName = defaultFileName);
            if (!string.IsNullOrEmpty(filePath))
            {
                doc.FilePath = filePath;
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                if (doc.ExperimentViewModel != null)
                    doc.ExperimentViewModel.BaseInfoViewModel.ExperimentName = fileName;

                // SaveAndroid handles only experiment documents, so for a study this returns
                // false.
                return doc.SaveAndroid();
            }

            return false;
        }

        /// <summary>
        /// 保存安卓数据版本开启过的实验。
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="saveAsIfPathNotExists">如果文件路径不存在，true:另存为；false:保存路径无定义。</param>
        /// <returns></returns>
        public static bool SaveAndroid(this PcrDocument doc, bool saveAsIfPathNotExists = true)
        {
            // Same steps as Save's experiment branch, but written with SaveAndroidExperiment and
            // with no extension check.
            try
            {
                if (null != doc.Experiment)
                {
                    doc.Experiment.Experiment_Property.Properties.Set("isProfessionalVersion", "true");
                }
                if (doc.ExperimentViewModel != null)
                {
                    if (string.IsNullOrWhiteSpace(doc.Experiment.Experiment_Property.Name))//检查实验名是否为空
                    {
                        MsgBox.ShowError(I18nHelper.GetMessage("File.ExperNameNotNull"));
                        return false;
                    }

                    doc.ExperimentViewModel.OnContentChanged();


                    if (string.IsNullOrEmpty(doc.FilePath))//保存文件 按照相应的路径 没数据就另存为
                    {
                        if (saveAsIfPathNotExists)
                        {
                            string fileNameWithoutExt = ExperimentFileHelper.GetSaveFileName(doc.Experiment);
                            // SaveAsAndroid sets FilePath and calls SaveAndroid again, which then
                            // takes the path branch.
                            return doc.SaveAsAndroid(fileNameWithoutExt);
                        }
                    }
                    else
                    {
                        var exper = doc.ExperimentViewModel.Experiment;
                        //更新数据前保存值
                        bool isNeedAnalyzeAgain = exper.Analysis.IsNeedAnalyzeAgain;
                        try
                        {
                            exper.Analysis.IsNeedAnalyzeAgain = doc.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged();
                            UIServiceDataProvider.SaveAndroidExperiment(exper, doc.FilePath);
                            if (exper.HasResult())//包含结果的数据，
                            {
                                ExperService service = new ExperService();
                                ExperFileInfo info = service.findExperInfoByPath(doc.FilePath); //查询数据存不存在
                                string serialNO = "";
                                if (exper.RunInfo.SerialNo != null)
                                {
                                    serialNO = exper.RunInfo.SerialNo;
                                }
                                var expInfo = ExperManagementHelper.SetExperFileInfo(exper, true, serialNO); //把该次实验的结果基本数据设置到文件管理里面
                                expInfo.ExperFullPath = doc.FilePath;

                                if (null == info)
                                {
                                    service.InsertExperData(expInfo);
                                }
                                else
                                {
                                    service.updateExperDataByPath(expInfo);
                                }
                            }
                            doc.ExperimentViewModel.FireIsArchivedChanged();
                            doc.ExperimentViewModel.AcceptChange();

                            //更新文件名(实验管理中可以删除、导出实验，导致当前开启实验文件路径不存在，标题显示没有更新)
                            (Application.Current.MainWindow as IMainWindow).ResetDocumentPath();
                        }
                        finally
                        {
                            exper.Analysis.IsNeedAnalyzeAgain = isNeedAnalyzeAgain;
                        }
                    }
                    return true;
                }
                
                // Study documents, and any document without an experiment view model, return
                // false.
                return false;
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is UnauthorizedAccessException)//手动设置只读文件窗口保存是抛出的异常
                    MsgBox.ShowError(ex.Message);
                else
                {
                    logger.Error(ex);
                    MsgBox.ShowError(I18nHelper.GetMessage("File.SaveFileFialed"));
                }

                return false;
            }
        }
        #endregion

        #region 关闭 相关

        /// <summary>
        /// 关闭文档
        /// </summary>
        /// <returns>true: 关闭成功 false:关闭失败</returns>
        public static bool Close(this PcrDocument doc)
        {
            // Study windows prompt only when changed. Yes returns the result of Save (false if its
            // dialog is cancelled), No closes without saving, and Cancel keeps the window open.
            if (doc.DocumentType == PcrDocumentType.StudyWindow)
            {
                if (doc.StudyViewModel.IsChanged())
                {
                    string fileName = doc.StudyViewModel.StudyName;
                    // The prompt shows the file name with extension once the study has a path, and
                    // the study name before that.
                    if (!String.IsNullOrEmpty(doc.FilePath))
                        fileName = Path.GetFileName(doc.FilePath);

                    var result = MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("ConfirmSaveBeforeCloseA", fileName));

                    if (result == MsgBoxResult.Yes)
                        return doc.Save();
                    if (result == MsgBoxResult.No)
                        return true;
                    return false;
                }
            }
            else
            {
                // Every document type other than a study window is treated as an experiment here.
                doc.ExperimentViewModel.OnContentChanged();
                //示范实验模板 直接关閉 不弹提示窗口
                if (doc.Experiment.IsArchivedExperiment())
                {
                    return true;
                }
                // A running experiment can never be closed from here.
                if (doc.IsRunning)
                {
                    MsgBox.ShowWarning(I18nHelper.GetMessage("CannotCloseFileWhenExperimentIsRunning"));
                    return false;
                }
                else if (String.IsNullOrEmpty(doc.FilePath)||doc.ExperimentViewModel.HasChanged())
                {
                    string fileName = doc.Experiment.Experiment_Property.Name;
                    if (!String.IsNullOrEmpty(doc.FilePath))
                        fileName = Path.GetFileName(doc.FilePath);

                    var result = MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("ConfirmSaveBeforeCloseA", fileName));

                    if (result == MsgBoxResult.Yes)
                        return doc.Save();
                    if (result == MsgBoxResult.No)
                        return true;
                    return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Used only by the catch blocks of Save and SaveAndroid for unexpected errors.
        /// </summary>
        private static PellaRa.BridaRa.Commons.Log.ILogger logger = PellaRa.BridaRa.Commons.Log.LogManager.GetCurrentClassLogger();

    }
}
