/*
 * Shows relative analysis results in a chart and delegates all drawing to a RelativeGraphHelper
 * built on the plotter, with two combo boxes choosing plot type and graph type. Assigning RqResult
 * resets the helper and both selectors, reinitializes the helper and redraws the legend. Once the
 * control is loaded, combo changes push only the setting that changed to the helper. Plotter zoom
 * events are re-raised to hosts, and Dispose clears and drops the helper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Controls {
	/// <summary>
	/// Interaction logic for AnalysisRelativeControl.xaml
	/// </summary>
	public partial class AnalysisRelativeControl : System.Windows.Controls.UserControl, IDisposable {
		private RqResultViewModel _rqResult;

		public event EventHandler<EventArgs> OnZoomIn;
		public event EventHandler<EventArgs> OnZoomOut;

		public RqPlotType PlotType {
			// Index 1 maps to GeneralCurve; any other index, including -1 when nothing is
			// selected, gives StandardCurve.
			get { return (cmbPlotType.SelectedIndex == 1 ? RqPlotType.GeneralCurve : RqPlotType.StandardCurve); }
		}

		public RqGraphType GraphType {
			get { return (cmbGraphType.SelectedIndex == 1 ? RqGraphType.BarChart : RqGraphType.ScatterDiagram); }
		}

		RelativeGraphHelper _graphHelper = null;

		public RqResultViewModel RqResult {
			get { return _rqResult; }
			set {
				_rqResult = value;
				if(_graphHelper != null) {
					_graphHelper.Reset();
					// Both selectors go back to index 0, so Initialize receives StandardCurve and
					// ScatterDiagram; after Dispose the null check makes the setter a plain store.
					cmbGraphType.SelectedIndex = 0;
					cmbPlotType.SelectedIndex = 0;
					_graphHelper.Initialize(_rqResult, PlotType, GraphType);
					ShowGraphLegend();
				}
			}
		}

		public AnalysisRelativeControl() {
			InitializeComponent();
			// The plotter's OnZoomIn is forwarded only when a host has subscribed.
			plotter.OnZoomIn += delegate(object s, EventArgs e) {
			                    	if (OnZoomIn != null) OnZoomIn(s, e);
			                    };
			// Same for OnZoomOut: the control forwards the plotter's event when a subscriber is
			// attached.
			plotter.OnZoomOut += delegate(object s, EventArgs e) {
			                     	if (OnZoomOut != null) OnZoomOut(s, e);
			                     };
			cmbGraphType.DisplayMemberPath = "Text";
			cmbGraphType.SelectedValuePath = "Value";
			cmbGraphType.SelectedIndex = 0;
			cmbPlotType.DisplayMemberPath = "Text";
			cmbPlotType.SelectedValuePath = "Value";
			cmbPlotType.SelectedIndex = 0;
			_graphHelper = new RelativeGraphHelper(plotter);
		}

		public void ShowHiddenBarChart(System.Collections.Generic.List<RqAnalysisResultTableViewModel> showResults) {
			// The legend is refreshed after the selection is replaced so it matches the results
			// now shown.
			_graphHelper.SelectedResults = showResults;
			ShowGraphLegend();
		}

		private void cmbGraphType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// The constructor sets SelectedIndex before it creates _graphHelper, so without this
			// guard an early SelectionChanged would dereference null.
			if(!this.IsLoaded) return;
			if(_graphHelper.GraphType != GraphType) {
				_graphHelper.GraphType = GraphType;
			}
		}

		#region IDisposable Members

		public void Dispose() {
			if(_graphHelper != null) {
				_graphHelper.Clear();
				_graphHelper = null;
			}
		}


		#endregion

		private void cmbPlotType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			var selectedItem = (ComboBoxItem)cmbPlotType.Items[cmbPlotType.SelectedIndex];

			if(!this.IsLoaded) return;
			if(_graphHelper.PlotType != PlotType) {
				_graphHelper.PlotType = PlotType;
				// Unlike a graph-type change, a plot-type change also refreshes the legend.
				ShowGraphLegend();
			}
		}
		private void This_Load(object sender, RoutedEventArgs e) {

		}

		private void ShowGraphLegend()
		{
			_graphHelper.ShowGraphLegend(ctrlLegend);
		}
	}
}
