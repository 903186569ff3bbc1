using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torbelio.Structure.Frames;

namespace Torbelio.Structure.Detailing;

/// <summary>Lays the bars in a beam, the way a draftsperson would from the design Etabs gives.</summary>
internal static class BeamDetailer
{
    /// <summary>Lays the continuous, extra and side bars and the stirrups of one beam.</summary>
    public static void Detail(BeamLine line, List<Need> needs, DetailingRules r, List<string> notes, List<string> onBeams = null)
    {
        double width = line.Width, depth = line.Depth;
        double stirrups = r.StirrupBar / 1000.0;
        double top = needs.Count == 0 ? 0 : needs.Max(n => n.Top);
        double bottom = needs.Count == 0 ? 0 : needs.Max(n => n.Bottom);

        double diameter = MainBar(width, Math.Max(top, bottom), r);
        line.MainBar = diameter;
        double barArea = Bars.Area(diameter);
        double topCentre = depth - r.BeamCover - stirrups - 0.5 * diameter;
        int fitsInWidth = MinBars(width, diameter, r);
        if (needs.Count == 0)
        {
            // With no design stations, top and bottom are 0. The counts then fall to the minimum
            // that fits the ties.
            notes.Add(line.Mark + ": ETABS gave no design for it — minimum bars only.");
        }

        double torsion = needs.Count == 0 ? 0 : needs.Max(n => n.Torsion);
        // Torsion below 0.0002 m² (2 cm²) is ignored. Above it, when the rules do not fold torsion
        // into this line, the mark is passed back for beams that frame no column; otherwise a note
        // is raised.
        if (!r.TorsionIn(line) && torsion > 0.0002)
        {
            if (!line.Frame && r.Torsion && onBeams != null)
                onBeams.Add(line.Mark);
            else
                notes.Add(line.Mark + ": ETABS asks for up to " + Cm2(torsion)
                    + " of torsion steel, not added to the bars (Rules ▸ torsion). Check it is compatibility torsion.");
        }
        double mid = 0;
        foreach (var sp in line.Spans.Where(s => !s.Cantilever))
        {
            // Only the middle 40 % of each clear span counts here, because that is the region
            // where the continuous top bars have to carry the top need on their own.
            double a = sp.From + 0.3 * sp.Clear, b = sp.To - 0.3 * sp.Clear;
            mid = Math.Max(mid, Max(needs, a, b, n => n.Top));
        }
        // The subtraction of 1e-9 keeps a requirement that is exactly a whole number of bars from
        // rounding up by one bar through floating-point noise. The same guard appears in every
        // Ceiling and Floor.
        int topCount = Math.Max(fitsInWidth, (int)Math.Ceiling(Math.Max(0.25 * top, mid) / barArea - 1e-9));
        int bottomCount = Math.Max(fitsInWidth, (int)Math.Ceiling(0.25 * bottom / barArea - 1e-9));
        var one = line.Supports.First();
        var last = line.Supports.Last();
        double from0 = (one.Kind == "end" ? one.At : one.Left) + r.BeamCover;
        double to0 = (last.Kind == "end" ? last.At : last.Right) - r.BeamCover;
        double hook = r.Lap(diameter).Hook;
        line.Bars.Add(Run(topCount, diameter, "top", "continuous", from0, to0, 90, hook, 90, hook, r,
            "continuous top: " + topCount + " bars — at least " + fitsInWidth + " (one per tie leg), a quarter of the most a support needs ("
            + Cm2(0.25 * top) + "), and what the middles of the spans need (" + Cm2(mid) + ")"));
        line.Bars.Add(Run(bottomCount, diameter, "bottom", "continuous", from0, to0, 90, hook, 90, hook, r,
            "continuous bottom: " + bottomCount + " bars — at least " + fitsInWidth + " and a quarter of the most bottom steel needed ("
            + Cm2(0.25 * bottom) + ")"));
        // An extra bar runs on past the point where it is no longer needed: the effective depth or 12 bar diameters, whichever is more.
        double ext = Math.Max(topCentre, 12 * diameter);
        Extras(line, needs, n => n.Top,    topCount * barArea,    diameter, "top",    ext, from0, to0, r, notes);
        Extras(line, needs, n => n.Bottom, bottomCount * barArea, diameter, "bottom", ext, from0, to0, r, notes);

        // Side bars, for Etabs's torsion steel on the side faces, or one on each face of a deep frame beam.
        double sides = needs.Count == 0 ? 0 : needs.Max(n => n.Side);
        double sideBar = r.SideBar / 1000.0;
        int sideBars = 0;
        if (line.Frame && depth >= r.SideBarsFromDepth - 1e-9) sideBars = 1;
        // Side steel from the analysis is split between the two faces. For example, 3 cm² of side
        // steel with a 12 mm bar (about 1.13 cm²) gives ceil(1.5 / 1.13) = 2 bars per face, 4 in
        // all.
        if (sides > 0) sideBars = Math.Max(sideBars, (int)Math.Ceiling(sides / 2.0 / Bars.Area(sideBar) - 1e-9));
        if (sideBars > 0)
            line.Bars.Add(Run(2 * sideBars, sideBar, "side", "side", from0 + 0.05, to0 - 0.05, 0, 0, 0, 0, r,
                sides > 0
                    ? "side bars for ETABS's torsion steel (" + Cm2(sides) + " on the sides)"
                    : "side bars: one on each face of a frame beam " + Bars.Mm(depth) + " deep"));

        Stirrups(line, needs, diameter, topCentre, topCount, r, notes);

        int capacity = Capacity(width, diameter, r);
        foreach (var g in line.Bars.Where(x => x.Role == "extra").GroupBy(x => x.Face))
            foreach (var bar in g)
            {
                // Bars already in the first layer are the continuous bars of this face plus every
                // other first-layer extra that overlaps this run along the beam. Extras are
                // checked in order, so a run moved to layer 2 no longer counts against later runs.
                int below = (bar.Face == "top" ? topCount : bottomCount)
                    + line.Bars.Where(y => y.Face == bar.Face && y.Role == "extra" && y != bar
                                           && y.Layer == 1 && y.From < bar.To && bar.From < y.To).Sum(y => y.Count);
                if (below + bar.Count <= capacity) continue;
                bar.Layer = 2;
                notes.Add(line.Mark + ": " + bar.Text + " (" + bar.Face + ") goes in a second layer — "
                          + (below + bar.Count) + " bars do not fit in " + Bars.Mm(width) + " mm.");
            }
    }

