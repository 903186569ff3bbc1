using System.Globalization;
using Torbelio.Structure.Frames;

namespace Torbelio.Structure.Detailing;

/// <summary>Which beams, joined how, resting where: the model's columns and beams in plan, the beam
/// lines they make, the supports and spans of each line and what ETABS's design asks along it.</summary>
internal sealed class Frames
{
    private readonly StructureModel _model;
    private readonly List<PlanGrid> _grids;
    private readonly List<(Point3 A, Point3 B, double Top, double Thickness)> _walls = new();
    private readonly Dictionary<BeamLine, List<(Piece Piece, double At, bool Reversed)>> _pieces = new();

    public List<Post> Columns { get; } = new();
    public List<Piece> Beams { get; } = new();
    /// <summary>What was left out, and why.</summary>
    public List<string> Notes { get; } = new();

    /// <summary>One column in plan: B along X and H along Y, elevations in metres.</summary>
    public sealed class Post
    {
        public Member Member { get; init; } = null!;
        public FrameSection Section { get; init; } = null!;
        public double X { get; init; }
        public double Y { get; init; }
        public double Bottom { get; init; }
        public double Top { get; init; }
        public double B { get; init; }
        public double H { get; init; }
        public double Angle { get; init; }
        /// <summary>Whether the section's local 2 axis lies along Y, so that B comes from its Width.</summary>
        public bool Turned { get; init; }
    }

    /// <summary>One beam member in plan, with its section's sizes.</summary>
    public sealed class Piece
    {
        public Member Member { get; init; } = null!;
        public Point3 I { get; init; }
        public Point3 J { get; init; }
        public double Depth { get; init; }
        public double Width { get; init; }
    }

    /// <summary>
    /// Reads the columns, beams, walls and grid lines, every point passed through the map. A column's
    /// section depth lies along its local 2 axis, which points along X at angle 0: a 0.6 deep, 0.3 wide
    /// column gives B 0.6 and H 0.3 at 0°, and B 0.3 and H 0.6 when its angle and the turn make 90°.
    /// </summary>
    public Frames(StructureModel model, Func<Point3, Point3>? map, double turn, IList<PlanGrid>? grids)
    {
        _model = model;
        Point3 P(Point3 p) => map == null ? p : map(p);
        FrameSection? Section(string name) => model.Sections.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        foreach (var m in model.Members.Where(m => m.Kind == "column" || m.Kind == "beam"))
        {
            var section = Section(m.Section);
            if (section == null)
            {
                Notes.Add($"{(m.Kind == "column" ? "Column" : "Beam")} {m.Key}: its section «{m.Section}» is not in the model, so it is left out.");
                continue;
            }
            Point3 i = P(m.I), j = P(m.J);
            if (m.Kind == "beam")
            {
                Beams.Add(new Piece { Member = m, I = i, J = j, Depth = section.Depth, Width = section.Width });
                continue;
            }
            double a = ((m.Angle + turn) % 180 + 180) % 180;
            bool swap = Math.Abs(a - 90) < 45;
            Columns.Add(new Post { Member = m, Section = section, X = i.X, Y = i.Y, Bottom = Math.Min(i.Z, j.Z), Top = Math.Max(i.Z, j.Z),
                B = swap ? section.Width : section.Depth, H = swap ? section.Depth : section.Width, Angle = m.Angle, Turned = swap });
        }
        foreach (var w in model.Areas.Where(p => p.Kind == "wall" && !p.Opening && p.Points.Count >= 2))
        {
            var pts = w.Points.Select(P).ToList();
            // The wall's plan trace runs between its two points farthest apart in plan.
            var ends = pts.SelectMany(p => pts, (p, q) => (p, q)).OrderByDescending(e => Plan(e.p, e.q)).First();
            double thickness = model.AreaProperties.FirstOrDefault(x => x.Name == w.Property)?.Thickness ?? 0;
            _walls.Add((ends.p, ends.q, pts.Max(p => p.Z), thickness));
        }
        _grids = grids is { Count: > 0 } ? grids.ToList() : model.Grids.Select(g => ToPlan(g, P)).ToList();
    }

