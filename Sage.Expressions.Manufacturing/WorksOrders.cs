/*
 * Formats operation times for works orders as "H h M m" text. One function scales a per-run time
 * by quantity and reduces it by a shrinkage percentage; the other joins the given hours and
 * minutes unchanged.
 */
using System.ComponentModel;


namespace Sage.Expressions.Manufacturing
{
    [FunctionLibrary]
    public class WorksOrders
    {

        #region Method Public Functions

        [Description("Calculates the run time for an operation taking into account Shrinkage.")]
        public string Mfg50CalculateOperationRunTime(double WorksOrderQty, double QtyPerRun, double Hours, double Minutes, double Shrinkage)
        {
            // Total minutes for the whole order; for example, 1 h 30 m with quantity 10 gives 900.
            double runtime = ((Hours * 60) + Minutes) * WorksOrderQty;
            // A zero QtyPerRun skips the division and treats the order as one run; with 5 per run,
            // 900 becomes 180.
            if (QtyPerRun != 0)
            {
                runtime /= QtyPerRun;
            }

            // Shrinkage is a percentage taken off, so 180 with 10 becomes 162.
            runtime -= (runtime / 100) * Shrinkage;
            // Fractional minutes are dropped; 162 gives 42 minutes and 2 hours, so the result is
            // "2 h 42 m".
            int Mins = (int)runtime % 60;
            int Hrs = (int)(runtime - Mins) / 60;

            return Hrs.ToString() + " h " + Mins.ToString() + " m";
        }

        [Description("Creates a string representation of the setup time in the format xx h xx m.")]
        public string Mfg50ConvertSetupToString(double Hours, double Minutes)
        {
            // Values are printed as given, with no carry from minutes to hours, so 1 and 90 give
            // "1 h 90 m".
            return Hours.ToString() + " h " + Minutes.ToString() + " m";
        }


        #endregion
    }
}
