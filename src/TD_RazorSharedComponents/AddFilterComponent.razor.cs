/*
 * Adds a button that opens a drop-down for filtering the grid. There the user picks one of the
 * grid's data columns, then one of the values that column takes in the data, and applies it as an
 * equality filter. Changing the column starts a fresh FilterItem, so the value list is rebuilt
 * from the records for the new field. Confirm looks the chosen text back up among the records to
 * recover the typed value. It then calls Grid.FilterBy, closes the drop-down and resets the
 * pending filter.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections;
using TD_LANLEREX_AdminTool.Models;
using TD_LANLEREX_AdminTool.Resources.Localization;

namespace TD_RazorSharedComponents;

/// <summary>
/// Filters the grid by one value of one data column. Data holds the grid's whole data sequence as
/// its single element; the values offered are the distinct values of the chosen field there.
/// </summary>
public class AddFilterComponent : ComponentBase
{
    [Parameter] public IEnumerable<object> Data { get; set; }
    [Parameter] public DxGrid Grid { get; set; }

    private FilterItem _filter = new();

    private bool _dropDownOpen = false;

    /// <summary>
    /// Unwraps the single inner sequence: Data = [employees] yields the employees. A null Data, or
    /// a null first element, gives an empty sequence.
    /// </summary>
    private IEnumerable<object> Records => ((IEnumerable)Data?.FirstOrDefault())?.Cast<object>() ?? [];

    /// <summary>
    /// Reads the chosen field by its public property name. A missing property or a null record
    /// gives null.
    /// </summary>
    private object ValueOf(object record) => record?.GetType().GetProperty(_filter.Name)?.GetValue(record);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "dropdown-add-filter-container");
        builder.OpenComponent<DxButton>(2);
        builder.AddAttribute(3, "data-testid", "add-filter-button");
        builder.AddAttribute(4, "CssClass", "white-button");
        // Toggles the drop-down. IsOpenChanged below keeps this field in step whenever the
        // drop-down reports a change itself.
        builder.AddAttribute(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dropDownOpen = !_dropDownOpen));
        builder.AddAttribute(6, "Text", Localization.Localize("AddFilter"));
        builder.CloseComponent();

        builder.OpenComponent<DxDropDown>(7);
        builder.AddAttribute(8, "Width", "350px");
        builder.AddAttribute(9, "PositionMode", DropDownPositionMode.Bottom);
        // Anchors the drop-down to the div above by its id, so the id and this selector must stay
        // in agreement.
        builder.AddAttribute(10, "PositionTarget", "#dropdown-add-filter-container");
        builder.AddAttribute(11, "CloseMode", DropDownCloseMode.Close);
        builder.AddAttribute(12, "PreventCloseOnPositionTargetClick", true);
        builder.AddAttribute(13, "IsOpen", _dropDownOpen);
        builder.AddAttribute(14, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => _dropDownOpen = value));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderFilterOptions);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderFilterOptions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "data-testid", "filter-column-select");
        builder.AddAttribute(2, "value", _filter.Name);
        // Choosing a column replaces the whole FilterItem, so a value picked for the previous
        // column is dropped.
        builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _filter = new FilterItem { Name = e.Value?.ToString() ?? "" }));
        builder.OpenElement(4, "option");
        builder.AddAttribute(5, "value", "");
        builder.AddContent(6, Localization.Localize("SelectFilter"));
        builder.CloseElement();
        // Column options are read from the grid's registered columns at render time. Only data
        // columns are offered, since only they have a FieldName.
        foreach (var column in Grid.GetColumns().OfType<DxGridDataColumn>())
        {
            builder.OpenElement(7, "option");
            builder.AddAttribute(8, "value", column.FieldName);
            builder.AddContent(9, column.Caption);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "data-testid", "filter-value-select");
        builder.AddAttribute(12, "value", _filter.Value);
        builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _filter.Value = e.Value?.ToString() ?? ""));
        builder.OpenElement(14, "option");
        builder.AddAttribute(15, "value", "");
        builder.CloseElement();
        if (!string.IsNullOrEmpty(_filter.Name))
        {
            // Values are compared as text: each record's field is turned into a string and
            // duplicates are removed. Two values with the same text therefore share one option,
            // and a null field gives an option with a null value.
            foreach (var value in Records.Select(ValueOf).Select(v => v?.ToString()).Distinct())
            {
                builder.OpenElement(16, "option");
                builder.AddAttribute(17, "value", value);
                builder.AddContent(18, value);
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.OpenComponent<DxButton>(19);
        builder.AddAttribute(20, "data-testid", "confirm-filter-button");
        builder.AddAttribute(21, "CssClass", "blue-button");
        builder.AddAttribute(22, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        builder.AddAttribute(23, "Text", Localization.Localize("Confirm"));
        builder.CloseComponent();
    }

    /// <summary>
    /// Filters by the record's own value, so its type matches the column; does nothing until both a
    /// column and a value are chosen.
    /// </summary>
    private void Confirm()
    {
        if (string.IsNullOrEmpty(_filter.Name) || string.IsNullOrEmpty(_filter.Value))
        {
            return;
        }
        // The chosen text is mapped back to the first record value with that text. A Salary pick
        // of "2300" thus filters by the decimal 2300 rather than by the string. First throws if no
        // record still has that text.
        var value = Records.Select(ValueOf).First(v => v?.ToString() == _filter.Value);
        Grid.FilterBy(_filter.Name, GridFilterRowOperatorType.Equal, value);
        _dropDownOpen = false;
        _filter = new FilterItem();
    }
}
