using System.Globalization;

namespace Torbelio.Structure.Detailing;

/// <summary>The columns: the posts stacked over each point in plan, the bars kept full length and lapped
///        above the floor over them, and ties placed at the ends, the middle and the beam-column joints.</summary>
internal static class ColumnDetailer
{
    /// <summary>
    /// Builds one stack per plan point from the posts, then works out each stack's bars and ties.
    /// Posts come in order of their bottoms, so a stack's first post is its lowest; the segments
    /// are still sorted again once all of them are in.
    /// </summary>
    public static List<ColumnStack> Stacks(Frames f, StructureModel m, DetailingRules r, List<string> notes)
    {
        var stacks = new List<ColumnStack>();
        foreach (var post in f.Columns.OrderBy(c => c.Bottom))
        {
            // Posts within 5 mm of each other in plan count as one stack. The first stack found
            // that close takes the post, so two points nearer than that merge.
            var s = stacks.FirstOrDefault(x => Math.Abs(x.X - post.X) < 0.005 && Math.Abs(x.Y - post.Y) < 0.005);
            if (s == null)
            {
                s = new ColumnStack { X = post.X, Y = post.Y, Place = f.Place(post.X, post.Y) };
                stacks.Add(s);
            }

            s.Segments.Add(Segment(post, f, m, r, notes));
        }

        foreach (var s in stacks)
        {
            // MainBars reads the next segment up by index, so the order must be bottom to top
            // before bars or ties are made.
            s.Segments = s.Segments.OrderBy(x => x.Bottom).ToList();
            MainBars(s, r);
            Ties(s, r, notes, m);
        }

        return stacks;
    }

    /// <summary>One storey of a column: the section, the bars and the tie legs.</summary>
    private static ColumnSegment Segment(Frames.Post post, Frames f, StructureModel m, DetailingRules r,
                                         List<string> notes)
    {
        var seg = new ColumnSegment
        {
            Key = post.Member.Key,
            Section = post.Section.Name,
            Bottom = post.Bottom,
            Top = post.Top,
            B = post.B,
            H = post.H,
            Angle = post.Angle
        };

        // The deepest beam running into it at its top: the joint needs ties.
        seg.Joint = f.Beams.Where(b => Math.Abs(Math.Max(b.I.Z, b.J.Z) - post.Top) < 0.01 && Touches(b, post))
                            .Select(b => b.Depth).DefaultIfEmpty(0).Max();

        var design = post.Section.Concrete;
        var result = m.Design?.Column(post.Member.Key);
        seg.Ratio = result?.Ratio ?? 0;
        // The section's own bars are used only when ETABS holds a checked section with bars and a
        // size. Otherwise the bars are chosen from the required area.
        if (design != null && !design.ToBeDesigned && design.TotalBars() != 0 && design.BarDiameter > 0)
        {
            // The section's own bars, as they are set in ETABS: those along 2 lie on the faces along
            // the local 2 axis, which a turned post lays along H.
            seg.BarsAlongB = post.Turned ? design.BarsAlong3 : design.BarsAlong2;
            seg.BarsAlongH = post.Turned ? design.BarsAlong2 : design.BarsAlong3;
            seg.Diameter = design.BarDiameter;
            seg.From = "check";
            if (result != null && result.Ratio > 1)
                notes.Add($"Column {post.Member.Key} («{seg.Section}», {design.TotalBars()}Ø{Bars.Mm(design.BarDiameter)}): ETABS's P-M-M ratio is {result.Ratio.ToString("0.00", CultureInfo.InvariantCulture)} — over 1. The bars are drawn as ETABS has them; check the section.");
        }
        else
        {
            // The steel area ETABS's design asks for; 1% of the section when there is none.
            double area = result?.As ?? 0;
            // With no design result, or a zero area, 1% of B×H is used: a 0.40×0.40 section gives
            // 0.0016 m².
            if (area <= 0)
            {
                area = 0.01 * post.B * post.H;
                notes.Add($"Column {post.Member.Key}: no design steel from ETABS; 1% of the section is used.");
            }

            Choose(seg, area, r);
            seg.From = "design";
        }

        // Tie legs set in the section count only when there are at least two of them. Otherwise
        // they come from the width of the face they stand across and the bar size: the legs along B
        // stand across the H faces. A turned post swaps them as it swaps the bars.
        int legsB = design == null ? 0 : post.Turned ? design.TieLegs3 : design.TieLegs2;
        int legsH = design == null ? 0 : post.Turned ? design.TieLegs2 : design.TieLegs3;
        seg.TieLegsB = legsB >= 2 ? legsB : Legs(seg.H, seg.Diameter, r);
        seg.TieLegsH = legsH >= 2 ? legsH : Legs(seg.B, seg.Diameter, r);
        // No leg can sit on a face with no bar.
        seg.TieLegsB = Math.Min(seg.TieLegsB, Math.Max(2, seg.BarsAlongH));
        seg.TieLegsH = Math.Min(seg.TieLegsH, Math.Max(2, seg.BarsAlongB));
        return seg;
    }

