/*
 * Runs Detailer.Run on TwoBayFrame.Build() and checks the beam lines, column stacks, slab meshes,
 * notes, schedule and text report it returns. Some tests first add members, sections or panels to
 * the model. Results are read by mark (Beam), by member key (BeamOf) or by place. Each test builds
 * its own model, so no edit carries over to another test.
 */
using Torbelio.Structure;
using Torbelio.Structure.Detailing;

namespace Torbelio.Tests.Detailing;

/// <summary>The detailing's jobs, each run from Detailer.Run on the two-bay frame.</summary>
public class DetailerTests
{
    /// <summary>
    /// Keys are built through Member.MakeKey so they compare equal to the keys the results hold;
    /// MakeKey trims spaces, so " B1" and "B1" give one key.
    /// </summary>
    private static string Key(string label, string story) => Member.MakeKey(label, story);

    [Fact]
    public void BeamLinesAreFoundJoinedNumberedAndDetailedOnTheirSupports()
    {
        var d = Detailer.Run(TwoBayFrame.Build());

        // Twelve lines across two storeys: each 12 m line is made of two 6 m girders.
        Assert.Equal(12, d.Beams.Count);
        var b1 = d.Beam("B-1")!;
        // B-1 is level at +3.50 and runs along X over 12 m, its two members joined end to end.
        Assert.Equal(("X", 3.5, 12.0), (b1.Direction, b1.Top, b1.Length));
        Assert.Equal(new[] { Key("B1", "Story1"), Key("B2", "Story1") }, b1.Members);
        Assert.Equal(new[] { "column A", "column B", "column C" }, b1.Supports.Select(s => s.Kind + " " + s.Grid));
        // Spans run between column faces: axes at 0, 6 and 12 with faces 0.2 from each give
        // 0.2–5.8 and 6.2–11.8. Rounding to 3 places keeps floating-point noise out of the
        // comparison.
        Assert.Equal(new[] { (0.2, 5.8), (6.2, 11.8) }, b1.Spans.Select(s => (Math.Round(s.From, 3), Math.Round(s.To, 3))));
        // Line 2's girders are drawn from the far end, yet join into B-2 in plan order.
        Assert.Equal(new[] { Key("B3", "Story1"), Key("B4", "Story1") }, d.Beam("B-2")!.Members);
        Assert.Equal("Y", d.Beam("B-3")!.Direction);
        // Looking a line up by a Story2 member key and by the mark B-7 must reach the same line.
        Assert.Equal(d.BeamOf(Key("B1", "Story2")), d.Beam("B-7"));

        // 12 cm² at the supports over Ø25 continuous bars (9.8 cm²) takes a Ø20 extra over each.
        Assert.Equal(0.025, b1.MainBar);
        // Bars come in a fixed order: top continuous, bottom continuous, then one top extra for
        // each of the three supports.
        Assert.Equal(new[] { "top continuous 2", "bottom continuous 2", "top extra 1", "top extra 1", "top extra 1" },
            b1.Bars.Select(x => x.Face + " " + x.Role + " " + x.Count));
        Assert.Contains(b1.Bars, x => x.Role == "extra" && x.Diameter == 0.020 && x.Why.Contains("over B"));
        // Each of the two spans gets an end, middle, end zone, so six zones in all.
        Assert.Equal(new[] { "end", "middle", "end", "end", "middle", "end" }, b1.Stirrups.Select(z => z.Kind));
        // SameAs lists the other lines detailed identically and leaves out B-1 itself.
        Assert.Equal(new[] { "B-2", "B-7", "B-8" }, b1.SameAs);

        // The beam at x = 3 rests on the girders of lines 1 and 2, which no column holds.
        var onBeams = d.BeamOf(Key("B8", "Story1"))!;
        Assert.Equal(new[] { "beam 1", "beam 2" }, onBeams.Supports.Select(s => s.Kind + " " + s.Grid));
        // A line carried only by beams is not a frame beam.
        Assert.False(onBeams.Frame);
        Assert.Equal("uniform", Assert.Single(onBeams.Stirrups).Kind);
        // The Story2 mark is read from the results rather than written out, so renumbering does
        // not break the check.
        Assert.Contains($"{d.BeamOf(Key("B8", "Story2"))!.Mark}: ETABS gave no design for it — minimum bars only.", d.Notes);
        Assert.Contains(d.Notes, n => n.StartsWith($"1 beams sit on beams only ({onBeams.Mark})"));
    }

