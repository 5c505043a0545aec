using Microsoft.Extensions.Localization;
using TD_GridExample;
using TD_LANLEREX_AdminTool.Resources.Localization;

var builder = WebApplication.CreateBuilder(args);
// Serves the stand-in's download script from the referenced project in any environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddLocalization();

var app = builder.Build();
Localization.Initialize(app.Services.GetRequiredService<IStringLocalizer<Resource>>());
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