    /// <summary>The main bar for the width and the worst steel needed.</summary>
    internal static double MainBar(double width, double worst, DetailingRules r)
    {
        var permitted = r.Sizes
            .Where(s => s >= r.BeamMinBar).OrderBy(s => s).ToList();
        var pick = (r.BeamBars ?? new List<BarByWidth>()).OrderByDescending(x => x.MinWidth)
            .FirstOrDefault(x => width >= x.MinWidth - 1e-9);
        if (pick != null)
        {
            foreach (var s in permitted.Where(s => s >= pick.Size).DefaultIfEmpty(pick.Size))
            {
                double d = s / 1000.0;
                // With a table row for this width, each size from the row's size upward is tried.
                // The first one whose bar count fits in two layers is taken, and if none fits, the
                // largest permitted size is used.
                if ((int)Math.Ceiling(worst / Bars.Area(d) - 1e-9) <= 2 * Capacity(width, d, r)) return d;
            }
            return (permitted.LastOrDefault() == 0 ? pick.Size : permitted.Last()) / 1000.0;
        }
        // Without a table row, a bar must fit in a single layer, judged both by the bars-per-metre
        // rule and by the clear-gap capacity.
        int capacity = Math.Max(2, (int)Math.Floor(width * r.BarsPerMetreWidth + 1e-9));
        foreach (int s in permitted)
        {
            double d = s / 1000.0;
            int wanted = (int)Math.Ceiling(worst / Bars.Area(d) - 1e-9);
            if (wanted <= capacity && wanted <= Capacity(width, d, r)) return d;
        }
        return (permitted.LastOrDefault() == 0 ? 25 : permitted.Last()) / 1000.0;
    }

