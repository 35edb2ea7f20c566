/*
 * Builds a modal form for editing the sample assigned to selected wells of an experiment, with one
 * row per supported sample column. The constructor picks an existing sample when all selected
 * wells share one sample ID. It creates the labels, text boxes and date pickers in code and keeps
 * the inputs in two lists. Typing a sample ID looks it up in the experiment's collection and
 * copies that sample's name and dates into the other fields. After the dialog returns from OK, the
 * caller reads the values through SetPadSampleProperties, which finds each control by its Name.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// Interaction logic for PadSampleInfo_W.xaml
    /// </summary>
    public partial class PadSampleInfo_W : Window
    {
        /// <summary>
        /// Result holder for SetPadSampleProperties. The same instance is cleared and refilled on
        /// every call, so a dictionary returned earlier changes too.
        /// </summary>
        private Dictionary<string, string> properites = new Dictionary<string, string>();
        /// <summary>
        /// Text boxes for the sample ID and name columns, each with Name set to its column name so
        /// the other methods can find them.
        /// </summary>
        private List<TextBox> listTextBox = new List<TextBox>();
        /// <summary>
        /// Date pickers for the sampling and submitting time columns, found the same way by Name.
        /// </summary>
        private List<DatePicker> listDateTime = new List<DatePicker>();
        /// <summary>
        /// Replaced in the constructor by the experiment's sample collection, which the ID text
        /// handler searches.
        /// </summary>
        private SampleCollection listSample = new SampleCollection();
        /// <summary>
        /// Sample shared by the selected wells, or null when there is none or the wells differ. It
        /// is used only while building the form, to prefill it.
        /// </summary>
        private Sample sample = null;
        public PadSampleInfo_W(IList<WellViewModel> selectCell, Experiment exper)
        {
            InitializeComponent();
            listSample = exper.Sample_Collection;
            this.Owner = System.Windows.Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Two equal star columns hold the form. Labels go in column 0, right-aligned, and
            // inputs go in column 1, left-aligned.
            ColumnDefinition c0 = new ColumnDefinition();
            ColumnDefinition c1 = new ColumnDefinition();
            c1.Width = new GridLength(1, GridUnitType.Star);
            c0.Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions.Add(c1);
            grid.ColumnDefinitions.Add(c0);

            // Every control sits in the grid's single row, and rows are stacked only by their top
            // margin. That margin grows by 40 per created row, while left and right set the gaps
            // on either side of the column boundary.
            int left = 5, right = 20, top = 20;
            // Prefill needs at least one well, with a Sample on the first well. Otherwise sample
            // stays null, the form starts blank and the dates are set to today.
            if (selectCell != null && selectCell.Count >= 1 && selectCell[0].Sample != null)
            {
                if (selectCell.Count == 1)
                {

                    sample = exper.Sample_Collection.FirstOrDefault(s => s.SampleId == selectCell[0].SampleId);
                }
                else if (selectCell.Count >= 2)
                {
                    // Counts the selected wells whose SampleId differs from the first well's
                    // sample. For example, wells with IDs A, A, B give 1, so no sample is chosen
                    // and the form opens blank.
                    int temp = 0;
                    string SampleId = selectCell[0].Sample.SampleId;
                    foreach (WellViewModel s in selectCell)
                    {
                        if (s.SampleId != SampleId)
                        {
                            temp++;
                        }
                    }
                    if (temp == 0)
                    {
                        sample = exper.Sample_Collection.FirstOrDefault(s => s.SampleId == selectCell[0].SampleId);
                    }
                }
            }


            // Only the SampleId, SampleName, SamplingTime and SubmittingTime columns get a row, in
            // the order the column setting returns them. Any other column is skipped by continue
            // before top advances, so it leaves no gap.
            foreach (var colDef in exper.ColumnSetting.GetSampleColumns())
            {

                if (colDef.Name == KnownColumns.SampleId)
                {

                    Label label = new Label();
                    label.Content = colDef.GetLocalizedName();
                    label.Margin = new Thickness(0, top, right, 0);
                    label.HorizontalAlignment = HorizontalAlignment.Right;
                    TextBox tbx = new TextBox();
                    // The handler is attached before Text is assigned below, so prefilling the ID
                    // runs it at once. At that point only controls created for earlier columns are
                    // in the lists.
                    tbx.TextChanged += tbxSampleId_TextChanged;
                    tbx.Margin = new Thickness(left, top, 0, 0);
                    tbx.Name = colDef.Name;
                    tbx.Height = 25;
                    tbx.Width = 100;
                    tbx.MaxLength = MaxLengthConsts.SampleId;
                    if (null!=sample)
                    {
                        // An existing non-empty ID is shown read-only, so the lookup while typing
                        // applies only when the form starts from a blank ID.
                        if (sample.SampleId != string.Empty && colDef.Name==KnownColumns.SampleId)
                        {
                            tbx.IsEnabled = false;
                            tbx.Text = sample.SampleId;

                        }
                    }
                    tbx.HorizontalAlignment = HorizontalAlignment.Left;
                    tbx.VerticalAlignment = VerticalAlignment.Top;
                    listTextBox.Add(tbx);
                    
                    grid.Children.Add(label);
                    grid.Children.Add(tbx);
                    Grid.SetColumn(label, 0);
                    Grid.SetColumn(tbx, 1);
                }
                else if (colDef.Name == KnownColumns.SampleName)
                {
                    Label label = new Label();
                    label.Content = colDef.GetLocalizedName();
                    label.Margin = new Thickness(0, top, right, 0);
                    label.HorizontalAlignment = HorizontalAlignment.Right;
                    TextBox tbx = new TextBox();
                    tbx.Margin = new Thickness(left, top, 0, 0);
                    tbx.Name = colDef.Name;
                    tbx.Height = 25;
                    tbx.Width = 100;
                    tbx.MaxLength = MaxLengthConsts.Sample;
                    if (null != sample)
                    {
                        if ( colDef.Name == KnownColumns.SampleName)
                        {
                            tbx.Text = sample.SampleName;
                        }
                    }
                    tbx.HorizontalAlignment = HorizontalAlignment.Left;
                    tbx.VerticalAlignment = VerticalAlignment.Top;
                    listTextBox.Add(tbx);
                    grid.Children.Add(label);
                    grid.Children.Add(tbx);
                    Grid.SetColumn(label, 0);
                    Grid.SetColumn(tbx, 1);
                }
                else if (colDef.Name == KnownColumns.SamplingTime ||
                        colDef.Name == "SubmittingTime")
                {
                    Label label = new Label();
                    label.Content = colDef.GetLocalizedName();
                    label.Margin = new Thickness(0, top, right, 0);
                    label.HorizontalAlignment = HorizontalAlignment.Right;
                    DatePicker tbx = new DatePicker();
                    tbx.Margin = new Thickness(left, top, 0, 0);
                    tbx.Name = colDef.Name;
                    tbx.Height = 25;
                    tbx.Width = 100;
                    tbx.HorizontalAlignment = HorizontalAlignment.Left;
                    tbx.VerticalAlignment = VerticalAlignment.Top;
                    if(null!=sample)
                    {
                        // Takes the property whose key equals the column name. If several keys
                        // match, the last one wins; if none match, the picker keeps empty text.
                        foreach (var item in sample.Properties)
                        {
                            if (colDef.Name == item.Key)
                                tbx.Text = item.Value;
                        }
                    }
                    else
                    {
                        // A new sample defaults to today as long-date text, which the DatePicker
                        // parses into its date.
                        tbx.Text = DateTime.Today.ToLongDateString();
                    }
                   
                    listDateTime.Add(tbx);
                    grid.Children.Add(label);
                    grid.Children.Add(tbx);
                    Grid.SetColumn(label, 0);
                    Grid.SetColumn(tbx, 1);
                }
                else
                {
                    continue;
                }
                // Reached only for the three row kinds that create controls.
                top += 40;
            }

           
            Button btnOK = new Button();
            
            btnOK.HorizontalAlignment = HorizontalAlignment.Right;
            btnOK.VerticalAlignment = VerticalAlignment.Top;
            btnOK.Content = I18nHelper.GetMessage("Button.OK");
            btnOK.Click += btnOK_Click;
            btnOK.Margin = new Thickness(0, top + 20, right, 0);
            btnOK.Width = 60;
            btnOK.Height = 28;
            grid.Children.Add(btnOK);
            Grid.SetColumn(btnOK, 0);

            Button btnCancel = new Button();
            btnCancel.HorizontalAlignment = HorizontalAlignment.Left;
            btnCancel.VerticalAlignment = VerticalAlignment.Top;
            btnCancel.Content = I18nHelper.GetMessage("Button.Cancel");
            btnCancel.Click += btnCancel_Click;
            btnCancel.Margin = new Thickness(left, top + 20, right, 0);
            btnCancel.Width = 60;
            btnCancel.Height = 28;
            grid.Children.Add(btnCancel);
            Grid.SetColumn(btnCancel, 1);

        }

        /// <summary>
        /// Call this on a window built from the same experiment's columns so the names match. It
        /// walks the columns in order and copies the text of the control whose Name equals the
        /// column name. A column with no control adds no key, and a name that appears twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, string> SetPadSampleProperties(Experiment exper)
        {
            properites.Clear();
            foreach (var colDef in exper.ColumnSetting.GetSampleColumns())
            {

                if (colDef.Name == KnownColumns.SampleId || colDef.Name == KnownColumns.SampleName)
                {
                    foreach(TextBox t in listTextBox)
                    { 
                        if (colDef.Name==t.Name)
                        {
                            properites.Add(colDef.Name,t.Text);
                        }
                    }
                }
                else if (colDef.Name == KnownColumns.SamplingTime ||
                        colDef.Name == "SubmittingTime")
                {
                    foreach (DatePicker t in listDateTime)
                    {
                        if (colDef.Name == t.Name)
                        {
                            properites.Add(colDef.Name, t.Text);
                        }
                    }
                }

            }
            return properites;
        }

        public void btnOK_Click(object sender,RoutedEventArgs e)
        {
            // Only the sample ID is required. When it is empty, a localized message is shown and
            // the method returns, leaving the dialog open for correction.
            foreach (TextBox t in listTextBox)
            {
                if (t.Name==KnownColumns.SampleId)
                {
                    if (t.Text.Equals(null) || t.Text.Equals(string.Empty))
                    {
                        MessageBox.Show(I18nHelper.GetMessage("Setup.PadSampleSetup.SampleIDNotEmpty"));
                        return;
                    }

                }
                    
            }
            // A true DialogResult makes ShowDialog return true, which callers check before reading
            // values. DialogResult can only be set on a window opened with ShowDialog.
            this.DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }
        /// <summary>
        /// Matches the typed text exactly, case-sensitively, against each sample's ID. On a match
        /// it copies that sample's name and its two date properties, then stops.
        /// </summary>
        private void tbxSampleId_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            foreach (var s in listSample)
            {
                if (s.SampleId != null && tb.Text.ToString() == s.SampleId)
                {
                    foreach(TextBox t in listTextBox)
                    {
                        if (t.Name==KnownColumns.SampleName)
                        {
                            t.Text = s.SampleName;
                        }
                    }
                    foreach (DatePicker d in listDateTime)
                    {
                        if (d.Name == KnownColumns.SamplingTime)
                        {
                            d.Text = s.Properties.Where(x => x.Key == KnownColumns.SamplingTime).FirstOrDefault().Value;
                        }

                        else if (d.Name == "SubmittingTime")
                        {
                            d.Text = s.Properties.Where(x => x.Key == "SubmittingTime").FirstOrDefault().Value;
                        }

                    }
                    return;
                }

                // This reset runs inside the loop, once for each non-matching sample visited
                // before a match. A later match overwrites it, and an empty collection leaves the
                // fields unchanged. The reset clears the name and sets both dates to the current
                // time.
                foreach (TextBox t in listTextBox)
                {
                    if (t.Name == KnownColumns.SampleName)
                    {
                        t.Text = null;
                    }
                }
                foreach (DatePicker d in listDateTime)
                {

                    if (d.Name == KnownColumns.SamplingTime)
                    {
                        d.Text = DateTime.Now.ToString();
                    }

                    else if (d.Name == "SubmittingTime")
                    {
                        d.Text = DateTime.Now.ToString();
                    }

                }
            }


        }
    }
}
