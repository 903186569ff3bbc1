/*
 * Checks the rules the detailer rests on: main bar sizes, bar counts and layers, extra bar
 * lengths, stirrup and tie zones, column cages, where stations fall, supports, alignment and the
 * model's own helpers. Some tests call static helpers directly with a shared default
 * DetailingRules. Others build a Frames object, then call Lines and then Supports on the same list
 * before reading Supports, Spans or Needs. The rest run the full Detailer, either on TwoBayFrame
 * or on the one-beam model that Row builds.
 */
using Torbelio.Structure;
using Torbelio.Structure.Detailing;

namespace Torbelio.Tests.Detailing;

/// <summary>The rules the detailing jobs rest on.</summary>
public class RulesTests
{
    /// <summary>
    /// Default rules shared by the direct helper calls; tests that need other sizes or a special
    /// frame build their own DetailingRules.
    /// </summary>
    private static readonly DetailingRules Rules = new();

    /// <summary>0.4 square columns from 0 to 3 m at the given x, and one 0.3 × 0.6 beam along y = 0 at
    /// 3 m, with ETABS's stations as given (S, top cm², bottom cm²) and 8 cm²/m of shear.</summary>
    private static StructureModel Row(double[] columns, double from, double to, params (double S, double Top, double Bottom)[] stations)
    {
        // Keys here are written directly as "label@S" rather than built through Member.MakeKey.
        var m = new StructureModel();
        m.Sections.Add(new FrameSection { Name = "C40", Depth = 0.4, Width = 0.4 });
        m.Sections.Add(new FrameSection { Name = "G30x60", Depth = 0.6, Width = 0.3 });
        // Each column stands from 0 to 3, so its top meets the beam's level.
        foreach (var x in columns)
            m.Members.Add(new Member { Key = $"C{x}@S", Kind = "column", Section = "C40", I = new(x, 0, 0), J = new(x, 0, 3) });
        // The beam may run past the last column, which makes the overhang a cantilever.
        m.Members.Add(new Member { Key = "B1@S", Kind = "beam", Section = "G30x60", I = new(from, 0, 3), J = new(to, 0, 3) });
        var design = new BeamDesign { Key = "B1@S" };
        // Steel is given in cm² and stored in m²: 4 cm² becomes 0.0004. Avs 0.0008 is the 8 cm²/m
        // of shear.
        design.Stations.AddRange(stations.Select(s => new BeamStation { X = s.S, AsTop = s.Top / 1e4, AsBottom = s.Bottom / 1e4, Avs = 0.0008 }));
        m.Design = new DesignResults { Beams = { design } };
        return m;
    }

    [Fact]
    public void TheMainBarFollowsTheWidthTableElseTheBarsPerMetreRule()
    {
        // Without a table, 12 cm² must go in one layer of at most 3 bars in 0.3 m: Ø25.
        Assert.Equal(0.025, BeamDetailer.MainBar(0.3, 0.0012, Rules));
        // One table row: widths of 0.25 m and over start at Ø16.
        var table = new DetailingRules { BeamBars = new() { new BarByWidth { MinWidth = 0.25, Size = 16 } } };
        // The row's Ø16 fits 12 cm² in two layers; 40 cm² climbs to the first size that does, Ø32.
        Assert.Equal(0.016, BeamDetailer.MainBar(0.3, 0.0012, table));
        Assert.Equal(0.032, BeamDetailer.MainBar(0.3, 0.004, table));
        // A width under every row falls back to the bars-per-metre rule.
        Assert.Equal(0.025, BeamDetailer.MainBar(0.2, 0.0008, table));
        // Two Ø25 is the minimum for 0.3 m, and three Ø32 fill one layer.
        Assert.Equal((2, 3), (BeamDetailer.MinBars(0.3, 0.025, Rules), BeamDetailer.Capacity(0.3, 0.032, Rules)));
    }