    /// <summary>The fewest bars that can go in the width at all: one corner each, and one between them at
    /// the most the ties hold untied.</summary>
    internal static int MinBars(double width, double d, DetailingRules r) =>
        Math.Max(Math.Max(2, r.MinBeamBars), (int)Math.Ceiling((width - 2 * (r.BeamCover + r.StirrupBar / 1000.0) - d) / r.MaxUntiedSpan - 1e-9) + 1);

    /// <summary>The most bars that can go in one layer.</summary>
    internal static int Capacity(double width, double d, DetailingRules r)
    {
        // The clear width counts from the centre of one corner bar to the centre of the other:
        // cover and stirrup on each side, less one bar diameter.
        double inside = width - 2 * (r.BeamCover + r.StirrupBar / 1000.0) - d;
        double gap = Math.Max(r.MinBarGap, d);     // at least a bar apart clear
        // One layer always holds at least two corner bars.
        return Math.Max(2, (int)Math.Floor(inside / (d + gap) + 1e-9) + 1);
    }

    /// <summary>Extra bars for what each face needs above the continuous ones, from Etabs's requirement at each station.</summary>
    private static void Extras(BeamLine line, List<Need> needs, Func<Need, double> need,
        double given, double d, string face, double ext, double from0, double to0,
        DetailingRules r, List<string> notes)
    {
        var groups = new List<(double, double, double, string)>();
        for (int i = 0; i < needs.Count;)
        {
            if (need(needs[i]) <= given + 1e-9) { i++; continue; }
            double from = i == 0 ? needs[0].S : Cross(needs[i - 1], needs[i], need, given);
            double wanted = 0;
            while (i < needs.Count && need(needs[i]) > given + 1e-9) wanted = Math.Max(wanted, need(needs[i++]));
            double to = i >= needs.Count ? needs[needs.Count - 1].S : Cross(needs[i - 1], needs[i], need, given);
            groups.Add((from, to, wanted - given, Cm2(wanted) + " needed, " + Cm2(given) + " continuous"));
        }
        // Over a support, top extras run a share of each neighbouring clear span past its faces (to the end
        // of a cantilever); bottom extras are anchored past the faces.
        var extended = new List<(double, double, double, string)>();
        foreach (var gr in groups)
        {
            // Top extras over a support stretch out to a fixed share of each neighbouring clear
            // span. Over a cantilever they reach the beam end. Bottom extras are anchored past the
            // support faces.
            double f = gr.Item1 - ext, t = gr.Item2 + ext;
            foreach (var support in line.Supports.Where(x => x.Kind != "end"
                         && x.Left - 0.01 <= gr.Item2 && x.Right + 0.01 >= gr.Item1))
            {
                var leftSpan = line.Spans.LastOrDefault(sp => sp.To <= support.Left + 1e-6);
                var rightSpan = line.Spans.FirstOrDefault(sp => sp.From >= support.Right - 1e-6);
                if (face == "top")
                {
                    if (leftSpan != null) f = Math.Min(f, leftSpan.Cantilever ? from0 : support.Left - r.TopExtraFraction * leftSpan.Clear);
                    if (rightSpan != null) t = Math.Max(t, rightSpan.Cantilever ? to0 : support.Right + r.TopExtraFraction * rightSpan.Clear);
                }
                else
                {
                    double anchor = r.Lap(d).AnchorBottom;
                    if (leftSpan != null) f = Math.Min(f, support.Left - anchor);
                    if (rightSpan != null) t = Math.Max(t, support.Right + anchor);
                }
            }
            // Extras are clipped to the ends of the continuous bars so that they never run past
            // the beam.
            extended.Add((Math.Max(from0, f), Math.Min(to0, t), gr.Item3, gr.Item4));
        }

        // Runs that overlap are merged, keeping the larger need.
        extended = extended.OrderBy(x => x.Item1).ToList();
        var merged = new List<(double, double, double, string)>();
        foreach (var gr in extended)
        {
            // The runs are sorted by start, so each run needs comparing only with the last merged
            // one. The merged run keeps the description of whichever had the larger need.
            if (merged.Count > 0 && gr.Item1 <= merged[merged.Count - 1].Item2)
            {
                var last = merged[merged.Count - 1];
                merged[merged.Count - 1] = (last.Item1, Math.Max(last.Item2, gr.Item2), Math.Max(last.Item3, gr.Item3),
                    last.Item3 >= gr.Item3 ? last.Item4 : gr.Item4);
            }
            else merged.Add(gr);
        }

        double barArea = Bars.Area(d);
        double hook = r.Lap(d).Hook;
        foreach (var gr in merged)
        {
            // The excess is first covered with whole main bars. Any remainder becomes either one
            // smaller bar or one more main bar.
            int bars = (int)Math.Floor(gr.Item3 / barArea + 1e-9);
            double rest = gr.Item3 - bars * barArea;
            double share = 0;
            // What whole bars leave over: a smaller bar if the rest is a small enough share of a main bar,
            // else one more main bar.
            if (rest > 1e-9)
            {
                if (rest <= r.SmallBarShare * barArea)
                {
                    // This takes the smallest bar that is thinner than the main bar yet still
                    // covers the remainder. If none exists, FirstOrDefault returns 0 and one more
                    // main bar is added instead.
                    int s = ((r.SmallBars != null && r.SmallBars.Count > 0
                                ? r.SmallBars : r.Sizes.Where(z => z >= r.BeamMinBar).ToList()))
                        .Where(z => z < Bars.Mm(d) && Bars.Area(z) >= rest - 1e-12)
                        .OrderBy(z => Bars.Area(z)).FirstOrDefault();
                    if (s > 0) share = s / 1000.0; else bars++;
                }
                else bars++;
            }
            // A run that reaches an end of the beam is hooked there, as the continuous bars are.
            int startAngle = gr.Item1 <= from0 + 1e-6 ? 90 : 0;
            int endAngle = gr.Item2 >= to0 - 1e-6 ? 90 : 0;
            string where = Where(line, gr.Item1, gr.Item2);
            if (bars > 0) line.Bars.Add(Run(bars, d, face, "extra", gr.Item1, gr.Item2,
                startAngle, hook, endAngle, hook, r, "extra " + face + " " + where + ": " + gr.Item4));
            if (share > 0) line.Bars.Add(Run(1, share, face, "extra", gr.Item1, gr.Item2,
                startAngle, r.Lap(share).Hook, endAngle, r.Lap(share).Hook, r, "extra " + face + " " + where + ": the rest of " + gr.Item4));
        }
    }

