using Torbelio.Structure;

namespace Torbelio.Tests.Detailing;

/// <summary>
/// A small concrete frame: two bays of 6 m along X (grids A, B, C) by one of 5 m along Y (grids 1, 2),
/// two storeys of 3.5 m; 0.4 square columns, 0.3 × 0.6 girders, a 0.25 × 0.5 beam at x = 3 resting on
/// the girders, a 0.15 slab on each bay, and ETABS's design for each member.
/// </summary>
internal static class TwoBayFrame
{
    public static StructureModel Build()
    {
        var m = new StructureModel { BaseElevation = 0, BaseName = "Base" };
        m.Stories.Add(new Story { Name = "Story1", Elevation = 3.5, Height = 3.5 });
        m.Stories.Add(new Story { Name = "Story2", Elevation = 7.0, Height = 3.5 });
        foreach (var (label, x) in new[] { ("A", 0.0), ("B", 6.0), ("C", 12.0) }) m.Grids.Add(new GridLine { Label = label, Axis = "X", Ordinate = x });
        foreach (var (label, y) in new[] { ("1", 0.0), ("2", 5.0) }) m.Grids.Add(new GridLine { Label = label, Axis = "Y", Ordinate = y });
        m.Sections.Add(new FrameSection { Name = "C40", Shape = "rect", Depth = 0.4, Width = 0.4,
            Concrete = new ConcreteRebar { Role = "column", Pattern = "rect", ToBeDesigned = true } });
        m.Sections.Add(new FrameSection { Name = "G30x60", Shape = "rect", Depth = 0.6, Width = 0.3 });
        m.Sections.Add(new FrameSection { Name = "B25x50", Shape = "rect", Depth = 0.5, Width = 0.25 });
        m.AreaProperties.Add(new AreaProperty { Name = "S150", Kind = "slab", Thickness = 0.15 });
        m.Design = new DesignResults { Code = "ACI 318-19" };

        foreach (var (story, bottom, top) in new[] { ("Story1", 0.0, 3.5), ("Story2", 3.5, 7.0) })
        {
            int c = 1;
            foreach (var y in new[] { 0.0, 5.0 })
                foreach (var x in new[] { 0.0, 6.0, 12.0 })
                {
                    var col = Add(m, "C" + c++, story, "column", "C40", new Point3(x, y, bottom), new Point3(x, y, top));
                    m.Design.Columns.Add(new ColumnDesign { Key = col.Key, Ratio = 0.6, As = 0.0016, AvMajor = 0.0005, AvMinor = 0.0004 });
                }
            // Girders along X on lines 1 and 2, drawn from the far end on line 2, and along Y on A, B and C.
            Girder(m, Add(m, "B1", story, "beam", "G30x60", new Point3(0, 0, top), new Point3(6, 0, top)));
            Girder(m, Add(m, "B2", story, "beam", "G30x60", new Point3(6, 0, top), new Point3(12, 0, top)));
            Girder(m, Add(m, "B3", story, "beam", "G30x60", new Point3(6, 5, top), new Point3(0, 5, top)));
            Girder(m, Add(m, "B4", story, "beam", "G30x60", new Point3(12, 5, top), new Point3(6, 5, top)));
            foreach (var (label, x) in new[] { ("B5", 0.0), ("B6", 6.0), ("B7", 12.0) })
                Girder(m, Add(m, label, story, "beam", "G30x60", new Point3(x, 0, top), new Point3(x, 5, top)));
            // The beam at x = 3 sits on B1 and B3; on Story1 ETABS asks it for torsion steel, on
            // Story2 it gave no design.
            var b8 = Add(m, "B8", story, "beam", "B25x50", new Point3(3, 0, top), new Point3(3, 5, top));
            if (story == "Story1")
                m.Design.Beams.Add(Beam(b8.Key, 5, top: 0.0004, bottom: 0.0006, avs: 0.0003, torsion: 0.0004));
            foreach (var (label, x0) in new[] { ("F1", 0.0), ("F2", 6.0) })
                m.Areas.Add(new Panel { Key = Member.MakeKey(label, story), Label = label, Story = story, Kind = "floor", Property = "S150",
                    Points = { new(x0, 0, top), new(x0 + 6, 0, top), new(x0 + 6, 5, top), new(x0, 5, top) } });
        }
        return m;
    }

    private static Member Add(StructureModel m, string label, string story, string kind, string section, Point3 i, Point3 j)
    {
        var member = new Member { Key = Member.MakeKey(label, story), Label = label, Story = story, Kind = kind, Section = section, I = i, J = j };
        m.Members.Add(member);
        return member;
    }

    private static void Girder(StructureModel m, Member b) =>
        m.Design!.Beams.Add(Beam(b.Key, Math.Abs(b.J.X - b.I.X) + Math.Abs(b.J.Y - b.I.Y), top: 0.0012, bottom: 0.0008, avs: 0.0008, torsion: 0));

    /// <summary>Stations every quarter: the top steel at the ends, tapering to a third mid-span; the
    /// bottom steel mid-span, half of it at the ends; the shear at the ends, half of it mid-span.</summary>
    public static BeamDesign Beam(string key, double length, double top, double bottom, double avs, double torsion)
    {
        var b = new BeamDesign { Key = key };
        foreach (var f in new[] { 0, 0.25, 0.5, 0.75, 1 })
        {
            double end = Math.Abs(2 * f - 1);
            b.Stations.Add(new BeamStation { X = f * length, AsTop = top * (1 + 2 * end) / 3, AsBottom = bottom * (2 - end) / 2,
                AsMinTop = 0.0004, AsMinBottom = 0.0004, Avs = avs * (1 + end) / 2, TorsionLong = torsion, TorsionHoops = torsion / 2 });
        }
        return b;
    }
}