    /// <summary>Touches: the post is on the beam's line, or the beam comes to a column's face.</summary>
    private static bool Touches(Frames.Piece b, Frames.Post c)
    {
        // The reach is half the larger side plus 10 mm. A 0.50×0.30 column reaches 0.26 m from its
        // centre.
        var half = Math.Max(c.B, c.H) / 2 + 0.01;
        return Frames.Plan(b.I, new Point3(c.X, c.Y, 0)) < half || Frames.Plan(b.J, new Point3(c.X, c.Y, 0)) < half ||
               (Distance(b, c.X, c.Y) < half && Between(b, c.X, c.Y));
    }

    private static double Distance(Frames.Piece b, double x, double y)
    {
        var len = Frames.Plan(b.I, b.J);
        // The plan distance from the point to the beam's line, as the cross product over the
        // length. A beam with zero plan length divides by zero.
        return Math.Abs((b.J.X - b.I.X) * (b.I.Y - y) - (b.I.X - x) * (b.J.Y - b.I.Y)) / len;
    }

    private static bool Between(Frames.Piece b, double x, double y)
    {
        var t = ((x - b.I.X) * (b.J.X - b.I.X) + (y - b.I.Y) * (b.J.Y - b.I.Y)) / Math.Pow(Frames.Plan(b.I, b.J), 2);
        return t > 0 && t < 1;
    }

    /// <summary>The bars found in the steel: the smallest size, from the column minimum up, whose bars for the
    ///        area fit on both faces with a clear gap between them.</summary>
    internal static void Choose(ColumnSegment seg, double area, DetailingRules r)
    {
        foreach (var mm in r.Sizes.Where(s => s >= r.ColumnMinBar).OrderBy(s => s))
        {
            var d = mm / 1000.0;
            // At least four bars, one per corner. The 1e-9 keeps an exact fit such as 8.0000000001
            // from rounding up to 9.
            var need = Math.Max(4, (int)Math.Ceiling(area / Bars.Area(d) - 1e-9));

            // The bars shared out between the faces in proportion to their widths.
            var alongB = Math.Max(2, (int)Math.Round(need * seg.B / (2.0 * (seg.B + seg.H))) + 1);
            var alongH = Math.Max(2, (int)Math.Ceiling((need - 2 * (alongB - 2)) / 2.0));
            while (2 * (alongB + alongH) - 4 < need) alongH++;

            var gap = Math.Max(1.5 * d, 0.04);
            var used = 2.0 * (r.ColumnCover + r.StirrupBar / 1000.0) + d;
            // The clear gap between bars is the larger of 1.5 bar diameters and 40 mm, measured
            // inside the cover and the tie on each side.
            var fitsB = (seg.B - used) / Math.Max(1, alongB - 1) - d >= gap;
            var fitsH = (seg.H - used) / Math.Max(1, alongH - 1) - d >= gap;
            if (fitsB && fitsH)
            {
                seg.BarsAlongB = alongB;
                seg.BarsAlongH = alongH;
                seg.Diameter = d;
                return;
            }
        }

        // None of them leaves the gap: the biggest size, the same count n on both faces, enough that
        // the 4n − 4 bars round the cage carry the area. Sixteen bars' worth gives 5 a face.
        var best = r.Sizes.Max() / 1000.0;
        seg.Diameter = best;
        seg.BarsAlongB = seg.BarsAlongH = Math.Max(2, (int)Math.Ceiling(area / Bars.Area(best) / 4 - 1e-9) + 1);
    }