    [Fact]
    public void ExtrasThatDoNotFitBesideTheContinuousBarsGoInASecondLayer()
    {
        var m = TwoBayFrame.Build();
        // Raising B2's top steel 2.5 times calls for more than one layer can hold.
        foreach (var s in m.Design!.Beam(Member.MakeKey("B2", "Story1"))!.Stations) s.AsTop *= 2.5;

        var d = Detailer.Run(m);

        var b1 = d.Beam("B-1")!;
        // The top continuous bars grow to three.
        Assert.Equal(3, b1.Bars[0].Count);
        Assert.All(b1.Bars.Where(x => x.Role == "extra"), x => Assert.Equal(2, x.Layer));
        // The note follows from Capacity(0.3, 0.032) = 3: three continuous bars plus one Ø32 extra
        // makes 4 in 300 mm.
        Assert.Contains("B-1: 1Ø32 L=3800 (top) goes in a second layer — 4 bars do not fit in 300 mm.", d.Notes);
        // B-1 now differs from every other line, so no line lists it as a twin.
        Assert.DoesNotContain("B-1", b1.SameAs.Concat(d.Beams.SelectMany(b => b.SameAs)));
    }

    [Fact]
    public void TopExtrasRunAShareOfTheSpanPastTheFacesAndToTheEndOfACantilever()
    {
        // Columns at 0 and 6 with the beam running to 8 leave a 2 m cantilever; the 14 cm² top
        // peak sits over the column at 6.
        var m = Row(new[] { 0.0, 6.0 }, 0, 8, (0, 4, 4), (3, 4, 6), (6, 14, 4), (7, 8, 4), (8, 4, 4));

        var d = Detailer.Run(m);

        var line = Assert.Single(d.Beams);
        // The cantilever's free end counts as a support of kind "end".
        Assert.Equal(new[] { "column", "column", "end" }, line.Supports.Select(s => s.Kind));
        Assert.Equal(new[] { false, true }, line.Spans.Select(s => s.Cantilever));
        var extra = Assert.Single(line.Bars, x => x.Role == "extra");
        // The extra starts 0.3 of the 5.6 m clear span before the face at 5.8: 5.8 − 1.68 = 4.12.
        Assert.Equal(5.8 - 0.3 * 5.6, extra.From, 6);
        // It runs to the cantilever tip less 0.04, where it gets a 90° hook; its start has none.
        Assert.Equal((8 - 0.04, 0, 90), (extra.To, extra.StartHook.Angle, extra.EndHook.Angle));
        Assert.Equal(new[] { "end", "middle", "end", "uniform" }, line.Stirrups.Select(z => z.Kind));
    }

    [Fact]
    public void StirrupEndZonesRunTwiceTheDepthFromTheColumnFacesCloserInASpecialFrame()
    {
        var m = TwoBayFrame.Build();
        // Limiting sizes to 12, 16 and 20 makes the main bar Ø20.
        var ordinary = Detailer.Run(m, new DetailingRules { Sizes = new() { 12, 16, 20 } }).Beam("B-1")!;
        var special = Detailer.Run(m, new DetailingRules { Sizes = new() { 12, 16, 20 }, Special = true }).Beam("B-1")!;

        var end = ordinary.Stirrups[0];
        // The end zone runs from 0.25 (face 0.2 + 0.05) to 0.2 + 2 × 0.6 + 0.05 = 1.45, with ten
        // stirrups at 0.125.
        Assert.Equal((0.25, 0.2 + 2 * 0.6 + 0.05, 0.125, 10), (end.From, end.To, end.Spacing, end.Count));
        // Ø20 bars: six of them, 0.12, bind a special frame's ends closer than the 0.134 of d/4.
        Assert.Equal(new[] { 0.1, 0.25, 0.1 }, special.Stirrups.Take(3).Select(z => z.Spacing));
        // The ordinary frame's middle zone is spaced at 0.25.
        Assert.Equal(0.25, ordinary.Stirrups[1].Spacing);
    }

