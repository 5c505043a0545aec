/*
 * Drives TD_DefaultDxGrid through bUnit as a user would: it clicks and changes elements found by
 * their data-testid attributes, then checks the rendered rows or the arguments of the grid's
 * events. Each test builds the grid with RenderGrid over a list of twelve employees and can add
 * event handlers. Export tests read the produced file back from the recorded JavaScript calls,
 * then parse CSV as text, spreadsheets with NPOI and PDF with PdfPig. Export choices clicked
 * before one export stay set for later exports of the same rendered grid.
 */
using Bunit;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using NPOI.SS.UserModel;
using UglyToad.PdfPig;

namespace TD_RazorSharedComponents.Tests;

public class Address
{
    public string Street { get; set; }
    public int Zip { get; set; }
}

public class Employee
{
    public int Id { get; set; }
    public string Name { get; set; }
    public Address Address { get; set; }
    public DayOfWeek Day { get; set; }
    public Guid Key { get; set; }
    public int? Grade { get; set; }
    public Employee Manager { get; set; }
    public List<string> Tags { get; set; }
}

/// <summary>
/// Renders TD_DefaultDxGrid as a host does: data, data columns and an edit form template.
/// </summary>
public class GridTests : BunitContext
{
    /// <summary>
    /// Twelve employees with Ids 0 to 11 and Zip 1000 plus the Id; xUnit makes a new test class
    /// instance per test, so mutations in one test do not reach another.
    /// </summary>
    private readonly List<Employee> _employees = Enumerable.Range(0, 12)
        .Select(i => new Employee { Id = i, Name = $"Name{i}", Address = new Address { Street = $"Street{i}", Zip = 1000 + i } })
        .ToList();

    /// <summary>
    /// Loose mode answers JavaScript calls that were not set up with default values instead of
    /// failing, and still records them in JSInterop.Invocations, where Downloaded reads exported
    /// files.
    /// </summary>
    public GridTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    /// <summary>
    /// The caller's parameters run last, after data, the Id and Name columns and the edit form, so
    /// they add handlers on top of this base setup.
    /// </summary>
    private IRenderedComponent<TD_DefaultDxGrid<Employee>> RenderGrid(Action<ComponentParameterCollectionBuilder<TD_DefaultDxGrid<Employee>>> parameters = null) =>
        Render<TD_DefaultDxGrid<Employee>>(p =>
        {
            p.Add(x => x.Data, _employees);
            p.Add(x => x.Columns, builder =>
            {
                foreach (var field in new[] { "Id", "Name" })
                {
                    builder.OpenComponent<DxGridDataColumn>(0);
                    builder.AddAttribute(1, "FieldName", field);
                    builder.AddAttribute(2, "Name", field);
                    builder.AddAttribute(3, "Caption", field);
                    builder.CloseComponent();
                }
            });
            p.Add(x => x.EditFormTemplate, context => builder =>
            {
                builder.OpenElement(0, "input");
                builder.AddAttribute(1, "data-testid", "edit-name");
                // The cast gives the lambda a concrete delegate type for AddAttribute; the handler
                // writes into the form's EditModel, not into the row's DataItem.
                builder.AddAttribute(2, "onchange", (Action<ChangeEventArgs>)(e => ((Employee)context.EditModel).Name = (string)e.Value));
                builder.CloseElement();
            });
            parameters?.Invoke(p);
        });

    /// <summary>
    /// Counts rows by the grid-row- prefix of their data-testid, so rows without that prefix are
    /// not counted.
    /// </summary>
    private static int RowCount(IRenderedComponent<TD_DefaultDxGrid<Employee>> cut) => cut.FindAll("tr[data-testid^=grid-row-]").Count;

    [Fact]
    public void ShowsTheFirstPageOfRowsUnderTheirIds()
    {
        var cut = RenderGrid();

        // Ten of the twelve items appear on the first page; cell ids follow grid-cell-{visible
        // index}-{lower-case field}, so visible index 9 holds Id 9 and Name9.
        Assert.Equal(10, RowCount(cut));
        Assert.Equal("Name9", cut.Find("[data-testid=grid-cell-9-name]").TextContent);
        Assert.Equal("9", cut.Find("[data-testid=grid-cell-9-id]").TextContent);
    }

