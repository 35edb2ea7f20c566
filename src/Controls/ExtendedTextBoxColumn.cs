/*
 * Extends the toolkit's text column with dependency properties for wrapping, maximum length,
 * content visibility and alignment, and applies them to the TextBlock and TextBox that the base
 * column generates. GetTextAlignment turns the horizontal alignment into a text alignment. The
 * numeric subclasses reuse it, together with VerticalAlignment, for their own editors. Settings
 * are read each time a cell element is generated, not pushed to cells that already exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class ExtendedTextBoxColumn : Microsoft.Windows.Controls.DataGridTextColumn
    {
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(ExtendedTextBoxColumn),
            new UIPropertyMetadata(TextWrapping.NoWrap));

        /// <summary>
        /// Defaults to 20, so typing in edit mode stops at 20 characters unless a column sets
        /// another MaxLength; on a WPF TextBox, 0 means no limit.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int),
                typeof(ExtendedTextBoxColumn), new UIPropertyMetadata(20));

        /// <summary>
        /// Applied to each generated cell element, not to the column itself, so a column whose
        /// content is hidden still keeps its header and width.
        /// </summary>
        public static readonly DependencyProperty ColumnVisibilityProperty =
            DependencyProperty.Register("ColumnVisibility", typeof(Visibility),
            typeof(ExtendedTextBoxColumn), new UIPropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty HorizontalAlignmentProperty =
             DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment),
             typeof(ExtendedTextBoxColumn), new UIPropertyMetadata(HorizontalAlignment.Stretch));

        public static readonly DependencyProperty VerticalAlignmentProperty =
             DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment),
             typeof(ExtendedTextBoxColumn), new UIPropertyMetadata(VerticalAlignment.Stretch));

        public System.Windows.TextWrapping TextWrapping
        {
            get { return (TextWrapping)base.GetValue(TextWrappingProperty); }
            set { base.SetValue(TextWrappingProperty, value); }
        }
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public Visibility ColumnVisibility
        {
            get { return (Visibility)base.GetValue(ColumnVisibilityProperty); }
            set { base.SetValue(ColumnVisibilityProperty, value); }
        }

        /// <summary>
        /// Named like FrameworkElement members but declared here, because a column is not an
        /// element; the values are copied onto the cell content.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)base.GetValue(HorizontalAlignmentProperty); }
            set { base.SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)base.GetValue(VerticalAlignmentProperty); }
            set { base.SetValue(VerticalAlignmentProperty, value); }
        }

        /// <summary>
        /// Maps the column's horizontal alignment onto a text alignment for editors, with Stretch
        /// becoming Justify. The default branch is reached only by a value outside the four defined
        /// members, such as an integer cast to the enum.
        /// </summary>
        protected TextAlignment GetTextAlignment()
        {
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    return System.Windows.TextAlignment.Center;
                case HorizontalAlignment.Left:
                    return System.Windows.TextAlignment.Left;
                case HorizontalAlignment.Right:
                    return System.Windows.TextAlignment.Right;
                case HorizontalAlignment.Stretch:
                    return System.Windows.TextAlignment.Justify;
                default:
                    throw new ArgumentOutOfRangeException("HorizontalAlignment", "Unsupported alignment type!");
            }
        }

        /// <summary>
        /// Display mode sets the alignments on the element itself. A Left column therefore places
        /// the TextBlock at the cell's left edge, rather than aligning text inside a stretched
        /// block.
        /// </summary>
        protected override FrameworkElement GenerateElement(Microsoft.Windows.Controls.DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            (element as TextBlock).TextWrapping = this.TextWrapping;
            element.HorizontalAlignment = this.HorizontalAlignment;
            element.VerticalAlignment = this.VerticalAlignment;
            element.Visibility = ColumnVisibility;
            return element;
        }

        /// <summary>
        /// Edit mode aligns text inside the TextBox through GetTextAlignment instead of moving the
        /// box, and in this class it is the only place where MaxLength takes effect.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(Microsoft.Windows.Controls.DataGridCell cell, object dataItem)
        {
            var element = base.GenerateEditingElement(cell, dataItem) as TextBox;
            element.MaxLength = this.MaxLength;
            element.TextWrapping = TextWrapping;
            element.TextAlignment = GetTextAlignment();
            element.VerticalContentAlignment = VerticalAlignment;
            element.Visibility = ColumnVisibility;
            return element;
        }
    }
}
