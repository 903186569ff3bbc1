// Part of the plain ETABS stand-in (see cSapModel.cs): points, frames and areas, held as given.
namespace ETABSv1;

/// <summary>
/// Points, frames and areas live in dictionaries keyed by name on the shared model state reached
/// through _m.S. Frames and areas hold only point names, so their lengths, stories and orientations
/// are worked out from those points whenever they are read, and renaming a point rewrites every
/// frame end and area corner that used it. Most setters run inside _m.Edit and return 1 when a
/// name, pattern, section, property or array length fails its check. Deleting a point fails while
/// any frame or area still uses it.
/// </summary>
public class cPointObj
{
    private readonly cSapModel _m;
    internal cPointObj(cSapModel m) => _m = m;
    private Dictionary<string, PointData> Points => _m.S.Points;

    /// <summary>Adds a point under the name asked for, or the next free number when none is asked or
    /// the name is taken. Unless mergeOff, a point within 1 mm of an existing one is that point, whose
    /// name is given back.</summary>
    public int AddCartesian(double x, double y, double z, ref string name, string userName, string csys, bool mergeOff, int mergeNumber)
    {
        string made = "";
        int ret = _m.Edit(() =>
        {
            made = mergeOff ? "" : Points.FirstOrDefault(p => Math.Sqrt(Math.Pow(p.Value.X - x, 2) + Math.Pow(p.Value.Y - y, 2) + Math.Pow(p.Value.Z - z, 2)) <= 1e-3).Key ?? "";
            if (made != "") return 0;
            made = string.IsNullOrEmpty(userName) || Points.ContainsKey(userName) ? cSapModel.NextName(Points) : userName;
            Points[made] = new PointData { X = x, Y = y, Z = z };
            return 0;
        });
        if (ret == 0) name = made;
        return ret;
    }

    public int ChangeName(string name, string newName) => _m.Edit(() =>
    {
        if (!Points.TryGetValue(name, out var p) || string.IsNullOrEmpty(newName) || Points.ContainsKey(newName)) return 1;
        Points.Remove(name);
        Points[newName] = p;
        foreach (var f in _m.S.Frames.Values) { if (f.I == name) f.I = newName; if (f.J == name) f.J = newName; }
        foreach (var a in _m.S.Areas.Values) a.Points = a.Points.Select(q => q == name ? newName : q).ToArray();
        return 0;
    });

    /// <summary>Deletes a point that no frame or area uses.</summary>
    public int DeleteSpecialPoint(string name, eItemType itemType) => _m.Edit(() =>
        !Points.ContainsKey(name) || _m.S.Frames.Values.Any(f => f.I == name || f.J == name) || _m.S.Areas.Values.Any(a => a.Points.Contains(name))
            ? 1 : Points.Remove(name) ? 0 : 1);

    public int GetNameList(ref int n, ref string[] names) => cSapModel.Out(Points.Keys, ref n, ref names);

    public int GetAllPoints(ref int n, ref string[] names, ref double[] x, ref double[] y, ref double[] z, string csys)
    {
        var all = Points.ToList();
        (x, y, z) = (all.Select(p => p.Value.X).ToArray(), all.Select(p => p.Value.Y).ToArray(), all.Select(p => p.Value.Z).ToArray());
        return cSapModel.Out(all.Select(p => p.Key), ref n, ref names);
    }

    /// <summary>
    /// The csys argument is ignored here, so the coordinates come back exactly as stored. ETABS
    /// instead reports them in the coordinate system that is named.
    /// </summary>
    public int GetCoordCartesian(string name, ref double x, ref double y, ref double z, string csys)
    {
        if (!Points.TryGetValue(name, out var p)) return 1;
        (x, y, z) = (p.X, p.Y, p.Z);
        return 0;
    }