    /// <summary>Where the line between two stations crosses the level.</summary>
    private static double Cross(Need a, Need b, Func<Need, double> need, double value)
    {
        double fa = need(a), fb = need(b);
        // When the need is flat between the two stations, the midpoint is used, which avoids
        // dividing by zero. Otherwise the result is clamped to the span between the stations.
        if (Math.Abs(fb - fa) < 1e-12) return (a.S + b.S) / 2;
        double f = (value - fa) / (fb - fa);
        return a.S + Math.Max(0.0, Math.Min(1.0, f)) * (b.S - a.S);
    }

    /// <summary>The hardest any station between two is hit — the ends plus every station inside.</summary>
    internal static double Max(List<Need> needs, double from, double to, Func<Need, double> need)
    {
        if (needs.Count == 0) return 0;
        return Math.Max(
            needs.Where(n => n.S >= from - 1e-9 && n.S <= to + 1e-9).Select(need).DefaultIfEmpty(0).Max(),
            Math.Max(At(needs, from, need), At(needs, to, need)));
    }

    /// <summary>What is needed at a length, by straight lines between the stations Etabs reports at.</summary>
    internal static double At(List<Need> needs, double s, Func<Need, double> need)
    {
        if (needs.Count == 0) return 0;
        if (s <= needs[0].S) return need(needs[0]);
        for (int i = 1; i < needs.Count; i++)
        {
            if (s > needs[i].S) continue;
            var a = needs[i - 1];
            var b = needs[i];
            // Two stations at the same length, such as the two sides of a jump, give the larger of
            // their values.
            if (b.S - a.S < 1e-9) return Math.Max(need(a), need(b));
            return need(a) + (need(b) - need(a)) * (s - a.S) / (b.S - a.S);
        }
        return need(needs[needs.Count - 1]);
    }

