// Stand-in for DevExpress Blazor, written from this project's calls: a paged table of Data in the
// registered columns, with a filter row, an edit form and exports that download through
// wwwroot/download.js (XLS and XLSX by NPOI, PDF by PdfPig, CSV itself). No sorting, theming or
// page-size selector.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections;
using System.Reflection;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace DevExpress.Blazor;

public class DxGrid : ComponentBase
{
    private readonly List<IGridColumn> _columns = new();
    private readonly Dictionary<string, (GridFilterRowOperatorType Operator, object Value)> _filters = new();
    private GridEditFormTemplateContext _editContext;
    private bool _editIsNew;
    private int _updateCount;

    [Inject] private IJSRuntime JsRuntime { get; set; }

    [Parameter] public object Data { get; set; }
    [Parameter] public RenderFragment Columns { get; set; }
    /// <summary>
    /// AllowSort is never read in this stub, so headers never sort; in DevExpress it lets users
    /// sort by clicking column headers.
    /// </summary>
    [Parameter] public bool AllowSort { get; set; }
    [Parameter] public int PageSize { get; set; } = 20;
    /// <summary>
    /// PagerPosition is never read here, and page buttons always sit in a panel above the table;
    /// DevExpress places its pager where this value says.
    /// </summary>
    [Parameter] public GridPagerPosition PagerPosition { get; set; }
    /// <summary>
    /// Never read in this stub, so no page-size selector is drawn; DevExpress shows one when this
    /// is true.
    /// </summary>
    [Parameter] public bool PageSizeSelectorVisible { get; set; }
    [Parameter] public bool ShowFilterRow { get; set; }
    /// <summary>
    /// EditMode is never read here, and the edit form is always drawn inline above the table.
    /// DevExpress switches between edit form, popup, row and cell editing by this value.
    /// </summary>
    [Parameter] public GridEditMode EditMode { get; set; }
    [Parameter] public RenderFragment<GridEditFormTemplateContext> EditFormTemplate { get; set; }
    [Parameter] public EventCallback<GridEditStartEventArgs> EditStart { get; set; }
    [Parameter] public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }
    [Parameter] public Action<GridCustomizeElementEventArgs> CustomizeElement { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    public int PageIndex { get; set; }

    public IReadOnlyList<IGridColumn> GetColumns() => _columns;

    public void BeginUpdate() => _updateCount++;

    public void EndUpdate()
    {
        _updateCount--;
        Refresh();
    }

    internal void AddColumn(IGridColumn column)
    {
        _columns.Add(column);
        Refresh();
    }

    internal void Refresh()
    {
        if (_updateCount == 0)
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Replaces the filter of the field; a null or empty value clears it.
    /// </summary>
    public void FilterBy(string fieldName, GridFilterRowOperatorType operatorType, object value)
    {
        if (value == null || Equals(value, ""))
        {
            _filters.Remove(fieldName);
        }
        else
        {
            _filters[fieldName] = (operatorType, value);
        }
        PageIndex = 0;
        Refresh();
    }

    public int GetVisibleRowCount() => VisibleRows().Count;

    public object GetDataItem(int visibleIndex) => VisibleRows()[visibleIndex];

    public Task StartEditRowAsync(int visibleIndex)
    {
        var item = GetDataItem(visibleIndex);
        var copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, null);
        return StartEdit(item, copy, false);
    }

    public Task StartEditNewRowAsync()
    {
        var itemType = Data.GetType().GetInterfaces()
            .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            .GetGenericArguments()[0];
        return StartEdit(null, Activator.CreateInstance(itemType), true);
    }

    private async Task StartEdit(object item, object editModel, bool isNew)
    {
        var args = new GridEditStartEventArgs { DataItem = item, IsNew = isNew };
        await EditStart.InvokeAsync(args);
        if (!args.Cancel)
        {
            _editContext = new GridEditFormTemplateContext { EditModel = editModel, DataItem = item };
            _editIsNew = isNew;
            StateHasChanged();
        }
    }

    private async Task SaveEdit()
    {
        var args = new GridEditModelSavingEventArgs { EditModel = _editContext.EditModel, DataItem = _editContext.DataItem, IsNew = _editIsNew };
        await EditModelSaving.InvokeAsync(args);
        if (!args.Cancel)
        {
            _editContext = null;
        }
    }

    public Task ExportToCsvAsync(string fileName, GridCsvExportOptions options)
    {
        var text = new StringWriter();
        foreach (var row in ExportTable(options, true))
        {
            text.WriteLine(string.Join(";", row.Select(value =>
                value.IndexOfAny(new[] { ';', '"', '\n', '\r' }) < 0 ? value : $"\"{value.Replace("\"", "\"\"")}\"")));
        }
        return Download(fileName + ".csv", options.Encoding.GetPreamble().Concat(options.Encoding.GetBytes(text.ToString())).ToArray());
    }

    public Task ExportToXlsAsync(string fileName, GridXlExportOptions options) =>
        ExportToWorkbook(new HSSFWorkbook(), fileName + ".xls", options);

    public Task ExportToXlsxAsync(string fileName, GridXlExportOptions options) =>
        ExportToWorkbook(new XSSFWorkbook(), fileName + ".xlsx", options);

    private Task ExportToWorkbook(IWorkbook workbook, string fileName, GridXlExportOptions options)
    {
        var sheet = workbook.CreateSheet("Sheet1");
        var rows = ExportTable(options, options.ExportColumnHeaders);
        for (var r = 0; r < rows.Count; r++)
        {
            var row = sheet.CreateRow(r);
            for (var c = 0; c < rows[r].Length; c++)
            {
                row.CreateCell(c).SetCellValue(rows[r][c]);
            }
        }
        using var stream = new MemoryStream();
        workbook.Write(stream, false);
        return Download(fileName, stream.ToArray());
    }

    public Task ExportToPdfAsync(string fileName, GridPdfExportOptions options)
    {
        var document = new PdfDocumentBuilder();
        var font = document.AddStandard14Font(Standard14Font.Helvetica);
        PdfPageBuilder page = null;
        var y = 0.0;
        foreach (var row in ExportTable(options, true))
        {
            if (y < 40)
            {
                page = document.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
                y = page.PageSize.Height - 40;
            }
            for (var c = 0; c < row.Length; c++)
            {
                page.AddText(row[c], 9, new PdfPoint(40 + c * 520.0 / row.Length, y), font);
            }
            y -= 14;
        }
        return Download(fileName + ".pdf", document.Build());
    }

    /// <summary>
    /// Every row that passes the filters, on all pages, less those that RowExporting cancels, as the
    /// texts of the visible data columns.
    /// </summary>
    private List<string[]> ExportTable(GridExportOptions options, bool withCaptions)
    {
        var columns = _columns.OfType<DxGridDataColumn>().Where(c => c.Visible).ToList();
        var table = new List<string[]>();
        if (withCaptions)
        {
            table.Add(columns.Select(c => c.Caption ?? c.FieldName).ToArray());
        }
        foreach (var item in VisibleRows())
        {
            var args = new GridRowExportingEventArgs { DataItem = item };
            options.RowExporting?.Invoke(args);
            if (!args.Cancel)
            {
                table.Add(columns.Select(c => ValueOf(item, c.FieldName)?.ToString() ?? "").ToArray());
            }
        }
        return table;
    }

    private Task Download(string fileName, byte[] content) =>
        JsRuntime.InvokeVoidAsync("dxBlazorDownload", fileName, content).AsTask();

    private List<object> VisibleRows() => ((IEnumerable)Data ?? Array.Empty<object>()).Cast<object>()
        .Where(item => _filters.All(filter => filter.Value.Operator == GridFilterRowOperatorType.Contains
            ? ValueOf(item, filter.Key)?.ToString()?.Contains(filter.Value.Value.ToString(), StringComparison.OrdinalIgnoreCase) == true
            : Equals(ValueOf(item, filter.Key), filter.Value.Value)))
        .ToList();

    private static object ValueOf(object item, string fieldName) => item?.GetType().GetProperty(fieldName)?.GetValue(item);

    private Dictionary<string, object> Customize(GridElementType elementType, int visibleIndex, IGridColumn column)
    {
        var args = new GridCustomizeElementEventArgs { ElementType = elementType, VisibleIndex = visibleIndex, Column = column };
        CustomizeElement?.Invoke(args);
        return args.Attributes;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var rows = VisibleRows();
        var columns = _columns.Where(c => c.Visible).ToList();
        var pageCount = (rows.Count + PageSize - 1) / PageSize;
        PageIndex = Math.Max(0, Math.Min(PageIndex, pageCount - 1));

        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", "dxbl-grid");
        builder.OpenComponent<CascadingValue<DxGrid>>(3);
        builder.AddAttribute(4, "Value", this);
        builder.AddAttribute(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", Columns);
        builder.CloseComponent();

        if (_editContext != null)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "dxbl-grid-edit-form");
            builder.AddContent(9, EditFormTemplate?.Invoke(_editContext));
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "data-testid", "grid-edit-save-button");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create(this, SaveEdit));
            builder.AddContent(13, "Save");
            builder.CloseElement();
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "data-testid", "grid-edit-cancel-button");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create(this, () => _editContext = null));
            builder.AddContent(17, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (pageCount > 1)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "dxbl-grid-top-panel");
            for (var page = 0; page < pageCount; page++)
            {
                var pageIndex = page;
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "data-testid", $"grid-page-{pageIndex + 1}");
                builder.AddAttribute(22, "disabled", pageIndex == PageIndex);
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create(this, () => PageIndex = pageIndex));
                builder.AddContent(24, pageIndex + 1);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(25, "table");
        builder.AddAttribute(26, "class", "dxbl-grid-table");
        builder.OpenElement(27, "tr");
        builder.AddAttribute(28, "class", "dxbl-grid-header-row");
        foreach (var column in columns)
        {
            builder.OpenElement(29, "th");
            builder.AddAttribute(30, "class", "dxbl-grid-column-header");
            builder.AddContent(31, column.Caption);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (ShowFilterRow)
        {
            builder.OpenElement(32, "tr");
            foreach (var column in columns)
            {
                builder.OpenElement(33, "td");
                if (column is DxGridDataColumn dataColumn)
                {
                    builder.OpenElement(34, "input");
                    builder.AddAttribute(35, "data-testid", $"filter-row-{dataColumn.FieldName}");
                    builder.AddAttribute(36, "value", _filters.TryGetValue(dataColumn.FieldName, out var filter) ? filter.Value.ToString() : "");
                    builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => FilterBy(dataColumn.FieldName, GridFilterRowOperatorType.Contains, e.Value)));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        for (var visibleIndex = PageIndex * PageSize; visibleIndex < Math.Min(rows.Count, (PageIndex + 1) * PageSize); visibleIndex++)
        {
            builder.OpenElement(38, "tr");
            builder.AddMultipleAttributes(39, Customize(GridElementType.DataRow, visibleIndex, null));
            builder.AddAttribute(40, "class", "dxbl-grid-row");
            foreach (var column in columns)
            {
                builder.OpenElement(41, "td");
                builder.AddMultipleAttributes(42, Customize(GridElementType.DataCell, visibleIndex, column));
                builder.AddAttribute(43, "class", "dxbl-grid-cell");
                if (column is DxGridDataColumn dataColumn)
                {
                    builder.AddContent(44, ValueOf(rows[visibleIndex], dataColumn.FieldName));
                }
                else if (column is DxGridCommandColumn { CellDisplayTemplate: not null } commandColumn)
                {
                    builder.AddContent(45, commandColumn.CellDisplayTemplate(new GridCommandColumnCellDisplayTemplateContext { VisibleIndex = visibleIndex }));
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