    /// <summary>Each point with its name as label, and the story at its level, else Base.</summary>
    public int GetLabelNameList(ref int n, ref string[] names, ref string[] labels, ref string[] stories)
    {
        // In ETABS a label such as a column line can repeat from story to story, while unique
        // names never repeat. Here the two are always the same string.
        labels = Points.Keys.ToArray();
        stories = Points.Values.Select(p => _m.StoryAt(p.Z)).ToArray();
        return cSapModel.Out(Points.Keys, ref n, ref names);
    }

    /// <summary>
    /// Here eItemType is ignored, as it is by every setter in this stub, so the name is always
    /// taken to be a single object. In ETABS, Group applies the call to each object in the named
    /// group, and SelectedObjects applies it to the selection.
    /// </summary>
    public int SetRestraint(string name, ref bool[] restraint, eItemType itemType)
    {
        var r = restraint;
        return _m.Edit(() => Points.TryGetValue(name, out var p) && r.Length == 6 ? Set(() => p.Restraint = (bool[])r.Clone()) : 1);
    }

    public int GetRestraint(string name, ref bool[] restraint)
    {
        if (!Points.TryGetValue(name, out var p)) return 1;
        restraint = (bool[])p.Restraint.Clone();
        return 0;
    }

    public int SetSpring(string name, ref double[] springs, eItemType itemType, bool isLocal, bool replace)
    {
        var k = springs;
        return _m.Edit(() => Points.TryGetValue(name, out var p) && k.Length == 6
            ? Set(() => p.Spring = replace ? (double[])k.Clone() : p.Spring.Zip(k, (a, b) => a + b).ToArray()) : 1);
    }

    public int SetDiaphragm(string name, eDiaphragmOption option, string diaphragm) => _m.Edit(() =>
        !Points.TryGetValue(name, out var p) || (option == eDiaphragmOption.DefinedDiaphragm && !_m.S.Diaphragms.ContainsKey(diaphragm)) ? 1
            : Set(() => p.Diaphragm = option == eDiaphragmOption.DefinedDiaphragm ? diaphragm : ""));

    public int GetDiaphragm(string name, ref eDiaphragmOption option, ref string diaphragm)
    {
        if (!Points.TryGetValue(name, out var p)) return 1;
        (option, diaphragm) = p.Diaphragm == "" ? (eDiaphragmOption.Disconnect, "") : (eDiaphragmOption.DefinedDiaphragm, p.Diaphragm);
        return 0;
    }

    public int SetLoadForce(string name, string pattern, ref double[] values, bool replace, string csys, eItemType itemType)
    {
        var v = values;
        return _m.Edit(() => Load(name, pattern, v, replace, csys, p => p.Forces));
    }

    public int SetLoadDispl(string name, string pattern, ref double[] values, bool replace, string csys, eItemType itemType)
    {
        var v = values;
        return _m.Edit(() => Load(name, pattern, v, replace, csys, p => p.Displacements));
    }

    private int Load(string name, string pattern, double[] values, bool replace, string csys,
        Func<PointData, List<(string Pattern, string Csys, double[] Values)>> list)
    {
        if (!Points.TryGetValue(name, out var p) || !_m.S.Patterns.ContainsKey(pattern) || values.Length != 6) return 1;
        var loads = list(p);
        int at = loads.FindIndex(l => l.Pattern == pattern);
        if (at < 0) loads.Add((pattern, csys, (double[])values.Clone()));
        else loads[at] = (pattern, csys, replace ? (double[])values.Clone() : loads[at].Values.Zip(values, (a, b) => a + b).ToArray());
        return 0;
    }

    public int GetLoadForce(string name, ref int n, ref string[] obj, ref string[] patterns, ref int[] step, ref string[] csys,
        ref double[] f1, ref double[] f2, ref double[] f3, ref double[] m1, ref double[] m2, ref double[] m3, eItemType itemType)
    {
        if (!Points.TryGetValue(name, out var p)) return 1;
        var l = p.Forces;
        (obj, step, csys) = (l.Select(_ => name).ToArray(), new int[l.Count], l.Select(x => x.Csys).ToArray());
        (f1, f2, f3) = (l.Select(x => x.Values[0]).ToArray(), l.Select(x => x.Values[1]).ToArray(), l.Select(x => x.Values[2]).ToArray());
        (m1, m2, m3) = (l.Select(x => x.Values[3]).ToArray(), l.Select(x => x.Values[4]).ToArray(), l.Select(x => x.Values[5]).ToArray());
        return cSapModel.Out(l.Select(x => x.Pattern), ref n, ref patterns);
    }