    private static void Stirrups(BeamLine line, List<Need> needs, double d, double dEff, int topBars, DetailingRules r, List<string> notes)
    {
        double stirrups = r.StirrupBar / 1000.0;
        // One leg per corner bar, and more where the bars between them would be left untied too far.
        double inside = line.Width - 2 * (r.BeamCover + stirrups) - d;
        // Two corner legs are used, plus one more leg for every MaxUntiedSpan across the inside
        // width. The total never exceeds the number of continuous top bars, since each leg needs a
        // bar to hold.
        int legs = 2 + Math.Max(0, (int)Math.Ceiling(inside / r.MaxUntiedSpan - 1e-9) - 1);
        legs = Math.Min(legs, Math.Max(2, topBars));
        double av = legs * Bars.Area(stirrups);
        double Spacing(double from, double to, double max)
        {
            double worst = Max(needs, from, to, n => n.Shear);
            // The spacing follows from the leg area over the shear need per metre, capped by the
            // zone maximum and rounded down to the spacing step. With no shear, the maximum is
            // used.
            double s = worst > 1e-12 ? Math.Min(max, av / worst) : max;
            s = Bars.Down(s, r.SpacingStep);
            if (s < r.MinStirrupSpacing - 1e-9)
            {
                notes.Add(line.Mark + ": shear needs stirrups closer than " + Mm(r.MinStirrupSpacing)
                          + " mm between " + Mm(from) + " and " + Mm(to) + " — use more legs or a bigger stirrup.");
                // Spacing is never allowed below the minimum. A note asks for more legs or a
                // bigger stirrup instead.
                s = r.MinStirrupSpacing;
            }
            return s;
        }

        // The close spacing at the ends: the least of the end spacing, d/4, eight main bars, 24 stirrup bars
        // and 300 mm — or six main bars and 150 mm in a special frame.
        double endZone = r.Special
            ? Math.Min(Math.Min(r.BeamEndSpacing, dEff / 4), Math.Min(6 * d, 0.150))
            : Math.Min(Math.Min(r.BeamEndSpacing, dEff / 4), Math.Min(8 * d, Math.Min(24 * stirrups, 0.300)));
        double mid = Math.Min(r.BeamMidSpacing, dEff / 2);
        foreach (var span in line.Spans)
        {
            var fromSupport = line.Supports.LastOrDefault(s => s.At <= span.From + 1e-6);
            var toSupport = line.Supports.FirstOrDefault(s => s.At >= span.To - 1e-6);
            double from = span.From + r.FirstStirrup, to = span.To - r.FirstStirrup;
            if (to <= from) continue;
            if (span.Cantilever)
            {
                double s = Spacing(span.From, span.To, endZone);
                Zone(line, from, to, s, legs, "uniform", "a cantilever: close stirrups all along it", r);
                continue;
            }
            if (!line.Frame)
            {
                // No column holds this beam: one spacing along it, from shear alone.
                double s = Spacing(span.From, span.To, mid);
                Zone(line, from, to, s, legs, "uniform", "no column holds this beam: one spacing, from shear", r);
                continue;
            }
            double ext = r.BeamEndZoneDepths * span.Depth + r.FirstStirrup;
            // End zones are used only at column supports. Each is capped at half the clear span,
            // so that the two end zones cannot overlap.
            double endFrom = fromSupport?.Kind == "column" ? Math.Min(ext, span.Clear / 2) : 0;
            double endTo   = toSupport?.Kind == "column" ? Math.Min(ext, span.Clear / 2) : 0;
            double midFrom = from;
            if (endFrom > 0)
            {
                double s = Spacing(span.From, span.From + endFrom, endZone);
                Zone(line, from, span.From + endFrom, s, legs, "end", "2h from the column face (ACI 18.6.4)", r);
                midFrom = span.From + endFrom;
            }
            double midTo = endTo > 0 ? span.To - endTo : to;
            // A middle zone of 50 mm or less is skipped, leaving the end zones to cover the span.
            if (midTo - midFrom > 0.05)
            {
                double s = Spacing(midFrom, midTo, mid);
                // The middle zone leaves out the stirrups on the boundaries with the end zones,
                // because each end zone already places one there.
                Zone(line, midFrom, midTo, s, legs, "middle", "between the end zones", r,
                    first: endFrom > 0 ? 1 : 0, last: endTo > 0 ? 1 : 0);
            }
            if (endTo > 0)
            {
                double s = Spacing(span.To - endTo, span.To, endZone);
                Zone(line, span.To - endTo, to, s, legs, "end", "2h from the column face (ACI 18.6.4)", r);
            }
        }
    }

