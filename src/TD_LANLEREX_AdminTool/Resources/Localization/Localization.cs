/*
 * Keeps one static string localizer, set through Initialize, so code without injection can
 * translate keys by calling Localize.
 */
using Microsoft.Extensions.Localization;
namespace TD_LANLEREX_AdminTool.Resources.Localization
{
    public static class Localization
    {
        private static IStringLocalizer<Resource> _localization;

        public static void Initialize(IStringLocalizer<Resource> localizer)
        {
            _localization = localizer;
        }

        public static string Localize(string key)
        {
            // A null or empty key gives an empty string.
            if (string.IsNullOrEmpty(key))
            {
                return "";
            }
            // Before Initialize runs, the key itself comes back unchanged.
            return _localization?[key] ?? key;
        }
    }
}