    public int DeleteLoadForce(string name, string pattern, eItemType itemType) =>
        _m.Edit(() => Points.TryGetValue(name, out var p) ? Set(() => p.Forces.RemoveAll(l => l.Pattern == pattern)) : 1);

    public int DeleteLoadDispl(string name, string pattern, eItemType itemType) =>
        _m.Edit(() => Points.TryGetValue(name, out var p) ? Set(() => p.Displacements.RemoveAll(l => l.Pattern == pattern)) : 1);

    public int SetSelected(string name, bool selected, eItemType itemType) =>
        Points.TryGetValue(name, out var p) ? Set(() => p.Selected = selected) : 1;

    internal static int Set(Action set) { set(); return 0; }
}

public class cFrameObj
{
    private readonly cSapModel _m;
    internal cFrameObj(cSapModel m) => _m = m;
    private Dictionary<string, FrameData> Frames => _m.S.Frames;
    private static int Set(Action set) => cPointObj.Set(set);

    /// <summary>Adds a frame between two points with a section, all of which must exist.</summary>
    public int AddByPoint(string point1, string point2, ref string name, string section, string userName)
    {
        string made = "";
        int ret = _m.Edit(() =>
        {
            if (!_m.S.Points.ContainsKey(point1) || !_m.S.Points.ContainsKey(point2) || point1 == point2 || !_m.S.Sections.ContainsKey(section)) return 1;
            made = string.IsNullOrEmpty(userName) || Frames.ContainsKey(userName) ? cSapModel.NextName(Frames) : userName;
            Frames[made] = new FrameData { I = point1, J = point2, Section = section };
            return 0;
        });
        if (ret == 0) name = made;
        return ret;
    }

    public int ChangeName(string name, string newName) => _m.Edit(() =>
    {
        if (!Frames.TryGetValue(name, out var f) || string.IsNullOrEmpty(newName) || Frames.ContainsKey(newName)) return 1;
        Frames.Remove(name);
        Frames[newName] = f;
        return 0;
    });

    public int Delete(string name, eItemType itemType) => _m.Edit(() => Frames.Remove(name) ? 0 : 1);
    public int GetNameList(ref int n, ref string[] names) => cSapModel.Out(Frames.Keys, ref n, ref names);

    public int GetPoints(string name, ref string point1, ref string point2)
    {
        if (!Frames.TryGetValue(name, out var f)) return 1;
        (point1, point2) = (f.I, f.J);
        return 0;
    }

    public int GetSection(string name, ref string section, ref string sAuto)
    {
        if (!Frames.TryGetValue(name, out var f)) return 1;
        (section, sAuto) = (f.Section, "");
        return 0;
    }

    public int SetSection(string name, string section, eItemType itemType, int sVarRelStartLoc, int sVarTotalLength) =>
        _m.Edit(() => Frames.TryGetValue(name, out var f) && _m.S.Sections.ContainsKey(section) ? Set(() => f.Section = section) : 1);

    public int SetLocalAxes(string name, double angle, eItemType itemType) =>
        _m.Edit(() => Frames.TryGetValue(name, out var f) ? Set(() => f.Angle = angle) : 1);

    public int SetReleases(string name, ref bool[] releaseI, ref bool[] releaseJ, ref double[] fixityI, ref double[] fixityJ, eItemType itemType)
    {
        var (ri, rj, fi, fj) = (releaseI, releaseJ, fixityI, fixityJ);
        return _m.Edit(() => Frames.TryGetValue(name, out var f) && ri.Length == 6 && rj.Length == 6 && fi.Length == 6 && fj.Length == 6
            ? Set(() => (f.ReleaseI, f.ReleaseJ, f.FixityI, f.FixityJ) = ((bool[])ri.Clone(), (bool[])rj.Clone(), (double[])fi.Clone(), (double[])fj.Clone()))
            : 1);
    }