    /// <summary>A zone of stirrups between two points. <paramref name="first"/> and <paramref name="last"/> leave out
    /// the stirrup at the zone's start or end where a neighbouring zone already has one.</summary>
    private static void Zone(BeamLine line, double from, double to, double s, int legs, string kind, string why, DetailingRules r,
        int first = 0, int last = 0)
    {
        double length = to - from;
        // Stirrups are counted with a pitch of s from 'from'. When 'last' is 1, the stirrup that
        // would land on 'to' is dropped, because the next zone places it. For example, a gap of
        // 1.0 m at 0.2 m with last = 1 and first = 1 gives ceil(5) - 1 - 1 + 1 = 4.
        int count = (last == 1 ? (int)Math.Ceiling(length / s - 1e-9) - 1 : (int)Math.Floor(length / s + 1e-9)) - first + 1;
        if (count <= 0) return;
        line.Stirrups.Add(new StirrupZone { From = from, To = to, First = from + first * s, Spacing = s, Count = count,
            Diameter = r.StirrupBar / 1000.0, Legs = legs, Kind = kind, Why = why });
    }

    /// <summary>
    /// A run of bars along the beam with its hooks; its length is the straight part and the hooks, rounded up.
    /// </summary>
    internal static BarRun Run(int count, double d, string face, string role, double from, double to,
        int startAngle, double startTail, int endAngle, double endTail, DetailingRules r, string why)
    {
        var b = new BarRun { Count = count, Diameter = d, Face = face, Role = role, From = from, To = to,
            StartHook = startAngle > 0 ? new Hook { Angle = startAngle, Length = startTail } : Hook.None,
            EndHook = endAngle > 0 ? new Hook { Angle = endAngle, Length = endTail } : Hook.None, Why = why };
        // The bar length is rounded up to the rounding step, so the bar is never shorter than its
        // straight part plus its hooks.
        b.Length = Bars.Up(b.Straight + b.StartHook.Length + b.EndHook.Length, r.Round);
        return b;
    }

    private static string Where(BeamLine line, double from, double to)
    {
        var grids = line.Supports.Where(s => s.Kind != "end" && s.At >= from && s.At <= to)
            .Select(s => s.Grid).ToList();
        return grids.Count > 0 ? "over " + string.Join(", ", grids) : "in the span " + Mm(from) + "–" + Mm(to);
    }

    internal static string Cm2(double m2) => (m2 * 10000.0).ToString("0.0", CultureInfo.InvariantCulture) + " cm²";
    private static string Mm(double m) => Math.Round(m * 1000.0).ToString("0", CultureInfo.InvariantCulture);
}
