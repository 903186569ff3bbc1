namespace Torbelio.Structure.Detailing;

/// <summary>The rules the detailing follows, after ACI 318: bar sizes in whole millimetres, every
/// other length in metres.</summary>
public sealed class DetailingRules
{
    /// <summary>The bar sizes to choose from, in mm.</summary>
    public List<int> Sizes { get; set; } = new() { 10, 12, 16, 20, 25, 32 };
    public int StirrupBar { get; set; } = 10;
    public int BeamMinBar { get; set; } = 12;
    public int ColumnMinBar { get; set; } = 16;
    public int SideBar { get; set; } = 12;
    /// <summary>The smaller bars an extra's remainder may take; null takes the sizes from the beam minimum up.</summary>
    public List<int>? SmallBars { get; set; }
    /// <summary>Main bar size by beam width; null judges the width by <see cref="BarsPerMetreWidth"/>.</summary>
    public List<BarByWidth>? BeamBars { get; set; }

    /// <summary>Cover to the stirrups (ACI 20.5.1.3.1: 40 mm for beams and columns not exposed).</summary>
    public double BeamCover { get; set; } = 0.04;
    public double ColumnCover { get; set; } = 0.04;
    /// <summary>A stirrup's hook in stirrup diameters: 10 × Ø8 gives 0.08.</summary>
    public double StirrupHookDiameters { get; set; } = 10;
    /// <summary>Skin bars on a frame beam this deep (ACI 9.7.2.3: h over 900 mm).</summary>
    public double SideBarsFromDepth { get; set; } = 0.9;
    /// <summary>The longest span between tied bars (ACI 18.7.5.2: 350 mm).</summary>
    public double MaxUntiedSpan { get; set; } = 0.35;
    public double BarsPerMetreWidth { get; set; } = 12;
    /// <summary>Two bars top and bottom at the least (ACI 18.6.3.1).</summary>
    public int MinBeamBars { get; set; } = 2;
    /// <summary>The least clear gap between bars (ACI 25.2.1: 25 mm).</summary>
    public double MinBarGap { get; set; } = 0.025;
    public double SmallBarShare { get; set; } = 0.5;
    public double TopExtraFraction { get; set; } = 0.3;

    public double MinStirrupSpacing { get; set; } = 0.075;
    public double BeamEndSpacing { get; set; } = 0.15;
    public double BeamMidSpacing { get; set; } = 0.3;
    /// <summary>The beam's end zone, in beam depths from the column face (ACI 18.6.4.1: 2h).</summary>
    public double BeamEndZoneDepths { get; set; } = 2;
    /// <summary>The first stirrup or tie from the face (ACI 18.6.4.4: 50 mm).</summary>
    public double FirstStirrup { get; set; } = 0.05;
    /// <summary>A column's end zone at the least (ACI 18.7.5.1: 450 mm).</summary>
    public double ColumnZoneMin { get; set; } = 0.45;
    /// <summary>The tie spacing in a column's end zone at the most (ACI 18.7.5.3: 150 mm).</summary>
    public double ColumnZoneSpacing { get; set; } = 0.15;
    public double ColumnMidSpacing { get; set; } = 0.3;
    /// <summary>A special moment frame, with ACI 18's closer spacings.</summary>
    public bool Special { get; set; }

    public double Round { get; set; } = 0.05;
    public double SpacingStep { get; set; } = 0.025;

    /// <summary>Compatibility torsion (ACI 22.7.3.2): a beam that sits on beams only leaves ETABS's
    /// torsion steel out.</summary>
    public bool Torsion { get; set; } = true;

    /// <summary>The slab mesh bar, mm.</summary>
    public int SlabBar { get; set; } = 10;
    /// <summary>The least slab steel over the gross section, each way (ACI 24.4.3.2: 0.0018).</summary>
    public double SlabSteelRatio { get; set; } = 0.0018;
    /// <summary>The slab bar spacing at the most (ACI 8.7.2.2: 2h and 450 mm).</summary>
    public double SlabMaxSpacing { get; set; } = 0.45;
    /// <summary>A floor property this thin carries loads, not a slab to reinforce.</summary>
    public double SlabMinThickness { get; set; } = 0.05;

    /// <summary>
    /// Whether ETABS's torsion steel goes into the line's bars: not for a beam that sits on beams
    /// only while <see cref="Torsion"/> is set, since that torsion is compatibility torsion.
    /// </summary>
    public bool TorsionIn(BeamLine line) => !(Torsion && !line.Frame);

    /// <summary>
    /// The hook, bottom anchorage and column lap of a bar of diameter d (m), for Grade 420 bars in
    /// 28 MPa normal-weight concrete: the 90° hook's tail is 12d (ACI 25.3.1); the development length
    /// is 38d up to Ø19 and 47d above (ACI 25.4.2.3), and 300 mm at the least; the lap is 1.3 of it
    /// (class B, ACI 25.5.2). A Ø20 bar gives 0.24, 0.94 and 1.222.
    /// </summary>
    public Anchorage Lap(double d)
    {
        double ld = Math.Max(0.3, (d <= 0.019 + 1e-9 ? 38 : 47) * d);
        return new Anchorage(12 * d, ld, 1.3 * ld);
    }
}

/// <summary>What a bar needs at its ends: the hook's tail, the anchorage past a face and the column lap, in metres.</summary>
public readonly record struct Anchorage(double Hook, double AnchorBottom, double ColumnLap);

/// <summary>A row of the beam bar table: from this width up (m), this main bar (mm).</summary>
public sealed class BarByWidth
{
    public double MinWidth { get; set; }
    public int Size { get; set; }
}
