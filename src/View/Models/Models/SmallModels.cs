using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>DataContext of the curve tooltips; values arrive pre-formatted.</summary>
    public class GraphTooltipModel
    {
        public string SampleName { get; set; }
        public bool IsShowSampleName { get; set; }
        public string SampleId { get; set; }
        public bool IsShowSampleId { get; set; }
        public string WellName { get; set; }
        public string CustomString { get; set; }
        public string XValue { get; set; }
        public string YValue { get; set; }
        public string CtValue { get; set; }
        public string Concentration { get; set; }
    }

    /// <summary>Whether the on-screen keypads are shown.</summary>
    public class TouchKeyboardModel
    {
        public TouchKeyboardModel(bool isShowKeyboard)
        {
            IsShowKeyboard = isShowKeyboard;
        }

        public bool IsShowKeyboard { get; }
    }

    /// <summary>A template column whose cell template gets the value of Binding as its content.</summary>
    public class DataGridCustomTemplateColumn : Microsoft.Windows.Controls.DataGridTemplateColumn
    {
        public BindingBase Binding { get; set; }

        protected override FrameworkElement GenerateElement(System.Windows.Controls.DataGridCell cell, object dataItem)
        {
            var presenter = new ContentPresenter { ContentTemplate = CellTemplate };
            if (Binding != null)
                BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, Binding);
            else
                presenter.Content = dataItem;
            return presenter;
        }
    }
}
