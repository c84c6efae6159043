/*
 * Exposes to expressions a function returning a date's year; the class name hides the framework
 * type, so System.DateTime is written fully qualified.
 */
using System;
using System.ComponentModel;

namespace Sage.Expressions.Manufacturing
{
    [FunctionLibrary]
    public class DateTime
    {

        #region Method Public Functions

        [Description("Gets the year component of the date.")]
        public int Mfg50Year(System.DateTime date)
        {
            return date.Year;
        }

        #endregion

    }
}
