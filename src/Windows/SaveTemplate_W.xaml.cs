/*
 * Lets the user save the given experiment as a template file, choosing a category, a name, a
 * target folder and, through checkboxes, which parts of the experiment to include. The forAndroid
 * flag picks the window title and the file extension from localized messages. On OK the inputs are
 * validated and UIServiceDataProvider.SaveTemplate writes the file at folder, category, then name
 * plus extension. A TemplateInfo record for that path is then added or updated through
 * TemplateService, and the dialog closes with true.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// SaveTemplate_W.xaml 的交互逻辑
    /// </summary>
    public partial class SaveTemplate_W : Window
    {
        Experiment experiment = null;
        /// <summary>
        /// Extension appended to the name in GetTemplatePath; SetSpec chooses it.
        /// </summary>
        private string fileExt;
        private bool forAndroid = false;    // for Android Target

        public SaveTemplate_W(Experiment exp, bool forAndroid)
        {
            InitializeComponent();

            this.Owner = Application.Current.MainWindow;

            experiment = exp;
            SetSpec(forAndroid);

            //初始化类别
            var categories = UIServiceDataProvider.GetTemplateCategries();
            // Each category becomes a ListItem whose Name and Id are both its string form; later
            // code reads the chosen category back from cmbCategory.Text.
            ArrayList list = new ArrayList();
            for (int i = 0; i < categories.Count(); i++)
            {
                ListItem item = new ListItem();
                item.Name = categories[i].ToString();
                item.Id = categories[i].ToString();
                list.Add(item);
            }

            cmbCategory.ItemsSource = list;

            // The first category is preselected when any exist; with none, the category text stays
            // blank and validation rejects the save.
            if (categories.Length != 0)
            {
                cmbCategory.SelectedIndex = 0;
            }

            // The defaults are the configured template directory and the experiment's own name.
            cmbSavePostion.Text = AppHelper.Config.GetTemplateDir();
            txtName.Text = exp.Experiment_Property.Name;
        }

        private void SetSpec(bool forAndroid)
        {
            this.forAndroid = forAndroid;
            this.Title = txtTitle.Text =
                I18nHelper.GetMessage(forAndroid ? "SaveTemplateWindow.AndroidTitle" : "SaveTemplateWindow.Title");
            fileExt = forAndroid ? I18nHelper.GetMessage("PcrFileExt.AndroidTemplate")
                    : I18nHelper.GetMessage("PcrFileExt.Template");
        }

        //保存
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // checkTemplateName returns an empty string when both category and name are usable;
            // any other value is a message to show, and nothing is written.
            string msg = checkTemplateName(txtName.Text);
            if (!string.IsNullOrEmpty(msg))
            {
                MsgBoxHelper.MsgBox.ShowInformation(msg);
                return;
            }

            string pathOfFile = GetTemplatePath();
            // The file is written first, and the TemplateInfo record is touched only after
            // SaveTemplate returns.
            UIServiceDataProvider.SaveTemplate(cmbCategory.Text, pathOfFile, experiment, GetTemplateContents(), forAndroid);

            TemplateInfo tempInfo = createTemplateInfo(pathOfFile);

            TemplateService service = new TemplateService();
            // A non-null result means a record already exists. A new record gets equal create and
            // update times. An existing one gets only a fresh UpdateTime, and CreateTime stays
            // unset on this new object.
            TemplateInfo existInfo = service.FindTemplate(tempInfo);
            if (existInfo == null)
            {
                tempInfo.UpdateTime = tempInfo.CreateTime = System.DateTime.Now;
                service.SaveTemplateData(tempInfo);
            }
            else
            {
                tempInfo.UpdateTime = System.DateTime.Now;
                service.UpdateTemplateData(tempInfo);
            }


            this.DialogResult = true;
            this.Close();
        }

        private TemplateInfo createTemplateInfo(string path)
        {
            TemplateInfo tempInfo = new TemplateInfo();
            tempInfo.TemplateCategory = this.cmbCategory.Text;
            tempInfo.TemplateName = this.txtName.Text;
            // Plate type is stored as the plate's well count cast to int.
            tempInfo.PlateType = (int)this.experiment.Plate.PlateType.WellCount;
            tempInfo.TemplateFullPath = path;
            return tempInfo;
        }

        private string GetTemplatePath()
        {
            // Folder D:\T, category Assays and name Run1 give D:\T\Assays\Run1 followed by
            // fileExt. checkTemplateName rejects path separators in the category and name, as they
            // are invalid file-name characters, so each stays a single path segment.
            return Path.Combine(cmbSavePostion.Text, cmbCategory.Text, txtName.Text + fileExt);
        }

        //取消
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //选择存取路径
        private void SelectData_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // The browser opens in folder\category when that exists and otherwise in the folder
            // itself; if the folder is missing, the dialog's own default is used.
            if (Directory.Exists(cmbSavePostion.Text))
            {
                string tempPath = cmbSavePostion.Text + Path.DirectorySeparatorChar + cmbCategory.Text;
                if (!Directory.Exists(tempPath))
                {
                    tempPath = cmbSavePostion.Text;
                }
                dlg.SelectedPath = tempPath;
            }

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only an OK choice replaces the folder; cancelling keeps the current text.
                cmbSavePostion.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Checks run in order and the first failure wins: a blank category, an invalid character
        /// in the category, an empty name, then an invalid character in the name. The
        /// invalid-character messages end with the offending character itself.
        /// </summary>
        private string checkTemplateName(string name)
        {
            string result = "";
            if (string.IsNullOrWhiteSpace(this.cmbCategory.Text))
            {
                return
                    string.Format(I18nHelper.GetMessage("CannotBeNull"),
                                        I18nHelper.GetMessage("SaveTemplateWindow.Category"));
            }

            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char ctg in cmbCategory.Text)
            {
                if (invalidChars.Contains(ctg))
                {
                    return
                     string.Format(I18nHelper.GetMessage("SaveTemplateWindow.CannotContainsInavidChars"), I18nHelper.GetMessage("SaveTemplateWindow.Category")) + ctg.ToString();
                }
            }

            // Unlike the category, the name is checked only for null or empty, not for whitespace.
            if (string.IsNullOrEmpty(name))
            {
                return
                    string.Format(I18nHelper.GetMessage("CannotBeNull"),
                                        I18nHelper.GetMessage("TemplateName.TemplateName"));
            }
            else
            {
                char[] chs = Path.GetInvalidFileNameChars();
                foreach (char ch in name)
                {
                    if (chs.Contains(ch))
                    {
                        return
                             string.Format(I18nHelper.GetMessage("SaveTemplateWindow.CannotContainsInavidChars"), I18nHelper.GetMessage("TemplateName.TemplateName")) + ch.ToString();
                    }
                }

                return result;
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {

                this.DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Melting-curve experiments cannot include the YinAndYang parameters: the box is
            // unchecked and locked, so GetTemplateContents leaves that flag out.
            if (experiment.Experiment_Property.ExperimentType == ExperimentType.MeltingCurve ||
                experiment.Experiment_Property.ExperimentType == ExperimentType.MeltingCurveExtended)
            {
                cbYinAndYangParam.IsEnabled = false;
                cbYinAndYangParam.IsChecked = false;
            }
        }

        private ExperTemplateContents GetTemplateContents()
        {
            // TemplateFlag is always set, and each checked box ORs in its part, so with only
            // Sample and Runmethod checked the result is TemplateFlag | Sample | Runmethod.
            // IsChecked is a nullable bool, so an indeterminate (null) box counts as unchecked.
            ExperTemplateContents result = ExperTemplateContents.TemplateFlag;
            if (cbSample.IsChecked == true)
                result |= ExperTemplateContents.Sample;
            if (cbPlateSetting.IsChecked == true)
                result |= ExperTemplateContents.PlateSetting;
            if (cbRunmethod.IsChecked == true)
                result |= ExperTemplateContents.Runmethod;
            if (cbGainParam.IsChecked == true)
                result |= ExperTemplateContents.GainParam;
            if (cbThresholdAndBaseline.IsChecked == true)
                result |= ExperTemplateContents.ThresholdAndBaseline;
            if (cbYinAndYangParam.IsChecked == true)
                result |= ExperTemplateContents.YinAndYangParam;
            return result;
        }

        /// <summary>
        /// Display item for the category combo; Name and Id hold the same text.
        /// </summary>
        public class ListItem
        {
            public string Name { get; set; }
            public string Id { get; set; }
        }
    }
}
