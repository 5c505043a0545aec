/*
 * Shows a fixed in-memory list of employees in the shared default grid and lets the user edit rows
 * through a custom form. BuildRenderTree hands TD_DefaultDxGrid four things: the list, four data
 * columns, an edit form and a save callback. The form's inputs write straight into the grid's edit
 * model. OnEditModelSaving then puts that model into the list, either appended with the next Id or
 * in the slot of the row the edit began from.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;
using TD_LANLEREX_AdminTool.Resources.Localization;
using TD_RazorSharedComponents;

namespace TD_GridExample;

public class Employee
{
    public int Id { get; set; }
    public string Name { get; set; }
    public DateTime HiredOn { get; set; }
    public decimal Salary { get; set; }
}

[Route("/")]
public class EmployeesPage : ComponentBase
{
    /// <summary>
    /// Twelve sample rows are derived from their index i. Id is i + 1, the hire year rises by one
    /// per row, and Salary is 2000 + 150·i. For example, i = 2 gives Id 3 and Salary 2300.
    /// </summary>
    private readonly List<Employee> _employees = new[]
        {
            "Anna Novak", "Peter Horvath", "Maria Kovac", "John Smith", "Eva Toth", "Martin Varga",
            "Lucia Balaz", "Tomas Molnar", "Jana Szabo", "David Nagy", "Zuzana Kral", "Michal Lukac"
        }
        .Select((name, i) => new Employee { Id = i + 1, Name = name, HiredOn = new DateTime(2015 + i, 3, 1), Salary = 2000m + 150m * i })
        .ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TD_DefaultDxGrid<Employee>>(0);
        builder.AddAttribute(1, "Header", Localization.Localize("Employees"));
        builder.AddAttribute(2, "Data", _employees);
        builder.AddAttribute(3, "Columns", (RenderFragment)(columnsBuilder =>
        {
            // FieldName must match an Employee property name exactly, because the filter component
            // reads values by reflection on that name.
            RenderColumn(columnsBuilder, 0, "Id", "Id");
            RenderColumn(columnsBuilder, 1, "Name", "Name");
            RenderColumn(columnsBuilder, 2, "HiredOn", "Hired on");
            RenderColumn(columnsBuilder, 3, "Salary", "Salary");
        }));
        builder.AddAttribute(4, "EditFormTemplate", (RenderFragment<GridEditFormTemplateContext>)(context => formBuilder =>
        {
            var employee = (Employee)context.EditModel;
            RenderInput(formBuilder, 0, "Name", "text", employee.Name, value => employee.Name = value);
            RenderInput(formBuilder, 1, "Hired on", "date", employee.HiredOn.ToString("yyyy-MM-dd"),
                value => employee.HiredOn = DateTime.TryParse(value, out var hiredOn) ? hiredOn : employee.HiredOn);
            RenderInput(formBuilder, 2, "Salary", "number", employee.Salary.ToString(CultureInfo.InvariantCulture),
                value => employee.Salary = decimal.TryParse(value, CultureInfo.InvariantCulture, out var salary) ? salary : employee.Salary);
        }));
        builder.AddAttribute(5, "EditModelSaving", EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, OnEditModelSaving));
        builder.CloseComponent();
    }

    private static void RenderColumn(RenderTreeBuilder builder, int sequence, string fieldName, string caption)
    {
        // Each helper call is wrapped in a region, so its inner sequence numbers restart from 0
        // for every column without clashing with the caller's numbers.
        builder.OpenRegion(sequence);
        builder.OpenComponent<DxGridDataColumn>(0);
        builder.AddAttribute(1, "FieldName", fieldName);
        builder.AddAttribute(2, "Name", fieldName);
        builder.AddAttribute(3, "Caption", caption);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void RenderInput(RenderTreeBuilder builder, int sequence, string caption, string type, string value, Action<string> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddContent(1, caption);
        builder.OpenElement(2, "input");
        // The test id carries the input type, for example edit-date-input for the hire date.
        builder.AddAttribute(3, "data-testid", $"edit-{type}-input");
        builder.AddAttribute(4, "type", type);
        builder.AddAttribute(5, "value", value);
        builder.AddAttribute(6, "onchange", (Action<ChangeEventArgs>)(e => setValue((string)e.Value)));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void OnEditModelSaving(GridEditModelSavingEventArgs e)
    {
        var employee = (Employee)e.EditModel;
        if (e.IsNew)
        {
            // A new row gets one more than the largest existing Id: with the twelve seeded rows
            // that is 13. Max would throw on an empty list; the list starts with twelve rows and
            // nothing here removes any.
            employee.Id = _employees.Max(x => x.Id) + 1;
            _employees.Add(employee);
        }
        else
        {
            // DataItem is the row the edit began from, so the edited model takes over that row's
            // slot by reference.
            _employees[_employees.IndexOf((Employee)e.DataItem)] = employee;
        }
    }
}