    [Fact]
    public void ColumnChooserHidesAndShowsColumns()
    {
        var cut = RenderGrid();
        cut.Find("[data-testid=edit-columns-button]").Click();

        // Unchecking the Name box hides only the name cells and leaves the Id column.
        cut.Find("[data-testid=edit-visibility-column-name-check-box] input").Change(false);
        Assert.Empty(cut.FindAll("[data-testid=grid-cell-0-name]"));
        Assert.Single(cut.FindAll("[data-testid=grid-cell-0-id]"));

        // The dropdown's own check box acts on every column: false hides Id too, and true below
        // brings both columns back.
        cut.Find("[data-testid=edit-columns-dropdown] input").Change(false);
        Assert.Empty(cut.FindAll("[data-testid=grid-cell-0-id]"));

        cut.Find("[data-testid=edit-columns-dropdown] input").Change(true);
        Assert.Single(cut.FindAll("[data-testid=grid-cell-0-id]"));
        Assert.Single(cut.FindAll("[data-testid=grid-cell-0-name]"));
    }

    [Fact]
    public void CreateSavesANewModel()
    {
        GridEditModelSavingEventArgs saving = null;
        var cut = RenderGrid(p => p.Add(x => x.EditModelSaving, e => saving = e));

        cut.Find("[data-testid=create-new-button]").Click();
        cut.Find("[data-testid=edit-name]").Change("New");
        cut.Find("[data-testid=grid-edit-save-button]").Click();

        // The saving event carries IsNew and an edit model holding the typed text, and the form
        // closes after saving, so the input is gone.
        Assert.True(saving.IsNew);
        Assert.Equal("New", ((Employee)saving.EditModel).Name);
        Assert.Empty(cut.FindAll("[data-testid=edit-name]"));
    }

    [Fact]
    public void EditStartsOnTheRowAndSavesAnEditedCopy()
    {
        GridEditStartEventArgs start = null;
        GridEditModelSavingEventArgs saving = null;
        var cut = RenderGrid(p => p.Add(x => x.EditStart, e => start = e).Add(x => x.EditModelSaving, e => saving = e));

        cut.Find("[data-testid=start-edit-1-button]").Click();
        cut.Find("[data-testid=edit-name]").Change("Changed");
        cut.Find("[data-testid=grid-edit-save-button]").Click();

        // Both events point at the row's original object, while the typed text lands only in the
        // edit model.
        Assert.Same(_employees[1], start.DataItem);
        Assert.Same(_employees[1], saving.DataItem);
        Assert.False(saving.IsNew);
        Assert.Equal("Changed", ((Employee)saving.EditModel).Name);
        // The original row keeps Name1, which shows the form edited a copy that the grid did not
        // write back.
        Assert.Equal("Name1", _employees[1].Name);
    }

    [Fact]
    public void AddFilterKeepsOnlyMatchingRows()
    {
        var cut = RenderGrid();
        cut.Find("[data-testid=add-filter-button]").Click();

        // Confirming before a column is chosen filters nothing and keeps all ten visible rows.
        cut.Find("[data-testid=confirm-filter-button]").Click();
        Assert.Equal(10, RowCount(cut));

        cut.Find("[data-testid=filter-column-select]").Change("Id");
        cut.Find("[data-testid=filter-value-select]").Change("3");
        cut.Find("[data-testid=confirm-filter-button]").Click();

        // Id equal to 3 leaves one row at visible index 0; the filter row input for Id shows the
        // value, and the filter dialog closes.
        Assert.Equal(1, RowCount(cut));
        Assert.Equal("Name3", cut.Find("[data-testid=grid-cell-0-name]").TextContent);
        Assert.Equal("3", cut.Find("[data-testid=filter-row-Id]").GetAttribute("value"));
        Assert.Empty(cut.FindAll("[data-testid=confirm-filter-button]"));
    }

    /// <summary>
    /// Each option name maps to a button with data-testid "{option}-button", clicked in order
    /// before the export button.
    /// </summary>
    private void Export(IRenderedComponent<TD_DefaultDxGrid<Employee>> cut, params string[] options)
    {
        foreach (var option in options)
        {
            cut.Find($"[data-testid={option}-button]").Click();
        }
        cut.Find("[data-testid=export-button]").Click();
    }

