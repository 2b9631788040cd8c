/*
 * Declares int-backed enums for measurement units and lap-time display formats, each member
 * labelled through a Description attribute.
 */
using System.ComponentModel;

namespace SimHubNordaNor
{
    public enum NordaNorUnit : int
    {
        [Description("-")] None = 0,
        /// <summary>
        /// Members after None take implicit consecutive values, so Rpm is 1 and G is 13; inserting
        /// a member shifts every later value.
        /// </summary>
        [Description("RPM")] Rpm,
        [Description("km/h")] Kmh,
        [Description("mph")] Mph,
        [Description("Litres")] Litres,
        [Description("Gallons")] Gallons,
        [Description("%")] Percent,
        [Description("°C")] Celsius,
        [Description("°F")] Fahrenheit,
        [Description("Bar")] Bar,
        [Description("Psi")] Psi,
        [Description("kPa")] KPa,
        [Description("Metres")] Metres,
        [Description("G")] G,
    }

    public enum NordaNorTimeFormat : int
    {
        /// <summary>
        /// ThreeDecimals is explicitly 2, so a value is not its decimal count.
        /// </summary>
        [Description("mm.ss (4 digits)")] NoDecimals = 0,
        [Description("mm.ss.t (5 digits)")] OneDecimal = 1,
        [Description("mm.ss.ttt (7 digits)")] ThreeDecimals = 2,
    }

}
