using PellaRa.BridaRa.Services;
using System;
using System.IO;
using System.Windows;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// About_W.xaml 的交互逻辑
    /// </summary>
    public partial class About_W
    {
        public About_W(int channel)
        {
            InitializeComponent();
            var localPath = "pack://application:,,,/View.Themes;component/common/Images/AboutApp.png";
            Uri uri = new Uri(localPath, UriKind.Absolute);
            var png = new System.Windows.Media.Imaging.BitmapImage(uri);
            System.Drawing.Bitmap bitmap = null;
            using (var ms = new System.IO.MemoryStream())
            {
                var encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(png));
                encoder.Save(ms);
                // The bitmap is copied so it no longer depends on the memory stream, which is
                // disposed when the outer using block ends.
                using (var source = new System.Drawing.Bitmap(ms))
                {
                    bitmap = new System.Drawing.Bitmap(source);
                }
            }

            string version = "Ver. " + Application.ResourceAssembly.GetName().Version.ToString();
            string title = I18nHelper.GetMessage("Application.Copyright");
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
            System.Drawing.Font font = new System.Drawing.Font("微软雅黑", 22);
            System.Drawing.SolidBrush brush1 = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            // Coordinates are pixels of the source image; the Fill-stretched brush scales the
            // drawn text along with the image.
            g.DrawString(version, font, brush1, new System.Drawing.PointF(500, 540));
            g.DrawString(title, font, brush1, new System.Drawing.PointF(300, 650));


            var font3 = new System.Drawing.Font("微软雅黑", 40);
            string softxt = "BFQP1650 Software";
            // Channel 2 selects the 1620 text, channel 4 the 1640 text, and any other value keeps
            // the 1650 text.
            if(channel == 2)
            {
                softxt = "BFQP1620 Software";
            }
            else if(channel == 4)
            {
                softxt = "BFQP1640 Software";
            }
            g.DrawString(softxt, font3, brush1, new System.Drawing.PointF(355, 470));



            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                png = new System.Windows.Media.Imaging.BitmapImage();
                png.BeginInit();
                png.StreamSource = ms;
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                // right afterwards; Freeze then makes the image read-only.
                png.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                png.EndInit();
                png.Freeze();
            }
            System.Windows.Media.ImageBrush brush = new System.Windows.Media.ImageBrush();
            brush.ImageSource = png;
            brush.Stretch = System.Windows.Media.Stretch.Fill;
            this.Background = brush;
            this.Title = I18nHelper.GetMessage("AboutWindow.TitleA", AppHelper.Config.Setting.AppTitle);
        }

        private void Cancle_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws when the window was not opened with ShowDialog; the
            // exception is swallowed so Close still runs.
            try
            {

                this.DialogResult = false;

            }
            catch (Exception)
            {
            }
            this.Close();
        }
    }
}
