/*
 * Appends one text column to a DataGrid for each name in Services.AssayColumnHelper.ColumnNames,
 * in array order. Each column is created with the key "Ext" plus the name's one-based position and
 * a header from GetHeader(name).
 */
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// 用于初始化Excel导入、导出的引物类型列
    /// </summary>
    public static class AssayColumnInitializer
    {
        public static void Initialize(DataGrid grid)
        {
            var assayNames = Services.AssayColumnHelper.ColumnNames;

            for (var j = 0; j < assayNames.Length; j++)
            {
                var name = assayNames[j];
                // j + 1 makes the suffix one-based: with two names, the columns get Ext1 and Ext2.
                var extendedTextBoxColumn = CreateCustomAssayColumn(j + 1, name);
                grid.Columns.Add(extendedTextBoxColumn);
            }
        }

        /// <summary>
        /// 针对数据表格，创建自定义引物列。
        /// </summary>
        /// <param name="name">引物名称，列绑定引物名称属性。</param>
        /// <returns>用于显示自定义引物的数据表格列。</returns>
        private static ExtendedTextBoxColumn CreateCustomAssayColumn(int index, string name)
        {
            var column = DataGridColumnHelper.CreateTextColumn(string.Format("Ext{0}", index), Services.AssayColumnHelper.GetHeader(name));
            // The width stays between 85 and 200, and typed text is capped at 100 characters.
            column.MinWidth = 85;
            column.MaxWidth = 200;

            column.MaxLength = 100;

            return column;
        }
    }
}