    public int GetReleases(string name, ref bool[] releaseI, ref bool[] releaseJ, ref double[] fixityI, ref double[] fixityJ)
    {
        if (!Frames.TryGetValue(name, out var f)) return 1;
        (releaseI, releaseJ, fixityI, fixityJ) = ((bool[])f.ReleaseI.Clone(), (bool[])f.ReleaseJ.Clone(), (double[])f.FixityI.Clone(), (double[])f.FixityJ.Clone());
        return 0;
    }

    public int SetEndLengthOffset(string name, bool autoOffset, double offsetI, double offsetJ, double rigid, eItemType itemType) =>
        _m.Edit(() => Frames.TryGetValue(name, out var f) ? Set(() => f.Offsets = (autoOffset, offsetI, offsetJ, rigid)) : 1);

    public int SetOutputStations(string name, int type, double maxSegSize, int minSections, bool noAtEnds, bool noAtPointLoads, eItemType itemType) =>
        _m.Edit(() => Frames.TryGetValue(name, out var f) ? Set(() => f.Stations = (type, maxSegSize, minSections, noAtEnds, noAtPointLoads)) : 1);

    public int SetModifiers(string name, ref double[] modifiers, eItemType itemType)
    {
        var v = modifiers;
        return _m.Edit(() => Frames.TryGetValue(name, out var f) && v.Length == 8 ? Set(() => f.Modifiers = (double[])v.Clone()) : 1);
    }

    public int GetModifiers(string name, ref double[] values)
    {
        if (!Frames.TryGetValue(name, out var f)) return 1;
        values = (double[])f.Modifiers.Clone();
        return 0;
    }

    /// <summary>Every frame with its section, story, ends and angle. The insertion offsets are all
    /// zero and the cardinal point is 10, the centroid, since nothing sets them.</summary>
    public int GetAllFrames(ref int n, ref string[] names, ref string[] sections, ref string[] stories, ref string[] point1, ref string[] point2,
        ref double[] i1, ref double[] i2, ref double[] i3, ref double[] j1, ref double[] j2, ref double[] j3, ref double[] angle,
        ref double[] offX1, ref double[] offX2, ref double[] offY1, ref double[] offY2, ref double[] offZ1, ref double[] offZ2, ref int[] cardinal, string csys)
    {
        var all = Frames.ToList();
        var (ps, count) = (_m.S.Points, all.Count);
        sections = all.Select(f => f.Value.Section).ToArray();
        stories = all.Select(f => Story(f.Value)).ToArray();
        (point1, point2) = (all.Select(f => f.Value.I).ToArray(), all.Select(f => f.Value.J).ToArray());
        (i1, i2, i3) = (all.Select(f => ps[f.Value.I].X).ToArray(), all.Select(f => ps[f.Value.I].Y).ToArray(), all.Select(f => ps[f.Value.I].Z).ToArray());
        (j1, j2, j3) = (all.Select(f => ps[f.Value.J].X).ToArray(), all.Select(f => ps[f.Value.J].Y).ToArray(), all.Select(f => ps[f.Value.J].Z).ToArray());
        angle = all.Select(f => f.Value.Angle).ToArray();
        (offX1, offX2, offY1, offY2, offZ1, offZ2) = (new double[count], new double[count], new double[count], new double[count], new double[count], new double[count]);
        cardinal = Enumerable.Repeat(10, count).ToArray();
        return cSapModel.Out(all.Select(f => f.Key), ref n, ref names);
    }

    private string Story(FrameData f) => _m.StoryAt(Math.Max(_m.S.Points[f.I].Z, _m.S.Points[f.J].Z));

    public int GetLabelNameList(ref int n, ref string[] names, ref string[] labels, ref string[] stories)
    {
        labels = Frames.Keys.ToArray();
        stories = Frames.Values.Select(Story).ToArray();
        return cSapModel.Out(Frames.Keys, ref n, ref names);
    }