    [Fact]
    public void ColumnStacksAreLappedAboveEachFloorHookedAtTheTopTiedAndTyped()
    {
        var d = Detailer.Run(TwoBayFrame.Build());

        Assert.Equal(6, d.Columns.Count);
        var a1 = d.Columns.Single(c => c.Place == "A-1");
        Assert.Equal(new[] { (0.0, 3.5), (3.5, 7.0) }, a1.Segments.Select(s => (s.Bottom, s.Top)));
        // 16 cm² asked for gives 3 by 3 Ø16, 8 bars (16.1 cm²).
        Assert.All(a1.Segments, s => Assert.Equal("8Ø16 design 0.6", s.BarsText + " " + s.From + " " + s.Ratio));
        var (lower, upper) = (a1.Bars[0], a1.Bars[1]);
        // The lower bars run past the floor at 3.5 m by the column lap that Rules.Lap gives for
        // Ø16.
        Assert.Equal(3.5 + d.Rules.Lap(0.016).ColumnLap, lower.To, 6);
        Assert.Equal(0, lower.EndHook.Angle);
        // The top bars stop 0.04 under the stack's top at 7.0 and turn down in a 90° hook; the
        // lapped lower bars get no hook.
        Assert.Equal((7.0 - 0.04, 90), (upper.To, upper.EndHook.Angle));
        // Each storey: the end zone above the floor, the middle, the end zone under the 0.6 beams, the joint.
        Assert.Equal(new[] { "end", "middle", "end", "joint", "end", "middle", "end", "joint" }, a1.Ties.Select(z => z.Kind));
        // The third zone, the end zone under the beam, starts at 2.4 m.
        Assert.Equal(2.4, a1.Ties[2].From, 6);

        // All six stacks detail alike, so they make one type, C-1, counted six times.
        var type = Assert.Single(d.ColumnTypes);
        Assert.Equal(("C-1", 6), (type.Mark, type.Count));
        Assert.Equal(new[] { "A-2", "B-2", "C-2", "A-1", "B-1", "C-1" }, type.Places);
    }

    [Fact]
    public void SlabsAreMeshedByLevelAndThickness()
    {
        var m = TwoBayFrame.Build();
        // A 1 mm load-only floor property is placed outside the frame at x 12–14 on Story2. It
        // must produce no mesh, only the note checked below.
        m.AreaProperties.Add(new AreaProperty { Name = "ENG-LOADFLOOR", Kind = "slab", Thickness = 0.001 });
        m.Areas.Add(new Panel { Key = "F9@Story2", Kind = "floor", Property = "ENG-LOADFLOOR",
            Points = { new(12, 0, 7), new(14, 0, 7), new(14, 5, 7), new(12, 5, 7) } });

        var d = Detailer.Run(m);

        // One mesh for each floor level: L1 at +3.50 and L2 at +7.00.
        Assert.Equal(new[] { "L1", "L2" }, d.Slabs.Select(s => s.Mark));
        var l1 = d.Slabs[0];
        // Panels F1 and F2 together cover 12 × 5 = 60 m².
        Assert.Equal((3.5, 0.15, 60.0), (l1.Top, l1.Thickness, l1.Area));
        Assert.Equal(new[] { Key("F1", "Story1"), Key("F2", "Story1") }, l1.Panels);
        Assert.Equal("Ø10@275 top & bottom", l1.Text);
        // Bar length is area ÷ spacing for each of the 4 layers (two faces, two ways): 4 × 60 /
        // 0.275 ≈ 872.7 m, shown as "873 m" in the report.
        Assert.Equal(4 * 60 / 0.275, l1.Length, 6);
        // One label, at the mesh's plan centre (6, 2.5).
        Assert.Equal(new Point3(6, 2.5, 3.5), Assert.Single(l1.LabelsAt));
        Assert.Contains(d.Notes, n => n.StartsWith("1 floor panels carry no slab to reinforce"));
    }

