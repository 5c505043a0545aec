// Stand-in for DevExpress Blazor, written from this project's calls: the form layout, as plain divs.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

public enum FormLayoutGroupDecoration
{
    None
}

public class DxFormLayout : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", "dxbl-fl");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}

public class DxFormLayoutGroup : ComponentBase
{
    [Parameter] public FormLayoutGroupDecoration Decoration { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "style", "display: flex; flex-wrap: wrap;");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}

public class DxFormLayoutItem : ComponentBase
{
    [Parameter] public string Caption { get; set; }
    [Parameter] public int ColSpanMd { get; set; } = 12;
    [Parameter] public RenderFragment<object> ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        // Width is always ColSpanMd twelfths of the row (6 gives 50%) at every screen width.
        // DevExpress applies ColSpanMd only on medium and wider screens.
        builder.AddAttribute(2, "style", $"width: {ColSpanMd * 100 / 12}%; padding: 4px; box-sizing: border-box;");
        if (!string.IsNullOrEmpty(Caption))
        {
            builder.OpenElement(3, "label");
            builder.AddContent(4, Caption);
            builder.CloseElement();
        }
        builder.AddContent(5, ChildContent?.Invoke(null));
        builder.CloseElement();
    }
}