    [Fact]
    public void ColumnBarsComeFromTheSectionWhenCheckedElseFromTheSteelAskedFor()
    {
        var seg = new ColumnSegment { B = 0.3, H = 0.3 };
        // 0.006 m² is 60 cm² in a 0.3 × 0.3 section.
        ColumnDetailer.Choose(seg, 0.006, Rules);
        // 60 cm² leaves no gap at any size: the biggest, the same count on both faces.
        Assert.Equal((0.032, 3, 3), (seg.Diameter, seg.BarsAlongB, seg.BarsAlongH));
        // Sixteen Ø32's worth takes five a face: 16 bars round the cage, not 12.
        ColumnDetailer.Choose(seg, 16 * Bars.Area(0.032) - 1e-6, Rules);
        Assert.Equal(16, seg.TotalBars);
        // At Ø20, a 0.4 side takes 2 tie legs and a 0.7 side takes 3.
        Assert.Equal((2, 3), (ColumnDetailer.Legs(0.4, 0.02, Rules), ColumnDetailer.Legs(0.7, 0.02, Rules)));

        var m = TwoBayFrame.Build();
        // The first section gets its own bars: 4 along axis 2 and 3 along axis 3 give 2·4 + 2·3 −
        // 4 = 10.
        m.Sections[0].Concrete = new ConcreteRebar { Pattern = "rect", BarsAlong2 = 4, BarsAlong3 = 3, BarDiameter = 0.02, TieLegs2 = 3, TieLegs3 = 3 };
        m.Design!.Columns[0].Ratio = 1.2;
        // One column loses its design row; because the section carries its own bars, no "no design
        // steel" note is expected.
        m.Design.Columns.RemoveAt(1);
        var d = Detailer.Run(m);

        var a1 = d.Columns.Single(c => c.Place == "A-1").Segments[0];
        Assert.Equal(("check", "10Ø20", 3, 3), (a1.From, a1.BarsText, a1.TieLegsB, a1.TieLegsH));
        Assert.Contains(d.Notes, n => n.StartsWith("Column C1@Story1 («C40», 10Ø20): ETABS's P-M-M ratio is 1.20 — over 1."));
        Assert.DoesNotContain(d.Notes, n => n.Contains("no design steel"));
        // A square cage's inner ties each way are one shape, listed once beside the hoop.
        Assert.All(d.Columns.SelectMany(c => c.Ties), z => Assert.Equal("S2", z.TiePos));
        var tie = d.Schedule.Single(p => p.Group == "columns" && p.Pos == "S2");
        // Two inner ties, one each way, for every tie set counted in the columns.
        Assert.Equal(("tie", 2 * d.Columns.Sum(c => c.Ties.Sum(z => z.Count))), (tie.Shape, tie.Count));

        // With ToBeDesigned set, the section's own bars are no longer used, so the column missing
        // a design row falls back to 1% of its section.
        m.Sections[0].Concrete!.ToBeDesigned = true;
        Assert.Contains("Column C2@Story1: no design steel from ETABS; 1% of the section is used.", Detailer.Run(m).Notes);
        // A 1.0 × 0.3 column with no bars of its own: four along each wide face, each held by a leg across it.
        (m.Sections[0].Depth, m.Sections[0].Width, m.Sections[0].Concrete) = (1.0, 0.3, null);
        var wide = Detailer.Run(m).Columns.Single(c => c.Place == "A-1").Segments[0];
        Assert.Equal((4, 2, 2, 4), (wide.BarsAlongB, wide.BarsAlongH, wide.TieLegsB, wide.TieLegsH));
    }

    [Fact]
    public void StationsArePlacedFromEachMembersIEndAndTorsionIsFoldedIntoFrameBeams()
    {
        var m = TwoBayFrame.Build();
        // B3 runs from x = 6 back to 0 on line 2: its I end is at the line's middle.
        m.Design!.Beam(Member.MakeKey("B3", "Story1"))!.Stations[0].AsTop = 0.002;
        // Torsion steel is added at every station of B1.
        foreach (var s in m.Design.Beam(Member.MakeKey("B1", "Story1"))!.Stations) (s.TorsionLong, s.TorsionHoops) = (0.0006, 0.0002);
        var f = new Frames(m, null, 0, null);
        var lines = f.Lines();
        f.Supports(lines);

        var line2 = lines.Single(l => l.Members.Contains(Member.MakeKey("B3", "Story1")));
        var needs = f.Needs(line2, Rules);
        // Needs come back sorted by their position along the line.
        Assert.Equal(needs.OrderBy(n => n.S).Select(n => n.S), needs.Select(n => n.S));
        Assert.Equal(6.0, needs.Where(n => n.Top == 0.002).Select(n => n.S).Single());

        var line1 = lines.Single(l => l.Members.Contains(Member.MakeKey("B1", "Story1")));
        var first = f.Needs(line1, Rules)[0];
        // Values are rounded to 9 places because they are sums of doubles.
        Assert.Equal((0.0013, 0.0004, 0.0012), (Math.Round(first.Top, 9), Math.Round(first.Side, 9), Math.Round(first.Shear, 9)));

        var d = Detailer.Run(m);
        // The folded torsion shows up as four side bars on B-1.
        Assert.Contains(d.Beam("B-1")!.Bars, x => x.Role == "side" && x.Count == 4);
        Assert.DoesNotContain(d.Notes, n => n.StartsWith("B-1:"));
    }

