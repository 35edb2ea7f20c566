/*
 * A single shared instance that tracks the current experiment run. NewController swaps in the
 * controller, the run service and the run context, records the owner document, and restarts a
 * one-second DispatcherTimer. On each tick the timer compares the context's IsRunning with its
 * last value. On a start it clears IsRunRequired and raises OnRunStarted, and on any change it
 * notifies IsRunning. The Fire methods raise their event with the owner document only when someone
 * is subscribed and an owner is set.
 */
using System;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.Plugin;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Controllers;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// 实验运行管理类
    /// </summary>
    public class RunExperimentManager : ViewModelBase
    {
        /// <summary>
        /// Created once when the type is initialized. The constructor is private, so Instance is
        /// the only way to get it.
        /// </summary>
        private static RunExperimentManager _RunExperimentManager = new RunExperimentManager();

        /// <summary>
        /// 记录一份OwnerDocument以防在文档没关闭时生成多个运行实验数据
        /// </summary>
        private PcrDocument _OwnerDocument = null;

        private bool _IsRunRequired = false;

        /// <summary>
        /// 监控Is Running状态
        /// </summary>
        private DispatcherTimer dt = new DispatcherTimer();

        /// <summary>
        /// 运行实验状态
        /// </summary>
        private bool lastRunning = false;
        /// <summary>
        /// 实验运行上下文
        /// </summary>
        private IExperimentRunContext runExperimentContext = null;
        /// <summary>
        /// 试验运行控制服务
        /// </summary>
        private IExperimentRunController _expService;
        /// <summary>
        /// 运行实验控制
        /// </summary>
        private RunExperimentController _RunExperimentController;
        /// <summary>
        /// 构造函数私有
        /// </summary>
        private RunExperimentManager()
        {

            // The timer is set up here but not started. NewController enables it after a context
            // is assigned.
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += new EventHandler(IsRunningMonitor);
        }

        /// <summary>
        /// 运行状态监控
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IsRunningMonitor(object sender, EventArgs e)
        {
            if (RunExperimentContext != null)
            {
                // Comparing with lastRunning makes events fire only on transitions. A stop
                // transition raises only the IsRunning change, not OnRunCompleted.
                if (RunExperimentContext.IsRunning != lastRunning)
                {
                    if (RunExperimentContext.IsRunning)
                    {
                        IsRunRequired = false;
                        this.FireOnRunStarted();
                    }
                    OnPropertyChanged("IsRunning");
                    // The new state is recorded after the notifications, so the next tick compares
                    // against it.
                    lastRunning = RunExperimentContext.IsRunning;
                }
            }
        }

        /// <summary>
        /// 获取实验运行管理类单例
        /// </summary>
        public static RunExperimentManager Instance
        {
            get { return _RunExperimentManager; }
        }

        /// <summary>
        /// 实验是否正在运行
        /// </summary>
        public bool IsRunning
        {
            get
            {
                // Reports not running when no context has been assigned.
                if (runExperimentContext == null)
                    return false;
                return runExperimentContext.IsRunning;
            }
        }

        public bool IsRunRequired
        {
            get { return _IsRunRequired; }
            set
            {
                // A change notification is raised only when the value actually changes.
                if (_IsRunRequired == value)
                    return;

                _IsRunRequired = value;

                OnPropertyChanged("IsRunRequired");
            }
        }
        /// <summary>
        /// 初始化运行实验数据
        /// </summary>
        /// <param name="rec">The rec.</param>
        /// <param name="owner">The owner.</param>
        /// <returns>RunExperimentManager.</returns>
        public RunExperimentManager NewController( RunExperimentController rec, PcrDocument owner)
        {
            // The timer is stopped while the fields are swapped, so a tick cannot read a partly
            // updated state.
            dt.IsEnabled = false;
            RunExperimentController = rec;
            ExpService = rec.ExpService;

            RunExperimentContext = rec.RunExperimentContext;

            // The property setters raise no notifications, so they are raised here once all three
            // values are set.
            OnPropertyChanged("RunExperimentController");
            OnPropertyChanged("ExpService");
            OnPropertyChanged("RunExperimentContext");

            OwnerDocument = owner;

            // Resetting to false means that if the new context is already running, the first tick
            // reports a start.
            lastRunning = false;
            dt.IsEnabled = true;
            // Returns the shared instance, so calls can be chained.
            return this;
        }

        /// <summary>
        /// 记录一份OwnerDocument以防在文档没关闭时生成多个运行实验数据
        /// </summary>
        /// <value>The owner document.</value>
        public PcrDocument OwnerDocument
        {
            get { return _OwnerDocument; }
            private set { _OwnerDocument = value; }
        }

        public event Delegates.OneArgDelegate<PcrDocument> OnRunCompleted;

        public void FireOnRunCompleted() {
            // Nothing is raised without an owner document, even when there are subscribers.
            if (this.OnRunCompleted != null && this.OwnerDocument != null) {
                this.OnRunCompleted(this.OwnerDocument);
            }
        }
        public event Delegates.OneArgDelegate<PcrDocument> OnRunStarted;

        public void FireOnRunStarted() {
            if (this.OnRunStarted != null && this.OwnerDocument != null) {
                this.OnRunStarted(this.OwnerDocument);
            }
        }

        public event Delegates.OneArgDelegate<PcrDocument> OnRunRequired;

        public void FireOnRunRequired()
        {
            if (this.OnRunRequired != null && this.OwnerDocument != null)
            {
                this.OnRunRequired(this.OwnerDocument);
            }
        }

        /// <summary>
        /// 设置或获取实验运行上下文
        /// </summary>
        /// <value>The run experiment context.</value>
        public IExperimentRunContext RunExperimentContext
        {
            // The setter raises no change notification; NewController raises it.
            get { return this.runExperimentContext; }
            set { this.runExperimentContext = value; }
        }

        /// <summary>
        /// 设置或获取实验运行控制服务
        /// </summary>
        public IExperimentRunController ExpService
        {
            get { return _expService; }
            set { _expService = value; }
        }/// <summary>
        /// 设置或获取运行实验控制服务
        /// </summary>
        /// <value>The run experiment controller.</value>
        public RunExperimentController RunExperimentController
        {
            get { return _RunExperimentController; }
            set { _RunExperimentController = value; }
        }
    }
}
