// Stand-in for DevExpress Blazor, written from this project's calls: button, drop-down and check box.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor;

public enum ButtonRenderStyle
{
    Link
}

public enum ButtonRenderStyleMode
{
    Text
}

public enum DropDownPositionMode
{
    Bottom
}

public enum DropDownCloseMode
{
    Close
}

public class DxButton : ComponentBase
{
    [Parameter] public string Text { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string IconCssClass { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> Click { get; set; }
    [Parameter] public ButtonRenderStyle? RenderStyle { get; set; }
    [Parameter] public ButtonRenderStyleMode? RenderStyleMode { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "class", $"dxbl-btn {RenderStyle} {RenderStyleMode} {CssClass}");
        builder.AddAttribute(4, "onclick", Click);
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", IconCssClass);
        builder.CloseElement();
        builder.AddContent(7, Text);
        builder.CloseElement();
    }
}

/// <summary>
/// Shows its content over the page, below where it stands, while IsOpen is set; the host opens
/// and closes it.
/// </summary>
public class DxDropDown : ComponentBase
{
    [Parameter] public string Width { get; set; }
    [Parameter] public DropDownPositionMode PositionMode { get; set; }
    /// <summary>
    /// PositionTarget, RestrictionTarget and PositionMode are never read in this stub. The content
    /// is placed by a fixed CSS offset below where the component stands, not next to the target
    /// element.
    /// </summary>
    [Parameter] public string PositionTarget { get; set; }
    [Parameter] public string RestrictionTarget { get; set; }
    [Parameter] public DropDownCloseMode CloseMode { get; set; }
    [Parameter] public bool PreventCloseOnPositionTargetClick { get; set; }
    [Parameter] public bool IsOpen { get; set; }
    /// <summary>
    /// Never raised in this stub, which does not close on outside clicks; the DevExpress drop-down
    /// raises it when it closes itself.
    /// </summary>
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
        {
            return;
        }
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", "dxbl-dropdown");
        builder.AddAttribute(3, "style", $"position: absolute; z-index: 10; margin-top: 2.5em; width: {Width}; background: white; border: 1px solid #d9dfe8; padding: 8px;");
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}

public class DxCheckBox<T> : ComponentBase
{
    [Parameter] public T Checked { get; set; }
    [Parameter] public EventCallback<T> CheckedChanged { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddMultipleAttributes(1, Attributes);
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "checked", Equals(Checked, true));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CheckedChanged.InvokeAsync((T)(object)(bool)e.Value)));
        builder.CloseElement();
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }
}