    /// <summary>A vertical frame is a column, a level one a beam, any other a brace.</summary>
    public int GetDesignOrientation(string name, ref eFrameDesignOrientation orientation)
    {
        if (!Frames.TryGetValue(name, out var f)) return 1;
        PointData i = _m.S.Points[f.I], j = _m.S.Points[f.J];
        double plan = Math.Sqrt((j.X - i.X) * (j.X - i.X) + (j.Y - i.Y) * (j.Y - i.Y)), rise = Math.Abs(j.Z - i.Z);
        orientation = plan < 1e-6 ? eFrameDesignOrientation.Column : rise < 1e-6 ? eFrameDesignOrientation.Beam : eFrameDesignOrientation.Brace;
        return 0;
    }

    public int GetGUID(string name, ref string guid)
    {
        if (!Frames.TryGetValue(name, out var f)) return 1;
        guid = f.Guid;
        return 0;
    }

    /// <summary>A distributed load from start to end, relative to the length or in length units.</summary>
    public int SetLoadDistributed(string name, string pattern, int type, int dir, double start, double end, double startValue, double endValue,
        string csys, bool relativeDistance, bool replace, eItemType itemType) => _m.Edit(() =>
    {
        if (!Frames.TryGetValue(name, out var f) || !_m.S.Patterns.ContainsKey(pattern)) return 1;
        double length = Length(f);
        if (length <= 0) return 1;
        var (rd1, rd2) = relativeDistance ? (start, end) : (start / length, end / length);
        if (rd1 < 0 || rd2 > 1 || rd2 < rd1) return 1;
        if (replace) f.Distributed.RemoveAll(l => l.Pattern == pattern);
        f.Distributed.Add(new FrameLoad(pattern, type, dir, rd1, rd2, rd1 * length, rd2 * length, startValue, endValue, csys));
        return 0;
    });

    public int GetLoadDistributed(string name, ref int n, ref string[] obj, ref string[] patterns, ref int[] loadType, ref string[] csys,
        ref int[] dir, ref double[] rd1, ref double[] rd2, ref double[] d1, ref double[] d2, ref double[] v1, ref double[] v2, eItemType itemType)
    {
        if (!Frames.TryGetValue(name, out var f)) return 1;
        var l = f.Distributed;
        (obj, loadType, csys, dir) = (l.Select(_ => name).ToArray(), l.Select(x => x.Type).ToArray(), l.Select(x => x.Csys).ToArray(), l.Select(x => x.Dir).ToArray());
        (rd1, rd2, d1, d2) = (l.Select(x => x.Rd1).ToArray(), l.Select(x => x.Rd2).ToArray(), l.Select(x => x.D1).ToArray(), l.Select(x => x.D2).ToArray());
        (v1, v2) = (l.Select(x => x.V1).ToArray(), l.Select(x => x.V2).ToArray());
        return cSapModel.Out(l.Select(x => x.Pattern), ref n, ref patterns);
    }

    public int SetLoadPoint(string name, string pattern, int type, int dir, double distance, double value, string csys,
        bool relativeDistance, bool replace, eItemType itemType) => _m.Edit(() =>
    {
        if (!Frames.TryGetValue(name, out var f) || !_m.S.Patterns.ContainsKey(pattern)) return 1;
        double length = Length(f), rd = relativeDistance ? distance : length > 0 ? distance / length : -1;
        if (rd < 0 || rd > 1) return 1;
        if (replace) f.PointLoads.RemoveAll(l => l.Pattern == pattern);
        f.PointLoads.Add(new FrameLoad(pattern, type, dir, rd, rd, rd * length, rd * length, value, value, csys));
        return 0;
    });

    private double Length(FrameData f)
    {
        PointData i = _m.S.Points[f.I], j = _m.S.Points[f.J];
        return Math.Sqrt((j.X - i.X) * (j.X - i.X) + (j.Y - i.Y) * (j.Y - i.Y) + (j.Z - i.Z) * (j.Z - i.Z));
    }

