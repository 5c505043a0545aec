// Stand-in for DevExpress Blazor, written from this project's calls: the grid's enums, contexts,
// event arguments and export options.
using System.Text;

namespace DevExpress.Blazor;

/// <summary>
/// Declares the grid enums, column interface, template contexts, event arguments and export options
/// that the tests and components use; these types hold values and defaults only.
/// </summary>
public enum GridPagerPosition
{
    Top
}

public enum GridEditMode
{
    EditForm
}

public enum GridElementType
{
    DataRow,
    DataCell
}

public enum GridFilterRowOperatorType
{
    Equal,
    Contains
}

public interface IGridColumn
{
    string Name { get; }
    string Caption { get; }
    bool Visible { get; set; }
}

public class GridCommandColumnCellDisplayTemplateContext
{
    public int VisibleIndex { get; init; }
}

public class GridEditFormTemplateContext
{
    public object EditModel { get; init; }
    public object DataItem { get; init; }
}

public class GridEditStartEventArgs
{
    public object DataItem { get; init; }
    public bool IsNew { get; init; }
    public bool Cancel { get; set; }
}

public class GridEditModelSavingEventArgs
{
    public object EditModel { get; init; }
    public object DataItem { get; init; }
    public bool IsNew { get; init; }
    public bool Cancel { get; set; }
}

public class GridCustomizeElementEventArgs
{
    public GridElementType ElementType { get; init; }
    public int VisibleIndex { get; init; }
    public IGridColumn Column { get; init; }
    public Dictionary<string, object> Attributes { get; } = new();
}

public class GridRowExportingEventArgs
{
    public object DataItem { get; init; }
    public bool Cancel { get; set; }
}

public class GridExportOptions
{
    public Action<GridRowExportingEventArgs> RowExporting { get; set; }
}

public class GridCsvExportOptions : GridExportOptions
{
    public Encoding Encoding { get; set; } = Encoding.UTF8;
}

public class GridXlExportOptions : GridExportOptions
{
    public bool ExportColumnHeaders { get; set; } = true;
}

public class GridPdfExportOptions : GridExportOptions
{
}
