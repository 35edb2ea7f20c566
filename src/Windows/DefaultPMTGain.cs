/*
 * Shows a dialog for editing eight unsigned gain values, displayed as one grid row with columns F1
 * to F8. On load, the DefaultCoff array is copied into a one-row DataTable whose column names
 * match the grid columns built in code, and the grid binds to that table's default view. OK parses
 * each cell back into the same array and sets a true DialogResult, so callers read DefaultCoff
 * after ShowDialog returns true. The constructor also registers Up and Down key commands for the
 * IntegerUpDown class that step its value by one.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using PellaRa.BridaRa.View.UI.Controls;


namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// 每个流道的放大倍数
    /// </summary>
    public partial class DefaultPMTGain : Window
    {

        /// <summary>
        /// Backing array for DefaultCoff, which load and OK both index from 0 to 7, so any array a
        /// caller assigns must hold at least eight elements; OK overwrites this array in place.
        /// </summary>
        ushort[] _DefaultCoff;

        public DefaultPMTGain()
        {
            this.InitializeComponent();

            // Each gain starts at 100 and is replaced if a caller sets DefaultCoff before the
            // window loads.
            this._DefaultCoff = new ushort[8] { 100, 100, 100, 100, 100, 100, 100, 100 };

            // The main window becomes the owner so that CenterOwner has a window to centre on.
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            //整型增加键绑定
            m_IntIncreaseCommand = new RoutedCommand("IntIncreaseCommand", typeof(Microsoft.Windows.Controls.IntegerUpDown));

            // Class-level bindings apply to every IntegerUpDown in the application, not only to
            // controls inside this window.
            CommandManager.RegisterClassCommandBinding(typeof(Microsoft.Windows.Controls.IntegerUpDown),
                new CommandBinding(
                m_IntIncreaseCommand,
                new ExecutedRoutedEventHandler(OnIncreaseCommandInt)));
            CommandManager.RegisterClassInputBinding(typeof(Microsoft.Windows.Controls.IntegerUpDown),
                new InputBinding(
                m_IntIncreaseCommand,
                new KeyGesture(Key.Up)));

            //整型减少键绑定
            m_IntDecreaseCommand = new RoutedCommand("IntDecreaseCommand", typeof(Microsoft.Windows.Controls.IntegerUpDown));

            CommandManager.RegisterClassCommandBinding(typeof(Microsoft.Windows.Controls.IntegerUpDown),
                new CommandBinding(
                m_IntDecreaseCommand,
                new ExecutedRoutedEventHandler(OnDecreaseCommandInt)));
            CommandManager.RegisterClassInputBinding(typeof(Microsoft.Windows.Controls.IntegerUpDown),
                new InputBinding(
                m_IntDecreaseCommand,
                new KeyGesture(Key.Down)));


        }

        /// <summary>
        /// Text that TryParse rejects leaves value at 0, so empty, non-numeric, negative or
        /// out-of-range cells become 0; for example, "70000" exceeds 65535 and yields 0.
        /// </summary>
        ushort tryParseUInt16(string s)
        {
            ushort value = 0;
            ushort.TryParse(s, out value);
            return value;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog and makes ShowDialog return false.
            this.DialogResult = false;
        }

        /// <summary>
        /// 默认的增益
        /// </summary>
        public ushort[] DefaultCoff
        {
            get { return _DefaultCoff; }
            set { _DefaultCoff = value; }
        }


        /// <summary>
        /// 点击OK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            //验证，然后关闭
            for (int i = 0; i < 8; i++)
                _DefaultCoff[i] = tryParseUInt16(customDataTable.Rows[0][i].ToString());

            // This is set only after all eight cells have been written back, so a true result
            // means DefaultCoff already holds the edited values.
            this.DialogResult = true;
        }


        /// <summary>
        /// 整型列
        /// </summary>      
        Microsoft.Windows.Controls.DataGridTextColumn createIntColumn(string header)
        {
            // The column gets bounds of 1 to 999 and a fixed width of 60.
            IntTextBoxColumn col = new IntTextBoxColumn();
            col.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            col.MinValue = 1;
            col.MaxValue = 999;

            col.MinWidth = 60;
            col.Width = new Microsoft.Windows.Controls.DataGridLength(60);

            // The binding path equals the header, which is also the DataTable column name, so each
            // cell binds to that named column of the row's DataRowView.
            Binding bd = new Binding();
            bd.Path = new System.Windows.PropertyPath(header);
            col.Binding = bd;
            //绑定数据源            

            col.Header = header;

            return col;
        }

        /// <summary>
        /// Called from createCustomDataTable, so the eight grid columns are added when the window
        /// loads.
        /// </summary>
        void createCols()
        {
            for (int i = 0; i < 8; i++)
            {
                Microsoft.Windows.Controls.DataGridTextColumn col = createIntColumn(getTitle(i));

                this.dgGain.Columns.Add(col);
            }
        }


        /// <summary>
        /// Converts a zero-based index to a one-based title, so 0 gives "F1" and 7 gives "F8"; both
        /// the grid and the table use it, so their column names stay in step.
        /// </summary>
        string getTitle(int idx)
        {
            return "F" + (idx + 1).ToString();
        }

        /// <summary>
        /// Stays null until Loaded runs; OK reads row 0 of this table.
        /// </summary>
        DataTable customDataTable = null;

        private DataTable createCustomDataTable()
        {

            this.createCols();


            DataTable table = new System.Data.DataTable();

            for (int i = 0; i < 8; i++)
            {
                // Columns added by name alone are string columns, so a gain of 100 is stored as
                // "100" and parsed back to a number on OK.
                table.Columns.Add(getTitle(i));
            }

            DataRow row;

            row = table.NewRow();

            for (int i = 0; i < 8; i++)
            {
                row[getTitle(i)] = _DefaultCoff[i];
            }

            // Exactly one row is added, which is the row OK reads back.
            table.Rows.Add(row);

            return table;
        }


        private void This_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            customDataTable = createCustomDataTable();

            this.dgGain.ItemsSource = customDataTable.DefaultView;
        }



        /// <summary>
        /// Dragging with the left button held moves the borderless window from its title bar.
        /// </summary>
        private void TitleBar_MouseMove(System.Object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing without a DialogResult makes ShowDialog return false, as Cancel does.
            this.Close();
        }


        #region IntIncrease
        /// <summary>
        /// Static commands are shared by the class bindings registered in the constructor.
        /// </summary>
        static RoutedCommand m_IntIncreaseCommand;
        static RoutedCommand m_IntDecreaseCommand;

        public static RoutedCommand IntIncreaseCommand
        {
            get
            {
                return m_IntIncreaseCommand;
            }
        }
        public static RoutedCommand IntDecreaseCommand
        {
            get
            {
                return m_IntDecreaseCommand;
            }
        }
        private static void OnIncreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Windows.Controls.IntegerUpDown elm =
                sender as Microsoft.Windows.Controls.IntegerUpDown;
            if (elm != null)
            {
                var value = elm.Value;

                // A null value stays null; otherwise the value rises by one, so 5 becomes 6, and
                // this handler applies no upper bound.
                elm.Value = value == null ? default(int?) : value.Value + 1;
            }
        }

        private static void OnDecreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Windows.Controls.IntegerUpDown elm =
                sender as Microsoft.Windows.Controls.IntegerUpDown;
            if (elm != null)
            {
                var value = elm.Value;


                // A null value stays null; otherwise the value falls by one, so 5 becomes 4, and
                // this handler applies no lower bound.
                elm.Value = value == null ? default(int?) : value.Value - 1;
            }
        }
        #endregion
    }
}
