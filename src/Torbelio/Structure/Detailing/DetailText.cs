/*
 * Turns a finished Detail into plain text. Report writes one summary line with steel per group
 * from Schedule.Weight, then a line for each beam, each column type and each slab mesh, then the
 * distinct notes. When bars is set, it also prints the bar and stirrup lines with the position
 * marks that Schedule.Make wrote onto them. ScheduleText lists the schedule rows under their
 * group, with a weight total after each group. Both join their lines with "\n".
 */
using System.Globalization;
using System.Linq;
using Torbelio.Structure;

namespace Torbelio.Structure.Detailing;

/// <summary>The same detail as plain text — useful on its own and for diffing two design runs.</summary>
public static class DetailText
{
    /// <summary>The design memo: every beam with its bars, stirrups and supports; every
    /// column type with its segments, longitudinal and tie steel; every slab mesh; and the notes.</summary>
    public static string Report(Detail d, bool bars = true)
    {
        var b = new System.Collections.Generic.List<string>();
        // Weights come back in kg and are divided by 1000 below to print tonnes, so 2345.6 kg
        // prints as 2.35 t.
        var beams = Schedule.Weight(d.Schedule, "beams"); var col = Schedule.Weight(d.Schedule, "columns"); var slab = Schedule.Weight(d.Schedule, "slabs");
        // string.Create with InvariantCulture prints decimal points as dots whatever the machine's
        // culture.
        b.Add(string.Create(CultureInfo.InvariantCulture, $"{d.Beams.Count} beam lines, {d.Columns.Count} column stacks in {d.ColumnTypes.Count} types, {d.Slabs.Count} slab meshes; steel: beams {beams / 1000:0.00} t, columns {col / 1000:0.00} t, slabs {slab / 1000:0.00} t."));
        foreach (var l in d.Beams)
        {
            // Supports are joined with " · ", each shown as its kind plus its grid name when it
            // has one. The same-as list is added only when Alike found matching beams.
            b.Add($"{l.Mark}  {l.Section}  top {Labels.Elev(l.Top)}  along {l.Direction}  {Labels.M(l.Length)} m  {string.Join(" · ", l.Supports.Select(s => s.Kind + (string.IsNullOrEmpty(s.Grid) ? "" : " " + s.Grid)))}"
                + (l.SameAs.Count > 0 ? $"  (same as {string.Join(", ", l.SameAs)})" : ""));
            // With bars false, only the headline of each beam and each column type remains.
            if (bars) { foreach (var e in l.Bars)
                b.Add($"   ({e.Pos}) {e.Face,-6} {e.Text,-16} {Labels.M(e.From)}…{Labels.M(e.To)}{(e.Layer > 1 ? " layer 2" : "")} — {e.Why}");
              // Each stirrup set shows its hoop mark, followed by a plus and the extra tie mark
              // when it has more than two legs, e.g. "(S1+S2)".
              b.Add("   stirrups " + string.Join(" + ", l.Stirrups.Select(z => z.Text + "(" + z.Pos + (z.TiePos != null ? "+" + z.TiePos : "") + ")"))); }
        }
        foreach (var t in d.ColumnTypes)
        {
            // First throws if no stack carries the type's mark, so every type needs a column stack
            // with the same mark.
            var s = d.Columns.First(c => c.Mark == t.Mark);
            // At most eight places are listed, followed by " …" when there are more.
            b.Add($"{t.Mark} ×{t.Count} ({string.Join(", ", t.Places.Take(8))}{(t.Places.Count > 8 ? " …" : "")}): "
                + string.Join(" / ", s.Segments.Select(x => Labels.Elev(x.Bottom) + "…" + Labels.Elev(x.Top) + " " + Bars.Mm(x.B) + "x" + Bars.Mm(x.H) + " " + x.BarsText + " (" + x.From + (x.Ratio > 0 ? " " + x.Ratio.ToString("0.00", CultureInfo.InvariantCulture) : "") + ")")));
            if (bars) { foreach (var e in s.Bars) b.Add($"   ({e.Pos}) {e.Text} {Labels.Elev(e.From)}…{Labels.Elev(e.To)} — {e.Why}");
              b.Add("   ties " + string.Join(" + ", s.Ties.Select(z => z.Text + "(" + z.Pos + (z.TiePos != null ? "+" + z.TiePos : "") + ")"))); }
        }
        foreach (var s in d.Slabs)
            b.Add(string.Create(CultureInfo.InvariantCulture, $"{s.Mark}  slab {Bars.Mm(s.Thickness)} at {Labels.Elev(s.Top)}  {s.Panels.Count} panels in {s.LabelsAt.Count}{(s.LabelsAt.Count == 1 ? " piece, " : " pieces, ")}{s.Area:0.0} m²  {s.Text}  {System.Math.Round(s.Length):0} m of bars"));
        if (d.Notes.Count > 0)
        { b.Add("Notes:"); b.AddRange(d.Notes.Distinct().Select(n => "• " + n)); }
        return string.Join("\n", b);
    }

    /// <summary>The schedule itself: every distinct shape, its diameter, each of its leg
    /// dimensions separately (in shape order), straight length, count and weight.
    /// Grouped as beams, columns and slabs; totals per group.</summary>
    public static string ScheduleText(Detail d)
    {
        var b = new System.Collections.Generic.List<string>();
        // GroupBy keeps groups in the order they first appear, which is the order Make added rows:
        // beams, then columns, then slabs.
        foreach (var g in d.Schedule.GroupBy(p => p.Group))
        {
            b.Add(g.Key + ":");
            foreach (var p in g)
                b.Add($"  {p.Pos,-4} Ø{Bars.Mm(p.Diameter).ToString(CultureInfo.InvariantCulture),-3} "
                    + $"{p.Shape,-8} {string.Join("/", p.Dims.Select(x => Bars.Mm(x))),-18} "
                    + $"L={Bars.Mm(p.Length).ToString(CultureInfo.InvariantCulture),-6} ×{p.Count.ToString(CultureInfo.InvariantCulture),-5} "
                    + $"{p.Weight.ToString("0.0", CultureInfo.InvariantCulture)} kg");
            // The total comes from Schedule.Weight and is rounded to 0.1 kg.
            b.Add("  total " + Schedule.Weight(d.Schedule, g.Key).ToString("0.0", CultureInfo.InvariantCulture) + " kg");
        }
        return string.Join("\n", b);
    }
}