    public int DeleteLoadDistributed(string name, string pattern, eItemType itemType) =>
        _m.Edit(() => Frames.TryGetValue(name, out var f) ? Set(() => f.Distributed.RemoveAll(l => l.Pattern == pattern)) : 1);

    public int DeleteLoadPoint(string name, string pattern, eItemType itemType) =>
        _m.Edit(() => Frames.TryGetValue(name, out var f) ? Set(() => f.PointLoads.RemoveAll(l => l.Pattern == pattern)) : 1);

    public int SetSelected(string name, bool selected, eItemType itemType) =>
        Frames.TryGetValue(name, out var f) ? Set(() => f.Selected = selected) : 1;

    public int SetPier(string name, string pier, eItemType itemType) =>
        _m.Edit(() => Frames.TryGetValue(name, out var f) && (pier == "None" || _m.S.Piers.Contains(pier)) ? Set(() => f.Pier = pier) : 1);

    public int GetPier(string name, ref string pier)
    {
        if (!Frames.TryGetValue(name, out var f)) return 1;
        pier = f.Pier;
        return 0;
    }

    public int SetSpandrel(string name, string spandrel, eItemType itemType) =>
        _m.Edit(() => Frames.TryGetValue(name, out var f) && (spandrel == "None" || _m.S.Spandrels.ContainsKey(spandrel)) ? Set(() => f.Spandrel = spandrel) : 1);
}

public class cAreaObj
{
    private readonly cSapModel _m;
    internal cAreaObj(cSapModel m) => _m = m;
    private Dictionary<string, AreaData> Areas => _m.S.Areas;
    private static int Set(Action set) => cPointObj.Set(set);

    /// <summary>Adds an area by three or more points and a property, all of which must exist.</summary>
    public int AddByPoint(int numberPoints, ref string[] points, ref string name, string property, string userName)
    {
        var p = points;
        string made = "";
        int ret = _m.Edit(() =>
        {
            if (numberPoints < 3 || p.Length < numberPoints || p.Take(numberPoints).Any(x => !_m.S.Points.ContainsKey(x)) || !_m.S.AreaProps.ContainsKey(property)) return 1;
            made = string.IsNullOrEmpty(userName) || Areas.ContainsKey(userName) ? cSapModel.NextName(Areas) : userName;
            Areas[made] = new AreaData { Points = p.Take(numberPoints).ToArray(), Property = property };
            return 0;
        });
        if (ret == 0) name = made;
        return ret;
    }

    public int ChangeName(string name, string newName) => _m.Edit(() =>
    {
        if (!Areas.TryGetValue(name, out var a) || string.IsNullOrEmpty(newName) || Areas.ContainsKey(newName)) return 1;
        Areas.Remove(name);
        Areas[newName] = a;
        return 0;
    });

    public int Delete(string name, eItemType itemType) => _m.Edit(() => Areas.Remove(name) ? 0 : 1);
    public int GetNameList(ref int n, ref string[] names) => cSapModel.Out(Areas.Keys, ref n, ref names);

