using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>A template column whose cell template gets the value of Binding (not the whole row) as its content.</summary>
    public class DataGridCustomTemplateColumn : Microsoft.Windows.Controls.DataGridTemplateColumn
    {
        public BindingBase Binding { get; set; }

        protected override FrameworkElement GenerateElement(Microsoft.Windows.Controls.DataGridCell cell, object dataItem)
        {
            var element = base.GenerateElement(cell, dataItem);
            if (element is ContentPresenter presenter && Binding != null)
                BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, Binding);
            return element;
        }
    }
}
