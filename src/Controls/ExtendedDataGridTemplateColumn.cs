/*
 * A template column that moves keyboard focus into the cell's editor as soon as editing begins.
 */
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.View.Commons.Util;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// 当开始编辑的时候：
    /// 让第一个focusElement获取焦点
    /// </summary>
    public class ExtendedDataGridTemplateColumn<focusElement> : Microsoft.Windows.Controls.DataGridTemplateColumn
        where focusElement : FrameworkElement
    {
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var cp = editingElement as ContentPresenter;
            // Finds the first visual child of type focusElement in the cell's content; if none
            // exists nothing is focused, and null is returned either way.
            var fe = cp.GetVisualChild<focusElement>();
            if (null == fe)
                return null;
            fe.Focus();
            return null;
        }
    }
}
