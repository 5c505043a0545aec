/*
 * Builds the app's HTML shell in code rather than in markup. App writes the document, head and
 * body, and puts Routes inside the body. Routes then maps the current address to a page component
 * of this assembly through Router and RouteView.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace TD_GridExample;

/// <summary>
/// The document; its routes run with interactive server rendering, prerendered.
/// </summary>
public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>");
        builder.OpenElement(1, "html");
        builder.AddMarkupContent(2, "<head><meta charset=\"utf-8\" /><base href=\"/\" /></head>");
        builder.OpenElement(3, "body");
        builder.OpenComponent<Routes>(4);
        // The render mode has to come between OpenComponent and CloseComponent, because it applies
        // to the component just opened. Only Routes and what it renders become interactive; the
        // shell around it stays static.
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "<script src=\"_content/DevExpress.Blazor/download.js\"></script><script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();
        builder.CloseElement();
    }
}

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        // Pages are found by their Route attribute in this assembly, for example EmployeesPage at
        // "/".
        builder.AddAttribute(1, "AppAssembly", typeof(Routes).Assembly);
        builder.AddAttribute(2, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => routeBuilder =>
        {
            routeBuilder.OpenComponent<RouteView>(0);
            routeBuilder.AddAttribute(1, "RouteData", routeData);
            routeBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
