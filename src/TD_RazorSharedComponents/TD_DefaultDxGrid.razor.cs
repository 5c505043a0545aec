/*
 * Wraps a DevExpress DxGrid in a generic Blazor component that builds its markup in code. It
 * renders a toolbar (title, filter component, column-visibility dropdown, export dropdown and
 * Create button) above a sortable, filterable, paged grid. The caller supplies the rows, column
 * definitions, an edit form template and handlers, and the grid's edit events are forwarded to
 * those handlers. The grid instance is reachable only after the first render captures its
 * reference, so the filter component waits for a second render and the methods that call into the
 * grid rely on that reference. Export choices live in fields whose CSS classes mark the chosen
 * button. ExportData reads them to export through the grid's own exporters or, for CSV without
 * headers, by reflecting over the item type and downloading through a page script.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using System.Text;
using TD_LANLEREX_AdminTool.Models.Entity.Enums;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Reflection;
using System.Linq;
using TD_LANLEREX_AdminTool.Resources.Localization;

namespace TD_RazorSharedComponents;

/// <summary>
/// TItem is the row type, and it is also the type the headerless CSV export reflects over, so its
/// public properties decide the fields of that file.
/// </summary>
public class TD_DefaultDxGrid<TItem> : ComponentBase
{
    /// <summary>
    /// Handed to the grid unchanged, and also enumerated directly by the headerless CSV export.
    /// </summary>
    [Parameter] public IEnumerable<TItem> Data { get; set; } = default!;   
    /// <summary>
    /// Rendered first inside the grid's Columns, ahead of the command column this component
    /// appends; only columns given a Name show up in the visibility dropdown.
    /// </summary>
    [Parameter] public RenderFragment Columns { get; set; }
    /// <summary>
    /// Shown as an h3 above the toolbar buttons.
    /// </summary>
    [Parameter] public string Header { get; set; } = "";
    /// <summary>
    /// May be left null, in which case the grid's edit form renders no content.
    /// </summary>
    [Parameter] public RenderFragment<GridEditFormTemplateContext> EditFormTemplate { get; set; } = default!;
    /// <summary>
    /// Receives the grid's EditStart event through OnEditStart.
    /// </summary>
    [Parameter]
    public EventCallback<GridEditStartEventArgs> EditStart { get; set; }

    /// <summary>
    /// Forwards the grid's own args object, so whatever the caller sets on it is what the grid sees
    /// afterwards.
    /// </summary>
    private async Task OnEditStart(GridEditStartEventArgs e)
    {
        await EditStart.InvokeAsync(e);
    }

    /// <summary>
    /// Receives the grid's EditModelSaving event through OnModelSaving when an edit form is saved.
    /// </summary>
    [Parameter]
    public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }

    private async Task OnModelSaving(GridEditModelSavingEventArgs e)
    {
        await EditModelSaving.InvokeAsync(e);
    }
    
    /// <summary>
    /// Used only by the headerless CSV export, to call the page's downloadFile function.
    /// </summary>
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

    /// <summary>
    /// Null until the reference capture in RenderGrid runs on the first render; every method that
    /// calls into the grid depends on it being set.
    /// </summary>
    private DxGrid _grid;

    /// <summary>
    /// Raised after the first render so that the next render can hand the captured grid to the
    /// filter component.
    /// </summary>
    private bool _gridInitialized = false;

    /// <summary>
    /// Decides whether exported rows are limited to the grid's current page; read by ExportData.
    /// </summary>
    private DataRange _selectedDataRange = DataRange.CurrentPage;

    /// <summary>
    /// The initial class values must agree with the initial selections (CurrentPage, Csv, Yes),
    /// because classes change only when a SetFormat overload runs on a click.
    /// </summary>
    private string _buttonStyleCurrentPage = "blue-button";
    private string _buttonStyleEveryPage = "white-button";

    /// <summary>
    /// Selects which exporter ExportData uses.
    /// </summary>
    private FileType _selectedType = FileType.Csv;

    private string _buttonStyleCsv = "blue-button";
    private string _buttonStyleXlsx = "white-button";
    private string _buttonStyleXls = "white-button";
    private string _buttonStylePdf = "white-button";

    /// <summary>
    /// Whether exports carry column headers; for CSV it also chooses between the grid's exporter
    /// and the hand-built file.
    /// </summary>
    private YesNo _selectedYesNo = YesNo.Yes;

    private string _buttonStyleYes = "blue-button";
    private string _buttonStyleNo = "white-button";

    /// <summary>
    /// Open state of the two dropdowns, toggled by their buttons and written back through
    /// IsOpenChanged when a dropdown closes itself.
    /// </summary>
    private bool _exportDropDownOpen = false;
    private bool _editColumnsDropDownOpen = false;

    /// <summary>
    /// Backs the Select all checkbox; recomputed after every render from the columns' visibility.
    /// </summary>
    private bool _selectAllChecked = false;

    /// <summary>
    /// Emitted as markup at the start of every render; blue-button marks the chosen export option
    /// and white-button the others.
    /// </summary>
    private const string GridStyles = """
        <style>
            .white-button {
                background: none !important;
                border-color: #d9dfe8 !important;
                color: black !important;
                font-size: 16px;
            }

            .blue-button {
                background: none !important;
                font-size: 16px;
                border-color: #126DFF !important;
                color: #126DFF !important;
            }

            .white-round-button {
                background: none !important;
                color: #126DFF !important;
                border-radius: 50px;
            }

            .blue-round-button {
                border-radius: 50px;
            }

            .dxbl-grid {
                border: none;
                box-shadow: 0 -4px 6px rgba(0, 0, 0, 0.05), /* top shadow */
                0 4px 6px rgba(0, 0, 0, 0.05); /* bottom shadow */
            }
            /* Style the table and remove the default border */
            .dxbl-grid-table {
                border-collapse: collapse;
            }

            /* Style the header row */
            .dxbl-grid-header-row {
                background-color: #f7f9fc; /* A light background color */
                border-bottom: 1px solid #e0e6ed; /* A subtle bottom border */
                font-weight: 600; /* Bolder font for headers */
                color: #495057; /* Darker text for headers */
            }

            /* Style individual header cells */
            .dxbl-grid-column-header {
                border: none;
                padding: 12px 16px;
            }

            /* Style the data rows */
            .dxbl-grid-row {
                border-bottom: 1px solid #e0e6ed; /* Subtle bottom border for rows */
            }

            /* Style the selected row */
            .dxbl-grid-row-selected {
                background-color: #e6f7ff; /* Lighter blue for selected rows */
            }

            /* Style individual data cells */
            .dxbl-grid-cell {
                border: none;
                padding: 12px 16px;
                color: #495057;
            }

            /* Style the filter and sort icons to match the aesthetic */
            .dxbl-grid-sort-indicator,
            .dxbl-header-filter-indicator {
                color: #8c98a5; /* Adjust color of icons */
            }

            /* Target the pager container */
            .dxbl-grid-top-panel {
                display: flex;
                justify-content: flex-end; /* Aligns content to the right */
            }

            .dxbl-grid-header-row {
                background-color: white !important;
            }

            .edit-columns {
                background: none !important;
                border-color: black !important;
            }
        </style>
        """;

    /// <summary>
    /// Defines window.downloadFile, which the headerless CSV export calls with a file name and the
    /// text; the text becomes a UTF-8 CSV blob that a temporary link downloads.
    /// </summary>
    private const string DownloadScript = """
        <script>
            window.downloadFile = (filename, content) => {
             const blob = new Blob([content], { type: 'text/csv;charset=utf-8;' });
             const link = document.createElement("a");
             link.href = URL.createObjectURL(blob);
             link.download = filename;
             link.click();
             };
        </script>
        """;

    /// <summary>
    /// Lays out one undecorated form layout group with two full-width items, toolbar then grid,
    /// between the style block and the download script. Each item's child content ignores its
    /// context argument and returns the render method itself as a fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, GridStyles);
        builder.OpenComponent<DxFormLayout>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(layoutBuilder =>
        {
            layoutBuilder.OpenComponent<DxFormLayoutGroup>(0);
            layoutBuilder.AddAttribute(1, "Decoration", FormLayoutGroupDecoration.None);
            layoutBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(groupBuilder =>
            {
                groupBuilder.OpenComponent<DxFormLayoutItem>(0);
                groupBuilder.AddAttribute(1, "ColSpanMd", 12);
                groupBuilder.AddAttribute(2, "ChildContent", (RenderFragment<object>)(_ => RenderToolbar));
                groupBuilder.CloseComponent();

                groupBuilder.OpenComponent<DxFormLayoutItem>(3);
                groupBuilder.AddAttribute(4, "ColSpanMd", 12);
                groupBuilder.AddAttribute(5, "ChildContent", (RenderFragment<object>)(_ => RenderGrid));
                groupBuilder.CloseComponent();
            }));
            layoutBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, DownloadScript);
    }

    /// <summary>
    /// Title, then a flex row with the filter component on the left and, pushed right by
    /// margin-left auto, the column button, the export button and Create. The two dropdowns anchor
    /// to those buttons through the element ids given as PositionTarget.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h3");
        builder.AddContent(1, Header);
        builder.CloseElement();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "display: flex; align-items: center; gap: 5px;");

        // _grid is still null during the first render, so the filter component appears only from
        // the render requested in OnAfterRender.
        if (_gridInitialized)
        {
            builder.OpenComponent<AddFilterComponent>(4);
            builder.AddAttribute(5, "Data", new[] { Data });
            builder.AddAttribute(6, "Grid", _grid);
            builder.CloseComponent();
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "style", "margin-left: auto; display: flex; gap: 5px;");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "id", "dropdown-edit-columns-containters");
        builder.OpenComponent<DxButton>(11);
        builder.AddAttribute(12, "Text", "");
        builder.AddAttribute(13, "data-testid", "edit-columns-button");
        // The callback is created with this component as receiver, so the toggle is followed by a
        // re-render that opens or closes the dropdown.
        builder.AddAttribute(14, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editColumnsDropDownOpen = !_editColumnsDropDownOpen));
        builder.AddAttribute(15, "CssClass", "edit-columns");
        builder.AddAttribute(16, "IconCssClass", "icon edit-columns-icon");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DxDropDown>(17);
        builder.AddAttribute(18, "Width", "500px");
        builder.AddAttribute(19, "PositionMode", DropDownPositionMode.Bottom);
        builder.AddAttribute(20, "PositionTarget", "#dropdown-edit-columns-containters");
        builder.AddAttribute(21, "RestrictionTarget", "#Navigation-DropDown-Customization");
        builder.AddAttribute(22, "CloseMode", DropDownCloseMode.Close);
        // Keeps a click on the button's container from closing the dropdown, leaving the Click
        // toggle above to decide its state.
        builder.AddAttribute(23, "PreventCloseOnPositionTargetClick", true);
        builder.AddAttribute(24, "data-testid", "edit-columns-dropdown");
        builder.AddAttribute(25, "IsOpen", _editColumnsDropDownOpen);
        // Keeps the flag in step when the dropdown closes itself, so the next button click opens
        // it again rather than setting it false.
        builder.AddAttribute(26, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => _editColumnsDropDownOpen = value));
        builder.AddAttribute(27, "ChildContent", (RenderFragment)RenderColumnsSelection);
        builder.CloseComponent();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "id", "dropdown-customization-target-container");
        builder.OpenComponent<DxButton>(30);
        builder.AddAttribute(31, "data-testid", "show-export-button");
        builder.AddAttribute(32, "aria-describedby", "dropDown-customization");
        builder.AddAttribute(33, "CssClass", "white-round-button");
        builder.AddAttribute(34, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => _exportDropDownOpen = !_exportDropDownOpen));
        builder.AddAttribute(35, "IconCssClass", "icon export-icon");
        // Button and option texts are looked up by key through Localization.Localize.
        builder.AddAttribute(36, "Text", Localization.Localize("Export"));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DxButton>(37);
        builder.AddAttribute(38, "data-testid", "create-new-button");
        builder.AddAttribute(39, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewRow));
        builder.AddAttribute(40, "CssClass", "blue-round-button");
        builder.AddAttribute(41, "IconCssClass", "icon create-icon");
        builder.AddAttribute(42, "Text", Localization.Localize("Create"));
        builder.CloseComponent();

        // Closes the right-hand button group and then the flex row; the export dropdown follows
        // outside them and is placed by its target id.
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DxDropDown>(43);
        builder.AddAttribute(44, "data-testid", "export-downdrop");
        builder.AddAttribute(45, "Width", "350px");
        builder.AddAttribute(46, "PositionMode", DropDownPositionMode.Bottom);
        builder.AddAttribute(47, "PositionTarget", "#dropdown-customization-target-container");
        builder.AddAttribute(48, "RestrictionTarget", "#Navigation-DropDown-Customization");
        builder.AddAttribute(49, "CloseMode", DropDownCloseMode.Close);
        builder.AddAttribute(50, "PreventCloseOnPositionTargetClick", true);
        builder.AddAttribute(51, "IsOpen", _exportDropDownOpen);
        builder.AddAttribute(52, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => _exportDropDownOpen = value));
        builder.AddAttribute(53, "ChildContent", (RenderFragment)RenderExportOptions);
        builder.CloseComponent();
    }

    /// <summary>
    /// A full-width Select all checkbox, then a half-width checkbox for each grid column that has a
    /// Name. Unnamed columns, such as the command column appended in RenderGrid, are neither listed
    /// nor toggled.
    /// </summary>
    private void RenderColumnsSelection(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutGroup>(0);
        builder.AddAttribute(1, "Decoration", FormLayoutGroupDecoration.None);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenComponent<DxFormLayoutItem>(0);
            groupBuilder.AddAttribute(1, "ColSpanMd", 12);
            groupBuilder.AddAttribute(2, "ChildContent", (RenderFragment<object>)(_ => itemBuilder =>
            {
                itemBuilder.OpenComponent<DxCheckBox<bool>>(0);
                itemBuilder.AddAttribute(1, "Checked", _selectAllChecked);
                itemBuilder.AddAttribute(2, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => SelectAll(value)));
                itemBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Localization.Localize("SelectAll"))));
                itemBuilder.CloseComponent();
            }));
            groupBuilder.CloseComponent();

            // Reads the columns at render time, so the list follows whatever the caller put in
            // Columns.
            foreach (var column in _grid.GetColumns())
            {
                if (!string.IsNullOrEmpty(column.Name))
                {
                    groupBuilder.OpenComponent<DxFormLayoutItem>(3);
                    groupBuilder.AddAttribute(4, "ColSpanMd", 6);
                    groupBuilder.AddAttribute(5, "ChildContent", (RenderFragment<object>)(_ => itemBuilder =>
                    {
                        itemBuilder.OpenComponent<DxCheckBox<bool>>(0);
                        itemBuilder.AddAttribute(1, "Checked", column.Visible);
                        // A column named UserName gets the id
                        // edit-visibility-column-username-check-box.
                        itemBuilder.AddAttribute(2, "data-testid", "edit-visibility-column-" + column.Name?.ToLower() + "-check-box");
                        // column is a fresh variable per iteration, so each handler toggles its
                        // own column by name.
                        itemBuilder.AddAttribute(3, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => ItemChecked(value, column.Name)));
                        itemBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, column.Caption)));
                        itemBuilder.CloseComponent();
                    }));
                    groupBuilder.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Three rows of option buttons (file type, data range and headers), then the Export button,
    /// which runs ExportData with the current choices.
    /// </summary>
    private void RenderExportOptions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayoutGroup>(0);
        builder.AddAttribute(1, "Decoration", FormLayoutGroupDecoration.None);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenComponent<DxFormLayoutItem>(0);
            groupBuilder.AddAttribute(1, "Caption", Localization.Localize("FileType"));
            groupBuilder.AddAttribute(2, "ColSpanMd", 12);
            groupBuilder.AddAttribute(3, "ChildContent", (RenderFragment<object>)(_ => itemBuilder =>
            {
                // Each click calls the SetFormat overload for its enum, which both records the
                // choice and moves the blue class to this button.
                RenderOptionButton(itemBuilder, 0, "csv-button", _buttonStyleCsv, () => SetFormat(FileType.Csv), Localization.Localize("csv"));
                RenderOptionButton(itemBuilder, 1, "xlsx-button", _buttonStyleXlsx, () => SetFormat(FileType.Xlsx), Localization.Localize("xlsx"));
                RenderOptionButton(itemBuilder, 2, "xls-button", _buttonStyleXls, () => SetFormat(FileType.Xls), Localization.Localize("xls"));
                RenderOptionButton(itemBuilder, 3, "pdf-button", _buttonStylePdf, () => SetFormat(FileType.Pdf), Localization.Localize("pdf"));
            }));
            groupBuilder.CloseComponent();

            groupBuilder.OpenComponent<DxFormLayoutItem>(4);
            groupBuilder.AddAttribute(5, "Caption", Localization.Localize("DataRange"));
            groupBuilder.AddAttribute(6, "ColSpanMd", 12);
            groupBuilder.AddAttribute(7, "ChildContent", (RenderFragment<object>)(_ => itemBuilder =>
            {
                RenderOptionButton(itemBuilder, 0, "current-page-button", _buttonStyleCurrentPage, () => SetFormat(DataRange.CurrentPage), Localization.Localize("CurrentPage"));
                RenderOptionButton(itemBuilder, 1, "every-page-button", _buttonStyleEveryPage, () => SetFormat(DataRange.EveryPage), Localization.Localize("EveryPage"));
            }));
            groupBuilder.CloseComponent();

            groupBuilder.OpenComponent<DxFormLayoutItem>(8);
            groupBuilder.AddAttribute(9, "Caption", Localization.Localize("AddColumnDescriptions"));
            groupBuilder.AddAttribute(10, "ColSpanMd", 12);
            groupBuilder.AddAttribute(11, "ChildContent", (RenderFragment<object>)(_ => itemBuilder =>
            {
                RenderOptionButton(itemBuilder, 0, "yes-header-button", _buttonStyleYes, () => SetFormat(YesNo.Yes), Localization.Localize("Yes"));
                RenderOptionButton(itemBuilder, 1, "no-header-button", _buttonStyleNo, () => SetFormat(YesNo.No), Localization.Localize("No"));
            }));
            groupBuilder.CloseComponent();

            groupBuilder.OpenComponent<DxFormLayoutItem>(12);
            groupBuilder.AddAttribute(13, "ColSpanMd", 12);
            groupBuilder.AddAttribute(14, "ChildContent", (RenderFragment<object>)(_ => itemBuilder =>
            {
                itemBuilder.OpenComponent<DxButton>(0);
                itemBuilder.AddAttribute(1, "data-testid", "export-button");
                itemBuilder.AddAttribute(2, "CssClass", "");
                itemBuilder.AddAttribute(3, "Text", Localization.Localize("Export"));
                itemBuilder.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ExportData));
                itemBuilder.CloseComponent();
            }));
            groupBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// OpenRegion gives the button its own sequence scope, so the fixed numbers 0 to 4 below can be
    /// reused across several calls in one fragment, told apart by the sequence passed in.
    /// </summary>
    private void RenderOptionButton(RenderTreeBuilder builder, int sequence, string testId, string cssClass, Action onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DxButton>(0);
        builder.AddAttribute(1, "data-testid", testId);
        builder.AddAttribute(2, "CssClass", cssClass);
        builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(4, "Text", text);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The grid shows 10 rows per page, with pager and page-size selector at the top, a filter row,
    /// sorting and form-based editing; its edit events go to the forwarding methods.
    /// </summary>
    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxGrid>(0);
        builder.AddAttribute(1, "Data", Data);
        builder.AddAttribute(2, "AllowSort", true);
        builder.AddAttribute(3, "PageSize", 10);
        builder.AddAttribute(4, "PagerPosition", GridPagerPosition.Top);
        builder.AddAttribute(5, "PageSizeSelectorVisible", true);
        builder.AddAttribute(6, "EditStart", EventCallback.Factory.Create<GridEditStartEventArgs>(this, OnEditStart));
        builder.AddAttribute(7, "EditModelSaving", EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, OnModelSaving));
        builder.AddAttribute(8, "ShowFilterRow", true);
        // Adds test ids to rows and cells; see OnCustomizeGridElement.
        builder.AddAttribute(9, "CustomizeElement", new Action<GridCustomizeElementEventArgs>(OnCustomizeGridElement));
        builder.AddAttribute(10, "EditMode", GridEditMode.EditForm);
        builder.AddAttribute(11, "Columns", (RenderFragment)(columnsBuilder =>
        {
            // The caller's columns come first, then a command column whose built-in buttons are
            // hidden and replaced by one edit link per row.
            columnsBuilder.AddContent(0, Columns);
            columnsBuilder.OpenComponent<DxGridCommandColumn>(1);
            columnsBuilder.AddAttribute(2, "EditButtonVisible", false);
            columnsBuilder.AddAttribute(3, "DeleteButtonVisible", false);
            columnsBuilder.AddAttribute(4, "NewButtonVisible", false);
            columnsBuilder.AddAttribute(5, "CellDisplayTemplate", (RenderFragment<GridCommandColumnCellDisplayTemplateContext>)(commandContext => cellBuilder =>
            {
                cellBuilder.OpenComponent<DxButton>(0);
                cellBuilder.AddAttribute(1, "RenderStyle", ButtonRenderStyle.Link);
                cellBuilder.AddAttribute(2, "RenderStyleMode", ButtonRenderStyleMode.Text);
                cellBuilder.AddAttribute(3, "Text", Localization.Localize("edit"));
                cellBuilder.AddAttribute(4, "data-testid", $"start-edit-{commandContext.VisibleIndex}-button");
                // The lambda reads _grid at click time, when the reference is set, and starts
                // editing the row by its visible index.
                cellBuilder.AddAttribute(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => _grid.StartEditRowAsync(commandContext.VisibleIndex)));
                cellBuilder.CloseComponent();
            }));
            columnsBuilder.CloseComponent();
        }));
        builder.AddAttribute(12, "EditFormTemplate", (RenderFragment<GridEditFormTemplateContext>)(editFormContext => formBuilder =>
        {
            // Without a caller template, the form content stays empty.
            if (EditFormTemplate != null)
            {
                formBuilder.AddContent(0, EditFormTemplate(editFormContext));
            }
        }));
        // Runs after the grid has rendered, which is why _grid is still null during the first pass
        // through RenderToolbar.
        builder.AddComponentReferenceCapture(13, value => _grid = (DxGrid)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// On the first render the grid reference has just been captured, so the flag is raised and a
    /// second render is requested to show the filter component.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            _gridInitialized = true;

            StateHasChanged();
        }

        // Select all counts as checked only when every named column is visible, and All gives true
        // when there are none. The field is written after rendering, so the checkbox shows it on
        // the next render.
        _selectAllChecked = _grid.GetColumns()
            .Where(x => !string.IsNullOrEmpty(x.Name))
            .All(x => x.Visible);
    }

    /// <summary>
    /// Exports with the choices held in the option fields. For the grid's exporters, rowExporting
    /// cancels every row not on the current page when CurrentPage is chosen; with EveryPage it
    /// cancels none.
    /// </summary>
    private async Task ExportData()
    {
        // The rows on the grid's current page, by their visible indices; with CurrentPage every
        // export keeps only these.
        var firstIndex = _grid.PageIndex * _grid.PageSize;
        // With PageIndex 2, PageSize 10 and 25 visible rows, firstIndex is 20 and the count is
        // Clamp(5, 0, 10) = 5, giving indices 20 to 24. A page past the end clamps the count to 0.
        var pageItems = Enumerable.Range(firstIndex, Math.Clamp(_grid.GetVisibleRowCount() - firstIndex, 0, _grid.PageSize))
            .Select(_grid.GetDataItem).ToList();
        // Contains compares with the items' Equals, which is reference equality unless TItem
        // overrides it.
        Action<GridRowExportingEventArgs> rowExporting = e => e.Cancel = _selectedDataRange == DataRange.CurrentPage && !pageItems.Contains(e.DataItem);

        // A file type outside these four cases exports nothing.
        switch (_selectedType)
        {
            case FileType.Csv:
                
                // With headers, the grid's own CSV exporter writes the file in UTF-8, under a name
                // stamped with the local time to the second.
                if(_selectedYesNo == YesNo.Yes)
                    await _grid.ExportToCsvAsync(fileName: $"export-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}", new GridCsvExportOptions()
                    {
                        Encoding = Encoding.UTF8,
                        RowExporting = rowExporting,
                    });
                else
                {
                    // Generate CSV content without headers
                    var csv = new StringBuilder();

                    // The headerless CSV path reads TItem by reflection, so it writes what GetProperties
                    // yields whatever the column visibility: the current page's items, or with EveryPage
                    // every record in Data whatever the filter or sort.
                    var properties = GetProperties(typeof(TItem));

                    // pageItems already holds objects, and Data is cast so that both branches of
                    // the conditional have the same element type.
                    foreach (var item in _selectedDataRange == DataRange.CurrentPage ? pageItems : Data.Cast<object>())
                    {
                        var values = new List<string>();
                        foreach (var prop in properties)
                        {
                            // A nested value is read through its parent properties; a null parent
                            // gives an empty field.
                            var value = prop.Aggregate((object)item, (parent, p) => parent == null ? null : p.GetValue(parent));
                            values.Add(FormatValueForCsv(value));
                        }
                        // Fields are joined with a semicolon; FormatValueForCsv quotes those that
                        // hold one.
                        csv.AppendLine(string.Join(";", values));
                    }

                    // Call JavaScript to download the CSV file
                    await JsRuntime.InvokeVoidAsync(
                        "downloadFile",
                        $"export-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv",
                        csv.ToString());
                }

                break;
            case FileType.Xls:

                // The header row follows the Yes/No choice, and rows are filtered by the same
                // rowExporting as the other exporters.
                await _grid.ExportToXlsAsync(fileName: $"export-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}", new GridXlExportOptions()
                {
                    ExportColumnHeaders = _selectedYesNo == YesNo.Yes,
                    RowExporting = rowExporting,
                });
                break;
            case FileType.Xlsx:

                await _grid.ExportToXlsxAsync(fileName: $"export-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}", new GridXlExportOptions()
                {
                    ExportColumnHeaders = _selectedYesNo == YesNo.Yes,
                    RowExporting = rowExporting,
                });
                break;
            case FileType.Pdf:
                // The PDF options get no header setting, so the Yes/No choice does not change this
                // export.
                await _grid.ExportToPdfAsync(fileName: $"export-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}", new GridPdfExportOptions()
                {
                    RowExporting = rowExporting,
                });
                break;
        }
    }

    /// <summary>
    /// Null becomes an empty field; anything else uses its ToString(), so numbers and dates follow
    /// the current culture's formatting. A value holding ';', '"' or a line break is quoted, its
    /// quotes doubled.
    /// </summary>
    private string FormatValueForCsv(object value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        string formattedValue = value.ToString();

        // Both '\r' and '\n' are checked, so either line-ending character inside a value gets the
        // field quoted.
        if (formattedValue.IndexOfAny(new[] { ';', '"', '\n', '\r' }) >= 0)
        {
            // A value of say "hi" becomes "say ""hi""" with the outer quotes added.
            formattedValue = $"\"{formattedValue.Replace("\"", "\"\"")}\"";
        }

        return formattedValue;
    }

    /// <summary>
    /// Flattens a type into leaf properties. Value types (numbers, dates, enums, Guids, nullables)
    /// and string are kept; collections, and classes already on the path from the top-level type,
    /// are left out; any other property type is expanded into its own public instance properties,
    /// depth first, in declaration order. Indexers are skipped. Example: an item with Id (int) and
    /// Address { Street (string), Zip (int) } yields Id, Street, Zip. Each comes as its path from
    /// the top-level type: [Id], [Address, Street], [Address, Zip].
    /// </summary>
    private IEnumerable<PropertyInfo[]> GetProperties(Type type, Type[] path = null)
    {
        var properties = new List<PropertyInfo[]>();
        // A fresh array per call holds only the types from the top-level type down to this one, so
        // the cycle check covers ancestors, not siblings. A type with HomeAddress and WorkAddress,
        // both of type Address, gets both expanded.
        path = (path ?? Type.EmptyTypes).Append(type).ToArray();

        // Iterate through all properties of the type
        foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
        {
            // Check if the property is a value type or a string
            if (prop.PropertyType.IsValueType || prop.PropertyType == typeof(string))
            {
                // A leaf is a one-element path.
                properties.Add(new[] { prop });
            }
            else if (!typeof(System.Collections.IEnumerable).IsAssignableFrom(prop.PropertyType) && !path.Contains(prop.PropertyType))
            {
                // Recursively get properties of the nested class
                var nestedProperties = GetProperties(prop.PropertyType, path);
                foreach (var nestedProp in nestedProperties)
                {
                    // Each nested path gets this property in front, so ExportData can walk it from
                    // the top-level item down.
                    properties.Add(nestedProp.Prepend(prop).ToArray());
                }
            }
        }

        return properties;
    }

    /// <summary>
    /// Opens the grid's edit form for a new row.
    /// </summary>
    private void CreateNewRow()
    {
        _grid.StartEditNewRowAsync();
    }

    /// <summary>
    /// Records the chosen file type and resets all four buttons to white before marking one blue,
    /// so a known value leaves exactly one blue button and any other value leaves none.
    /// </summary>
    private void SetFormat(FileType fileType)
    {
        _selectedType = fileType;
        _buttonStyleCsv = "white-button";
        _buttonStyleXlsx = "white-button";
        _buttonStyleXls = "white-button";
        _buttonStylePdf = "white-button";

        switch (fileType)
        {
            case FileType.Csv:
                _buttonStyleCsv = "blue-button";
                break;
            case FileType.Xlsx:
                _buttonStyleXlsx = "blue-button";
                break;
            case FileType.Xls:
                _buttonStyleXls = "blue-button";
                break;
            case FileType.Pdf:
                _buttonStylePdf = "blue-button";
                break;
            default:

                _buttonStyleCsv = "white-button";
                _buttonStyleXlsx = "white-button";
                _buttonStyleXls = "white-button";
                _buttonStylePdf = "white-button";

                break;
        }
    }

    /// <summary>
    /// Same reset-then-mark pattern for the data range buttons.
    /// </summary>
    private void SetFormat(DataRange dataRange)
    {
        _selectedDataRange = dataRange;
        _buttonStyleCurrentPage = "white-button";
        _buttonStyleEveryPage = "white-button";

        switch (dataRange)
        {
            case DataRange.CurrentPage:
                _buttonStyleCurrentPage = "blue-button";
                break;
            case DataRange.EveryPage:
                _buttonStyleEveryPage = "blue-button";
                break;
            default:
                _buttonStyleCurrentPage = "white-button";
                _buttonStyleEveryPage = "white-button";
                break;
        }
    }

    /// <summary>
    /// Same pattern for the header buttons; ExportData reads _selectedYesNo for the CSV, XLS and
    /// XLSX exports.
    /// </summary>
    private void SetFormat(YesNo yesNo)
    {
        _selectedYesNo = yesNo;
        _buttonStyleYes = "white-button";
        _buttonStyleNo = "white-button";

        switch (yesNo)
        {
            case YesNo.No:
                _buttonStyleNo = "blue-button";
                break;
            case YesNo.Yes:
                _buttonStyleYes = "blue-button";
                break;
            default:
                _buttonStyleYes = "white-button";
                _buttonStyleNo = "white-button";
                break;
        }
    }

    /// <summary>
    /// A row at visible index 3 gets grid-row-3, and its cell in a column named Email gets
    /// grid-cell-3-email. A column without a Name leaves the id ending in a dash.
    /// </summary>
    private void OnCustomizeGridElement(GridCustomizeElementEventArgs e)
    {
        switch (e.ElementType)
        {
            case GridElementType.DataRow:
                e.Attributes["data-testid"] = $"grid-row-{e.VisibleIndex}";
                break;
            case GridElementType.DataCell:
                e.Attributes["data-testid"] = $"grid-cell-{e.VisibleIndex}-{e.Column.Name?.ToLower()}";
                break;
        }
    }

    /// <summary>
    /// Shows or hides the data column with the given name. BeginUpdate and EndUpdate batch the
    /// change into one grid update, and the finally block ends the batch even if a step throws.
    /// </summary>
    private void ItemChecked(bool value, string columnName)
    {
        _grid.BeginUpdate();

        try
        {
            // Unchecking any column clears Select all at once. Checking one leaves the field to
            // OnAfterRender, which sets it only when all named columns are visible.
            if (!value)
                _selectAllChecked = false;


            foreach (var gridColumn in _grid.GetColumns())
            {
                // columnName comes from a column listed in the dropdown, so it is non-empty.
                // Equals here is case-sensitive, only DxGridDataColumn instances qualify, and the
                // first match ends the search.
                if (gridColumn is DxGridDataColumn column && columnName.Equals(column.Name))
                {
                    column.Visible = value;
                    break;
                }
            }

        }
        finally
        {
            _grid.EndUpdate();
        }
    }
    /// <summary>
    /// Applies one visibility to every named column, leaving unnamed ones such as the command
    /// column as they are, inside an update batch like ItemChecked's.
    /// </summary>
    private void SelectAll(bool value)
    {
        _grid.BeginUpdate();

        try
        {
            _selectAllChecked = value;

            foreach(IGridColumn column in _grid.GetColumns())
            {
                if (!string.IsNullOrEmpty(column.Name))
                    column.Visible = value;
            }

        }
        finally
        {
            _grid.EndUpdate() ;
        }
    }
}
