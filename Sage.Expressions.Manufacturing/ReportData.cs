/*
 * Tests whether a value appears in a comma-separated list, ignoring case, for use in report
 * expressions.
 */
using System;
using System.ComponentModel;

namespace Sage.Expressions.Manufacturing
{
    [FunctionLibrary]
    public class ReportData
    {

        #region Method Public Functions
        [Description("Determines if the specified value exists in the list of values.")]
        public bool Mfg50IsOneOf(string value, string valueList)
        {
            // Entries are not trimmed, so in "A, B" the second entry is " B", which matches " b"
            // but not "b".
            foreach (string entry in valueList.Split(','))
            {
                // Both sides are lowercased, so "abc" matches "ABC".
                if (entry.ToLower() == value.ToLower())
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

    }
}
