using System.Globalization;

namespace Torbelio.Structure.Detailing;

/// <summary>The whole detail: every beam line, every column stack, every slab, and the bar list.</summary>
public sealed class Detail
{
    public DetailingRules Rules { get; set; }
    public List<BeamLine> Beams { get; set; } = new();
    public List<ColumnStack> Columns { get; set; } = new();
    public List<ColumnType> ColumnTypes { get; set; } = new();
    public List<SlabMesh> Slabs { get; set; } = new();
    public List<SchedulePosition> Schedule { get; set; } = new();
    public List<string> Notes { get; set; } = new();

    public BeamLine? Beam(string mark) => Beams.FirstOrDefault(b => b.Mark == mark);
    public BeamLine? BeamOf(string memberKey) => Beams.FirstOrDefault(b => b.Members.Contains(memberKey));
    public ColumnStack? ColumnOf(string memberKey) => Columns.FirstOrDefault(c => c.Segments.Any(s => s.Key == memberKey));
}

/// <summary>One beam line: its axis runs from the end of the first span to the far end of the last one, over
///        the supports between them, with every bar of every span on it.</summary>
public sealed class BeamLine
{
    public string Mark { get; set; }                   // "B-1", numbered in plan order
    public double Top { get; set; }
    public string Direction { get; set; }              // "X", "Y" or "other"
    public Point3 Start { get; set; }
    public Point3 End { get; set; }
    public double Length { get; set; }
    public double Width { get; set; }
    public double Depth { get; set; }
    public bool Frame { get; set; }
    public List<string> Members { get; set; } = new();
    public List<BeamSupport> Supports { get; set; } = new();
    public List<BeamSpan> Spans { get; set; } = new();
    public double MainBar { get; set; }                // the section's longitudinal bar, in metres
    public List<BarRun> Bars { get; set; } = new();
    public List<StirrupZone> Stirrups { get; set; } = new();
    public List<string> SameAs { get; set; } = new();  // "B-3 has the same bars" — a short note on the drawing

    /// <summary>The point s metres along the line.</summary>
    public Point3 At(double s)
    {
        // A zero or negative length maps every s to Start instead of dividing by zero.
        var f = Length <= 0 ? 0 : s / Length;
        return new Point3(Start.X + (End.X - Start.X) * f, Start.Y + (End.Y - Start.Y) * f, Start.Z + (End.Z - Start.Z) * f);
    }

    public string Section => $"{Mm(Width)}x{Mm(Depth)}";
    /// <summary>
    /// Metres to whole millimetres, invariant culture: 0.3 gives "300".
    /// </summary>
    private static string Mm(double m) => Math.Round(m * 1000).ToString("0", CultureInfo.InvariantCulture);
}

public sealed class BeamSupport
{
    public double At { get; set; }                     // s along the line, metres
    public double Width { get; set; }
    public string Kind { get; set; }                   // "column", "wall", "beam" or "end" — the drawing's note
    public string By { get; set; }                     // the member or story entity, for the drawing
    public string Grid { get; set; }                   // the nearest grid line, when there is one
    /// <summary>
    /// Left and right are the faces of the support, half its width either side of its centre on the
    /// line.
    /// </summary>
    public double Left => At - Width / 2;
    public double Right => At + Width / 2;
}

public sealed class BeamSpan
{
    public double From { get; set; }                   // s along the line, metres
    public double To { get; set; }
    /// <summary>
    /// The span is measured between support faces, so Clear is the span's face-to-face length.
    /// </summary>
    public double Clear => To - From;
    public double Width { get; set; }
    public double Depth { get; set; }
    public bool Cantilever { get; set; }
}

public sealed class Hook
{
    public int Angle { get; set; }                     // 90 or 180
    public double Length { get; set; }                 // metres
    /// <summary>
    /// Each read returns a new instance, so changing one bar's hook never changes another's.
    /// </summary>
    public static Hook None => new() { Angle = 0 };
}

/// <summary>One lot of bars: how many, how big, where they run, the shape they are bent into.</summary>
public sealed class BarRun
{
    public string Pos { get; set; }                    // "1", for the schedule and the mark
    public int Count { get; set; }
    public double Diameter { get; set; }
    public string Face { get; set; }                   // "top" or "bottom"
    public string Role { get; set; }                   // "main", "extra", "closing", "interior", "continuity", "bottom corner"
    /// <summary>
    /// Layer 1 is the outside row; higher numbers sit further in toward the beam's centre.
    /// </summary>
    public int Layer { get; set; } = 1;                // the row out from the beam's centre: 1 is the outside row
    public double From { get; set; }                   // s along the line, metres, where the straight runs
    public double To { get; set; }
    /// <summary>
    /// Straight leaves out the hooks; Length adds them for the cut length.
    /// </summary>
    public double Straight => To - From;
    public Hook StartHook { get; set; } = Hook.None;
    public Hook EndHook { get; set; } = Hook.None;
    /// <summary>
    /// Set by whoever builds the run, not worked out here, so it has to be kept in step with From,
    /// To and the hooks.
    /// </summary>
    public double Length { get; set; }                 // developed metres, straight run plus both hooks
    public string Why { get; set; }                    // the rule, for the "what is called for, and why" page
    public string Text => $"{Count}Ø{Bars.Mm(Diameter)} L={Bars.Mm(Length)}";
}

