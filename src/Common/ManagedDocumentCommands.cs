/*
 * Exposes the application's routed UI commands as static properties, grouped by area: documents,
 * import and export, instrument connection, maintenance, target libraries, user accounts, reports,
 * queries and help. Every property looks its command up on each read by passing its own name as a
 * string key to GetCommand. GetCommand asks ApplicationCommands for that key and casts the result
 * to RoutedUICommand. The class stores nothing itself, so what a caller receives, and whether it
 * exists at all, is decided by ApplicationCommands.
 */
using PellaRa.BridaRa;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// 文档导向项目，相关命令
    /// 本类中实现和文档导向项目相关的命令
    /// </summary>
    public sealed class ManagedDocumentCommands
    {
        #region 菜单命令
        /// <summary>
        /// 新建文档
        /// </summary>
        public static RoutedUICommand NewDocument
        {
            // The key passed to GetCommand is the property name verbatim; renaming the property
            // without changing the string leaves the lookup on the old key, so the two must change
            // together.
            get { return GetCommand("NewDocument"); }
        }

        /// <summary>
        /// 以文件为模板新建文档
        /// </summary>
        public static RoutedUICommand NewDocumentWithFile
        {
            // Uses its own key, distinct from NewDocument, so the file-based variant is resolved
            // independently of the plain one.
            get { return GetCommand("NewDocumentWithFile"); }
        }

        /// <summary>
        /// 保存当前文档
        /// </summary>
        public static RoutedUICommand SaveCurrent
        {
            // Nothing is cached in this class; every read calls GetCommand again and returns
            // whatever ApplicationCommands yields for the key at that moment.
            get { return GetCommand("SaveCurrent"); }
        }

        /// <summary>
        /// 另存为
        /// </summary>
        public static RoutedUICommand SaveAsAndroid
        {
            // The summary reads the same as SaveAs, but the key is "SaveAsAndroid" rather than
            // "SaveAs", so the two properties resolve separate entries.
            get { return GetCommand("SaveAsAndroid"); }
        }

        /// <summary>
        /// 退出文档导向项目
        /// </summary>
        public static RoutedUICommand Exit
        {
            // Exit is looked up through ApplicationCommands by the key "Exit", like every other
            // entry here.
            get { return GetCommand("Exit"); }
        }

        /// <summary>
        /// 打开文档
        /// </summary>
        public static RoutedUICommand Open
        {
            // Open, OpenExperiment, OpenTemplate and OpenCover each pass a different key, so each
            // of the four is resolved on its own.
            get { return GetCommand("Open"); }
        }
        /// <summary>
        /// 打开实验
        /// </summary>
        public static RoutedUICommand OpenExperiment
        {
            get { return GetCommand("OpenExperiment"); }
        }
        /// <summary>
        /// 打开模板
        /// </summary>
        public static RoutedUICommand OpenTemplate
        {
            get { return GetCommand("OpenTemplate"); }
        }
        /// <summary>
        /// 打开封面模板
        /// </summary>
        public static RoutedUICommand OpenCover
        {
            get { return GetCommand("OpenCover"); }
        }
        /// <summary>
        /// 关闭文档
        /// </summary>
        public static RoutedUICommand CloseTabCommand
        {
            // The key keeps the Command suffix because it must equal the property name exactly.
            get { return GetCommand("CloseTabCommand"); }
        }

        /// <summary>
        /// 用于页面切换的命令
        /// </summary>
        public static RoutedUICommand RequireNavCommand
        {
            // Page switching is requested through this key-based lookup like any menu entry;
            // nothing in the getter ties it to a particular page.
            get { return GetCommand("RequireNavCommand"); }
        }
        /// <summary>
        /// 颜色选择对话框
        /// </summary>
        public static RoutedUICommand SelectColorCommand
        {
            // Resolves the command for the colour dialog under the key "SelectColorCommand"; the
            // dialog itself is not opened here.
            get { return GetCommand("SelectColorCommand"); }
        }

        /// <summary>
        /// 添加样本命令
        /// </summary>
        public static RoutedUICommand btnAddTubeCommand
        {
            // The key includes the lower-case btn prefix, because it mirrors the property name
            // rather than following the naming of the other keys.
            get { return GetCommand("btnAddTubeCommand"); }
        }

        /// <summary>
        /// 删除样本命令
        /// </summary>
        public static RoutedUICommand btnDelTubeCommand
        {
            // Paired with btnAddTubeCommand; the two resolve separate keys.
            get { return GetCommand("btnDelTubeCommand"); }
        }
        /// <summary>
        /// 删除指定实验方案，此命令仅命令区域可用，不是菜单命令
        /// </summary>
        public static RoutedUICommand DeleteAssayCommand
        {
            // Resolved exactly like the menu entries around it; the getter itself places no
            // restriction on where the command is used.
            get { return GetCommand("DeleteAssayCommand"); }
        }
        /// <summary>
        /// 导入文件
        /// </summary>
        public static RoutedUICommand Import
        {
            // Import is a single key; which kind of file is imported is not chosen by anything in
            // this getter.
            get { return GetCommand("Import"); }
        }
        /// <summary>
        /// 导出到excel
        /// </summary>
        public static RoutedUICommand ExportToExcelCommand
        {
            // ExportToExcelCommand and ExportToTextCommand are separate keys, so the output format
            // follows from which property a caller uses, not from any parameter here.
            get { return GetCommand("ExportToExcelCommand"); }
        }

        /// <summary>
        /// 导出到Text
        /// </summary>
        public static RoutedUICommand ExportToTextCommand
        {
            get { return GetCommand("ExportToTextCommand"); }
        }
        /// <summary>
        /// 另存为
        /// </summary>
        public static RoutedUICommand SaveAs
        {
            // The plain save-as key; SaveAsAndroid, SaveAsTemplate and SaveAsAndroidTemplate each
            // resolve their own entries.
            get { return GetCommand("SaveAs"); }
        }

        /// <summary>
        /// 另存为模板
        /// </summary>
        public static RoutedUICommand SaveAsTemplate
        {
            // SaveAsTemplate and SaveAsAndroidTemplate are separate from SaveAs and SaveAsAndroid,
            // giving four distinct save-as lookups in this class.
            get { return GetCommand("SaveAsTemplate"); }
        }

        /// <summary>
        /// 另存为Android模板
        /// </summary>
        public static RoutedUICommand SaveAsAndroidTemplate
        {
            get { return GetCommand("SaveAsAndroidTemplate"); }
        }


        /// <summary>
        /// 实验文件详细
        /// </summary>
        public static RoutedUICommand FileInfo
        {
            // Resolves the command for file details by the key "FileInfo".
            get { return GetCommand("FileInfo"); }
        }

        /// <summary>
        /// 导入校正系数
        /// </summary>
        public static RoutedUICommand ImportCorrection
        {
            // ImportCorrection and ExportCorrection form a pair of separate keys for the
            // correction coefficients.
            get { return GetCommand("ImportCorrection"); }
        }
        /// <summary>
        /// 导出校正系数
        /// </summary>
        public static RoutedUICommand ExportCorrection
        {
            get { return GetCommand("ExportCorrection"); }
        }
        /// <summary>
        /// 导出原始数据
        /// </summary>
        public static RoutedUICommand ExportRawData
        {
            // Raw-data export has its own key, separate from the Excel, text and standard-curve
            // exports.
            get { return GetCommand("ExportRawData"); }
        }

        /// <summary>
        /// 导入文件设置
        /// </summary>
        public static RoutedUICommand ImportFileSetting
        {
            // ImportFileSetting is a different key from Import, so importing settings and
            // importing a file resolve independently.
            get { return GetCommand("ImportFileSetting"); }
        }

        /// <summary>
        /// 导出标准曲线信息
        /// </summary>
        public static RoutedUICommand ExportStandardCurve
        {
            get { return GetCommand("ExportStandardCurve"); }
        }
        /// <summary>
        /// 创建基因检测实验
        /// </summary>
        public static RoutedUICommand NewGeneStudy
        {
            // Creating a gene study uses its own key, separate from NewDocument and
            // NewDocumentWithFile.
            get { return GetCommand("NewGeneStudy"); }
        }

        /// <summary>
        /// DA 连接仪器
        /// </summary>
        public static RoutedUICommand Connect
        {
            // The DA prefix appears only in the summaries; the key is just the property name.
            get { return GetCommand("Connect"); }
        }

        /// <summary>
        /// DA 搜索仪器
        /// </summary>
        public static RoutedUICommand SearchInstrument
        {
            // SearchInstrument, Connect and Disconnect are three independent lookups; this getter
            // places no order on them.
            get { return GetCommand("SearchInstrument"); }
        }

        /// <summary>
        /// DA 断开连接
        /// </summary>
        public static RoutedUICommand Disconnect
        {
            get { return GetCommand("Disconnect"); }
        }

        /// <summary>
        /// DA 蜂鸣器报警设置
        /// </summary>
        public static RoutedUICommand BuzzerAlarmSetting
        {
            // Resolves the buzzer alarm setting command by its key.
            get { return GetCommand("BuzzerAlarmSetting"); }
        }

        /// <summary>
        /// DA 仪器信息
        /// </summary>
        public static RoutedUICommand InstrumentInformation
        {
            // Resolves the instrument information command by its key.
            get { return GetCommand("InstrumentInformation"); }
        }
        /// <summary>
        /// IM 系统维护
        /// </summary>
        public static RoutedUICommand SystemMaintain
        {
            // The IM entries from here through ScanMethod, and the crosstalk and calibration
            // entries further down, use plain property-name keys; the IM prefix exists only in the
            // summaries.
            get { return GetCommand("SystemMaintain"); }
        }
        /// <summary>
        ///  IM 调整Y轴
        /// </summary>
        public static RoutedUICommand AdjustYAxis
        {
            // AdjustYAxis is declared before AdjustXAxis, but declaration order has no effect
            // because each property is looked up independently.
            get { return GetCommand("AdjustYAxis"); }
        }

        /// <summary>
        /// IM 调整X轴
        /// </summary>
        public static RoutedUICommand AdjustXAxis
        {
            get { return GetCommand("AdjustXAxis"); }
        }
        /// <summary>
        /// IM 运行时间
        /// </summary>
        public static RoutedUICommand RunTime
        {
            // Resolves the run time command by its key.
            get { return GetCommand("RunTime"); }
        }

        /// <summary>
        /// IM 比例设置
        /// </summary>
        public static RoutedUICommand ProportionSet
        {
            // ProportionSet, a setting, uses a different key from ProportionMeasurement, a
            // measurement.
            get { return GetCommand("ProportionSet"); }
        }
        /// <summary>
        /// IM 序列号
        /// </summary>
        public static RoutedUICommand SerialNo
        {
            // Resolves the serial number command by its key.
            get { return GetCommand("SerialNo"); }
        }

        /// <summary>
        /// IM PMT信息
        /// </summary>
        public static RoutedUICommand PMTInfo
        {
            // PMTInfo and CurrentInfo are separate information lookups.
            get { return GetCommand("PMTInfo"); }
        }

        /// <summary>
        /// IM 电流信息
        /// </summary>
        public static RoutedUICommand CurrentInfo
        {
            get { return GetCommand("CurrentInfo"); }
        }

        /// <summary>
        /// IM 内部温控调试
        /// </summary>
        public static RoutedUICommand InnerStationAdjust
        {
            // Resolves the inner temperature-control debugging command by its key.
            get { return GetCommand("InnerStationAdjust"); }
        }

        /// <summary>
        /// IM 基线测量
        /// </summary>
        public static RoutedUICommand BaselineMeasurement
        {
            // The measurement commands (baseline, proportion, well difference and reference gain)
            // each resolve their own key; nothing here runs a measurement.
            get { return GetCommand("BaselineMeasurement"); }
        }

        /// <summary>
        ///  IM 比例测量 
        /// </summary>
        public static RoutedUICommand ProportionMeasurement
        {
            get { return GetCommand("ProportionMeasurement"); }
        }

        /// <summary>
        /// IM 孔差测量 
        /// </summary>
        public static RoutedUICommand WellDiffMeasurement
        {
            get { return GetCommand("WellDiffMeasurement"); }
        }

        /// <summary>
        /// IM 参比增益测量
        /// </summary>
        public static RoutedUICommand ReferenceGainMeasurement
        {
            get { return GetCommand("ReferenceGainMeasurement"); }
        }

        /// <summary>
        /// IM 效率参数提取
        /// </summary>
        public static RoutedUICommand EfficiencyParameterExtraction
        {
            // Resolves the efficiency parameter extraction command by its key.
            get { return GetCommand("EfficiencyParameterExtraction"); }
        }

        /// <summary>
        /// IM 增益设置
        /// </summary>
        public static RoutedUICommand GainSetting
        {
            // GainSetting is a separate key from ReferenceGainMeasurement and
            // CrosstalkGainParameterMeasurement.
            get { return GetCommand("GainSetting"); }
        }
        /// <summary>
        /// IM 扫描方式
        /// </summary>
        public static RoutedUICommand ScanMethod
        {
            // Resolves the scan method command by its key.
            get { return GetCommand("ScanMethod"); }
        }


        /// <summary>
        /// 染料设置
        /// </summary>
        public static RoutedUICommand CustomizeDye
        {
            // Resolves the dye setting command under the key "CustomizeDye".
            get { return GetCommand("CustomizeDye"); }
        }

        /// <summary>
        /// 自定义列
        /// </summary>
        public static RoutedUICommand CustomizeColumn
        {
            // CustomizeColumn, SelectColumn, SampleAutoCompleteColumnDef and SampleColumnSet are
            // four distinct column-related keys.
            get { return GetCommand("CustomizeColumn"); }
        }

        /// <summary>
        /// 选择列
        /// </summary>
        public static RoutedUICommand SelectColumn
        {
            get { return GetCommand("SelectColumn"); }
        }

        /// <summary>
        /// 样本自动补全列定义(应用过程中认同的列，就是常用列处常用的列)
        /// </summary>
        public static RoutedUICommand SampleAutoCompleteColumnDef
        {
            get { return GetCommand("SampleAutoCompleteColumnDef"); }
        }

        /// <summary>
        /// 样本列设置
        /// </summary>
        public static RoutedUICommand SampleColumnSet
        {
            get { return GetCommand("SampleColumnSet"); }
        }

        /// <summary>
        /// 目标基因库
        /// </summary>
        public static RoutedUICommand TargetLibrary
        {
            // TargetLibrary and the four assay-specific libraries below (absolute, relative, SNP,
            // HRM) are five separate keys; none of them is derived from another in this class.
            get { return GetCommand("TargetLibrary"); }
        }

        /// <summary>
        /// 绝对定量目标基因库
        /// </summary>
        public static RoutedUICommand AbsoluteTargetLibrary
        {
            get { return GetCommand("AbsoluteTargetLibrary"); }
        }

        /// <summary>
        /// 相对定量目标基因库
        /// </summary>
        public static RoutedUICommand RelativeTargetLibrary
        {
            get { return GetCommand("RelativeTargetLibrary"); }
        }

        /// <summary>
        /// SNP目标基因库
        /// </summary>
        public static RoutedUICommand SnpTargetLibrary
        {
            get { return GetCommand("SnpTargetLibrary"); }
        }

        /// <summary>
        /// HRM目标基因库
        /// </summary>
        public static RoutedUICommand HRMTargetLibrary
        {
            get { return GetCommand("HRMTargetLibrary"); }
        }

        /// <summary>
        /// IM 串扰校正参数测量
        /// </summary>
        public static RoutedUICommand CrosstalkCorrectionParameterMeasurement
        {
            // CrosstalkCorrectionParameterMeasurement and CrosstalkGainParameterMeasurement are
            // resolved separately.
            get { return GetCommand("CrosstalkCorrectionParameterMeasurement"); }
        }
        /// <summary>
        ///  IM 串扰增益参数测量
        /// </summary>
        public static RoutedUICommand CrosstalkGainParameterMeasurement
        {
            get { return GetCommand("CrosstalkGainParameterMeasurement"); }
        }

        /// <summary>
        /// IM 仪器校准参数
        /// </summary>
        public static RoutedUICommand InstrumentCalibrationParameter
        {
            // InstrumentCalibrationParameter and ImportInstrumentCalibrationParameter use
            // different keys.
            get { return GetCommand("InstrumentCalibrationParameter"); }
        }
        /// <summary>
        /// 仪器校准参数， 检测是否存在U盘并且导入校准参数
        /// </summary>
        public static RoutedUICommand ImportInstrumentCalibrationParameter
        {
            // Only the command is resolved here; the getter itself does not check for a USB drive
            // or import anything.
            get { return GetCommand("ImportInstrumentCalibrationParameter"); }
        }

        /// <summary>
        ///  旧文件升级
        /// </summary>
        public static RoutedUICommand OldFileUpgrade
        {
            // OldFileUpgrade and FirmwareUpgrade are separate keys.
            get { return GetCommand("OldFileUpgrade"); }
        }

        /// <summary>
        /// 固件升级
        /// </summary>
        public static RoutedUICommand FirmwareUpgrade
        {
            get { return GetCommand("FirmwareUpgrade"); }
        }

        /// <summary>
        /// DA+IM 日志查询
        /// </summary>
        public static RoutedUICommand Log
        {
            // A single Log key serves the entry marked DA+IM; the getter makes no distinction
            // between the two.
            get { return GetCommand("Log"); }
        }
        /// <summary>
        /// DA Ta温度计算
        /// </summary>
        public static RoutedUICommand TaCalculator
        {
            get
            {
                // The block-bodied getter does the same as the one-line getters: one lookup and
                // one cast.
                return GetCommand("TaCalculator");
            }
        }

        /// <summary>
        /// Base 用户管理
        /// </summary>
        public static RoutedUICommand UserManager
        {
            // UserManager and UserManagement share the summary 用户管理 but use different keys, so
            // they resolve separately.
            get { return GetCommand("UserManager"); }
        }

        /// <summary>
        /// Base 用户登出
        /// </summary>
        public static RoutedUICommand UserSwitch
        {
            // The key is UserSwitch even though the summary describes logging out; the lookup
            // follows the key only.
            get { return GetCommand("UserSwitch"); }
        }

        /// <summary>
        /// Base 更改密码
        /// </summary>
        public static RoutedUICommand UserEditPsw
        {
            get { return GetCommand("UserEditPsw"); }
        }

        /// <summary>
        /// Base  自动退出时长设置
        /// </summary>
        public static RoutedUICommand UserAutoTimeSet
        {
            // Resolves the command for setting the automatic logout time by its key.
            get { return GetCommand("UserAutoTimeSet"); }
        }
        /// <summary>
        /// Base  用户管理
        /// </summary>
        public static RoutedUICommand UserManagement
        {
            get { return GetCommand("UserManagement"); }
        }

        /// <summary>
        /// Base  实验管理
        /// </summary>
        public static RoutedUICommand ExpManagement
        {
            // ExpManagement and ExpManagementDeleted are separate keys for current and deleted
            // experiments.
            get { return GetCommand("ExpManagement"); }
        }
        /// <summary>
        /// Base  已删除实验管理
        /// </summary>
        public static RoutedUICommand ExpManagementDeleted
        {
            get { return GetCommand("ExpManagementDeleted"); }
        }

        /// <summary>
        /// Base  模板管理
        /// </summary>
        public static RoutedUICommand TemplateManagement
        {
            // Resolves the template management command by its key.
            get { return GetCommand("TemplateManagement"); }
        }
        #endregion


        /// <summary>
        /// CA 设置通道系数
        /// </summary>
        public static RoutedUICommand SetChannelCoefficient
        {
            // This entry and those after it lie outside the 菜单命令 region; regions have no effect at
            // run time, so they resolve like the rest.
            get { return GetCommand("SetChannelCoefficient"); }
        }

        /// <summary>
        /// CA  计算孔系数
        /// </summary>
        public static RoutedUICommand CalWellCoefficient
        {
            // Resolves the well coefficient calculation command by its key.
            get { return GetCommand("CalWellCoefficient"); }
        }

        /// <summary>
        /// 分析参数设置
        /// </summary>
        public static RoutedUICommand AnalysisSettings
        {
            // AnalysisSettings and Analyze are separate keys.
            get { return GetCommand("AnalysisSettings"); }
        }

        /// <summary>
        /// 进行分析
        /// </summary>
        public static RoutedUICommand Analyze
        {
            // Only the command is returned; this getter performs no analysis itself.
            get { return GetCommand("Analyze"); }
        }

        #region 报告部分

        /// <summary>
        /// 质控报告  质控概览
        /// </summary>
        public static RoutedUICommand QcSummary
        {
            get
            {
                // The report entries (QC summary, template design, print setting and consolidated
                // reports) each resolve their own key.
                return GetCommand("QcSummary");
            }
        }
        /// <summary>
        /// 报告模板设计
        /// </summary>
        public static RoutedUICommand ReportTemplateDesign
        {
            get
            {
                return GetCommand("ReportTemplateDesign");
            }
        }

        /// <summary>
        /// 报告打印设置
        /// </summary>
        public static RoutedUICommand ReportPrintSetting
        {
            get
            {
                return GetCommand("ReportPrintSetting");
            }
        }

        /// <summary>
        /// 合并报告
        /// </summary>
        public static RoutedUICommand ConsolidatedReports
        {
            get
            {
                return GetCommand("ConsolidatedReports");
            }
        }
        #endregion



        /// <summary>
        /// 阴性判定设置
        /// </summary>
        public static RoutedUICommand NegativeJudgementSetting
        {
            get
            {
                // NegativeJudgementSetting and DefaultNegativeJudgementSetting are separate keys.
                return GetCommand("NegativeJudgementSetting");
            }
        }

        /// <summary>
        /// 默认阴性判定设置
        /// </summary>
        public static RoutedUICommand DefaultNegativeJudgementSetting
        {
            get
            {
                return GetCommand("DefaultNegativeJudgementSetting");
            }
        }

        /// <summary>
        /// 数据查询
        /// </summary>
        public static RoutedUICommand DataQuery
        {
            get
            {
                // DataQuery, DataQueryColumn and DataQueryBatch are three independent lookups.
                return GetCommand("DataQuery");
            }
        }
        /// <summary>
        /// 数据查询列设置
        /// </summary>
        public static RoutedUICommand DataQueryColumn
        {
            get
            {
                return GetCommand("DataQueryColumn");
            }
        }
        /// <summary>
        /// 样本结果查询
        /// </summary>
        public static RoutedUICommand SampleResultQuery
        {
            get
            {
                // Resolves the sample result query command by its key.
                return GetCommand("SampleResultQuery");
            }
        }

        /// <summary>
        /// 样本结果导出到数据库
        /// </summary>
        public static RoutedUICommand ExportSampleResultToDb
        {
            get
            {
                // ExportSampleResultToDb and ExportSampleResultToCsv differ only by key; the
                // target format comes from which property is used.
                return GetCommand("ExportSampleResultToDb");
            }
        }

        /// <summary>
        /// 样本结果导出到csv
        /// </summary>
        public static RoutedUICommand ExportSampleResultToCsv
        {
            get
            {
                return GetCommand("ExportSampleResultToCsv");
            }
        }

        /// <summary>
        /// 分析批次数据查询
        /// </summary>
        public static RoutedUICommand DataQueryBatch
        {
            get
            {
                return GetCommand("DataQueryBatch");
            }
        }

        /// <summary>
        /// 帮助----关于
        /// </summary>
        public static RoutedUICommand About
        {
            get
            {
                // About and HelpContent are the two help entries, each with its own key.
                return GetCommand("About");
            }

        }

        /// <summary>
        /// 帮助----帮助内容
        /// </summary>
        public static RoutedUICommand HelpContent
        {
            get
            {
                return GetCommand("HelpContent");
            }

        }
        /// <summary>
        /// 选择语言
        /// </summary>
        public static RoutedUICommand SwitchLanguage
        {
            get
            {
                // Resolves the language selection command by its key.
                return GetCommand("SwitchLanguage");
            }
        }

  

        #region 加载命令列表
        /// <summary>
        /// 得到指定的命令
        /// </summary>
        /// <param name="name">命令名称</param>
        /// <returns>对应的命令</returns>
        private static RoutedUICommand GetCommand(string name)
        {
            // The explicit cast throws InvalidCastException if ApplicationCommands returns some
            // other command type for the name; a null result passes through the cast, so any
            // property above can return null.
            return (RoutedUICommand)ApplicationCommands.GetCommand(name);
        }

        /// <summary>
        /// 内部方法，转化为菜单显示字符
        /// </summary>
        /// <param name="name">命令名称</param>
        /// <returns>显示给用户的菜单字符</returns>
        private static string GetMenuItemText(string name)
        {
            // Forwards the name to ApplicationCommands.GetMenuItemText and returns its text
            // unchanged; being private, it can only be called from inside this class.
            return ApplicationCommands.GetMenuItemText(name);
        }
        #endregion
    }

}
