namespace Torbelio.Structure;

/// <summary>The model itself as a program hands it over: stories, grids, materials, sections,
/// members, panels and supports, in metres and m², with stresses in MPa.</summary>
public sealed class StructureModel
{
    public SourceInfo? Source { get; set; }
    public List<string> Problems { get; set; } = new();
    public double BaseElevation { get; set; }
    public string BaseName { get; set; } = "Base";
    /// <summary>Bottom to top.</summary>
    public List<Story> Stories { get; set; } = new();
    public List<GridLine> Grids { get; set; } = new();
    public List<Material> Materials { get; set; } = new();
    public List<FrameSection> Sections { get; set; } = new();
    public List<AreaProperty> AreaProperties { get; set; } = new();
    public List<Member> Members { get; set; } = new();
    public List<Panel> Areas { get; set; } = new();
    public List<Support> Supports { get; set; } = new();
    /// <summary>Null until a design has been read.</summary>
    public DesignResults? Design { get; set; }

    /// <summary>
    /// The elevation of a story by name, without regard to case; the base's name gives the base
    /// elevation. An unknown name gives NaN: with "Story1" at 3.0, "story1" gives 3.0 and "Roof" NaN.
    /// </summary>
    public double StoryElevation(string story)
    {
        if (string.Equals(story, BaseName, StringComparison.OrdinalIgnoreCase)) return BaseElevation;
        var s = Stories.FirstOrDefault(x => string.Equals(x.Name, story, StringComparison.OrdinalIgnoreCase));
        return s == null ? double.NaN : s.Elevation;
    }
}

/// <summary>A point in metres.</summary>
public readonly record struct Point3(double X, double Y, double Z);

/// <summary>Where the model came from.</summary>
public sealed class SourceInfo
{
    public string Program { get; set; } = "";
    public string Version { get; set; } = "";
    public string File { get; set; } = "";
    public string Title { get; set; } = "";
    public string Exported { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Units { get; set; } = "";
}

public sealed class Story
{
    public string Name { get; set; } = "";
    public double Elevation { get; set; }
    /// <summary>From the story below, or from the base for the lowest.</summary>
    public double Height { get; set; }
}

/// <summary>A grid line: Axis "X" is the line x = Ordinate, "Y" the line y = Ordinate, and "G" a
/// general line from (X1, Y1) to (X2, Y2).</summary>
public sealed class GridLine
{
    public string Label { get; set; } = "";
    public string Axis { get; set; } = "";
    public double? Ordinate { get; set; }
    public double? X1 { get; set; }
    public double? Y1 { get; set; }
    public double? X2 { get; set; }
    public double? Y2 { get; set; }
    public bool Visible { get; set; } = true;
}

/// <summary>A material; Kind is "concrete", "steel", "rebar", "tendon" or "other". Unit weight in
/// kN/m³, E, Fc, Fy and Fu in MPa, each unset when it could not be read.</summary>
public sealed class Material
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public double? UnitWeight { get; set; }
    public double? E { get; set; }
    public double? Fc { get; set; }
    public double? Fy { get; set; }
    public double? Fu { get; set; }
}

/// <summary>A frame section: Depth is measured along the local 2 axis and Width along the local 3
/// axis, in metres.</summary>
public sealed class FrameSection
{
    public string Name { get; set; } = "";
    public string Material { get; set; } = "";
    public string Shape { get; set; } = "";
    public double Depth { get; set; }
    public double Width { get; set; }
    public double Tf { get; set; }
    public double Tw { get; set; }
    public string? Catalog { get; set; }
    /// <summary>The bars set in a rectangular or circular concrete section; unset otherwise.</summary>
    public ConcreteRebar? Concrete { get; set; }
}

