/*
 * A Slider subclass whose constructor only loads its XAML markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// MySlider.xaml 的交互逻辑
    /// </summary>
    public partial class MySlider : Slider
    {
        public MySlider()
        {
            InitializeComponent();
        }
    }
}