    [Fact]
    public void SlopedBeamsOpeningsTurnedAndRoundColumnsAndCrossingGirdersAreTakenAsTheyStand()
    {
        var m = TwoBayFrame.Build();
        Member Add(string label, string kind, string section, Point3 i, Point3 j, double angle = 0)
        {
            var member = new Member { Key = Key(label, "Story1"), Label = label, Story = "Story1", Kind = kind, Section = section, I = i, J = j, Angle = angle };
            m.Members.Add(member);
            return member;
        }
        // S1 rises from z 3 to 3.5, so it is not level.
        Add("S1", "beam", "G30x60", new(20, 0, 3), new(26, 0, 3.5));
        // A door under line 1 and a 2 × 2 hole in the slab of bay A-B.
        m.Areas.Add(new Panel { Kind = "wall", Opening = true, Points = { new(2, 0, 0), new(4, 0, 0), new(4, 0, 3.5), new(2, 0, 3.5) } });
        m.Areas.Add(new Panel { Kind = "floor", Opening = true, Points = { new(1, 1, 3.5), new(3, 1, 3.5), new(3, 3, 3.5), new(1, 3, 3.5) } });
        // A beam along y = 2.5 in bay A-B, shallower than the beam at x = 3 it runs over.
        m.Sections.Add(new FrameSection { Name = "B25x40", Depth = 0.4, Width = 0.25 });
        Add("B9", "beam", "B25x40", new(0, 2.5, 3.5), new(6, 2.5, 3.5));
        // A 600 × 300 column with its own 5 bars along 2 and 3 along 3, turned 90°, and a round one with its own 8.
        m.Sections.Add(new FrameSection { Name = "C60x30", Depth = 0.6, Width = 0.3,
            Concrete = new ConcreteRebar { Pattern = "rect", BarsAlong2 = 5, BarsAlong3 = 3, BarDiameter = 0.02, TieLegs2 = 3, TieLegs3 = 2 } });
        m.Sections.Add(new FrameSection { Name = "C50R", Shape = "circle", Depth = 0.5, Width = 0.5,
            Concrete = new ConcreteRebar { Pattern = "circle", BarsCircle = 8, BarDiameter = 0.02 } });
        // Turned 90°, this column's 0.3 side becomes B, so its 5 and 3 bars along axes 2 and 3
        // appear as 3 along B and 5 along H.
        Add("C9", "column", "C60x30", new(20, 10, 0), new(20, 10, 3.5), 90);
        // C10 has a design row asking for 25 cm², so its bars come from design rather than from
        // the section's own 8.
        m.Design!.Columns.Add(new ColumnDesign { Key = Add("C10", "column", "C50R", new(30, 10, 0), new(30, 10, 3.5)).Key, As = 0.0025 });

        var d = Detailer.Run(m);

        Assert.Contains("Beam S1@Story1 is not level, so it is left out.", d.Notes);
        Assert.Equal(new[] { "column", "column", "column" }, d.BeamOf(Key("B1", "Story1"))!.Supports.Select(x => x.Kind));
        var b9 = d.BeamOf(Key("B9", "Story1"))!;
        // B9 meets the 0.3 girders at both ends and the 0.25 beam at x = 3, so that crossing
        // splits it into two spans.
        Assert.Equal(new[] { ("beam", 0.0, 0.3), ("beam", 3.0, 0.25), ("beam", 6.0, 0.3) }, b9.Supports.Select(x => (x.Kind, Math.Round(x.At, 3), x.Width)));
        Assert.Equal(2, b9.Spans.Count);
        var turned = d.Columns.Single(c => c.X == 20).Segments[0];
        Assert.Equal((0.3, "check", 3, 5, 2, 3), (turned.B, turned.From, turned.BarsAlongB, turned.BarsAlongH, turned.TieLegsB, turned.TieLegsH));
        var round = d.Columns.Single(c => c.X == 30).Segments[0];
        Assert.Equal("design", round.From);
        // Whatever count is chosen, the round column's bars must give at least the 25 cm² asked
        // for.
        Assert.True(round.TotalBars * Bars.Area(round.Diameter) >= 0.0025);
        // The 2 × 2 hole takes 4 m² off L1's 60.
        Assert.Equal(56.0, d.Slabs[0].Area, 6);
    }

    [Fact]
    public void TheScheduleAndTheTextListEveryPosition()
    {
        var d = Detailer.Run(TwoBayFrame.Build());

        // Schedule groups appear in the order beams, columns, slabs.
        Assert.Equal(new[] { "beams", "columns", "slabs" }, d.Schedule.Select(p => p.Group).Distinct());
        // The continuous Ø25 of the four 12 m lines share one mark: 2 top and 2 bottom each.
        var main = d.Schedule.Single(p => p.Group == "beams" && p.Pos == "1");
        // Four 12 m lines, each with 2 top and 2 bottom continuous bars, give 16.
        Assert.Equal(("U", 16), (main.Shape, main.Count));
        // Weight = count × 12.95 m × bar area (π·0.025²/4 ≈ 4.909e-4 m²) × 7850 kg/m³ ≈ 798.4 kg,
        // rounded to 2 places.
        Assert.Equal(Math.Round(16 * 12.95 * Math.PI * 0.025 * 0.025 / 4 * 7850, 2), main.Weight);
        Assert.All(d.Beams.SelectMany(b => b.Bars), x => Assert.NotNull(x.Pos));
        var mesh = d.Schedule.Single(p => p.Pos == "L1");
        Assert.Equal(("mesh", 1), (mesh.Shape, mesh.Count));

        var full = DetailText.Report(d);
        // With bars: false the report keeps one summary line per member and drops the bar and
        // stirrup lines.
        var brief = DetailText.Report(d, bars: false);
        Assert.StartsWith("12 beam lines, 6 column stacks in 1 types, 2 slab meshes; steel: beams ", full);
        Assert.Contains("B-1  300x600  top +3.50  along X  12.00 m  column A · column B · column C  (same as B-2, B-7, B-8)", brief);
        // Bar lengths in the text are in millimetres: 12.95 m prints as L=12950.
        Assert.Contains("   (1) top    2Ø25 L=12950", full);
        // The end zone of ten Ø10 stirrups at 125 mm, carrying shape mark S1.
        Assert.Contains("   stirrups 10Ø10@125(S1)", full);
        Assert.DoesNotContain("stirrups", brief);
        Assert.Contains("L1  slab 150 at +3.50  2 panels in 1 piece, 60.0 m²  Ø10@275 top & bottom  873 m of bars", brief);

        var schedule = DetailText.ScheduleText(d);
        foreach (var group in new[] { "beams", "columns", "slabs" })
            Assert.Contains(group + ":", schedule);
        // The column total is printed with one decimal in the invariant culture, as the schedule
        // text must show it.
        Assert.Contains("  total " + Schedule.Weight(d.Schedule, "columns").ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " kg", schedule);
    }
}
