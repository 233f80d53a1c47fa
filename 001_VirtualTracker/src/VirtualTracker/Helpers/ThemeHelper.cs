/*
 * Copies one theme's named colours into Application.Current.Resources as Color values. SetAppTheme
 * can run repeatedly, and each run overwrites the same keys.
 */
using System.Collections.Generic;
using VirtualTracker.Enums;
using Xamarin.Forms;

namespace VirtualTracker.Helpers
{
    /// <summary>
    /// Puts a theme's colours into the application's resources, where pages and view models look them up by key.
    /// </summary>
    public static class ThemeHelper
    {
        /// <summary>
        /// Only ProvidenceBlue has an entry, so SetAppTheme does nothing for any other Theme value.
        /// </summary>
        private static readonly Dictionary<Theme, Dictionary<string, string>> Themes = new Dictionary<Theme, Dictionary<string, string>>
        {
            {
                Theme.ProvidenceBlue, new Dictionary<string, string>
                {
                    { "Primary", "#00338e" },
                    { "PrimaryText", "#00338e" },
                    { "SecondaryText", "#5f6369" },
                    { "TertiaryText", "#8c9196" },
                    { "TextColor", "#002454" },
                    { "navy", "#002454" },
                    { "White", "#ffffff" },
                    { "Yellow", "#ffc72c" },
                    { "DateBlue", "#0066cc" },
                    { "Complete", "#00338e" },
                    { "Locked", "#6e7378" },
                    { "Verifying", "#f2a900" }
                }
            }
        };

        public static void SetAppTheme(Theme theme)
        {
            var resources = Application.Current?.Resources;
            // Returns silently when there is no running application or the theme is unknown,
            // leaving the resources as they were.
            if (resources == null || !Themes.TryGetValue(theme, out var colors))
            {
                return;
            }
            foreach (var color in colors)
            {
                // Assigning by key adds or replaces one entry, and resource keys not in the table
                // stay untouched; e.g. "Primary" becomes Color.FromHex("#00338e").
                resources[color.Key] = Color.FromHex(color.Value);
            }
        }
    }
}
