/*
 * Declares option sets: a yes/no flag, a current-page or every-page data range, and export file
 * types.
 */
namespace TD_LANLEREX_AdminTool.Models.Entity.Enums
{
    public enum YesNo
    {
        No,
        Yes
    }

    public enum DataRange
    {
        CurrentPage,
        EveryPage
    }

    public enum FileType
    {
        Csv,
        Xlsx,
        Xls,
        Pdf
    }
}
