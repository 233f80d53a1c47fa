/*
 * Looks up user-facing texts by key in a fixed in-memory table of English strings.
 */
using System.Collections.Generic;

namespace VirtualTracker.Helpers
{
    public class LocalizationResourceManager
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "ViewInstructions_NoControllersChosen", "Choose at least one controller." },
            { "BaseSettingsPage_SDKUpdate", "Updating the SDK..." },
            { "BaseSettingsPage_PluginUpdate", "Updating the plugin..." },
            { "Error_Title", "Error" },
            { "Error_TimeoutException", "The tracker did not answer in time." },
            { "Error_GenericException", "Something went wrong." },
            { "OK", "OK" }
        };

        public string GetValue(string key)
        {
            // An unknown key comes back unchanged, so GetValue("Missing") returns "Missing"; a
            // null key throws ArgumentNullException from the dictionary.
            return Texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
