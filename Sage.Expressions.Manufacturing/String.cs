/*
 * Supplies expressions with a function that builds a run of spaces of a given length.
 */
using System;
using System.ComponentModel;

namespace Sage.Expressions.Manufacturing
{
    [FunctionLibrary]
    public class String
    {

        #region Method Public Functions

        [Description("Returns a string consisting of the specified number of spaces.")]
        public string Mfg50Space(int number)
        {
            // Zero returns an empty string; a negative count makes the string constructor throw
            // ArgumentOutOfRangeException.
            if (number == 0)
            {
                return "";
            }
            else
            {
                return new string(' ', number);
            }
        }

        #endregion
    }
}
