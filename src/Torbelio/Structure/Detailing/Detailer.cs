using System.Globalization;
using System.Linq;
using Torbelio.Structure;

namespace Torbelio.Structure.Detailing;

/// <summary>Ties the detailing together: beams are found, numbered, detailed and grouped
/// where alike, then columns and slabs, and the whole schedule rolled up.</summary>
public static class Detailer
{
    /// <summary>
    /// Converts the alignment into a point map and a plan rotation; with no alignment the points
    /// pass unchanged and the turn is zero.
    /// </summary>
    public static Detail Run(
        StructureModel model, Alignment alignment, DetailingRules? rules = null,
        System.Collections.Generic.IList<PlanGrid>? grids = null) =>
        Run(model, rules, alignment == null ? null : new System.Func<Point3, Point3>(alignment.Map), alignment?.Rotation ?? 0, grids);

    public static Detail Run(
        StructureModel model, DetailingRules? rules = null,
        System.Func<Point3, Point3>? map = null, double turn = 0,
        System.Collections.Generic.IList<PlanGrid>? grids = null)
    {
        // Callers may pass no rules; defaults are taken so every later step sees one non-null rule
        // set, which Schedule.Make reads through Rules.
        rules ??= new DetailingRules();
        var detail = new Detail { Rules = rules };

        // -- which beams, joined how, resting where --
        var frames = new Frames(model, map, turn, grids);
        var lines = frames.Lines();
        detail.Notes.AddRange(frames.Notes);
        // Marks must exist before detailing, since the torsion note and the mark sort below parse
        // them as "B-" plus an integer.
        Number(lines);
        // Supports are attached only after numbering, and before detailing, because the bar and
        // stirrup layout depends on them.
        frames.Supports(lines);

        // -- rebar per beam; beams that sit on beams only are collected for a note --
        var onBeams = new System.Collections.Generic.List<string>();
        foreach (var line in lines)
            BeamDetailer.Detail(line, frames.Needs(line, rules), rules, detail.Notes, onBeams);
        if (onBeams.Count > 0)
            detail.Notes.Add(onBeams.Count + " beams sit on beams only ("
                + string.Join(", ", onBeams.OrderBy(m => int.Parse(m[2..], CultureInfo.InvariantCulture)))
                + "): ETABS's torsion steel is left out of them as compatibility torsion (Rules ▸ torsion).");
        // in mark order
        detail.Beams = lines.OrderBy(l => int.Parse(l.Mark[2..], CultureInfo.InvariantCulture)).ToList();
        // Runs after detailing, because the likeness signature is built from the bars and stirrups
        // just produced.
        Alike(detail.Beams);

        // -- columns and slabs --
        detail.Columns = ColumnDetailer.Stacks(frames, model, rules, detail.Notes);
        detail.ColumnTypes = ColumnDetailer.Types(detail.Columns);
        detail.Slabs = SlabDetailer.Meshes(model, rules, map, detail.Notes);

        // Comes last: it reads the beams, columns and slabs and writes a position mark back into
        // every bar and stirrup.
        detail.Schedule = Schedule.Make(detail);
        return detail;
    }

    /// <summary>B-1, B-2, … from the lowest level up; per level the X lines, then the Y lines,
    /// then the others, each by start point — stable between runs.</summary>
    private static void Number(System.Collections.Generic.List<BeamLine> lines)
    {
        int n = 1;
        // Levels are grouped by top rounded to 0.01 m, so tops of 3.004 and 3.001 count as one
        // level.
        foreach (var level in lines.GroupBy(l => System.Math.Round(l.Top, 2)).OrderBy(g => g.Key))
        foreach (var l in level
            .Where(l => l.Direction == "X" || l.Direction == "Y" || l.Direction == "other")
            .OrderBy(l => l.Direction == "X" ? 0 : l.Direction == "Y" ? 1 : 2)
            .ThenBy(l => l.Direction == "X" ? System.Math.Round(l.Start.Y, 3) : l.Direction == "Y" ? System.Math.Round(l.Start.X, 3) : l.Start.X)
            .ThenBy(l => l.Direction == "X" ? l.Start.X : l.Start.Y))
            l.Mark = "B-" + n++;
    }

    /// <summary>Beams with the same rebar, stirrups, section and supports pattern are each
    /// listed as the same as the others.</summary>
    private static void Alike(System.Collections.Generic.List<BeamLine> lines)
    {
        // Lengths enter the signature in whole millimetres, so beams differing by less than half a
        // millimetre still match.
        string Sig(BeamLine d) =>
            Mm(d.Width) + "x" + Mm(d.Depth) + "|" +
            string.Join(";", d.Spans.Select(s => Mm(s.Clear))) + "|" +
            string.Join(";", d.Supports.Select(s => s.Kind + Mm(s.Width))) + "|" +
            string.Join(";", d.Bars.Select(e => e.Face + e.Count + "x" + Mm(e.Diameter) + ":" + Mm(e.From) + "-" + Mm(e.To))) + "|" +
            string.Join(";", d.Stirrups.Select(z => z.Count + "@" + Mm(z.Spacing)));

        // A beam with no twin keeps SameAs as it was; each beam in a group lists every other mark,
        // but never its own.
        foreach (var group in lines.GroupBy(Sig).Where(g => g.Count() > 1))
            foreach (var l in group)
                l.SameAs = group.Where(o => !ReferenceEquals(o, l)).Select(o => o.Mark).ToList();
    }

    /// <summary>
    /// Metres to whole millimetres as invariant text, e.g. 0.3004 gives "300".
    /// </summary>
    internal static string Mm(double v) => System.Math.Round(v * 1000)
        .ToString(CultureInfo.InvariantCulture);
}
