namespace Torbelio.Structure;

/// <summary>ETABS's concrete frame design: the code, each beam's stations and ends, each
/// column's envelope, keyed by <see cref="Member.MakeKey"/>.</summary>
public sealed class DesignResults
{
    public string Code { get; set; } = "";
    public List<string> Problems { get; set; } = new();
    public List<BeamDesign> Beams { get; set; } = new();
    public List<ColumnDesign> Columns { get; set; } = new();

    public BeamDesign? Beam(string key) => Beams.FirstOrDefault(b => b.Key == key);
    public ColumnDesign? Column(string key) => Columns.FirstOrDefault(c => c.Key == key);
}

/// <summary>One beam's design: its stations along it from the I end, sorted, and its ends.</summary>
public sealed class BeamDesign
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Story { get; set; } = "";
    public string UniqueName { get; set; } = "";
    public string Section { get; set; } = "";
    public List<BeamStation> Stations { get; set; } = new();
    public List<BeamEnd> Ends { get; set; } = new();
    public List<string> Warnings { get; set; } = new();
    public List<string> Errors { get; set; } = new();

    /// <summary>The end at "I", "J" or "Mid", or null.</summary>
    public BeamEnd? End(string location) => Ends.FirstOrDefault(e => e.Location == location);
}

/// <summary>The steel ETABS asks for at one station, X metres from the I end: areas in m², shear
/// and torsion hoops in m²/m.</summary>
public sealed class BeamStation
{
    public double X { get; set; }
    public double AsTop { get; set; }
    public double AsBottom { get; set; }
    public double AsMinTop { get; set; }
    public double AsMinBottom { get; set; }
    public double Avs { get; set; }
    public double TorsionLong { get; set; }
    public double TorsionHoops { get; set; }
    public double TotalTop { get; set; }
    public double TotalBottom { get; set; }
    public double TotalShear { get; set; }
    public string? ComboTop { get; set; }
    public string? ComboBottom { get; set; }
}

/// <summary>The flexure and shear envelope at one end, "I", "J" or "Mid".</summary>
public sealed class BeamEnd
{
    public string Location { get; set; } = "";
    public double AsTop { get; set; }
    public double AsBottom { get; set; }
    public double MomentTop { get; set; }
    public double MomentBottom { get; set; }
    public double Avs { get; set; }
    public double Shear { get; set; }
}

/// <summary>One column's design, enveloped over its rows: the largest P-M-M ratio and its combo,
/// the largest areas (m²) and shear steel (m²/m).</summary>
public sealed class ColumnDesign
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Story { get; set; } = "";
    public string UniqueName { get; set; } = "";
    public string Section { get; set; } = "";
    public string Option { get; set; } = "";
    public double Ratio { get; set; }
    public string Combo { get; set; } = "";
    public double As { get; set; }
    public double AsMin { get; set; }
    public double AvMajor { get; set; }
    public double AvMinor { get; set; }
    public List<string> Warnings { get; set; } = new();
    public List<string> Errors { get; set; } = new();
}