    public int GetPoints(string name, ref int numberPoints, ref string[] points)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        return cSapModel.Out(a.Points, ref numberPoints, ref points);
    }

    public int GetProperty(string name, ref string property)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        property = a.Property;
        return 0;
    }

    public int SetProperty(string name, string property, eItemType itemType) =>
        _m.Edit(() => Areas.TryGetValue(name, out var a) && _m.S.AreaProps.ContainsKey(property) ? Set(() => a.Property = property) : 1);

    /// <summary>No area is an opening here: nothing makes one.</summary>
    public int GetOpening(string name, ref bool opening)
    {
        opening = false;
        return Areas.ContainsKey(name) ? 0 : 1;
    }

    public int GetGUID(string name, ref string guid)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        guid = a.Guid;
        return 0;
    }

    /// <summary>A level area is a floor, a vertical one a wall, any other is other.</summary>
    public int GetDesignOrientation(string name, ref eAreaDesignOrientation orientation)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        orientation = Orientation(a);
        return 0;
    }

    private eAreaDesignOrientation Orientation(AreaData a)
    {
        var p = a.Points.Select(x => _m.S.Points[x]).ToList();
        if (p.Max(q => q.Z) - p.Min(q => q.Z) < 1e-6) return eAreaDesignOrientation.Floor;
        // Vertical when every corner lies on the plan line through the two corners farthest apart.
        var (a0, b0) = p.SelectMany(q => p, (q, r) => (q, r)).OrderByDescending(e => Math.Pow(e.q.X - e.r.X, 2) + Math.Pow(e.q.Y - e.r.Y, 2)).First();
        double len = Math.Sqrt(Math.Pow(b0.X - a0.X, 2) + Math.Pow(b0.Y - a0.Y, 2));
        return len > 1e-6 && p.All(q => Math.Abs((q.Y - a0.Y) * (b0.X - a0.X) - (q.X - a0.X) * (b0.Y - a0.Y)) / len < 1e-6)
            ? eAreaDesignOrientation.Wall : eAreaDesignOrientation.Other;
    }

    /// <summary>Every area with its orientation and corners; each delimiter is the count of corners up
    /// to the end of its area, so an area of 4 corners then one of 3 give 4 and 7.</summary>
    public int GetAllAreas(ref int count, ref string[] names, ref eAreaDesignOrientation[] orientation, ref int vertices,
        ref int[] pointCount, ref string[] points, ref double[] x, ref double[] y, ref double[] z)
    {
        var all = Areas.ToList();
        var corners = all.SelectMany(a => a.Value.Points).Select(p => _m.S.Points[p]).ToList();
        orientation = all.Select(a => Orientation(a.Value)).ToArray();
        int sum = 0;
        pointCount = all.Select(a => sum += a.Value.Points.Length).ToArray();
        points = all.SelectMany(a => a.Value.Points).ToArray();
        vertices = points.Length;
        (x, y, z) = (corners.Select(p => p.X).ToArray(), corners.Select(p => p.Y).ToArray(), corners.Select(p => p.Z).ToArray());
        return cSapModel.Out(all.Select(a => a.Key), ref count, ref names);
    }

    public int GetLabelNameList(ref int n, ref string[] names, ref string[] labels, ref string[] stories)
    {
        labels = Areas.Keys.ToArray();
        stories = Areas.Values.Select(a => _m.StoryAt(a.Points.Max(p => _m.S.Points[p].Z))).ToArray();
        return cSapModel.Out(Areas.Keys, ref n, ref names);
    }

    public int SetDiaphragm(string name, string diaphragm) =>
        _m.Edit(() => Areas.TryGetValue(name, out var a) && (diaphragm == "None" || _m.S.Diaphragms.ContainsKey(diaphragm)) ? Set(() => a.Diaphragm = diaphragm) : 1);

    public int GetDiaphragm(string name, ref string diaphragm)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        diaphragm = a.Diaphragm;
        return 0;
    }

    public int SetPier(string name, string pier, eItemType itemType) =>
        _m.Edit(() => Areas.TryGetValue(name, out var a) && (pier == "None" || _m.S.Piers.Contains(pier)) ? Set(() => a.Pier = pier) : 1);

    public int GetPier(string name, ref string pier)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        pier = a.Pier;
        return 0;
    }

    public int SetSpandrel(string name, string spandrel, eItemType itemType) =>
        _m.Edit(() => Areas.TryGetValue(name, out var a) && (spandrel == "None" || _m.S.Spandrels.ContainsKey(spandrel)) ? Set(() => a.Spandrel = spandrel) : 1);

    public int GetSpandrel(string name, ref string spandrel)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        spandrel = a.Spandrel;
        return 0;
    }

    public int SetLoadUniform(string name, string pattern, double value, int dir, bool replace, string csys, eItemType itemType) =>
        _m.Edit(() => Load(name, pattern, value, dir, 0, replace, csys, a => a.Uniform));

    /// <summary>A load the area hands on to the frames around it: only a level membrane floor does.</summary>
    public int SetLoadUniformToFrame(string name, string pattern, double value, int dir, int dist, bool replace, string csys, eItemType itemType) =>
        _m.Edit(() => Areas.TryGetValue(name, out var a) && Orientation(a) == eAreaDesignOrientation.Floor && _m.S.AreaProps[a.Property].Shell == eShellType.Membrane
            ? Load(name, pattern, value, dir, dist, replace, csys, x => x.ToFrame) : 1);

    private int Load(string name, string pattern, double value, int dir, int dist, bool replace, string csys,
        Func<AreaData, List<(string Pattern, int Dir, double Value, int Dist, string Csys)>> list)
    {
        if (!Areas.TryGetValue(name, out var a) || !_m.S.Patterns.ContainsKey(pattern)) return 1;
        var loads = list(a);
        if (replace) loads.RemoveAll(l => l.Pattern == pattern);
        loads.Add((pattern, dir, value, dist, csys));
        return 0;
    }

    public int GetLoadUniform(string name, ref int n, ref string[] areas, ref string[] patterns, ref string[] csys, ref int[] dir, ref double[] value, eItemType itemType)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        var l = a.Uniform;
        (areas, csys, dir, value) = (l.Select(_ => name).ToArray(), l.Select(x => x.Csys).ToArray(), l.Select(x => x.Dir).ToArray(), l.Select(x => x.Value).ToArray());
        return cSapModel.Out(l.Select(x => x.Pattern), ref n, ref patterns);
    }

    public int GetLoadUniformToFrame(string name, ref int n, ref string[] areas, ref string[] patterns, ref string[] csys, ref int[] dir,
        ref double[] value, ref int[] dist, eItemType itemType)
    {
        if (!Areas.TryGetValue(name, out var a)) return 1;
        var l = a.ToFrame;
        (areas, csys, dir, value, dist) = (l.Select(_ => name).ToArray(), l.Select(x => x.Csys).ToArray(), l.Select(x => x.Dir).ToArray(),
            l.Select(x => x.Value).ToArray(), l.Select(x => x.Dist).ToArray());
        return cSapModel.Out(l.Select(x => x.Pattern), ref n, ref patterns);
    }

    public int DeleteLoadUniform(string name, string pattern, eItemType itemType) =>
        _m.Edit(() => Areas.TryGetValue(name, out var a) ? Set(() => a.Uniform.RemoveAll(l => l.Pattern == pattern)) : 1);

    public int DeleteLoadUniformToFrame(string name, string pattern, eItemType itemType) =>
        _m.Edit(() => Areas.TryGetValue(name, out var a) ? Set(() => a.ToFrame.RemoveAll(l => l.Pattern == pattern)) : 1);
}

