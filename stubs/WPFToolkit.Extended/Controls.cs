// Stand-in for the WPFToolkit.Extended library: CheckListBox, BusyIndicator and DropDownButton.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Microsoft.Windows.Controls
{
    /// <summary>Shows each item as a check box whose check is bound two-way to the item's SelectedMemberPath.</summary>
    public class CheckListBox : ItemsControl
    {
        public static readonly DependencyProperty SelectedMemberPathProperty =
            DependencyProperty.Register("SelectedMemberPath", typeof(string), typeof(CheckListBox));

        static CheckListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckListBox), new FrameworkPropertyMetadata(typeof(CheckListBox)));
        }

        public string SelectedMemberPath
        {
            get { return (string)GetValue(SelectedMemberPathProperty); }
            set { SetValue(SelectedMemberPathProperty, value); }
        }

        /// <summary>
        /// Each item is shown in a plain CheckBox, and its check lives only in the
        /// SelectedMemberPath binding. The toolkit's CheckListBox is a Selector that also collects
        /// the checked items in SelectedItems, which this stub does not.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CheckBox { Margin = new Thickness(2) };
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CheckBox;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element != item && !string.IsNullOrEmpty(SelectedMemberPath))
            {
                BindingOperations.SetBinding(element, ToggleButton.IsCheckedProperty,
                    new Binding(SelectedMemberPath) { Source = item, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            BindingOperations.ClearBinding(element, ToggleButton.IsCheckedProperty);
            base.ClearContainerForItemOverride(element, item);
        }
    }

    public class CheckListBoxCheckedChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>Covers its content with BusyContent and a running bar while IsBusy.</summary>
    public class BusyIndicator : ContentControl
    {
        /// <summary>
        /// Nothing in this class delays IsBusy. The toolkit's BusyIndicator waits for its
        /// DisplayAfter time, a tenth of a second by default, before it shows the busy content.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator), new PropertyMetadata("Please wait..."));

        static BusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }
    }

    /// <summary>A button that opens DropDownContent in a popup while IsOpen.</summary>
    public class DropDownButton : ContentControl
    {
        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(object), typeof(DropDownButton));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
    }
}
