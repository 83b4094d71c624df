using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Ralviria.App.Theme;

/// <summary>
/// The palette, as the <c>Application.Resources</c> the app draws from: each named colour under
/// the key its name maps to, in a <c>ThemeDictionaries</c> entry per mode, so a change of theme
/// swaps every window's brushes with no code of our own. The brand accent takes the place of
/// the system's accent colours.
/// </summary>
public static class AppResources
{
    public static void Install(ResourceDictionary resources)
    {
        // Each accent is a 0xRRGGBB value with no alpha; the keys "Light" and "Dark" are the names
        // WinUI looks up for each theme.
        resources.ThemeDictionaries["Light"] = Dictionary(ElementTheme.Light,
            accent: 0xB4_53_09, accentLight: 0xD9_77_06, accentDark: 0x92_40_0E);
        resources.ThemeDictionaries["Dark"] = Dictionary(ElementTheme.Dark,
            accent: 0xD9_77_06, accentLight: 0xF0_97_5A, accentDark: 0xB4_53_09);
    }

    private static ResourceDictionary Dictionary(ElementTheme theme, uint accent, uint accentLight, uint accentDark)
    {
        var dictionary = new ResourceDictionary();
        foreach (var color in Palette.All)
        {
            // Every palette colour gets its own brush per theme, so a brush is never shared
            // between the two dictionaries.
            dictionary[Palette.ResourceKey(color)] = new SolidColorBrush(Palette.Get(color, theme));
        }

        // The brand accent, for every control that draws with the system accent colours.
        dictionary["SystemAccentColor"] = Palette.FromRgb(accent);
        dictionary["SystemAccentColorLight1"] = Palette.FromRgb(accentLight);
        // The three light shades all share one value, as do the three dark shades below.
        dictionary["SystemAccentColorLight2"] = Palette.FromRgb(accentLight);
        dictionary["SystemAccentColorLight3"] = Palette.FromRgb(accentLight);
        dictionary["SystemAccentColorDark1"] = Palette.FromRgb(accentDark);
        dictionary["SystemAccentColorDark2"] = Palette.FromRgb(accentDark);
        dictionary["SystemAccentColorDark3"] = Palette.FromRgb(accentDark);

        return dictionary;
    }
}