/// <summary>The selection.</summary>
public class cSelectObj
{
    private readonly cSapModel _m;
    internal cSelectObj(cSapModel m) => _m = m;

    /// <summary>
    /// Only points and frames are deselected, because areas carry no Selected flag in this stub.
    /// ETABS clears every kind of selected object.
    /// </summary>
    public int ClearSelection()
    {
        foreach (var p in _m.S.Points.Values) p.Selected = false;
        foreach (var f in _m.S.Frames.Values) f.Selected = false;
        return 0;
    }
}

/// <summary>Moves what is selected: the selected points and the ends of the selected frames.</summary>
public class cEditGeneral
{
    private readonly cSapModel _m;
    internal cEditGeneral(cSapModel m) => _m = m;

    public int Move(double dx, double dy, double dz) => _m.Edit(() =>
    {
        var moved = _m.S.Points.Where(p => p.Value.Selected).Select(p => p.Key)
            .Concat(_m.S.Frames.Values.Where(f => f.Selected).SelectMany(f => new[] { f.I, f.J })).Distinct().ToList();
        if (moved.Count == 0) return 1;
        foreach (var p in moved.Select(n => _m.S.Points[n])) (p.X, p.Y, p.Z) = (p.X + dx, p.Y + dy, p.Z + dz);
        return 0;
    });
}