    /// <summary>
    /// Gives the second argument of the last recorded call to the named JavaScript function, which
    /// holds the exported content.
    /// </summary>
    private object Downloaded(string function) => JSInterop.Invocations.Last(i => i.Identifier == function).Arguments[1];

    [Fact]
    public void HeaderlessCsvWritesNestedQuotedValuesOfTheChosenRange()
    {
        _employees[0].Name = "Smith; \"Jr\"";
        _employees[0].Day = DayOfWeek.Friday;
        _employees[0].Key = new Guid("00000000-0000-0000-0000-000000000001");
        _employees[0].Grade = 3;
        _employees[0].Manager = _employees[1];
        _employees[0].Tags = ["a"];
        _employees[1].Address = null;
        var cut = RenderGrid();
        cut.Find("[data-testid=show-export-button]").Click();
        // Page 2 shows only Ids 10 and 11, the range a current-page export writes.
        cut.Find("[data-testid=grid-page-2]").Click();

        Export(cut, "no-header");
        // The rows are flattened into Id;Name;Street;Zip;Day;Key;Grade, with the enum by name, an
        // empty Guid and an empty Grade; the text ends with a newline, so Split yields a third,
        // empty string.
        Assert.Equal(["10;Name10;Street10;1010;Sunday;00000000-0000-0000-0000-000000000000;", "11;Name11;Street11;1011;Sunday;00000000-0000-0000-0000-000000000000;", ""], ((string)Downloaded("downloadFile")).Split(Environment.NewLine));

        // The header stays off from the earlier choice, so twelve data lines plus the trailing
        // empty string give 13.
        Export(cut, "every-page");
        var lines = ((string)Downloaded("downloadFile")).Split(Environment.NewLine);
        Assert.Equal(13, lines.Length);
        // The name holds the separator and quotes, so it is wrapped in quotes with inner quotes
        // doubled; Manager and Tags add no fields.
        Assert.Equal("0;\"Smith; \"\"Jr\"\"\";Street0;1000;Friday;00000000-0000-0000-0000-000000000001;3", lines[0]);
        // A null Address leaves both Street and Zip empty.
        Assert.Equal("1;Name1;;;Sunday;00000000-0000-0000-0000-000000000000;", lines[1]);
    }

    [Fact]
    public void GridExportsFollowTheChosenHeadingsAndRange()
    {
        var cut = RenderGrid();
        cut.Find("[data-testid=show-export-button]").Click();

        Export(cut, "yes-header");
        // This export goes through dxBlazorDownload as UTF-8 bytes; the byte order mark is trimmed
        // before splitting, and header, ten rows and the trailing empty string make 12.
        var csv = System.Text.Encoding.UTF8.GetString((byte[])Downloaded("dxBlazorDownload")).TrimStart('\uFEFF').Split(Environment.NewLine);
        Assert.Equal(["Id;Name", "0;Name0"], csv[..2]);
        Assert.Equal(12, csv.Length);

        Export(cut, "xlsx", "no-header");
        var sheet = WorkbookFactory.Create(new MemoryStream((byte[])Downloaded("dxBlazorDownload"))).GetSheetAt(0);
        Assert.Equal(10, sheet.PhysicalNumberOfRows);
        // With no header, row 0 holds the first data row, and its Id reads back as the text "0".
        Assert.Equal("0", sheet.GetRow(0).GetCell(0).StringCellValue);

        Export(cut, "xls", "yes-header", "every-page");
        sheet = WorkbookFactory.Create(new MemoryStream((byte[])Downloaded("dxBlazorDownload"))).GetSheetAt(0);
        // Header plus all twelve rows gives 13 rows.
        Assert.Equal(13, sheet.PhysicalNumberOfRows);
        Assert.Equal("Name", sheet.GetRow(0).GetCell(1).StringCellValue);

        // No new options are clicked, so the PDF keeps the header and every page, which is why
        // Name11 appears.
        Export(cut, "pdf");
        using var pdf = PdfDocument.Open((byte[])Downloaded("dxBlazorDownload"));
        var words = pdf.GetPages().SelectMany(page => page.GetWords()).Select(word => word.Text).ToList();
        Assert.Equal(["Id", "Name", "0", "Name0"], words[..4]);
        Assert.Contains("Name11", words);
    }
}