/// <summary>The bars a concrete section carries, as set in the section: lengths in metres and
/// areas in m².</summary>
public sealed class ConcreteRebar
{
    public string Role { get; set; } = "";              // "column" or "beam"
    public string LongMaterial { get; set; } = "";
    public string TieMaterial { get; set; } = "";
    public string Pattern { get; set; } = "";           // "rect" or "circle"
    public double Cover { get; set; }
    public int BarsAlong3 { get; set; }
    public int BarsAlong2 { get; set; }
    public int BarsCircle { get; set; }
    public string BarSize { get; set; } = "";
    public double BarArea { get; set; }
    public double BarDiameter { get; set; }
    public string TieSize { get; set; } = "";
    public double TieDiameter { get; set; }
    public double TieSpacing { get; set; }
    public int TieLegs2 { get; set; }
    public int TieLegs3 { get; set; }
    public bool ToBeDesigned { get; set; }
    public double CoverTop { get; set; }
    public double CoverBottom { get; set; }

    /// <summary>
    /// A rectangle's bars, corner bars counted once: 4 along 2 by 3 along 3 gives 2(4+3)−4 = 10.
    /// A circle, or a rectangle with either count zero, gives 0.
    /// </summary>
    public int TotalBars() => Pattern == "circle" || BarsAlong2 <= 0 || BarsAlong3 <= 0 ? 0 : 2 * (BarsAlong2 + BarsAlong3) - 4;
}

/// <summary>A slab, wall or deck property; Kind is "slab", "wall", "deck" or "other".</summary>
public sealed class AreaProperty
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Material { get; set; } = "";
    public double Thickness { get; set; }
}

/// <summary>A frame member; Kind is "column", "beam", "brace" or "other". A column runs from I at
/// its floor to J at its top.</summary>
public sealed class Member
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Story { get; set; } = "";
    public string Kind { get; set; } = "";
    public string UniqueName { get; set; } = "";
    public string Guid { get; set; } = "";
    public string Section { get; set; } = "";
    public Point3 I { get; set; }
    public Point3 J { get; set; }
    public Point3? OffsetI { get; set; }
    public Point3? OffsetJ { get; set; }
    public double Angle { get; set; }
    public int Cardinal { get; set; } = 10;
    /// <summary>How far the top end sits under its story level; unset when the story's elevation is unknown.</summary>
    public double? Below { get; set; }

    /// <summary>
    /// One key from a label and a story, trimmed, with null read as empty, so a frame and the
    /// design table rows that name it meet: ("B1", "Story2") and (" B1", "Story2 ") both give "B1@Story2".
    /// </summary>
    public static string MakeKey(string? label, string? story) => (label ?? "").Trim() + "@" + (story ?? "").Trim();
}

/// <summary>A floor, wall or opening; Kind is "floor", "wall", "null" or "other". An opening has an
/// empty Property.</summary>
public sealed class Panel
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Story { get; set; } = "";
    public string Kind { get; set; } = "";
    public string UniqueName { get; set; } = "";
    public string Guid { get; set; } = "";
    public string Property { get; set; } = "";
    public bool Opening { get; set; }
    public List<Point3> Points { get; set; } = new();
}

/// <summary>A restrained point: six flags, U1 U2 U3 R1 R2 R3.</summary>
public sealed class Support
{
    public string Point { get; set; } = "";
    public Point3 At { get; set; }
    public bool[] Restraint { get; set; } = new bool[6];
}

/// <summary>How a model sits in a plan: turned by Rotation degrees anticlockwise about the model's
/// origin, then moved by Offset.</summary>
public sealed class Alignment
{
    public double Rotation { get; set; }
    public Point3 Offset { get; set; }

    /// <summary>
    /// The point in the plan: with Rotation 90 and Offset (10, 0, 0), (1, 0, 3) gives (10, 1, 3).
    /// </summary>
    public Point3 Map(Point3 p)
    {
        double r = Rotation * Math.PI / 180.0, c = Math.Cos(r), s = Math.Sin(r);
        return new Point3(Offset.X + p.X * c - p.Y * s, Offset.Y + p.X * s + p.Y * c, Offset.Z + p.Z);
    }
}
