/*
 * Extends a chart plotter with a custom context menu, switchable mouse navigation, axis labels
 * that can hide negative ticks, and viewport restrictions tied to a fitted rectangle. Zoom and
 * raw-data requests from the context menu are re-raised as this control's events. Its fit request
 * runs a manual fit bracketed by optional before and after callbacks. Fitting first removes the
 * border and proportion restrictions and lets the base class fit. It then stores the visible
 * rectangle as FittedRect, which reinstalls both restrictions bound to that rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Navigation;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;
using System.Windows.Shapes;
using System.Windows.Input;

using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class PcrGraphBase : ChartPlotter
    {
        #region Commands

        #endregion

        /// <summary>
        /// The MouseNavigation child found at construction; it is swapped out while selection
        /// navigation is active.
        /// </summary>
        NavigationBase DefaultNavigation;
        
        SelectionMouseNavigation _selectionMouseNavigation = new SelectionMouseNavigation();
        public SelectionMouseNavigation SelectionMouseNavigation
        {
            get
            {
                return _selectionMouseNavigation;
            }
        }

        /// <summary>
        /// Only the property setter swaps navigation children; the initial field value does not
        /// touch Children.
        /// </summary>
        NavigationBehavior _navigationBehavior =  Controls.NavigationBehavior.Default;
        public NavigationBehavior NavigationBehavior
        {
            get
            {
                return _navigationBehavior;
            }
            set
            {
                _navigationBehavior = value;
                setNavigationBehavior(value);
            }
        }

        public CursorCoordinateGraph CursorCoordinateGraph
        {
            get
            {
                return CoustomContextMenu.CursorCoordinateGraph;
            }
        }

        bool showNegative;
        public bool ShowNegative
        {
            get { return showNegative; }
            set 
            { 
                showNegative = value;
                showNegativeChanged();
            }
        }

        /// <summary>
        /// True only while the context menu's fit request runs, including while the before and
        /// after callbacks execute.
        /// </summary>
        public bool IsManualFitting
        {
            get;
            private set;
        }

        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;
        public event EventHandler<EventArgs> ShowRawData;


        public CustomContextMenu CoustomContextMenu { get; protected set; }

        /// <summary>
        /// Default 8; passed to the proportion restriction when it is first created, and pushed to
        /// it on every later set.
        /// </summary>
        double zoomInRatio = 8;
        public double ZoomInRatio
        {
            get
            {
                return zoomInRatio;
            }
            set
            {
                zoomInRatio = value;
                this.MyProportionsRestriction.Ratio = value;
            }
        }

        /// <summary>
        /// Created lazily on first access, taking the current ZoomInRatio as its ratio.
        /// </summary>
        MyProportionsRestriction myProportionsRestriction;
        public MyProportionsRestriction MyProportionsRestriction
        {
            get 
            {
                if (myProportionsRestriction == null)
                {
                    myProportionsRestriction = new MyProportionsRestriction(ZoomInRatio);
                }
                return myProportionsRestriction; 
            }
        }
        MyBorderRestriction myBorderRestriction;
        public MyBorderRestriction MyBorderRestriction
        {
            get
            {
                if (myBorderRestriction == null)
                {
                    myBorderRestriction = new MyBorderRestriction();
                }
                return myBorderRestriction;
            }
        }

        public PcrGraphBase()
        {
            CoustomContextMenu = new CustomContextMenu();
            CoustomContextMenu.OnZoomIn += new EventHandler<EventArgs>(CoustomContextMenu_OnZoomIn);
            CoustomContextMenu.OnZoomOut += new EventHandler<EventArgs>(CoustomContextMenu_OnZoomOut);
            CoustomContextMenu.ShowRawData += new EventHandler<EventArgs>(CoustomContextMenu_ShowRawData);
            CoustomContextMenu.FitToViewReqiured += new EventHandler<EventArgs>(CoustomContextMenu_FitToViewReqiured);
            Children.Add(CoustomContextMenu);
            // Looks for the default mouse navigation among the children the base class already
            // holds; a missing one makes the cast yield null.
            DefaultNavigation = (MouseNavigation)Children.FirstOrDefault(c => c is MouseNavigation);

            // Runs showNegativeChanged so that axes present at construction start with negative
            // ticks hidden.
            ShowNegative = false;
        }

        protected override void OnHorizontalAxisChanged()
        {
            base.OnHorizontalAxisChanged();
            // A replaced axis arrives without the formatter, so the setting is reapplied.
            showNegativeChanged();
        }

        protected override void OnVerticalAxisChanged()
        {
            base.OnVerticalAxisChanged();
            showNegativeChanged();
        }

        /// <summary>
        /// With showNegative false, each double or int axis lacking a formatter gets the default
        /// one that blanks negative ticks. With it true, only that default formatter is removed, so
        /// a formatter assigned elsewhere is left untouched in both cases.
        /// </summary>
        void showNegativeChanged()
        {
            var hAxis = this.HorizontalAxis;
            foreach (var child in Children)
            {
                if (child is AxisBase<double>)
                {
                    var axis = child as AxisBase<double>;
                    if (!showNegative)
                    {
                        if (axis.AxisControl.LabelProvider.CustomFormatter == null)
                        {
                            axis.AxisControl.LabelProvider.CustomFormatter = DefaultDoubleCustomFormatter;
                        }
                    }
                    else
                    {
                        if (axis.AxisControl.LabelProvider.CustomFormatter == DefaultDoubleCustomFormatter)
                        {
                            axis.AxisControl.LabelProvider.CustomFormatter = null;
                        }
                    }
                }
                if (child is AxisBase<int>)
                {
                    var axis = child as AxisBase<int>;
                    if (!showNegative)
                    {
                        if (axis.AxisControl.LabelProvider.CustomFormatter == null)
                        {
                            axis.AxisControl.LabelProvider.CustomFormatter = DefaultIntCustomFormatter;
                        }
                    }
                    else
                    {
                        if (axis.AxisControl.LabelProvider.CustomFormatter == DefaultIntCustomFormatter)
                        {
                            axis.AxisControl.LabelProvider.CustomFormatter = null;
                        }
                    }
                }
            }
        }

        Rect fittedRect;

        public Rect FittedRect
        {
            get
            {
                return fittedRect;
            }
            set
            {
                fittedRect = value;
                setRect(fittedRect);
            }
        }

        private void setRect(Rect fittedRect)
        {
            // Each restriction is added only once; repeated FittedRect sets just update their
            // rectangles.
            if (!Viewport.Restrictions.Contains((IViewportRestriction)this.MyBorderRestriction))
            {
                Viewport.Restrictions.Add(this.MyBorderRestriction);
            }

            if (!Viewport.Restrictions.Contains(this.MyProportionsRestriction))
            {
                Viewport.Restrictions.Add(this.MyProportionsRestriction);
            }
            this.MyBorderRestriction.Rect = fittedRect;
            this.MyProportionsRestriction.Rect = fittedRect;
        }

        void setNavigationBehavior(NavigationBehavior behavior)
        {
            // Select swaps the default mouse navigation out for selection navigation, and any
            // other value swaps back; the Count checks keep either from being added twice.
            if (behavior == Controls.NavigationBehavior.Select)
            {
                Children.Remove(DefaultNavigation);
                if (Children.Count(c => c == this.SelectionMouseNavigation) == 0)
                {
                    Children.Add(this.SelectionMouseNavigation);
                }
            }
            else
            {
                Children.Remove(this.SelectionMouseNavigation);
                if (Children.Count(c => c == DefaultNavigation) == 0)
                {
                    Children.Add(DefaultNavigation);
                }
            }
        }

        private void clearRestrictions()
        {
            // Removed so that base FitToView can compute bounds without being clamped to the
            // previous fitted rectangle.
            if (Viewport.Restrictions.Contains(this.MyBorderRestriction))
            {
                Viewport.Restrictions.Remove(this.MyBorderRestriction);
            }
            if (Viewport.Restrictions.Contains(this.MyProportionsRestriction))
            {
                Viewport.Restrictions.Remove(this.MyProportionsRestriction);
            }
        }

        //当只have one row case,调用fittoview,viewport=<0,0,1,1>.
        public void FitToView()
        {
            clearRestrictions();
            base.FitToView();
            // Skips recording when the fit produced the unit rectangle (0,0,1,1), which leaves the
            // restrictions cleared.
            if (isValidRect(Viewport.Visible))
            {
                FittedRect = Visible;
                // Fits again with the restrictions just installed, so the viewport obeys the
                // border and proportion limits of the recorded rectangle.
                base.FitToView();
            }
        }

        private bool isValidRect(Rect r)
        {
            // Example: X=0, Y=0, Width=1, Height=1 is rejected; any other rectangle, such as width
            // 1 at X=2, is accepted.
            if (r.Height == 1 && r.Width == 1 && r.X == 0 && r.Y == 0)
            {
                return false;
            }
            return true;
        }

        private void CoustomContextMenu_FitToViewReqiured(object sender, EventArgs e)
        {
            try
            {
                // Set before the before-callback so that the callback already reads it as true.
                this.IsManualFitting = true;
                this.Cursor = Cursors.Wait;
                // Lets the dispatcher process pending work so the wait cursor shows before the fit
                // occupies the UI thread.
                DispatcherHelper.DoEvents();
                if (OnBeforeManualFitToView != null)
                    OnBeforeManualFitToView(this);
                try
                {
                    // Unlike FitToView, this records Visible without the unit-rectangle check and
                    // fits only once.
                    clearRestrictions();
                    base.FitToView();
                    FittedRect = Visible;
                }
                finally
                {
                    // Runs even when fitting throws, so it follows any before-callback that
                    // completed.
                    if (OnAfterManualFitToView != null)
                        OnAfterManualFitToView(this);
                }
            }
            finally
            {
                // The outer finally restores the flag and cursor even if a callback throws.
                this.IsManualFitting = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Plain delegate fields, not events: assigning one replaces any earlier handler.
        /// </summary>
        public Action<PcrGraphBase> OnBeforeManualFitToView;
        public Action<PcrGraphBase> OnAfterManualFitToView;

        void CoustomContextMenu_OnZoomOut(object sender, EventArgs e)
        {
            if (OnZoomOut != null)
            {
                // Re-raised with this control as sender instead of the menu.
                OnZoomOut(this, e);
            }
        }

        void CoustomContextMenu_OnZoomIn(object sender, EventArgs e)
        {
            if (OnZoomIn != null)
            {
                OnZoomIn(this, e);
            }
        }

        void CoustomContextMenu_ShowRawData(object sender, EventArgs e)
        {
            if (ShowRawData != null)
            {
                ShowRawData(this, e);
            }
        }

        public static System.Func<LabelTickInfo<double>, string> DefaultDoubleCustomFormatter =
            (LabelTickInfo<double> d) =>
            {
                // Example: a tick of -0.5 gives an empty label, 1.23456 rounds to 1.235, and 2.0
                // prints as 2.
                if (d.Tick < 0)
                {
                    return string.Empty;
                }
                return Math.Round(d.Tick, 3).ToString();
            };

        public static System.Func<LabelTickInfo<int>, string> DefaultIntCustomFormatter =
    (LabelTickInfo<int> d) =>
    {
        try
        {


            // A null tick info or a negative tick gives an empty label, as does any exception
            // thrown while formatting.
            if (d == null)
            {
                return "";
            }
            if (d.Tick < 0)
            {
                return "";
            }
            return d.Tick.ToString();
        }
        catch (Exception ex)
        {
            return "";
        }
    };
    }


}
