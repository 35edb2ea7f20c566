/*
 * Renders one plate well as a WPF user control: sample colour and name, a task icon, an omit
 * marker, a Ct-spread marker, a tooltip, and one entry per target, each rotated by its channel.
 * Data comes from the WellDetail view model. On the first Loaded event with WellDetail set, the
 * control subscribes to the well, its target collection and its per-target result models, then
 * builds one WellDrawInfo per target into wdiLast, which the items control shows. Later target
 * additions, removals and resets update wdiLast, and each change or resize recomputes the leaf
 * sizes and the stack height.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Controls
{
  /// <summary>
  /// WellNew.xaml 的交互逻辑
  /// </summary>
  public partial class WellNew : UserControl
  {
    /// <summary>
    /// True when the experiment type is StandardSnp. It reads through WellDetail, so WellDetail and
    /// its experiment chain must be set. GetToolTipStr uses it to choose which tooltip builder to
    /// call.
    /// </summary>
    public bool IsSNP
    {
      get
      {
        return this.WellDetail.ExperimentViewModel.Experiment.Experiment_Property.ExperimentType == PellaRa.BridaRa.Models.ExperimentType.StandardSnp;
      }
    }
    /// <summary>
    /// Holds one WellDrawInfo per target of the well, in the order the targets were added. It
    /// becomes the items control's source once SetDataContext runs, and it is the list that
    /// resetMargin and resetDrawLeafs size.
    /// </summary>
    private ObservableCollection<WellDrawInfo> wdiLast = new ObservableCollection<WellDrawInfo>();
    /// <summary>
    /// Builds the SNP tooltip: an optional sample line, then, only when the well has exactly two
    /// targets, the first target's name and task and one allele line per target giving assay and
    /// dye. With any other target count only the sample line remains, and with no sample id either
    /// the result is null.
    /// </summary>
    private string getSnpTooltipString()
    {
      if (!this.IsSNP)
      {
        return null;
      }
      string str = null;
      if (!string.IsNullOrEmpty(WellDetail.WellViewModel.SampleId))
      {
        // Two newlines leave a blank line between the sample and the target details.
        str += I18nHelper.GetMessage("SetupView.SetupPlate.Sample") + ": " + WellDetail.WellViewModel.SampleId + Environment.NewLine + Environment.NewLine;
      }
      var allels = WellDetail.WellViewModel.Targets.ToList();
      if (allels.Count == 2)
      {
        str += I18nHelper.GetMessage("SetupView.SetupPlate.Target") + ": " + allels[0].TargetName + Environment.NewLine;
        str += I18nHelper.GetMessage("SetupView.SetupPlate.Task") + ": " + EnumHelper.GetLocalizationString(allels[0].TaskType) + Environment.NewLine;
        str += I18nHelper.GetMessage("SetupView.SetupPlate.Allele1") + ": " + allels[0].AssayName + " , " + allels[0].DyeName + Environment.NewLine;
        str += I18nHelper.GetMessage("SetupView.SetupPlate.Allele2") + ": " + allels[1].AssayName + " , " + allels[1].DyeName;
      }

      return str;
    }
    #region 颜色依赖
    /// <summary>
    /// Holds the well's view model. No change callback is registered, so event wiring and drawing
    /// happen in Border_Loaded, using whatever value is present at that time.
    /// </summary>
    public static readonly DependencyProperty WellDependency = DependencyProperty.Register("WellDetail", typeof(AnalysisResultWellViewModel), typeof(WellNew));
    public AnalysisResultWellViewModel WellDetail
    {
      get
      {
        return (AnalysisResultWellViewModel)GetValue(WellDependency);
      }
      set
      {
        SetValue(WellDependency, value);
      }
    }

    public static readonly DependencyProperty IsForAnalysisDependency = DependencyProperty.Register("IsForAnalysis", typeof(bool), typeof(WellNew), new UIPropertyMetadata(false));
    public bool IsForAnalysis
    {
      get
      {
        return (bool)GetValue(IsForAnalysisDependency);
      }
      set
      {
        SetValue(IsForAnalysisDependency, value);
      }
    }

    /// <summary>
    /// A plain field-backed property, not a dependency property. SetDataContext copies the well
    /// view model's read-only flag into it.
    /// </summary>
    private bool _IsReadOnly = true;
    public bool IsReadOnly
    {
      get
      {
        return _IsReadOnly;
      }
      set
      {
        _IsReadOnly = value;
      }
    }
    /// <summary>
    /// The colour, name and icon properties below mirror values of the well view model.
    /// SetDataContext fills them first, and WellDetail_PropertyChanged keeps them current.
    /// </summary>
    public static readonly DependencyProperty WellBackgroundColorProperty = DependencyProperty.Register("WellBackgroundColor", typeof(Color), typeof(WellNew));
    public Color WellBackgroundColor
    {
      get
      {
        return (Color)GetValue(WellBackgroundColorProperty);
      }
      set
      {
        SetValue(WellBackgroundColorProperty, value);
      }
    }

    public static readonly DependencyProperty SampleColorProperty = DependencyProperty.Register("SampleColor", typeof(Color), typeof(WellNew));
    public Color SampleColor
    {
      get
      {
        return (Color)GetValue(SampleColorProperty);
      }
      set
      {
        SetValue(SampleColorProperty, value);
      }
    }

    public static readonly DependencyProperty SampleNameProperty = DependencyProperty.Register("SampleName", typeof(String), typeof(WellNew));
    public String SampleName
    {
      get
      {
        return (String)GetValue(SampleNameProperty);
      }
      set
      {
        SetValue(SampleNameProperty, value);
      }
    }

    public static readonly DependencyProperty TaskIconProperty = DependencyProperty.Register("TaskIcon", typeof(ImageSource), typeof(WellNew));
    public ImageSource TaskIcon
    {
      get
      {
        return (ImageSource)GetValue(TaskIconProperty);
      }
      set
      {
        SetValue(TaskIconProperty, value);
      }
    }
    #endregion

    private ICollectionView view;
    /// <summary>
    /// Holds the shared leaf size and offset and is the DataContext of gridWell. resetDrawLeafs
    /// updates it and copies the same values into every WellDrawInfo.
    /// </summary>
    WellLeafParam wellLeafParam;
    /// <summary>
    /// Keeps wdiLast in step with the well's target collection. Added targets are also wired into
    /// WellDetail_PropertyChanged, so a target raising TaskName refreshes the icon. In analysis
    /// mode, the result model whose target display name matches is wired to
    /// WellInfo_PropertyChanged. Other actions, such as Move or Replace, leave the list as it is
    /// but still trigger the relayout and icon refresh at the end.
    /// </summary>
    private void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Add)
      {
        WellInfoViewModel wellInfoViewModel = null;

        foreach (TargetSelectViewModel item in e.NewItems)
        {
          item.PropertyChanged += WellDetail_PropertyChanged;
          if (this.WellDetail.IsForAnalysis)
          {
            wellInfoViewModel = WellDetail.WellInfoViewModelList?.Where(x => x.Target != null && x.Target.DisplayName == item.DisplayName).FirstOrDefault();
            if (wellInfoViewModel != null)
            {
              wellInfoViewModel.PropertyChanged += WellInfo_PropertyChanged;
            }
          }
          // Owner is set at once because the draw info calls back into it when its target reports
          // a TaskName change.
          WellNew.WellDrawInfo wellDrawInfo = new WellDrawInfo(item, WellDetail, wellInfoViewModel)
          {
            Owner = this
          };
          wdiLast.Add(wellDrawInfo);
        }

      }
      else if (e.Action == NotifyCollectionChangedAction.Remove)
      {
        foreach (TargetSelectViewModel item in e.OldItems)
        {
          // Matches on target name and assay dye rather than on the DyeName property, which
          // returns the Ct text in analysis mode. Remove then uses WellDrawInfo.Equals, so it
          // drops the first entry equal to the match.
          WellDrawInfo wdi = wdiLast.FirstOrDefault(w => w.DetectorName == item.TargetName && w.Assay.DyeName == item.DetectorViewModel.DyeName);
          if (wdi != null)
          {
            wdiLast.Remove(wdi);
          }
        }
      }
      else if (e.Action == NotifyCollectionChangedAction.Reset)
      {
        // A Reset carries no old items, so the result-model handlers are detached through the
        // well's result list before the draw list is emptied.
        if (WellDetail.WellInfoViewModelList != null)
        {
          WellDetail.WellInfoViewModelList.ForEach(x => x.PropertyChanged -= WellInfo_PropertyChanged);
        }

        wdiLast.Clear();
      }
      // Relayout runs after every change so that the leaf sizes, the stack height and the task
      // icon match the new target set.
      resetMargin(wdiLast);
      resetDrawLeafs(wdiLast);
      this.SetTaskTypeIcon();
    }
    /// <summary>
    /// Derives leaf geometry from the control's current height. The leaf height is the control
    /// height divided by 2.5, the width keeps a 28:41 ratio, and the vertical offset moves the leaf
    /// up by half the remaining height less 8. For ActualHeight 100: Lheight 40, Lwidth about 27.3,
    /// and RoteY -(60)/2+8 = -22. Before layout, ActualHeight is 0, which gives 0, 0 and 8.
    /// </summary>
    private void resetDrawLeafs(ObservableCollection<WellNew.WellDrawInfo> wdiLast)
    {
      //设置WellNew的属性值
      double Lh = this.ActualHeight / 2.5;
      double rate = 28.0 / 41;
      wellLeafParam.Lheight = Lh;
      wellLeafParam.Lwidth = rate * wellLeafParam.Lheight;
      wellLeafParam.RoteY = -(this.ActualHeight - Lh) / 2.0 + 8;

      for (int i = 0; i < wdiLast.Count(); i++)
      {
        //设置每一条信息的属性值
        wdiLast[i].AngleX = 360 - 72 * (wdiLast[i].Channel - 1);
        wdiLast[i].Lheight = wellLeafParam.Lheight;
        wdiLast[i].Lwidth = wellLeafParam.Lwidth;
        wdiLast[i].RoteY = wellLeafParam.RoteY;
      }
    }
    private void SetTaskTypeIcon()
    {
      this.TaskIcon = this.GetTaskIcon();
    }
    /// <summary>
    /// Lets the target stack size itself unless its rows would not fit. Each row counts as 15
    /// units. The available space is the larger of the height less 30 and three fifths of the
    /// height; three fifths wins for heights below 75. Example: height 60 gives max(30, 36) = 36.
    /// Three targets need 45, so the panel is fixed at 26, while two targets need 30 and stay
    /// automatic. A space of 10 or less leaves the height automatic.
    /// </summary>
    private void resetMargin(ObservableCollection<WellNew.WellDrawInfo> wdiLast)
    {
      int tmpHeight = 15;  //单条指示信息的高度

      int count = wdiLast.Count();
      // Resetting to automatic first means a height fixed by an earlier call is dropped when the
      // rows fit again.
      this.stackPanel.Height = Double.NaN;

      double allHeight = Math.Max(this.ActualHeight - 30, this.ActualHeight * 3 / 5);   //总高减去边距（没有边距则让长度为总高的3/5）

      if (allHeight < count * tmpHeight && allHeight > 10) //小于下限则不设置
      {
        this.stackPanel.Height = allHeight - 10;
      }
    }
    /// <summary>
    /// Handles changes from both the well view model and every target wired on Add, matching by
    /// property name, and copies the values into the control's dependency properties. IsOmit shows
    /// the omit button and IsInclude hides it. Names not listed are ignored.
    /// </summary>
    private void WellDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Sample" || e.PropertyName == "SampleColor")
      {
        SampleColor = WellDetail.WellViewModel.SampleColor;
      }
      else if (e.PropertyName == "IsOmit")
      {
        btnOmit.Visibility = System.Windows.Visibility.Visible;
      }
      else if (e.PropertyName == "IsInclude")
      {
        btnOmit.Visibility = System.Windows.Visibility.Hidden;
      }
      else if (e.PropertyName == "WellBackgroundColor")
      {
        WellBackgroundColor = WellDetail.WellViewModel.WellBackgroundColor;
      }
      else if (e.PropertyName == "SampleName")
      {
        SampleName = WellDetail.WellViewModel.SampleName;
      }
      else if (e.PropertyName == "TaskName")
      {
        this.SetTaskTypeIcon();
      }
    }
    private string _ToolTipStr = null;
    /// <summary>
    /// Setting this creates the border's ToolTip on first use and replaces its content. The getter
    /// only returns the last value set.
    /// </summary>
    private string ToolTipStr
    {
      get
      {
        return _ToolTipStr;

      }
      set
      {
        _ToolTipStr = value;
        if (this.MainBorder.ToolTip == null)
        {
          this.MainBorder.ToolTip = new ToolTip();
        }
        (this.MainBorder.ToolTip as ToolTip).Content = value;
      }
    }
    #region
    /// <summary>
    /// Runs once, from the first Loaded event with WellDetail set. SetDataContext is queued on the
    /// dispatcher rather than called directly, so it runs after Border_Loaded returns, by which
    /// time drawWhenFirstLoad has filled wdiLast. In a consolidated report, no tooltip or opening
    /// handler is attached.
    /// </summary>
    private void regEvetns()
    {
      #region 呈现数据
      this.Dispatcher.InvokeAsync(() => SetDataContext(), System.Windows.Threading.DispatcherPriority.Normal);
      #endregion
      #region
      this.WellDetail.WellViewModel.PropertyChanged += WellDetail_PropertyChanged;
      this.WellDetail.WellViewModel.Targets.CollectionChanged += Targets_CollectionChanged;
      if (WellDetail.WellInfoViewModelList != null)
      {
        foreach (var item in WellDetail.WellInfoViewModelList)
        {
          item.PropertyChanged += WellInfo_PropertyChanged;
        }
      }

      if (!this.WellDetail.ExperimentViewModel.IsInConsolidatedReport)
      {
        this.MainBorder.ToolTipOpening += MainBorder_ToolTipOpening;
        this.MainBorder.ToolTip = new ToolTip();
      }
      #endregion
    }
    /// <summary>
    /// When a result model's Ct changes in analysis mode, this repeats the AnalysisEnter checks.
    /// The omit button follows the well's Omit flag. imgCtDiff shows when the Ct values of one
    /// target and dye spread by more than 3 across the wells that share a sample id.
    /// </summary>
    private void WellInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "CtValue")
      {
        #region
         
        if (this.WellDetail.IsForAnalysis)
        {
          if (this.WellDetail.WellViewModel.Well.Omit)
            this.btnOmit.Visibility = System.Windows.Visibility.Visible;
          else
            this.btnOmit.Visibility = System.Windows.Visibility.Hidden;

          if (this.WellDetail.WellViewModel.Targets != null && this.WellDetail.WellViewModel.Targets.Count == 0)
            this.imgCtDiff.Visibility = System.Windows.Visibility.Hidden;
          foreach (var target in WellDetail.WellViewModel.Targets)
          {
            if (target!=null&&target.Well.SampleId!=null)
            {
             // Collects all plate wells whose sample id equals that of the target's well. More
             // than one such well is needed for a comparison.
             var  sampleIdWells=  WellDetail.ExperimentViewModel.Experiment.Plate.Wells.Where(x => x.SampleId == target.Well.SampleId).ToList();
              if (sampleIdWells!=null&&sampleIdWells.Count>1)
              {
                List<double>ctValue=new List<double>();
                foreach (var well in sampleIdWells)
                {
                  foreach (var task in well.Tasks)
                  {
                    foreach (var assay in task.Assays)
                    {
                      if (target.TargetName==task.DetectorName&&target.DyeName==assay.DyeName)
                      {
                        // Ct comes from the analysis result for that well index and the assay's
                        // channel. Wells without a result are skipped.
                        var  wcResult= WellDetail.ExperimentViewModel.Experiment.Analysis.Result.WcResults.Where(x => x.WellIndex == well.WellIndex && x.ChannelIndex == assay.ChannelIndex).FirstOrDefault();
                        if (wcResult!=null)
                        {
                          ctValue.Add(wcResult.Ct);
                        }
                      }
                    }
                  }
                }
                ctValue.Sort();
                // A spread above 3 shows the marker and ends the loop at this target; otherwise
                // the marker is hidden and the next target may decide. Example: Ct values 24.1,
                // 25.0 and 27.5 span 3.4, so the marker shows. If no target passes, the last
                // target checked sets the final state.
                if (ctValue.Count>0&& ctValue.Last() - ctValue.First() >3)
                {
                  this.imgCtDiff.Visibility = System.Windows.Visibility.Visible;
                  break;
                }
                else
                {
                  this.imgCtDiff.Visibility = System.Windows.Visibility.Hidden;
                }
                
              }
              else
              {
                this.imgCtDiff.Visibility = System.Windows.Visibility.Hidden;
              }
            }
            else
            {
              this.imgCtDiff.Visibility = System.Windows.Visibility.Hidden;
            }
          }
        }
        #endregion
      }
    }
    /// <summary>
    /// Cancels the tooltip for a well with neither targets nor a sample by marking the event
    /// handled. In every other case it rebuilds the text just before the tooltip opens, so it shows
    /// current values. The second condition is the exact complement of the first.
    /// </summary>
    private void MainBorder_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
      var count = this.WellDetail.WellViewModel.Targets.Count();
      if (count == 0 && this.WellDetail.WellViewModel.Sample == null)
      {
        e.Handled = true;
      }
      else if (count > 0 || this.WellDetail.WellViewModel.Sample != null)
      {
        ToolTipStr = this.GetToolTipStr();
      }
    }
    #endregion
    #region
    /// <summary>
    /// The leaf parameters are bound to gridWell here, before any WellDetail exists, so the grid
    /// reads zero sizes until resetDrawLeafs runs.
    /// </summary>
    public WellNew()
    {
      InitializeComponent();
      wellLeafParam = new WellLeafParam();
      gridWell.DataContext = wellLeafParam;
    }
    /// <summary>
    /// A change-notifying holder for the leaf size and offset shared by the grid. Each setter
    /// raises PropertyChanged only when the value differs.
    /// </summary>
    private class WellLeafParam : ViewModelBase
    {
      private double _Lheight;
      private double _Wheight;

      public double Lheight
      {
        get { return _Lheight; }
        set
        {
          if (_Lheight != value)
          {
            _Lheight = value;
            OnPropertyChanged("Lheight");
          }
        }
      }
      public double Lwidth
      {
        get { return _Wheight; }
        set
        {
          if (_Wheight != value)
          {
            _Wheight = value;
            OnPropertyChanged("Lwidth");
          }
        }
      }
      /// <summary>
      /// A private auto-property used as the backing store of RoteY.
      /// </summary>
      private double _RoteY
      {
        get;
        set;
      }
      public double RoteY
      {
        get { return _RoteY; }
        set
        {
          if (_RoteY != value)
          {
            _RoteY = value;
            OnPropertyChanged("RoteY");
          }
        }
      }
    }

    #region 内部类
    /// <summary>
    /// 蜂窝状的控件的信息源
    /// </summary>
    private class WellDrawInfo : ViewModelBase
    {
      /// <summary>
      /// The control to call back when the target's task name changes. It must be set before any
      /// TaskName notification arrives, which the object initializer does at each creation.
      /// </summary>
      public WellNew Owner
      {
        get;
        set;
      }
      /// <summary>
      /// resetDrawLeafs sets this rotation from the channel. Unlike the size properties, it raises
      /// no change notification.
      /// </summary>
      public double AngleX
      {
        get;
        set;
      }

      /// <summary>
      /// Leaf geometry copied from WellLeafParam by resetDrawLeafs. The setters notify only on a
      /// real change.
      /// </summary>
      private double _Lheight;
      private double _Wheight;
      private double _RoteY
      {
        get;
        set;
      }
      public double RoteY
      {
        get { return _RoteY; }
        set
        {
          if (_RoteY != value)
          {
            _RoteY = value;
            OnPropertyChanged("RoteY");
          }
        }
      }
      public double Lheight
      {
        get { return _Lheight; }
        set
        {
          if (_Lheight != value)
          {
            _Lheight = value;
            OnPropertyChanged("Lheight");
          }
        }
      }
      public double Lwidth
      {
        get { return _Wheight; }
        set
        {
          if (_Wheight != value)
          {
            _Wheight = value;
            OnPropertyChanged("Lwidth");
          }
        }
      }
      private TargetSelectViewModel target = null;
      private WellInfoViewModel wellInfoViewModel = null;
      private AnalysisResultWellViewModel wellDetail = null;
      /// <summary>
      /// In analysis mode, returns the result model's Ct text, or an empty string when the target
      /// has no result model; otherwise returns the target's dye name. Because of this switch, code
      /// that needs the dye itself reads Assay.DyeName.
      /// </summary>
      public string DyeName
      {
        get
        {
          if (wellDetail.IsForAnalysis)
          {
            if (wellInfoViewModel != null)
              return wellInfoViewModel.CtValue;
            else
              return "";
          }
          else
            return target.DyeName;
        }
      }
      /// <summary>
      /// Wraps one target and, optionally, its analysis result model. It re-raises their changes
      /// under this object's property names so bindings on the draw info refresh.
      /// </summary>
      public WellDrawInfo(TargetSelectViewModel t, AnalysisResultWellViewModel wd, WellInfoViewModel w = null)
      {
        this.target = t;
        this.wellInfoViewModel = w;
        this.wellDetail = wd;
        target.PropertyChanged += target_PropertyChanged;
        if (wellInfoViewModel != null)
          wellInfoViewModel.PropertyChanged += wellInfo_PropertyChanged;
      }

      /// <summary>
      /// A Ct change also raises DyeName, since DyeName returns the Ct in analysis mode.
      /// </summary>
      private void wellInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        if (e.PropertyName == "CtValue")
        {
          OnPropertyChanged("CtValue");
          OnPropertyChanged("DyeName");
        }
        else if (e.PropertyName == "QuantityAnalysis")
        {
          OnPropertyChanged("QuantityAnalysis");
        }
      }

      private void target_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        if (e.PropertyName == "TargetColor")
        {
          OnPropertyChanged("TargetColor");
        }
        else if (e.PropertyName == "DisplayName")
        {
          OnPropertyChanged("DisplayName");
        }
        else if (e.PropertyName == "TaskType")
        {
          // A TaskType change is raised as Image, because Image is derived from the task type.
          OnPropertyChanged("Image");
        }
        else if (e.PropertyName == "Quantity")
        {
          OnPropertyChanged("Quantity");
        }
        else if(e.PropertyName == "TaskName")
        {
          this.Owner.SetTaskTypeIcon();
        }
      }
      /// <summary>
      /// Doubles every underscore so WPF text controls, which treat a single underscore as an
      /// access-key marker, show it literally; "A_B" becomes "A__B".
      /// </summary>
      private string replaceUnderLine(string path)
      {
        return path.Replace("_", "__");
      }
      public Assay Assay
      {
        get
        {
          return this.target.DetectorViewModel.Assay;
        }
      }
      public System.Windows.Media.Color TargetColor
      {
        get
        {
          return this.target.TargetColor;
        }
      }
      public string DisplayName
      {
        get
        {
          return replaceUnderLine(this.target.DisplayName);
        }
      }
      public string Quantity
      {
        // Reading this also sets QuantityVisibility: false for a quantity of exactly 0, true
        // otherwise. It raises that flag's notification on every read.
        get { double quantity = this.target.Quantity; 
          if (quantity==0)
            QuantityVisibility = false;
          else
            QuantityVisibility = true;

          return replaceUnderLine(ConcentrationHelper.Format(quantity).ToString()); }
      }
      private bool _quantityVisibility;
      public bool QuantityVisibility
      {
        get
        {
          return _quantityVisibility;
        }
        set
        {
          _quantityVisibility = value;
          this.OnPropertyChanged("QuantityVisibility");
        }
      }
      public string CtValue
      {
        // Reading this sets CtVisibility from whether a Ct exists. With a result model but no Ct,
        // the text is just "CT:" and the flag is false. With no result model, it returns null and
        // leaves the flag unchanged.
        get { if (wellInfoViewModel != null)
          {
            if (wellInfoViewModel.CtValue == null)
              CtVisibility = false;
            else
              CtVisibility = true;
                return "CT:" + wellInfoViewModel.CtValue;
          }
          else
            return null;
          
        }
      }
      private bool _ctVisibility;
      public bool CtVisibility
      {
        get
        {
          return _ctVisibility;
        }
        set
        {
          _ctVisibility = value;
          this.OnPropertyChanged("CtVisibility");
        }
      }
      public int Channel
      {
        get
        {
          return this.target.Channel;
        }
      }
      public string DetectorName
      {
        get
        {
          return this.target.TargetName;
        }
      }
      public AssayTaskType TaskType
      {
        get
        {
          return this.target.TaskType;
        }
      }
      public System.Windows.Media.ImageSource Image
      {
        get
        {
          return TaskHelper.GetImage(this.target.TaskType);
        }
      }
      /// <summary>
      /// Two draw infos are equal when their colour, task type, assay dye and detector name all
      /// match. ObservableCollection.Remove relies on this comparison.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null || !(obj is WellNew.WellDrawInfo))
        {
          return false;
        }

        var p = obj as WellNew.WellDrawInfo;
        return p.TargetColor == TargetColor && p.TaskType == TaskType && p.Assay.DyeName == Assay.DyeName && DetectorName == p.DetectorName;
      }
      /// <summary>
      /// Sums the hash codes of the same four values that Equals compares, so equal objects get
      /// equal hashes.
      /// </summary>
      public override int GetHashCode()
      {
        return TargetColor.GetHashCode() + TaskType.GetHashCode() + DetectorName.GetHashCode() + Assay.DyeName.GetHashCode();
      }
    }
    #endregion
    /// <summary>
    /// Copies the well's read-only flag, colours, name and task icon into the control, then binds
    /// the items control to wdiLast. Because wdiLast is an ObservableCollection, later additions
    /// and removals show up without rebinding.
    /// </summary>
    private void SetDataContext()
    {
      IsReadOnly = WellDetail.WellViewModel.IsReadonly;
      SampleColor = WellDetail.WellViewModel.SampleColor;
      WellBackgroundColor = WellDetail.WellViewModel.WellBackgroundColor;
      SampleName = WellDetail.WellViewModel.SampleName;
      this.SetTaskTypeIcon();
      // The items control has no item template: each target shows as its display name.
      this.ic.DisplayMemberPath = "DisplayName";
      this.ic.ItemsSource = this.wdiLast;
      view = CollectionViewSource.GetDefaultView(this.wdiLast);
    }

    /// <summary>
    /// Picks the task image of the lowest-channel target whose task type is not Unknown. Example: a
    /// channel 1 target with Unknown and a channel 2 target with Standard yield the Standard image.
    /// When all targets are Unknown, the Unknown image is returned; with no targets, the result is
    /// null.
    /// </summary>
    private ImageSource GetTaskIcon()
    {
      AssayTaskType tasktyte = AssayTaskType.Unknown;
      if (this.WellDetail.WellViewModel.Targets.Count > 0)
      {
        ObservableCollection<TargetSelectViewModel> items = new ObservableCollection<TargetSelectViewModel>(this.WellDetail.WellViewModel.Targets.OrderBy(x => x.Channel));
        foreach (var t in items)
        {
          if (t.TaskType != tasktyte)
          {
            tasktyte = t.TaskType;
            break;
          }
        }
        return TaskHelper.GetImage(tasktyte);
      }
      return null;
    }

    private string GetToolTipStr()
    {
      if (IsSNP)
      {
        return getSnpTooltipString();
      }
      else
      {
        return getCommonToolTipStr();
      }
    }

    /// <summary>
    /// Builds the general tooltip: an optional sample line, then one block per target in channel
    /// order, with an empty line between blocks. Each block gives target and task, and Standard
    /// targets add the quantity in scientific form, so 1500 shows as "1.50e+03". When a result
    /// model matches the target's assay, melt mode lists one temperature per valid peak. Analysis
    /// mode adds the Ct and calculated concentration when present. Otherwise, Standard targets add
    /// the formatted standard concentration. Melt mode is checked before analysis mode.
    /// </summary>
    private string getCommonToolTipStr()
    {
      string s = "";
      bool first = true;
      if (!string.IsNullOrEmpty(WellDetail.WellViewModel.SampleId))
      {
        s += I18nHelper.GetMessage("SetupView.SetupPlate.Sample") + ": " + WellDetail.WellViewModel.SampleId + Environment.NewLine + Environment.NewLine;
      }
      List<TargetSelectViewModel> list = this.WellDetail.WellViewModel.Targets.OrderBy(t => t.Channel).ToList();
      foreach (TargetSelectViewModel item in list)
      {
        if (first)
          first = false;
        else
          s += Environment.NewLine;//加上换行用以分隔
        s += I18nHelper.GetMessage("SetupView.SetupPlate.Target") + ": " + item.DisplayName + Environment.NewLine;
        s += I18nHelper.GetMessage("SetupView.SetupPlate.Task") + ": " + EnumHelper.GetLocalizationString(item.TaskType) + Environment.NewLine;
        if (item.TaskType == AssayTaskType.Standard)
        {
          s += I18nHelper.GetMessage("SetupView.SetupPlate.Quantity") + ": " + item.Quantity.ToString("0.00e+00") + Environment.NewLine;
        }
        if (this.WellDetail.WellInfoViewModelList == null)
        {
        }
        else
        {
          // Here the result model is matched by assay equality, not by display name as on Add.
          WellInfoViewModel wellInfoViewModel = this.WellDetail.WellInfoViewModelList.FirstOrDefault(w => w.Target != null && w.Target.DetectorViewModel.Assay.AreEqual(item.DetectorViewModel.Assay));
          if (wellInfoViewModel != null)
          {
            if (this.WellDetail.IsForMelt)
            {
              // TemperatureList must hold at least ValidPeakCount entries, or the indexing throws.
              for (int i = 0; i < wellInfoViewModel.ValidPeakCount; i++)
              {
                s = s + I18nHelper.GetMessage("SetupView.SetupPlate.TmA", new object[] { i + 1 }) + ": " + wellInfoViewModel.TemperatureList[i] + Environment.NewLine;
              }
            }
            else if (this.WellDetail.IsForAnalysis)
            {
              if (!string.IsNullOrEmpty(wellInfoViewModel.CtValue))
              {
                s = s + I18nHelper.GetMessage("SetupView.SetupPlate.Ct") + ": " + wellInfoViewModel.CtValue + Environment.NewLine;
              }
              if (!string.IsNullOrEmpty(wellInfoViewModel.QuantityAnalysis))
              {
                s = s + "   " + I18nHelper.GetMessage("SetupView.SetupPlate.CalculatedConcentration") + ": " + wellInfoViewModel.QuantityAnalysis + Environment.NewLine;
              }
            }
            else
            {
              if (item.TaskType == AssayTaskType.Standard)
              {
                s = s + I18nHelper.GetMessage("SetupView.SetupPlate.StandardConcentration") + ": " + (ConcentrationHelper.Format(item.Quantity)) + Environment.NewLine;
              }
            }
          }

        }
      }
      return s;
    }
    /// <summary>
    /// Ignores resizes before a well is bound; otherwise it relays out the targets. RenderSize
    /// takes the new size only when the well has targets.
    /// </summary>
    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (WellDetail == null)
      {
        return;
      }
      if (WellDetail.WellViewModel.Targets.Count() != 0)
        this.RenderSize = e.NewSize;
      DrawTargets();
    }

    private void DrawTargets()
    {
      resetMargin(wdiLast);
      resetDrawLeafs(wdiLast);
    }
    /// <summary>
    /// Stays true until the first registration succeeds. A Loaded event with WellDetail null leaves
    /// it true, so a later Loaded event can still register.
    /// </summary>
    bool _isFristLoad = true;
    /// <summary>
    /// Builds the initial draw list from the targets present at first load, pairing each with the
    /// result model whose target display name matches, then sizes the layout. Later changes arrive
    /// through Targets_CollectionChanged.
    /// </summary>
    private void drawWhenFirstLoad()
    {
      WellInfoViewModel wellInfoViewModel = null;
      foreach (TargetSelectViewModel item in this.WellDetail.WellViewModel.Targets)
      {
        if (this.WellDetail.WellInfoViewModelList != null)
        {
          wellInfoViewModel = this.WellDetail.WellInfoViewModelList.Where(x => x.Target != null && x.Target.DisplayName == item.DisplayName).FirstOrDefault();
        }
        WellNew.WellDrawInfo wellDrawInfo = new WellDrawInfo(item, WellDetail, wellInfoViewModel)
        {
          Owner = this
        };
        wdiLast.Add(wellDrawInfo);
      }
      resetMargin(wdiLast);
      resetDrawLeafs(wdiLast);
    }

    /// <summary>
    /// Sets the omit and Ct-spread markers from the current data, using the same rules as
    /// WellInfo_PropertyChanged. Outside analysis mode, only the omit button is hidden and
    /// imgCtDiff is not touched.
    /// </summary>
    private void AnalysisEnter()
    {
      if (this.WellDetail.IsForAnalysis)
      {
        if (this.WellDetail.WellViewModel.Well.Omit)
          this.btnOmit.Visibility = System.Windows.Visibility.Visible;
        else
          this.btnOmit.Visibility = System.Windows.Visibility.Hidden;

        if (this.WellDetail.WellViewModel.Targets != null && this.WellDetail.WellViewModel.Targets.Count == 0)
          this.imgCtDiff.Visibility = System.Windows.Visibility.Hidden;
        foreach (var target in WellDetail.WellViewModel.Targets)
        {
          if (target != null && target.Well.SampleId != null)
          {
            var sampleIdWells = WellDetail.ExperimentViewModel.Experiment.Plate.Wells.Where(x => x.SampleId == target.Well.SampleId).ToList();
            if (sampleIdWells != null && sampleIdWells.Count > 1)
            {
              List<double> ctValue = new List<double>();
              foreach (var well in sampleIdWells)
              {
                foreach (var task in well.Tasks)
                {
                  foreach (var assay in task.Assays)
                  {
                    if (target.TargetName == task.DetectorName && target.DyeName == assay.DyeName)
                    {
                      var wcResult = WellDetail.ExperimentViewModel.Experiment.Analysis.Result.WcResults.Where(x => x.WellIndex == well.WellIndex && x.ChannelIndex == assay.ChannelIndex).FirstOrDefault();
                      if (wcResult != null)
                      {
                        ctValue.Add(wcResult.Ct);
                      }
                    }
                  }
                }
              }
              ctValue.Sort();
              if (ctValue.Count>0&&ctValue.Last() - ctValue.First() > 3)
              {
                this.imgCtDiff.Visibility = System.Windows.Visibility.Visible;
                break;
              }
              else
              {
                this.imgCtDiff.Visibility = System.Windows.Visibility.Hidden;
              }

            }
            else
            {
              this.imgCtDiff.Visibility = System.Windows.Visibility.Hidden;
            }
          }
          else
          {
            this.imgCtDiff.Visibility = System.Windows.Visibility.Hidden;
          }
        }
      }
      else
      {
        this.btnOmit.Visibility = System.Windows.Visibility.Hidden;
      }
    }
    /// <summary>
    /// Loaded can fire each time the control re-enters the visual tree. The markers are refreshed
    /// every time, but registration and the first draw happen once. regEvetns queues
    /// SetDataContext, which therefore runs after drawWhenFirstLoad has filled the list.
    /// </summary>
    private void Border_Loaded(object sender, RoutedEventArgs e)
    {
      if (WellDetail != null)
        AnalysisEnter();
      if (_isFristLoad)
      {
      }
      else
      {
        return;
      }
      if (WellDetail == null)
      {
        return;
      }
      regEvetns();
      drawWhenFirstLoad();
      _isFristLoad = !_isFristLoad;
    }
    #endregion
  }
}
