namespace Torbelio.Structure.Detailing;

/// <summary>The slabs: the floor panels of one level and thickness meshed alike with the least slab
/// steel, top and bottom.</summary>
internal static class SlabDetailer
{
    /// <summary>
    /// Floor panels that are not openings and carry a slab property of a slab's thickness, grouped by
    /// level and thickness into meshes L1, L2 … from the lowest level up, less the openings over them.
    /// The bar is the slab bar, spaced for the least steel each way and at most 2h and the rule's
    /// maximum, rounded down to the spacing step: a 0.15 slab needs 2.7 cm²/m, which Ø10 gives at 0.29,
    /// so Ø10@275. Length is the bar in all four layers: 60 m² at 0.275 gives 4 × 60 / 0.275 = 873 m.
    /// </summary>
    public static List<SlabMesh> Meshes(StructureModel model, DetailingRules rules, Func<Point3, Point3>? map, List<string> notes)
    {
        var slabs = new List<(Panel Panel, List<Point3> Points, double Thickness)>();
        foreach (var p in model.Areas.Where(p => p.Kind == "floor" && !p.Opening && p.Points.Count >= 3))
        {
            var property = model.AreaProperties.FirstOrDefault(x => x.Name == p.Property);
            if (property?.Kind == "slab" && property.Thickness >= rules.SlabMinThickness)
                slabs.Add((p, p.Points.Select(x => map == null ? x : map(x)).ToList(), property.Thickness));
        }
        int left = model.Areas.Count(p => p.Kind == "floor" && !p.Opening) - slabs.Count;
        if (left > 0)
            notes.Add(left + " floor panels carry no slab to reinforce (no slab property, or one under "
                + Labels.Mm(rules.SlabMinThickness) + " such as a load floor), so they have no mesh.");

        var openings = model.Areas.Where(p => p.Opening && p.Points.Count >= 3).Select(p => p.Points.Select(x => map == null ? x : map(x)).ToList()).ToList();
        var meshes = new List<SlabMesh>();
        foreach (var g in slabs.GroupBy(s => (Top: Math.Round(s.Points.Max(x => x.Z), 2), Thickness: Math.Round(s.Thickness, 3)))
                     .OrderBy(g => g.Key.Top).ThenBy(g => g.Key.Thickness))
        {
            double h = g.Key.Thickness, d = rules.SlabBar / 1000.0;
            double spacing = Bars.Down(Math.Min(Bars.Area(d) / (rules.SlabSteelRatio * h), Math.Min(2 * h, rules.SlabMaxSpacing)), rules.SpacingStep);
            var mesh = new SlabMesh { Mark = "L" + (meshes.Count + 1), Top = g.Key.Top, Thickness = h, Diameter = d, Spacing = spacing,
                Panels = g.Select(s => s.Panel.Key).ToList(), Area = g.Sum(s => Math.Abs(Shoelace(s.Points))) };
            // ETABS lays an opening over the floor panels, so each one at this level whose middle lies
            // within them is taken off: a 6 × 5 floor with a 2 × 2 opening gives 26 m².
            mesh.Area -= openings.Where(o => Math.Round(o.Max(x => x.Z), 2) == g.Key.Top && g.Any(s => Inside(s.Points, o.Average(x => x.X), o.Average(x => x.Y))))
                .Sum(o => Math.Abs(Shoelace(o)));
            mesh.Length = mesh.Layers * mesh.Area / spacing;
            mesh.LabelsAt = Pieces(g.Select(s => s.Points).ToList()).Select(Centre).ToList();
            meshes.Add(mesh);
        }
        return meshes;
    }

    /// <summary>Panels that share a corner, within 5 mm, make one piece.</summary>
    private static List<List<List<Point3>>> Pieces(List<List<Point3>> panels)
    {
        var parent = Enumerable.Range(0, panels.Count).ToArray();
        int Find(int i) => parent[i] == i ? i : parent[i] = Find(parent[i]);
        for (int i = 0; i < panels.Count; i++)
            for (int j = i + 1; j < panels.Count; j++)
                if (panels[i].Any(a => panels[j].Any(b => Frames.Plan(a, b) < 0.005))) parent[Find(i)] = Find(j);
        return Enumerable.Range(0, panels.Count).GroupBy(Find).Select(g => g.Select(i => panels[i]).ToList()).ToList();
    }

    /// <summary>The piece's middle: the mean of each panel's corners weighed by its area, at the piece's top.</summary>
    private static Point3 Centre(List<List<Point3>> piece)
    {
        double total = 0, x = 0, y = 0;
        foreach (var p in piece)
        {
            double a = Math.Abs(Shoelace(p));
            total += a;
            x += a * p.Average(q => q.X);
            y += a * p.Average(q => q.Y);
        }
        return total > 0 ? new Point3(x / total, y / total, piece.Max(p => p.Max(q => q.Z)))
                         : new Point3(piece[0].Average(q => q.X), piece[0].Average(q => q.Y), piece[0].Max(q => q.Z));
    }

    /// <summary>Whether the plan point lies inside the polygon, by the crossings of a ray along +X.</summary>
    private static bool Inside(List<Point3> p, double x, double y) =>
        Enumerable.Range(0, p.Count).Count(i =>
        {
            Point3 a = p[i], b = p[(i + 1) % p.Count];
            return (a.Y > y) != (b.Y > y) && x < a.X + (y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
        }) % 2 == 1;

    /// <summary>The signed plan area of a polygon: the 6 × 5 rectangle gives ±30.</summary>
    private static double Shoelace(List<Point3> p) =>
        Enumerable.Range(0, p.Count).Sum(i => p[i].X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * p[i].Y) / 2;
}