    /// <summary>A model grid line as a plan line through two of its points: the line x = 4 passes
    /// through (4, 0) and (4, 1).</summary>
    private static PlanGrid ToPlan(GridLine g, Func<Point3, Point3> map) => g.Axis switch
    {
        "X" => new PlanGrid { Label = g.Label, A = map(new Point3(g.Ordinate ?? 0, 0, 0)), B = map(new Point3(g.Ordinate ?? 0, 1, 0)) },
        "Y" => new PlanGrid { Label = g.Label, A = map(new Point3(0, g.Ordinate ?? 0, 0)), B = map(new Point3(1, g.Ordinate ?? 0, 0)) },
        _ => new PlanGrid { Label = g.Label, A = map(new Point3(g.X1 ?? 0, g.Y1 ?? 0, 0)), B = map(new Point3(g.X2 ?? 0, g.Y2 ?? 0, 0)) },
    };

    /// <summary>
    /// Level beams at one level that meet end to end and run on in the same direction make one line,
    /// from its start to its end in plan order (along X or Y from the lower ordinate up). Two 6 m beams
    /// along X from (0, 0) to (6, 0) and on to (12, 0) make one 12 m line "X" with both members.
    /// </summary>
    public List<BeamLine> Lines()
    {
        var level = new List<Piece>();
        foreach (var b in Beams)
        {
            if (Plan(b.I, b.J) > 1e-6 && Math.Abs(b.I.Z - b.J.Z) <= 0.01) level.Add(b);
            else Notes.Add($"Beam {b.Member.Key} is not level, so it is left out.");
        }
        var parent = Enumerable.Range(0, level.Count).ToArray();
        int Find(int i) => parent[i] == i ? i : parent[i] = Find(parent[i]);
        for (int i = 0; i < level.Count; i++)
            for (int j = i + 1; j < level.Count; j++)
                if (Joined(level[i], level[j])) parent[Find(i)] = Find(j);

        var lines = new List<BeamLine>();
        foreach (var group in Enumerable.Range(0, level.Count).GroupBy(Find).Select(g => g.Select(i => level[i]).ToList()))
        {
            var (ux, uy) = Unit(group[0].I, group[0].J);
            // One sense for every line: along +X, or along +Y for a line across X.
            if (ux < -1e-9 || (Math.Abs(ux) <= 1e-9 && uy < 0)) (ux, uy) = (-ux, -uy);
            var o = group[0].I;
            double S(Point3 p) => (p.X - o.X) * ux + (p.Y - o.Y) * uy;
            double from = group.Min(b => Math.Min(S(b.I), S(b.J))), to = group.Max(b => Math.Max(S(b.I), S(b.J)));
            double top = group.Max(b => Math.Max(b.I.Z, b.J.Z));
            var line = new BeamLine
            {
                Top = top,
                Direction = Math.Abs(uy) < 1e-3 ? "X" : Math.Abs(ux) < 1e-3 ? "Y" : "other",
                Start = new Point3(o.X + from * ux, o.Y + from * uy, top),
                End = new Point3(o.X + to * ux, o.Y + to * uy, top),
                Length = to - from,
                Width = group.Max(b => b.Width),
                Depth = group.Max(b => b.Depth),
            };
            var ordered = group.OrderBy(b => S(b.I) + S(b.J)).ToList();
            line.Members = ordered.Select(b => b.Member.Key).ToList();
            _pieces[line] = ordered.Select(b => (b, S(b.I) - from, S(b.J) < S(b.I))).ToList();
            lines.Add(line);
        }
        return lines;
    }

    /// <summary>Two level pieces at one level, parallel, with an end of one on an end of the other.</summary>
    private static bool Joined(Piece a, Piece b)
    {
        if (Math.Abs(a.I.Z - b.I.Z) > 0.01) return false;
        var (ax, ay) = Unit(a.I, a.J);
        var (bx, by) = Unit(b.I, b.J);
        if (Math.Abs(ax * by - ay * bx) > 1e-3) return false;
        return Plan(a.I, b.I) < 0.005 || Plan(a.I, b.J) < 0.005 || Plan(a.J, b.I) < 0.005 || Plan(a.J, b.J) < 0.005;
    }