    /// <summary>The legs across one face: the hoop's two ends, then an inner one wherever the span between
    ///        legs would be over the longest untied span.</summary>
    internal static int Legs(double width, double d, DetailingRules r)
    {
        var span = width - 2.0 * (r.ColumnCover + r.StirrupBar / 1000.0) - d;
        // One inner leg is added for each MaxUntiedSpan the inner width exceeds. A span of 0.70
        // with a limit of 0.35 gives 2 + (2−1) = 3 legs.
        return 2 + Math.Max(0, (int)Math.Ceiling(span / r.MaxUntiedSpan - 1e-9) - 1);
    }

    private static void MainBars(ColumnStack s, DetailingRules r)
    {
        for (var i = 0; i < s.Segments.Count; i++)
        {
            var seg = s.Segments[i];
            var lap = r.Lap(seg.Diameter);
            var up = i + 1 < s.Segments.Count ? s.Segments[i + 1] : null;
            // When the next storey starts at this top, within 10 mm, the bars run up by the column
            // lap above its bottom. Otherwise they stop at the cover and are hooked 90°.
            var to = up != null && up.Bottom <= seg.Top + 0.01 ? up.Bottom + lap.ColumnLap : seg.Top - r.ColumnCover;
            var hooked = up == null || up.Bottom > seg.Top + 0.01;
            var bar = BeamDetailer.Run(seg.TotalBars, seg.Diameter, "main", "column", seg.Bottom, to, 0, 0,
                                       hooked ? 90 : 0, hooked ? lap.Hook : 0, r,
                                       hooked ? $"{seg.BarsText} from {Labels.Elev(seg.Bottom)}, hooked into the top at {Labels.Elev(seg.Top)}"
                                           : $"{seg.BarsText} from {Labels.Elev(seg.Bottom)} to {Labels.Mm(lap.ColumnLap)} above {Labels.Elev(up!.Bottom)} (the column lap of Ø{Bars.Mm(seg.Diameter)})");
            s.Bars.Add(bar);
        }
    }

    private static void Ties(ColumnStack s, DetailingRules r, List<string> notes, StructureModel m)
    {
        var t = r.StirrupBar / 1000.0;
        foreach (var seg in s.Segments)
        {
            // The clear height runs from the floor to the underside of the deepest beam framing in
            // at the top.
            var free = seg.Top - seg.Joint - seg.Bottom;
            var side = Math.Min(seg.B, seg.H);
            // The end zone: the larger side, a sixth of the clear height or the rule's minimum, at most half
            // the clear height.
            var lo = Math.Min(free / 2, Bars.Up(Math.Max(Math.Max(seg.B, seg.H), Math.Max(free / 6, r.ColumnZoneMin)), r.Round));
            // The end-zone spacing: a special frame takes a quarter of the smaller side and 6 bar diameters,
            // an ordinary one 8 bar diameters, 24 tie diameters and half the smaller side.
            var zone = r.Special
                ? Bars.Down(Math.Min(r.ColumnZoneSpacing, Math.Min(side / 4, 6 * seg.Diameter)), r.SpacingStep)
                : Bars.Down(Math.Min(r.ColumnZoneSpacing, Math.Min(Math.Min(8 * seg.Diameter, 24 * t), side / 2)), r.SpacingStep);
            var middle = Bars.Down(Math.Min(Math.Min(r.ColumnMidSpacing, 16 * seg.Diameter), Math.Min(48 * t, side)), r.SpacingStep);

            // The shear steel ETABS asks for, over the fewer legs: closer ties where it needs them, never
            // under 75 mm.
            var design = m.Design?.Column(seg.Key);
            if (design != null)
            {
                var legAreaB = seg.TieLegsB * Bars.Area(t);
                var legAreaH = seg.TieLegsH * Bars.Area(t);
                var need = Math.Max(design.AvMajor > 0 ? design.AvMajor / Math.Min(legAreaB, legAreaH) : 0,
                                    design.AvMinor > 0 ? design.AvMinor / Math.Min(legAreaB, legAreaH) : 0);
                // need is ties per metre: the area asked for over the area of one set of legs,
                // taking the face with fewer legs. Its inverse is the spacing.
                if (need > 1e-9)
                {
                    var spacing = Bars.Down(1.0 / need, r.SpacingStep);
                    // Design can only tighten the spacing, never to under 75 mm.
                    if (spacing < zone) zone = Math.Max(0.075, spacing);
                    if (spacing < middle) middle = Math.Max(0.075, spacing);
                }
            }

            var legs = Math.Max(seg.TieLegsB, seg.TieLegsH);
            var start = seg.Bottom + r.FirstStirrup;
            var stop = seg.Top - seg.Joint;
            Add(s, start, seg.Bottom + lo, zone, legs, "end", $"lo = {Labels.Mm(lo)} above the floor", 0, 0, t);
            // A middle zone is drawn only when more than 50 mm is left between the end zones.
            // Otherwise the top end zone skips its first tie, where the bottom zone already ends.
            var clear = stop - lo - (seg.Bottom + lo) > 0.05;
            if (clear) Add(s, seg.Bottom + lo, stop - lo, middle, legs, "middle", "between the end zones", 1, 1, t);
            Add(s, stop - lo, seg.Joint > 0 ? stop : seg.Top - r.ColumnCover, zone, legs, "end",
                $"lo = {Labels.Mm(lo)} below the beams", !clear ? 1 : 0, 0, t);
            if (seg.Joint > 0.05) Add(s, stop, seg.Top - r.ColumnCover, zone, legs, "joint", "through the beam-column joint", 1, 0, t);
        }
    }

