using System.Linq;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.Services
{
    /// <summary>The user's custom assay columns: the column setting's "Assay" category (none unless configured).</summary>
    public static class AssayColumnHelper
    {
        public static string[] ColumnNames => ColumnHelper.ColumnSetting.GetColumns("Assay").Select(c => c.Name).ToArray();

        public static string GetHeader(string name)
        {
            return ColumnHelper.ColumnSetting.Columns.FirstOrDefault(c => c.Name == name)?.GetLocalizedName() ?? name;
        }
    }
}
