// Stand-in for DevExpress Blazor, written from this project's calls: grid columns. They render
// nothing themselves; each registers with its grid, in declaration order, and the grid draws it.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor;

public abstract class GridColumnComponent : ComponentBase, IGridColumn
{
    private bool _visible = true;

    [CascadingParameter] public DxGrid Grid { get; set; }
    [Parameter] public string Name { get; set; }
    [Parameter] public string Caption { get; set; }

    [Parameter]
    public bool Visible
    {
        get => _visible;
        set
        {
            if (_visible != value)
            {
                _visible = value;
                Grid?.Refresh();
            }
        }
    }

    protected override void OnInitialized() => Grid.AddColumn(this);
}

public class DxGridDataColumn : GridColumnComponent
{
    [Parameter] public string FieldName { get; set; }
}

public class DxGridCommandColumn : GridColumnComponent
{
    [Parameter] public bool EditButtonVisible { get; set; }
    [Parameter] public bool DeleteButtonVisible { get; set; }
    [Parameter] public bool NewButtonVisible { get; set; }
    [Parameter] public RenderFragment<GridCommandColumnCellDisplayTemplateContext> CellDisplayTemplate { get; set; }
}
