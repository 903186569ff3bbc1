namespace Torbelio.Structure.Frames;

/// <summary>What a beam line needs at one station, S metres along it from its Start: Top, Bottom,
/// Torsion and Side (the two side faces together) in m², Shear in m²/m.</summary>
internal sealed class Need
{
    public double S { get; set; }
    public double Top { get; set; }
    public double Bottom { get; set; }
    public double Shear { get; set; }
    public double Torsion { get; set; }
    public double Side { get; set; }
}
