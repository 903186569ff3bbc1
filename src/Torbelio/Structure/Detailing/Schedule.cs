using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torbelio.Structure;

namespace Torbelio.Structure.Detailing;

/// <summary>The bar schedule: each distinct shape listed once with its position mark,
/// with its count and total weight — and the same position mark written on the drawings
/// against every bar it describes.</summary>
public static class Schedule
{
    public static List<SchedulePosition> Make(Detail d)
    {
        var rows = new List<SchedulePosition>();
        var rules = d.Rules!;
        // same shape + size → same position mark; counts accumulate across the job
        var bars = new Dictionary<string, SchedulePosition>();
        var ties = new Dictionary<string, SchedulePosition>();

        SchedulePosition Bar(string group, BarRun run)
        {
            // A hook counts only when its angle is above zero, so zero or two hooks give straight
            // or U and one gives L.
            int hooked = new[] { run.StartHook, run.EndHook }.Count(h => h.Angle > 0);
            string shape = hooked == 2 ? "U" : hooked == 1 ? "L" : "straight";
            var dims = new List<double>();
            if (run.StartHook.Angle > 0) dims.Add(run.StartHook.Length);
            dims.Add(Round(run.Straight));
            if (run.EndHook.Angle > 0) dims.Add(run.EndHook.Length);
            // Any bar with the same group, diameter, shape, legs and length in whole mm shares one
            // mark, even across members.
            string key = group + "|" + Bars.Mm(run.Diameter) + "|" + shape + "|" + string.Join(",", dims.Select(x => Bars.Mm(x))) + "|" + Bars.Mm(run.Length);
            if (!bars.TryGetValue(key, out var p))
            {
                // Marks run 1, 2, 3… separately in each group, in first-seen order.
                p = new SchedulePosition { Group = group, Pos = (bars.Values.Count(x => x.Group == group) + 1).ToString(CultureInfo.InvariantCulture),
                    Diameter = run.Diameter, Shape = shape, Dims = dims, Length = run.Length };
                bars[key] = p; rows.Add(p);
            }
            p.Count += run.Count;
            return p;
        }

        SchedulePosition Tie(string group, string shape, double diameter, List<double> dims, int count)
        {
            // straight length: the cage dimensions plus a hook at each end
            double hook = rules.StirrupHookDiameters * diameter;
            // A hoop is its perimeter plus two hooks; a tie is one leg plus two hooks. E.g.
            // 0.24×0.44 hoop with 0.08 hooks: 2·0.68+0.16 = 1.52 m.
            double length = shape == "hoop" ? 2 * (dims[0] + dims[1]) + 2 * hook : dims[0] + 2 * hook;
            length = System.Math.Round(length, 3);
            string key = group + "|" + shape + "|" + Bars.Mm(diameter) + "|" + string.Join(",", dims.Select(x => Bars.Mm(x)));
            if (!ties.TryGetValue(key, out var p))
            {
                // Stirrup marks carry an S prefix so they never clash with bar marks in the same
                // group.
                p = new SchedulePosition { Group = group, Pos = "S" + (ties.Values.Count(x => x.Group == group) + 1),
                    Diameter = diameter, Shape = shape, Dims = dims, Length = length };
                ties[key] = p; rows.Add(p);
            }
            p.Count += count;
            return p;
        }

        // beams
        foreach (var l in d.Beams)
        {
            foreach (var e in l.Bars) e.Pos = Bar("beams", e).Pos;
            foreach (var z in l.Stirrups)
            {
                // inside dimensions: the concrete core less a cage cover each side and the
                // bars passing it — b − 2·cover − d_stirrup, h − 2·cover − d_stirrup
                double stirrupØ = z.Diameter;
                double inset = 2 * rules.BeamCover + stirrupØ;
                // A stirrup takes the section of the span it starts in, allowing 0.2 m before the
                // span start; failing that the first span, failing that the beam's own.
                var span = l.Spans.FirstOrDefault(s => z.From >= s.From - 0.2 && z.From <= s.To) ?? l.Spans.FirstOrDefault();
                double width = (span?.Width ?? l.Width) - inset, depth = (span?.Depth ?? l.Depth) - inset;
                z.Pos = Tie("beams", "hoop", stirrupØ, new List<double> { Round(width), Round(depth) }, z.Count).Pos;
                // A stirrup with more than two legs adds single-leg ties, two legs fewer per
                // stirrup: 4 legs on 10 stirrups gives 20 ties.
                if (z.Legs > 2) z.TiePos = Tie("beams", "tie", stirrupØ, new List<double> { Round(depth) }, z.Count * (z.Legs - 2)).Pos;
            }
        }
        // columns
        foreach (var s in d.Columns.OrderBy(s => s.Mark, StringComparer.Ordinal))
        {
            foreach (var e in s.Bars) e.Pos = Bar("columns", e).Pos;
            foreach (var z in s.Ties)
            {
                // The tie sits in the highest segment whose bottom is at or below its start,
                // within 1e-6 m; if none, the lowest segment.
                var seg = s.Segments.LastOrDefault(x => x.Bottom <= z.From + 1e-6) ?? s.Segments[0];
                double stirrupØ = z.Diameter;
                double inside = 2 * rules.ColumnCover + stirrupØ;
                double width = Round(seg.B - inside), depth = Round(seg.H - inside);
                z.Pos = Tie("columns", "hoop", stirrupØ, new List<double> { width, depth }, z.Count).Pos;
                var tieMarks = new List<string>();
                if (seg.TieLegsB > 2) tieMarks.Add(Tie("columns", "tie", stirrupØ, new List<double> { width }, z.Count * (seg.TieLegsB - 2)).Pos);
                if (seg.TieLegsH > 2) tieMarks.Add(Tie("columns", "tie", stirrupØ, new List<double> { depth }, z.Count * (seg.TieLegsH - 2)).Pos);
                // Both directions can land on the same tie mark in a square cage, so repeats are
                // dropped.
                if (tieMarks.Count > 0) z.TiePos = string.Join("+", tieMarks.Distinct());
            }
        }
        // slabs: a mesh is its own shape (spacing×spacing) and position
        foreach (var s in d.Slabs)
            rows.Add(new SchedulePosition { Group = "slabs", Pos = s.Mark, Diameter = s.Diameter, Shape = "mesh",
                Dims = new List<double> { s.Spacing }, Length = s.Length, Count = 1 });
        return rows;
    }

    /// <summary>
    /// Rounded to the millimetre, so float noise does not split one shape into two marks.
    /// </summary>
    private static double Round(double m) => Math.Round(m, 3);

    /// <summary>Total steel weight in kg of one group, or of all when none is given, to 0.1 kg.</summary>
    public static double Weight(System.Collections.Generic.IEnumerable<SchedulePosition> positions, string? group = null) =>
        Math.Round(positions.Where(p => group == null || p.Group == group).Sum(p => p.Weight), 1);
}
