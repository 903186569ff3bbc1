/*
 * Builds a small ETABS frame, edits it, and checks ReadStructure twice: once before design, when
 * the design part only reports a problem, and once after concrete design tables are filled through
 * EditTable. The second read is checked for units, stories, grids, materials, sections, members,
 * areas, supports and the beam and column design results.
 */
using Torbelio.Structure;

namespace Torbelio.Tests.SyviNix;

/// <summary>ReadStructure: the ETABS model as a StructureModel, with ETABS's concrete design tables.</summary>
public class ReadStructureTests
{
    /// <summary>
    /// Values are written with the invariant culture, so 0.0012 keeps its dot on any machine; a
    /// repeated field name makes ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string> Row(params (string Field, object Value)[] cells) =>
        cells.ToDictionary(c => c.Field, c => Convert.ToString(c.Value, System.Globalization.CultureInfo.InvariantCulture)!);

    [Fact]
    public void TheModelIsReadWithItsDesign()
    {
        var (m, a) = EtabsFrame.Build();
        // A column drawn from its top down, and a three-cornered panel after the four-cornered ones.
        Assert.Equal(0, a.FrameObjDelete("CB2-2"));
        Assert.Equal(0, a.FrameObjAddByPoint("B2-7", "B2-3.5", "C40", "CB2-2"));
        Assert.Equal(0, a.AreaObjAddByPoint(new[] { "A1-7", "B1-7", "B2-7" }, "T1", "S150"));
        Assert.Equal(0, a.DesignConcreteSetCode("ACI 318-19"));
        // The design code is set but no design has run, so the design part carries exactly one
        // problem.
        Assert.Contains("no concrete design results", ((StructureModel)a.ReadStructure(true)).Design!.Problems.Single());

        Assert.Equal(0, a.DesignConcreteStartDesign());
        const string code = " - ACI 318-19";
        var beam = new (string, object)[] { ("Story", "Story1"), ("Label", "G1A-1"), ("UniqueName", "G1A-1"), ("DesignSect", "G30x60") };
        Assert.Equal(0, a.EditTable("Concrete Beam Design Summary" + code, null, new()
        {
            Row([.. beam, ("Station", 6), ("AsTop", 0.0012), ("AsBot", 0.0004), ("AsMinTop", 0.0004), ("VRebar", 0.0008), ("WarnMsg", "Shear over limit")]),
            Row([.. beam, ("Station", 0), ("AsTop", 0.0011), ("AsBot", 0.0004), ("AsMinTop", 0.0004), ("VRebar", 0.0008), ("WarnMsg", "Shear over limit")]),
            Row([.. beam, ("Station", 3), ("AsTop", 0.0004), ("AsBot", 0.0008), ("AsMinTop", 0.0004), ("VRebar", 0.0004), ("WarnMsg", "No Message")]),
        }, true).ReturnCode);
        Assert.Equal(0, a.EditTable("Concrete Beam Flexure Envelope" + code, null, new()
            { Row([.. beam, ("Location", "End-I"), ("AsTop", 0.0011), ("MomentTop", -180)]), Row([.. beam, ("Location", "Middle"), ("AsBot", 0.0008)]) }, true).ReturnCode);
        Assert.Equal(0, a.EditTable("Concrete Beam Shear Envelope" + code, null, new()
            { Row([.. beam, ("Location", "End-J"), ("VRebar", 0.0008), ("Shear", 150)]) }, true).ReturnCode);
        var column = new (string, object)[] { ("Story", "Story1"), ("Label", "CA1-1"), ("UniqueName", "CA1-1"), ("DesignSect", "C40"), ("DesignOpt", " Design ") };
        // U2 has the larger ratio, 0.7, so it gives the ratio and the combo. As still comes out as
        // 0.0016 from U1, and each shear area comes from the only row that has it: 0.0003 major
        // from U1, 0.0002 minor from U2.
        Assert.Equal(0, a.EditTable("Concrete Column Design Summary" + code, null, new()
        {
            Row([.. column, ("PMMCombo", "U1"), ("PMMRatio", 0.5), ("As", 0.0016), ("VMajRebar", 0.0003)]),
            Row([.. column, ("PMMCombo", "U2"), ("PMMRatio", 0.7), ("As", 0.0012), ("VMinRebar", 0.0002)]),
        }, true).ReturnCode);

        var s = (StructureModel)a.ReadStructure(true);

        Assert.Empty(s.Problems);
        Assert.Equal(("ETABS", "untitled", "kN, m"), (s.Source!.Program, s.Source.Title, s.Source.Units));
        Assert.Equal((0.0, "Base"), (s.BaseElevation, s.BaseName));
        Assert.Equal(new[] { "Story1 3.5", "Story2 7" }, s.Stories.Select(x => $"{x.Name} {x.Elevation}"));
        Assert.Equal(new[] { "A X 0", "B X 6", "C X 12", "1 Y 0", "2 Y 5" }, s.Grids.Select(g => $"{g.Label} {g.Axis} {g.Ordinate}"));
        var concrete = s.Materials.Single(x => x.Name == "C28");
        Assert.Equal(("concrete", 28.0, 25000.0, 24.0), (concrete.Kind, concrete.Fc, concrete.E, concrete.UnitWeight));
        Assert.Equal(("rebar", 420.0), (s.Materials[1].Kind, s.Materials[1].Fy));
        var c40 = s.Sections.Single(x => x.Name == "C40").Concrete!;
        // Three bars along each face with the four corner bars shared gives 3+3+3+3-4 = 8.
        Assert.Equal(("column", 3, 3, 0.016, 0.01, true, 8), (c40.Role, c40.BarsAlong2, c40.BarsAlong3, c40.BarDiameter, c40.TieDiameter, c40.ToBeDesigned, c40.TotalBars()));
        var girder = s.Sections.Single(x => x.Name == "G30x60");
        Assert.Equal(("rect", 0.6, 0.3, "beam", 0.05), (girder.Shape, girder.Depth, girder.Width, girder.Concrete!.Role, girder.Concrete.CoverTop));
        Assert.Equal("S150 slab 0.15", string.Join(",", s.AreaProperties.Select(p => $"{p.Name} {p.Kind} {p.Thickness}")));

        Assert.Equal(26, s.Members.Count);
        var ca1 = s.Members.Single(x => x.Key == Member.MakeKey("CA1-1", "Story1"));
        Assert.Equal(("column", "C40", 0.0, 3.5, 0.0), (ca1.Kind, ca1.Section, ca1.I.Z, ca1.J.Z, ca1.Below));
        Assert.Equal((3.5, 7.0), (s.Members.Single(x => x.Label == "CB2-2").I.Z, s.Members.Single(x => x.Label == "CB2-2").J.Z));
        Assert.Equal("beam", s.Members.Single(x => x.Label == "G1A-1").Kind);
        Assert.Equal(new[] { 4, 4, 4, 4, 3 }, s.Areas.Select(p => p.Points.Count));
        var t1 = s.Areas.Last();
        // The area key joins the label and story with "@", and the third corner B2-7 lies at (6,
        // 5, 7).
        Assert.Equal(("T1@Story2", "floor", "S150", new Point3(6, 5, 7)), (t1.Key, t1.Kind, t1.Property, t1.Points[2]));
        Assert.Equal(6, s.Supports.Count);
        Assert.All(s.Supports, x => Assert.Equal(0, x.At.Z));

        var d = s.Design!;
        Assert.Equal(("ACI 318-19", 0), (d.Code, d.Problems.Count));
        var b = d.Beam(Member.MakeKey("G1A-1", "Story1"))!;
        Assert.Equal(new[] { 0.0, 3, 6 }, b.Stations.Select(x => x.X));
        Assert.Equal(new List<string> { "Shear over limit" }, b.Warnings);
        // The envelope location names End-I, Middle and End-J are read as the ends "I", "Mid" and
        // "J".
        Assert.Equal((0.0011, -180.0, 0.0008, 150.0), (b.End("I")!.AsTop, b.End("I")!.MomentTop, b.End("Mid")!.AsBottom, b.End("J")!.Shear));
        var c = d.Column(Member.MakeKey("CA1-1", "Story1"))!;
        Assert.Equal(("design", 0.7, "U2", 0.0016, 0.0003, 0.0002), (c.Option, c.Ratio, c.Combo, c.As, c.AvMajor, c.AvMinor));
    }
}