    /// <summary>
    /// The supports of each line in order along it — a column whose top is at the line's level and
    /// stands on it, a wall under it, a deeper line crossing it between its ends, a line this one ends
    /// on, else a free end — then the spans between their faces. A 12 m line on columns 0.4 wide at
    /// 0, 6 and 12 gets three "column" supports and two spans of 5.6 m: 0.2–5.8 and 6.2–11.8.
    /// </summary>
    public void Supports(List<BeamLine> lines)
    {
        foreach (var line in lines)
        {
            var (ux, uy) = Unit(line.Start, line.End);
            (double S, double Off) Local(Point3 p) => ((p.X - line.Start.X) * ux + (p.Y - line.Start.Y) * uy, (p.Y - line.Start.Y) * ux - (p.X - line.Start.X) * uy);
            var found = new List<BeamSupport>();
            foreach (var c in Columns.Where(c => Math.Abs(c.Top - line.Top) <= 0.01))
            {
                var (s, off) = Local(new Point3(c.X, c.Y, 0));
                double half = Math.Max(c.B, c.H) / 2;
                if (Math.Abs(off) > half || s < -half || s > line.Length + half) continue;
                found.Add(new BeamSupport { Kind = "column", At = s, Width = c.B * Math.Abs(ux) + c.H * Math.Abs(uy),
                    By = c.Member.Key, Grid = GridAt(c.X, c.Y, ux, uy) });
            }
            foreach (var w in _walls.Where(w => Math.Abs(w.Top - line.Top) <= 0.01))
            {
                var (s1, d1) = Local(w.A);
                var (s2, d2) = Local(w.B);
                double tol = Math.Max(w.Thickness / 2, 0.01);
                double at, width;
                if (Math.Abs(d1) <= tol && Math.Abs(d2) <= tol)
                {
                    // A wall along the line holds it over their overlap.
                    double lo = Math.Max(Math.Min(s1, s2), 0), hi = Math.Min(Math.Max(s1, s2), line.Length);
                    if (hi < lo) continue;
                    (at, width) = ((lo + hi) / 2, hi - lo);
                }
                else if (d1 * d2 <= 0)
                {
                    at = s1 + (s2 - s1) * d1 / (d1 - d2);
                    width = w.Thickness;
                    if (at < -tol || at > line.Length + tol) continue;
                }
                else continue;
                var p = line.At(at);
                found.Add(new BeamSupport { Kind = "wall", At = at, Width = width, By = "wall", Grid = GridAt(p.X, p.Y, ux, uy) });
            }
            foreach (var o in lines.Where(o => o != line && Math.Abs(o.Top - line.Top) <= 0.01 && o.Depth > line.Depth && Crosses(o, line)))
            {
                var (s1, d1) = Local(o.Start);
                var (s2, d2) = Local(o.End);
                if (d1 * d2 >= 0 || Math.Min(Math.Abs(d1), Math.Abs(d2)) <= 0.01) continue;
                double at = s1 + (s2 - s1) * d1 / (d1 - d2);
                if (at <= 0.01 || at >= line.Length - 0.01 || found.Any(x => Math.Abs(x.At - at) <= x.Width / 2 + 0.01)) continue;
                var p = line.At(at);
                found.Add(new BeamSupport { Kind = "beam", At = at, Width = o.Width, By = o.Mark, Grid = GridAt(p.X, p.Y, ux, uy) });
            }
            foreach (double end in new[] { 0, line.Length })
            {
                if (found.Any(x => Math.Abs(x.At - end) <= x.Width / 2 + 0.01)) continue;
                var p = line.At(end);
                var on = lines.FirstOrDefault(o => o != line && Math.Abs(o.Top - line.Top) <= 0.01 && Crosses(o, line) && Holds(o, p));
                found.Add(on != null
                    ? new BeamSupport { Kind = "beam", At = end, Width = on.Width, By = on.Mark, Grid = GridAt(p.X, p.Y, ux, uy) }
                    : new BeamSupport { Kind = "end", At = end, Width = 0, By = "", Grid = GridAt(p.X, p.Y, ux, uy) });
            }
            line.Supports = found.OrderBy(x => x.At).ToList();
            line.Frame = line.Supports.Any(x => x.Kind != "beam" && x.Kind != "end");

            line.Spans.Clear();
            for (int k = 0; k + 1 < line.Supports.Count; k++)
            {
                BeamSupport a = line.Supports[k], b = line.Supports[k + 1];
                if (b.Left - a.Right <= 1e-6) continue;
                double mid = (a.Right + b.Left) / 2;
                var piece = _pieces[line].OrderBy(x => Math.Abs(Middle(x) - mid)).First().Piece;
                line.Spans.Add(new BeamSpan { From = a.Right, To = b.Left, Width = piece.Width, Depth = piece.Depth,
                    Cantilever = a.Kind == "end" || b.Kind == "end" });
            }
        }
    }

    /// <summary>The middle of a piece, in metres along its line.</summary>
    private static double Middle((Piece Piece, double At, bool Reversed) x) =>
        x.At + (x.Reversed ? -1 : 1) * Plan(x.Piece.I, x.Piece.J) / 2;

