/*
 * Checks that Localization.Localize returns the key until a string localizer is given, then the
 * resource text, with the key itself for unknown keys.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using TD_LANLEREX_AdminTool.Resources.Localization;

namespace TD_RazorSharedComponents.Tests;

public class LocalizationTests
{
    [Fact]
    public void LocalizeGivesTheResourceTextOnceInitialized()
    {
        // Initialized with null, Localize gives back the key unchanged.
        Localization.Initialize(null);
        Assert.Equal("failSave", Localization.Localize("failSave"));

        var factory = new ResourceManagerStringLocalizerFactory(Options.Create(new LocalizationOptions()), NullLoggerFactory.Instance);
        Localization.Initialize(new StringLocalizer<Resource>(factory));
        Assert.Equal("Saving failed", Localization.Localize("failSave"));
        // An unknown key comes back as itself, not as an error.
        Assert.Equal("NoSuchKey", Localization.Localize("NoSuchKey"));
        Assert.Equal("", Localization.Localize(""));
    }
}
