/*
 * Reads a text value from a fixed current-user registry key, with the caller's section appended as
 * a subkey path.
 */
using Microsoft.Win32;

namespace Sage.Expressions.Manufacturing
{
    [FunctionLibrary]
    public class MfgRegistryExpression
    {
        // PRIVATE DATA MEMBERS ////////////////////////////////////////////////
        private const string _registryPath = "HKEY_CURRENT_USER\\Software\\Sage\\Line 50 Manufacturing";
        public string GetRegistryValue(string section, string key)
        {
            // Adds a leading backslash when absent, so "Options" and "\Options" both name the same
            // subkey under the fixed path.
            if (!section.StartsWith(@"\"))
            {
                section = @"\" + section;
            }
            
            // Registry.GetValue returns null for a missing key, and the empty-string default for a
            // missing value name; the ?? turns both cases into an empty string.
            return (Registry.GetValue(_registryPath + section, key, "") ?? "").ToString();            
        }


        
    }
}