    [Fact]
    public void TheAlignmentTurnsThePlanTheGridsAndTheColumnSides()
    {
        var m = TwoBayFrame.Build();
        // A 0.6 depth makes the column section unequal on its two sides, so the turn can be seen
        // in B and H.
        m.Sections[0].Depth = 0.6;

        var d = Detailer.Run(m, new Alignment { Rotation = 90, Offset = new Point3(20, 0, 0) });

        var b1 = d.BeamOf(Member.MakeKey("B1", "Story1"))!;
        // Rounding to 9 places absorbs the floating-point noise from turning by 90°.
        Assert.Equal(("Y", 20.0, 0.0), (b1.Direction, Math.Round(b1.Start.X, 9), b1.Start.Y));
        Assert.Equal(new[] { "A", "B", "C" }, b1.Supports.Select(s => s.Grid));
        // Places read "1-A" once the plan is turned, instead of "A-1".
        var column = d.Columns.Single(c => c.Place == "1-A").Segments[0];
        Assert.Equal((0.4, 0.6), (column.B, column.H));
        // Without an alignment the same column keeps B = 0.6 and H = 0.4.
        Assert.Equal((0.6, 0.4), (Detailer.Run(m).Columns[0].Segments[0].B, Detailer.Run(m).Columns[0].Segments[0].H));
    }

    [Fact]
    public void AWallUnderALineHoldsItAndAPointOffTheGridsIsPlacedByItsCoordinates()
    {
        var m = Row(new[] { 0.0 }, 0, 6, (0, 4, 4), (6, 4, 4));
        m.AreaProperties.Add(new AreaProperty { Name = "W200", Kind = "wall", Thickness = 0.2 });
        // A 0.2 m wall stands across the beam's far end at x = 6, from y −1 to 1.
        m.Areas.Add(new Panel { Kind = "wall", Property = "W200", Points = { new(6, -1, 0), new(6, 1, 0), new(6, 1, 3), new(6, -1, 3) } });

        var f = new Frames(m, null, 0, null);
        var lines = f.Lines();
        f.Supports(lines);

        Assert.Equal(new[] { ("column", 0.0, 0.4), ("wall", 6.0, 0.2) }, lines[0].Supports.Select(s => (s.Kind, s.At, s.Width)));
        // The span ends at the wall's face: 6 − 0.2/2 = 5.9.
        Assert.Equal((0.2, 5.9, false), (lines[0].Spans[0].From, lines[0].Spans[0].To, lines[0].Spans[0].Cantilever));
        // A point that lies on no grid line is named by its coordinates, to two decimals.
        Assert.Equal("(1.50, 2.00)", f.Place(1.5, 2));
    }

    [Fact]
    public void TheModelsOwnRules()
    {
        var m = TwoBayFrame.Build();
        m.BaseElevation = -1.5;
        // Story names match in any case. Moving the base to −1.5 changes only BASE; story2 stays
        // at 7.0.
        Assert.Equal((-1.5, 7.0), (m.StoryElevation("BASE"), m.StoryElevation("story2")));
        Assert.True(double.IsNaN(m.StoryElevation("Roof")));
        // A rectangular cage counts the corner bars once: 2·4 + 2·3 − 4 = 10.
        Assert.Equal(10, new ConcreteRebar { Pattern = "rect", BarsAlong2 = 4, BarsAlong3 = 3 }.TotalBars());
        Assert.Equal(0, new ConcreteRebar { Pattern = "rect", BarsAlong2 = 4 }.TotalBars());
        // The circle pattern gives 0 here even with BarsCircle set.
        Assert.Equal(0, new ConcreteRebar { Pattern = "circle", BarsCircle = 12, BarsAlong2 = 4, BarsAlong3 = 3 }.TotalBars());
        Assert.Equal(Member.MakeKey("B1", "Story2"), Member.MakeKey(" B1", "Story2 "));
        // Null label and story each add nothing, leaving just "@".
        Assert.Equal("@", Member.MakeKey(null, null));
    }
}