    private static void Add(ColumnStack s, double from, double to, double spacing, int legs, string kind, string why,
                            int first, int last, double t)
    {
        var length = to - from;
        if (length <= 1e-6) return;
        // first and last drop the tie at an end that the next zone places. A zone of 0.50 at 0.10
        // gives 5 ties when only the last is dropped, 6 when neither is.
        var count = (last == 1 ? (int)Math.Ceiling(length / spacing - 1e-9) - 1
                               : (int)Math.Floor(length / spacing + 1e-9)) - first + 1;
        if (count <= 0) return;
        s.Ties.Add(new StirrupZone
        {
            From = from, To = to, First = from + first * spacing, Spacing = spacing, Count = count,
            Diameter = t, Legs = legs, Kind = kind, Why = why
        });
    }

    /// <summary>The columns that are the same share one mark, numbered from the top left of the plan.</summary>
    public static List<ColumnType> Types(List<ColumnStack> stacks)
    {
        var list = new List<ColumnType>();
        var by = new Dictionary<string, ColumnType>();
        // Marks are numbered top to bottom, then left to right in plan. Coordinates are rounded to
        // a millimetre so small differences cannot reorder them.
        foreach (var s in stacks.OrderByDescending(x => Math.Round(x.Y, 3)).ThenBy(x => Math.Round(x.X, 3)))
        {
            var key = Signature(s);
            if (!by.TryGetValue(key, out var t))
            {
                t = new ColumnType { Mark = "C-" + (list.Count + 1) };
                list.Add(t);
                by[key] = t;
            }
            t.Count++;
            t.Places.Add(s.Place);
            s.Mark = t.Mark;
        }
        return list;
    }

    /// <summary>The same sections, bars and ties at the same elevations and spacings.</summary>
    private static string Signature(ColumnStack s)
    {
        // Elevations are part of the key, so only stacks with identical storey heights and tie
        // zones share a mark.
        var parts = s.Segments.Select(x => $"{Mm(x.Bottom)}:{Mm(x.Top)}:{Mm(x.B)}x{Mm(x.H)}:{x.BarsAlongB}/{x.BarsAlongH}Ø{Mm(x.Diameter)}:{x.TieLegsB}/{x.TieLegsH}:{Mm(x.Joint)}")
                       .Concat(s.Ties.Select(z => $"{Mm(z.From)}-{Mm(z.To)}@{Mm(z.Spacing)}"));
        return string.Join("|", parts);
    }

    /// <summary>
    /// Metres to whole millimetres, with a culture-free format so the keys do not change with the
    /// locale.
    /// </summary>
    internal static string Mm(double v) => Math.Round(v * 1000).ToString(CultureInfo.InvariantCulture);
}