    private static bool Crosses(BeamLine a, BeamLine b)
    {
        var (ax, ay) = Unit(a.Start, a.End);
        var (bx, by) = Unit(b.Start, b.End);
        return Math.Abs(ax * by - ay * bx) > 1e-3;
    }

    /// <summary>Whether the point lies on the line, within half its width across and 10 mm past its ends.</summary>
    private static bool Holds(BeamLine o, Point3 p)
    {
        var (ux, uy) = Unit(o.Start, o.End);
        double s = (p.X - o.Start.X) * ux + (p.Y - o.Start.Y) * uy, off = (p.Y - o.Start.Y) * ux - (p.X - o.Start.X) * uy;
        return Math.Abs(off) <= o.Width / 2 + 0.01 && s >= -0.01 && s <= o.Length + 0.01;
    }

    /// <summary>
    /// The line's design stations, each placed at S from the line's start and sorted: Top and Bottom
    /// the larger of the required and the minimum steel, Shear the Av/s, Torsion the longitudinal
    /// torsion steel. Where the rules fold torsion into the line, its longitudinal steel is shared
    /// over the faces by their widths and its hoops, At/s for each of the two legs, join the shear:
    /// on a 0.3 × 0.6 section, 6 cm² puts 1 cm² on the top, 1 cm² on the bottom and 4 cm² on the sides.
    /// </summary>
    public List<Need> Needs(BeamLine line, DetailingRules rules)
    {
        var needs = new List<Need>();
        if (_model.Design == null || !_pieces.TryGetValue(line, out var pieces)) return needs;
        bool folded = rules.TorsionIn(line);
        foreach (var (piece, at, reversed) in pieces)
        {
            var design = _model.Design.Beam(piece.Member.Key);
            if (design == null) continue;
            double perimeter = 2 * (piece.Width + piece.Depth);
            foreach (var st in design.Stations)
            {
                var n = new Need
                {
                    S = reversed ? at - st.X : at + st.X,
                    Top = Math.Max(st.AsTop, st.AsMinTop),
                    Bottom = Math.Max(st.AsBottom, st.AsMinBottom),
                    Shear = st.Avs,
                    Torsion = st.TorsionLong,
                };
                if (folded && perimeter > 0)
                {
                    n.Top += st.TorsionLong * piece.Width / perimeter;
                    n.Bottom += st.TorsionLong * piece.Width / perimeter;
                    n.Side = st.TorsionLong * 2 * piece.Depth / perimeter;
                    n.Shear += 2 * st.TorsionHoops;
                }
                needs.Add(n);
            }
        }
        return needs.OrderBy(n => n.S).ToList();
    }

    /// <summary>
    /// The names of the grid lines through the point, the line across X first, such as "A-4"; the
    /// coordinates, such as "(1.50, 2.00)", when none passes through it.
    /// </summary>
    public string Place(double x, double y)
    {
        var names = _grids.Where(g => !string.IsNullOrEmpty(g.Label) && Off(g, x, y) <= 0.01)
            .OrderByDescending(g => Math.Abs(Unit(g.A, g.B).Y)).Select(g => g.Label!).Distinct().ToList();
        return names.Count > 0 ? string.Join("-", names) : string.Create(CultureInfo.InvariantCulture, $"({x:0.00}, {y:0.00})");
    }

    /// <summary>The name of the grid line through the point that crosses the direction (ux, uy), or "".</summary>
    private string GridAt(double x, double y, double ux, double uy) =>
        _grids.Where(g => !string.IsNullOrEmpty(g.Label) && Off(g, x, y) <= 0.01)
            .Select(g => (g.Label, Across: Math.Abs(Unit(g.A, g.B).X * uy - Unit(g.A, g.B).Y * ux)))
            .Where(g => g.Across > 0.1).OrderByDescending(g => g.Across).Select(g => g.Label).FirstOrDefault() ?? "";

    /// <summary>How far the point lies off the grid line, in plan.</summary>
    private static double Off(PlanGrid g, double x, double y)
    {
        var (ux, uy) = Unit(g.A, g.B);
        return Math.Abs((y - g.A.Y) * ux - (x - g.A.X) * uy);
    }

    /// <summary>The distance in plan: (0, 0, 0) to (3, 4, 9) gives 5.</summary>
    public static double Plan(Point3 a, Point3 b) => Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));

    private static (double X, double Y) Unit(Point3 a, Point3 b)
    {
        double l = Plan(a, b);
        return l < 1e-12 ? (1, 0) : ((b.X - a.X) / l, (b.Y - a.Y) / l);
    }
}