/// <summary>One zone of ties: a spacing, where it runs, how many, the bar, and why.</summary>
public sealed class StirrupZone
{
    public string Pos { get; set; }                    // "2"
    public string TiePos { get; set; }                 // the position the schedule's ties are grouped by
    public double From { get; set; }                   // s along the line, metres
    public double To { get; set; }
    /// <summary>
    /// First can be a spacing past From, when an end tie is left to the next zone.
    /// </summary>
    public double First { get; set; }                  // s, metres, of the first tie in this zone
    public double Spacing { get; set; }
    public int Count { get; set; }
    public double Diameter { get; set; }
    public int Legs { get; set; }
    public string Kind { get; set; }                   // "support", "middle", "end", "column zone", "joint"
    public string Why { get; set; }
    public string Text => $"{Count}Ø{Bars.Mm(Diameter)}@{Bars.Mm(Spacing)}";
}

/// <summary>A column: the stacked posts over one point, bottom to top, with the bars kept full length and
///        the ties at the ends, the middle and the beam-column joints.</summary>
public sealed class ColumnStack
{
    public string Mark { get; set; }                   // "C-1", shared by the stacks that are the same
    public string Place { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    /// <summary>
    /// An empty stack reports 0 for both Bottom and Top, not an error.
    /// </summary>
    public double Bottom => Segments.Count == 0 ? 0 : Segments[0].Bottom;
    public double Top => Segments.Count == 0 ? 0 : Segments[^1].Top;
    public List<ColumnSegment> Segments { get; set; } = new();
    public List<BarRun> Bars { get; set; } = new();    // the longitudinal steel, one run per storey
    public List<StirrupZone> Ties { get; set; } = new();
}

/// <summary>One storey of a column: the section, and the bars found in its steel.</summary>
public sealed class ColumnSegment
{
    public string Key { get; set; }
    public string Section { get; set; }
    public double Bottom { get; set; }
    public double Top { get; set; }
    public double B { get; set; }                      // along X
    public double H { get; set; }                      // along Y
    public double Angle { get; set; }                  // ETABS's direction angle, degrees
    public int BarsAlongB { get; set; }                // along X, faces included
    public int BarsAlongH { get; set; }                // along Y, faces included
    public double Diameter { get; set; }               // metres
    public int TieLegsB { get; set; }
    public int TieLegsH { get; set; }
    public double Joint { get; set; }                  // the deepest beam running into it at its top, metres
    public string From { get; set; }                   // "design" or "check" — where the steel came from
    public double Ratio { get; set; }                  // ETABS's P-M-M ratio: 0 where there is no steel at all

    /// <summary>
    /// Corner bars are counted once: 4 bars by 3 bars gives 2(4+3)−4 = 10. If either count is zero,
    /// the total is 0.
    /// </summary>
    public int TotalBars => BarsAlongB <= 0 || BarsAlongH <= 0 ? 0 : 2 * (BarsAlongB + BarsAlongH) - 4;
    public string BarsText => $"{TotalBars}Ø{Bars.Mm(Diameter)}";
}

/// <summary>A slab: its panels, one outline each, tiled with the mesh.</summary>
public sealed class SlabMesh
{
    public string Mark { get; set; }                   // "L1"
    public List<string> Panels { get; set; } = new();
    public double Top { get; set; }
    public double Thickness { get; set; }
    public double Area { get; set; }                   // the plan area, m²
    public double Diameter { get; set; }
    public double Spacing { get; set; }
    public bool TopLayer { get; set; } = true;
    public double Length { get; set; }                 // metres of bar in all its layers
    /// <summary>
    /// Two crossing layers at the bottom, and two more when the top is meshed too.
    /// </summary>
    public int Layers => TopLayer ? 4 : 2;
    public string Text => $"Ø{Bars.Mm(Diameter)}@{Bars.Mm(Spacing)}" + (TopLayer ? " top & bottom" : " bottom");
    public List<Point3> LabelsAt { get; set; } = new();
}

/// <summary>One column mark: how many stacks share it and where they stand.</summary>
public sealed class ColumnType
{
    public string Mark { get; set; }                   // "C-1"
    public int Count { get; set; }
    public List<string> Places { get; set; } = new();
}

/// <summary>One bar position of the schedule.</summary>
public sealed class SchedulePosition
{
    public string Group { get; set; }                  // "beams", "columns" or "slabs"
    public string Pos { get; set; }
    public double Diameter { get; set; }
    public string Shape { get; set; }                  // "straight", "L", "U", "hoop", "tie" or "mesh"
    public double Length { get; set; }                 // piece's length, metres
    public List<double> Dims { get; set; } = new();    // the legs, anticlockwise from its left end, metres
    public int Count { get; set; }
    public double UnitWeight => Bars.Weight(Diameter);
    /// <summary>
    /// Rounded to 0.01 per position, so the schedule's total can differ from the unrounded sum.
    /// </summary>
    public double Weight => Math.Round(Count * Length * UnitWeight, 2);
}
