// Stand-in for the host program's UnitService (common controls): converts lengths between
// millimetres and the system unit, millimetres (0, the default) or inches (1).
using System;

namespace Bravevia.Laser.CommonControls
{
    public static class UnitService
    {
        private const double MM_PER_INCH = 25.4;

        public static int UnitSystem { get; set; }

        /// <summary>
        /// Converts a length in unit (only "mm" is known) to the system unit.
        /// </summary>
        public static double MetricToSLU(object value, string unit)
        {
            double millimetres = ToDouble(value, unit);
            return UnitSystem == 1 ? millimetres / MM_PER_INCH : millimetres;
        }

        public static string MetricToSLU_Str(object value, string unit)
        {
            return MetricToSLU(value, unit).ToString("F" + UnitDigits());
        }

        /// <summary>
        /// Converts a length in the system unit to unit (only "mm" is known).
        /// </summary>
        public static double SLUToMetric(object value, string unit)
        {
            double length = ToDouble(value, unit);
            return UnitSystem == 1 ? length * MM_PER_INCH : length;
        }

        public static int UnitDigits()
        {
            return UnitSystem == 1 ? 4 : 2;
        }

        private static double ToDouble(object value, string unit)
        {
            if (unit != "mm")
            {
                throw new ArgumentException("Unknown unit: " + unit, nameof(unit));
            }
            return Convert.ToDouble(value);
        }
    }
}
