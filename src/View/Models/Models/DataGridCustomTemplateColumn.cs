using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PellaRa.BridaRa.View.Models.Models
{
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
