using System.Globalization;

namespace Torbelio.Structure.Detailing;

/// <summary>Bar arithmetic: diameters in metres unless an int in mm is given, areas in m².</summary>
internal static class Bars
{
    /// <summary>Metres to whole millimetres: 0.0160001 gives 16.</summary>
    public static int Mm(double metres) => (int)Math.Round(metres * 1000);

    /// <summary>A bar's area from its diameter in metres: 0.020 gives 3.14e-4 m².</summary>
    public static double Area(double diameter) => Math.PI * diameter * diameter / 4;

    /// <summary>A bar's area from its diameter in mm: 12 gives 1.13e-4 m².</summary>
    public static double Area(int diameterMm) => Area(diameterMm / 1000.0);

    /// <summary>Kilograms per metre, steel at 7850 kg/m³: Ø16 weighs 1.58 kg/m.</summary>
    public static double Weight(double diameter) => Area(diameter) * 7850;

    /// <summary>Up to a whole number of steps: 2.01 by 0.05 gives 2.05, and 2.00 stays.</summary>
    public static double Up(double value, double step) => Math.Round(Math.Ceiling(value / step - 1e-9) * step, 6);

    /// <summary>Down to a whole number of steps: 0.149 by 0.025 gives 0.125, and 0.150 stays.</summary>
    public static double Down(double value, double step) => Math.Round(Math.Floor(value / step + 1e-9) * step, 6);
}

/// <summary>Lengths as the drawings write them, in the invariant culture.</summary>
internal static class Labels
{
    /// <summary>A level with its sign: 3 gives "+3.00", −1.5 gives "-1.50" and 0 gives "+0.00".</summary>
    public static string Elev(double m)
    {
        double v = Math.Round(m, 2);
        return (v < 0 ? "-" : "+") + Math.Abs(v).ToString("0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>Metres to two decimals, with no unit: 6.2 gives "6.20".</summary>
    public static string M(double m) => m.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>Millimetres with their unit: 0.45 gives "450 mm".</summary>
    public static string Mm(double m) => Bars.Mm(m).ToString(CultureInfo.InvariantCulture) + " mm";
}
