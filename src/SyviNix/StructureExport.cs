/*
 * Reads a live ETABS model through its COM API and builds a StructureModel from it: stories,
 * grids, materials, bar sizes, frame sections, slab and wall properties, members, floors and
 * walls, supports, and optionally the concrete design tables. Read switches ETABS to kN, m and °C,
 * runs each reader through Part, and restores the caller's units afterwards. Part turns any
 * exception into an entry in Problems, so a failed reader leaves a partial model rather than
 * stopping the export. The order of the readers matters: Rebars fills _rebars before Sections
 * looks bar sizes up, and Stories fills the story list before Frames asks StoryElevation for
 * heights.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ETABSv1;
using Torbelio.Sap2000;
using Torbelio.Structure;

namespace SyviNix;

/// <summary>
/// The model itself, not the solution: stories, grids, materials, sections, geometry,
/// supports — and, once the model has been through a concrete design run, the
/// ETABS design results. Readers come from the COM object.
/// </summary>
internal sealed class StructureExport
{
    /// <summary>
    /// The ETABS model object; every reader queries it directly.
    /// </summary>
    private readonly cSapModel _m;
    /// <summary>
    /// Adapter used for the calls not made on _m here: file name, area properties, label lists and
    /// database tables.
    /// </summary>
    private readonly EtabsAdapter _a;
    /// <summary>
    /// The result being built; each reader appends to it and Read returns this same instance.
    /// </summary>
    private readonly StructureModel _s = new StructureModel();
    /// <summary>
    /// Bar size name to (area, diameter), filled by Rebars and read through Bar; names match
    /// case-insensitively, so "#8" and "#8 " are different keys but "d16" and "D16" are the same.
    /// </summary>
    private readonly Dictionary<string, (double Area, double Diameter)> _rebars =
        new Dictionary<string, (double, double)>(StringComparer.OrdinalIgnoreCase);

    public StructureExport(EtabsAdapter adapter) { _a = adapter; _m = adapter.Model; }

    /// <summary>The model read off ETABS, the analytical model (the one the code loads).</summary>
    public StructureModel Read(bool design)
    {
        // The units in force are saved so the finally block can put them back, even when a reader
        // throws past Part.
        eUnits units = _m.GetPresentUnits();
        _m.SetPresentUnits(eUnits.kN_m_C);     // SI, so nothing above needs converting
        try {
            // Rebars must run before Sections and Stories before Frames; swapping them would leave
            // bar diameters at 0 and Below unset.
            Part("the program", Source);
            Part("stories", Stories);
            Part("grids", Grids);
            Part("materials", Materials);
            Part("bars", Rebars);
            Part("frame sections", Sections);
            Part("slab and wall properties", AreaProperties);
            Part("members", Frames);
            Part("floors and walls", Areas);
            Part("supports", Supports);
            if (design) Part("the concrete design", Design);
            return _s;
        } finally { _m.SetPresentUnits(units); }
    }

    private void Part(string what, Action read)
    {
        // The exception is swallowed here on purpose: the message goes into Problems and Read
        // moves on to the next part.
        try { read(); } catch (Exception ex) { _s.Problems.Add("ETABS would not give the " + what + " (" + ex.GetType().Name + ": " + ex.Message + ")."); }
    }

    private void Source()
    {
        string version = "";
        double build = 0;
        _m.GetVersion(ref version, ref build);
        // An unsaved model gives an empty file name, which the Title below turns into "untitled".
        string file = _a.GetModelFilename();
        _s.Source = new SourceInfo {
            Program = "ETABS",
            Version = version,
            File    = file,
            Title   = string.IsNullOrEmpty(file) ? "untitled" : Path.GetFileNameWithoutExtension(file),
            Exported = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture),
            Kind = "live",
            Units = "kN, m",
        };
    }

    // --- stories, grids ------------------------------------------------------

    private void Stories()
    {
        double bottom = 0;
        int n = 0;
        string[] name = null;
        string[] similarTo = null;
        double[] height = null, elevation = null, splice = null;
        bool[] isMaster = null, spliceAbove = null;
        int[] color = null;
        // A nonzero return from the API means failure; throwing here lets Part record it as a
        // problem with the stories.
        if (_m.Story.GetStories_2(ref bottom, ref n, ref name, ref elevation, ref height, ref isMaster,
                ref similarTo, ref spliceAbove, ref splice, ref color) != 0)
            throw new InvalidOperationException("GetStories_2 refused");
        _s.BaseElevation = bottom;
        var list = new List<Story>();
        // The loop is bounded by n and by the returned array, so a short or null array cannot
        // index past its end; a missing elevation or height reads as 0.
        for (int i = 0; i < n && name != null && i < name.Length; i++)
            list.Add(new Story { Name = name[i], Elevation = At(elevation, i), Height = At(height, i) });
        _s.Stories = list.OrderBy(s => s.Elevation).ToList();
        // The base has no name of its own. Take the one other points are filed under.
        _s.BaseName = "Base";
        int np = 0;
        string[] point = null, nameList = null, stories = null;
        if (_m.PointObj.GetLabelNameList(ref np, ref point, ref nameList, ref stories) == 0 && stories != null)
        {
            var known = new HashSet<string>(_s.Stories.Select(s => s.Name), StringComparer.OrdinalIgnoreCase);
            // Example: stories Story1 and Story2, point stories {Story1, Story2, B0, B0} gives the
            // single name B0, so BaseName becomes B0.
            var below = stories.Where(s => !string.IsNullOrEmpty(s) && !known.Contains(s)).Distinct().ToList();
            if (below.Count == 1) _s.BaseName = below[0];
        }
    }

    private void Grids()
    {
        int n = 0;
        string[] name = null;
        // A failed name list throws; a null list is treated as empty, so no grid lines are added.
        if (_m.GridSys.GetNameList(ref n, ref name) != 0) throw new InvalidOperationException("GridSys.GetNameList refused");
        foreach (string system in name ?? new string[0])
        {
            double x0 = 0, y0 = 0, rotation = 0;
            bool visible = false;
            string gridType = "", bubbleLoc = "";
            double loopScale = 0;
            int num = 0, numX = 0, numY = 0, numGen = 0;
            string[] xLab = null, yLab = null, genLab = null;
            double[] x = null, y = null, genX1 = null, genY1 = null, genX2 = null, genY2 = null;
            bool[] xVis = null, yVis = null, genVis = null;
            string[] tag = null, tagR = null, color = null;
            // Systems that this call refuses, such as non-cartesian ones, are reported and skipped
            // while the other systems are still read.
            if (_m.GridSys.GetGridSysCartesian(system, ref x0, ref y0, ref rotation, ref visible,
                    ref gridType, ref bubbleLoc, ref loopScale, ref num, ref numX, ref xLab, ref x, ref xVis,
                    ref tag, ref numY, ref yLab, ref y, ref yVis, ref tagR, ref numGen, ref genLab, ref genX1, ref genY1,
                    ref genX2, ref genY2, ref genVis, ref color) != 0)
            {
                _s.Problems.Add("Grid system «" + system + "» is not a cartesian one and was left out.");
                continue;
            }
            // One GridLine per grid: a vertical line has an X on it, a horizontal line a Y.
            // A general line (Axis "G") carries both of its end points in the system's own axes.
            var lines = new List<(string Lab, string Axis, double A, double B, double C, double D, double E, bool Vis)>();
            // The extents of the opposite axis give each straight line its two end points: an X
            // line spans yLo..yHi and a Y line spans xLo..xHi, with 0 when there are no lines on
            // that axis.
            double xLo = Min(x), xHi = Max(x), yLo = Min(y), yHi = Max(y);
            for (int i = 0; i < numX && xLab != null && i < xLab.Length; i++)
                lines.Add((xLab[i], "X", At(x, i), At(x, i), yLo, At(x, i), yHi, At(xVis, i, true)));
            for (int j = 0; j < numY && yLab != null && j < yLab.Length; j++)
                lines.Add((yLab[j], "Y", At(y, j), xLo, At(y, j), xHi, At(y, j), At(yVis, j, true)));
            for (int k = 0; k < numGen && genLab != null && k < genLab.Length; k++)
                lines.Add((genLab[k], "G", 0, At(genX1, k), At(genY1, k), At(genX2, k), At(genY2, k), At(genVis, k, true)));

            // Rotations under 1e-6 degrees count as none.
            bool rotated = Math.Abs(rotation) > 1e-6;
            foreach (var l in lines)
            {
                if (!rotated && l.Axis != "G") {
                    // Unrotated X and Y lines keep a single ordinate shifted by the system origin,
                    // e.g. an X line at 5 in a system at x0 = 10 becomes ordinate 15.
                    _s.Grids.Add(new GridLine { Label = l.Lab, Axis = l.Axis, Ordinate = l.A + (l.Axis == "X" ? x0 : y0), Visible = l.Vis });
                    continue;
                }
                // Rotated lines, and every general line, are written as two global end points with
                // Axis "G", because a rotated line has no single X or Y ordinate.
                var p1 = Global(l.B, l.C, x0, y0, rotation);
                var p2 = Global(l.D, l.E, x0, y0, rotation);
                _s.Grids.Add(new GridLine { Label = l.Lab, Axis = "G", X1 = p1.X, Y1 = p1.Y, X2 = p2.X, Y2 = p2.Y, Visible = l.Vis });
            }
        }
    }

    /// <summary>
    /// Rotates the local point counter-clockwise by the angle in degrees, then moves it by the
    /// origin. Example: local (1, 0), origin (2, 3), 90° gives (2 + 0 − 0, 3 + 1 + 0) = (2, 4).
    /// </summary>
    private static (double X, double Y) Global(double x, double y, double xo, double yo, double degrees)
    {
        double r = degrees * Math.PI / 180.0;
        return (xo + x * Math.Cos(r) - y * Math.Sin(r), yo + x * Math.Sin(r) + y * Math.Cos(r));
    }

    // --- materials, sections -------------------------------------------------

    private void Materials()
    {
        int n = 0;
        string[] name = null;
        // The return code is not checked; a null name list simply yields no materials.
        _m.PropMaterial.GetNameList(ref n, ref name);
        foreach (string k in name ?? new string[0])
        {
            // The Steel starting value only matters if the call fails, and a failed call skips the
            // material.
            eMatType type = eMatType.Steel;
            int color = 0;
            if (_m.PropMaterial.GetTypeOAPI(k, ref type, ref color) != 0) continue;
            var m = new Material { Name = k, Kind = Kind(type) };
            double weight = 0, mass = 0;
            // The unit weight is kept as ETABS gives it in the current units, kN/m³; mass is not
            // used.
            if (_m.PropMaterial.GetWeightAndMass(k, ref weight, ref mass) == 0) m.UnitWeight = weight;
            double E = 0, U = 0, A = 0, G = 0;
            // With kN and m set, moduli come in kN/m², so dividing by 1000 gives MPa: 25,000,000
            // kN/m² becomes 25,000 MPa.
            if (_m.PropMaterial.GetMPIsotropic(k, ref E, ref U, ref A, ref G) == 0) m.E = E / 1000.0;   // kN/m² → MPa
            // Only one strength set is read, chosen by the material type; other types keep just
            // weight and modulus.
            if (type == eMatType.Concrete)
            {
                double fc = 0, eps = 0;
                bool light = false;
                int shear = 0, wgt = 0;
                double lam = 0, lamhd = 0, lamt = 0, lammod = 0;
                double mu = 0;
                if (_m.PropMaterial.GetOConcrete_1(k, ref fc, ref light, ref eps, ref shear, ref wgt,
                        ref lam, ref lamhd, ref lamt, ref lammod, ref mu) == 0)
                    m.Fc = fc / 1000.0;        // kN/m² → MPa
            }
            else if (type == eMatType.Rebar)
            {
                double fy = 0, fu = 0, eu = 0, su = 0;
                int law = 0, reference = 0;
                bool underlying = false;
                double esh = 0, esu = 0, sh = 0;
                if (_m.PropMaterial.GetORebar_1(k, ref fy, ref fu, ref eu, ref su, ref law, ref reference,
                        ref esh, ref esu, ref sh, ref underlying, 0) == 0) { m.Fy = fy / 1000.0; m.Fu = fu / 1000.0; }
            }
            else if (type == eMatType.Steel)
            {
                double fy = 0, fu = 0, efy = 0, efu = 0, s = 0, sr = 0, su = 0, slope = 0;
                int curve = 0, curveParam = 0;
                if (_m.PropMaterial.GetOSteel_1(k, ref fy, ref fu, ref efy, ref efu, ref curve, ref curveParam,
                        ref s, ref sr, ref su, ref slope, 0) == 0) { m.Fy = fy / 1000.0; m.Fu = fu / 1000.0; }
            }
            _s.Materials.Add(m);
        }
    }

    /// <summary>
    /// Maps the ETABS material type to the exported kind; cold-formed steel is reported as ordinary
    /// steel, and any type not listed becomes "other".
    /// </summary>
    private static string Kind(eMatType type)
    {
        switch (type) {
            case eMatType.Concrete: return "concrete";
            case eMatType.Steel:
            case eMatType.ColdFormed: return "steel";
            case eMatType.Rebar: return "rebar";
            case eMatType.Tendon: return "tendon";
            default: return "other";
        }
    }

    private void Rebars()
    {
        int n = 0;
        string[] name = null;
        string[] notes = null;
        double[] area = null, diameter = null;
        // A failed call leaves the table empty, so every later Bar lookup returns zero area and
        // diameter.
        if (_m.PropRebar.GetNameListWithData(ref n, ref name, ref area, ref diameter, ref notes) != 0) return;
        for (int i = 0; i < n && name != null && i < name.Length; i++)
            _rebars[name[i]] = (At(area, i), At(diameter, i));
    }

    private (double Area, double Diameter) Bar(string name)
        => string.IsNullOrEmpty(name) ? (0, 0) : (_rebars.TryGetValue(name, out var value) ? value : (0, 0));

    private void Sections()
    {
        int n = 0;
        string[] name = null;
        eFramePropType[] type = null;
        double[] depth = null, width = null, thickT = null, thickW = null;
        double[] widthBot = null, thickBot = null, area = null;
        if (_m.PropFrame.GetAllFrameProperties_2(ref n, ref name, ref type, ref depth, ref width, ref thickT,
                ref thickW, ref widthBot, ref thickBot, ref area) != 0)
            throw new InvalidOperationException("GetAllFrameProperties_2 refused");
        for (int i = 0; i < n && name != null && i < name.Length; i++)
        {
            string k = name[i];
            // A missing type falls back to General, which Shape reports as "other".
            eFramePropType t = type != null && i < type.Length ? type[i] : eFramePropType.General;
            string mat = "";
            _m.PropFrame.GetMaterial(k, ref mat);
            var s = new FrameSection { Name = k, Material = mat, Shape = Shape(t),
                Depth = At(depth, i), Width = At(width, i), Tf = At(thickT, i), Tw = At(thickW, i) };
            // ETABS gives a circle its diameter as depth, so a zero width is filled from the depth
            // to keep both dimensions set.
            if (s.Shape == "circle" && s.Width == 0) s.Width = s.Depth;
            string file = "", sect = "", notes = "";
            eFramePropType ft = t;
            // Catalog is set only when the section came from a property file with a non-empty file
            // name.
            if (_m.PropFrame.GetNameInPropFile(k, ref sect, ref file, ref notes, ref ft) == 0 && !string.IsNullOrEmpty(file)) s.Catalog = file;
            // Only rectangular and circular sections are asked for reinforcement; all other shapes
            // leave Concrete unset.
            if (t == eFramePropType.Rectangular || t == eFramePropType.Circle) s.Concrete = ConcreteBars(k);
            _s.Sections.Add(s);
        }
    }

    /// <summary>
    /// Maps the ETABS section type to the exported shape name; plain and concrete tees both become
    /// "tee", and any other type becomes "other".
    /// </summary>
    private static string Shape(eFramePropType type)
    {
        switch (type) {
            case eFramePropType.Rectangular: return "rect";
            case eFramePropType.Circle: return "circle";
            case eFramePropType.I: return "I";
            case eFramePropType.Box: return "box";
            case eFramePropType.Channel: return "channel";
            case eFramePropType.Angle: return "angle";
            case eFramePropType.DblAngle: return "double-angle";
            case eFramePropType.Pipe: return "pipe";
            case eFramePropType.T:
            case eFramePropType.ConcreteTee: return "tee";
            default: return "other";
        }
    }

    private ConcreteRebar ConcreteBars(string name)
    {
        string longitudinal = "", tie = "", barSize = "", tieSize = "", notes = "";
        int patternCode = 0, confineType = 0, circleBars = 0, along3 = 0, along2 = 0, legs2 = 0, legs3 = 0;
        double cover = 0, tieSpacing = 0, area = 0, otherArea = 0;
        bool toBeDesigned = false;
        // The column call is tried first; if the section has column reinforcement it is reported
        // as a column and the beam call is not made.
        if (_m.PropFrame.GetRebarColumn_1(name, ref longitudinal, ref tie, ref patternCode, ref confineType, ref cover,
                ref circleBars, ref along3, ref along2, ref barSize, ref tieSize, ref tieSpacing, ref legs2,
                ref legs3, ref toBeDesigned, ref notes, ref area, ref otherArea) == 0)
        {
            var main = Bar(barSize);
            var hoop = Bar(tieSize);
            return new ConcreteRebar { Role = "column",
                LongMaterial = longitudinal, TieMaterial = tie, Pattern = patternCode == 2 ? "circle" : "rect",
                Cover = cover, BarsAlong3 = along3, BarsAlong2 = along2, BarsCircle = circleBars,
                BarSize = barSize, BarArea = area > 0 ? area : main.Area, BarDiameter = main.Diameter,
                TieSize = tieSize, TieDiameter = hoop.Diameter, TieSpacing = tieSpacing,
                TieLegs2 = legs2, TieLegs3 = legs3, ToBeDesigned = toBeDesigned };
        }
        double ct = 0, cb = 0;
        double top = 0, bottom = 0, sideA = 0, torsion = 0;
        // A section that has neither column nor beam reinforcement returns null, leaving Concrete
        // unset.
        if (_m.PropFrame.GetRebarBeam(name, ref longitudinal, ref tie, ref ct, ref cb,
                ref top, ref bottom, ref sideA, ref torsion) == 0)
            return new ConcreteRebar { Role = "beam", LongMaterial = longitudinal, TieMaterial = tie, CoverTop = ct, CoverBottom = cb };
        return null;
    }

    // --- area properties, frames, areas, supports ----------------------------

    private void AreaProperties()
    {
        // The adapter's area properties are copied one for one into the model.
        foreach (var p in _a.AreaProperties())
            _s.AreaProperties.Add(new AreaProperty { Name = p.Name, Kind = p.Kind, Material = p.Material, Thickness = p.Thickness });
    }

    /// <summary>Name → (label, story) for everything the labels call something else.</summary>
    private Dictionary<string, (string Label, string Story)> LabelMap(EtabsLabels l)
    {
        // When the adapter gives no labels or a nonzero return code, the map is empty and the
        // callers fall back to the analysis names.
        var map = new Dictionary<string, (string, string)>(StringComparer.Ordinal);
        if (l == null || l.ReturnCode != 0) return map;
        for (int i = 0; i < l.Names.Length; i++)
            map[l.Names[i]] = (i < l.Labels.Length ? l.Labels[i] : "", i < l.Stories.Length ? l.Stories[i] : "");
        return map;
    }

    private void Frames()
    {
        int n = 0;
        string[] name = null, section = null, story = null, point1 = null, point2 = null;
        double[] i1 = null, i2 = null, i3 = null, j1 = null, j2 = null, j3 = null, angle = null;
        double[] offX1 = null, offX2 = null, offY1 = null, offY2 = null, offZ1 = null, offZ2 = null;
        int[] card = null;
        if (_m.FrameObj.GetAllFrames(ref n, ref name, ref section, ref story, ref point1, ref point2,
                ref i1, ref i2, ref i3, ref j1, ref j2, ref j3, ref angle,
                ref offX1, ref offX2, ref offY1, ref offY2, ref offZ1, ref offZ2, ref card, "Global") != 0)
            throw new InvalidOperationException("GetAllFrames refused");
        var labels = LabelMap(_a.FrameLabels());
        for (int i = 0; i < n && name != null && i < name.Length; i++)
        {
            // The name is the analysis node's name. The label is what the design runs against.
            string key = name[i];
            string label, st;
            // Without a label entry the member keeps its own name as label and the story from
            // GetAllFrames; with one, label and story come from the label list.
            if (!labels.TryGetValue(key, out var rename)) { label = key; st = story != null && i < story.Length ? story[i] : ""; }
            else { label = rename.Label; st = rename.Story; }
            // An empty story from the label list falls back to the story GetAllFrames gave.
            if (string.IsNullOrEmpty(st)) st = At(story, i);

            eFrameDesignOrientation orientation = eFrameDesignOrientation.Other;
            // The return codes of these two calls are not checked; a failed orientation leaves
            // Other, which becomes Kind "other".
            _m.FrameObj.GetDesignOrientation(key, ref orientation);
            string guidValue = "";
            _m.FrameObj.GetGUID(key, ref guidValue);

            var m = new Member {
                Key = Member.MakeKey(label, st),
                Label = label, Story = st,
                Kind = orientation == eFrameDesignOrientation.Column ? "column"
                     : orientation == eFrameDesignOrientation.Beam   ? "beam"
                     : orientation == eFrameDesignOrientation.Brace  ? "brace" : "other",
                UniqueName = key, Guid = guidValue,
                Section = At(section, i),
                I = new Point3(At(i1, i), At(i2, i), At(i3, i)),
                J = new Point3(At(j1, i), At(j2, i), At(j3, i)),
                Angle = At(angle, i),
                Cardinal = card != null && i < card.Length ? card[i] : 10,
            };
            var offset1 = new Point3(At(offX1, i), At(offY1, i), At(offZ1, i));
            var offset2 = new Point3(At(offX2, i), At(offY2, i), At(offZ2, i));
            // An offset is kept only when its components are not all near zero (absolute sum above
            // 1e-9); otherwise the member keeps its default end offset.
            if (Math.Abs(offset1.X) + Math.Abs(offset1.Y) + Math.Abs(offset1.Z) > 1e-9) m.OffsetI = offset1;
            if (Math.Abs(offset2.X) + Math.Abs(offset2.Y) + Math.Abs(offset2.Z) > 1e-9) m.OffsetJ = offset2;
            // ETABS numbers a column's end points regardless of which is the top; write it floor→roof.
            // (Swapping the ends also has to swap the offsets, so the centreline does not move.)
            if (m.Kind == "column" && m.I.Z > m.J.Z) {
                (m.I, m.J) = (m.J, m.I);
                (m.OffsetI, m.OffsetJ) = (m.OffsetJ, m.OffsetI);
            }
            // Below is the story elevation minus the higher end, rounded to 6 decimals. Example:
            // story at 6.0 and ends at 3.0 and 5.9 give 0.1. When StoryElevation gives NaN, Below
            // is left unset.
            double z = _s.StoryElevation(st);
            if (!double.IsNaN(z)) m.Below = Math.Round(z - Math.Max(m.I.Z, m.J.Z), 6);
            _s.Members.Add(m);
        }
    }

    private void Areas()
    {
        int n = 0, vertices = 0;
        string[] name = null, point = null;
        eAreaDesignOrientation[] orientation = null;
        int[] pointCount = null;
        double[] x = null, y = null, z = null;
        if (_m.AreaObj.GetAllAreas(ref n, ref name, ref orientation, ref vertices,
                ref pointCount, ref point, ref x, ref y, ref z) != 0)
            throw new InvalidOperationException("GetAllAreas refused");
        var labels = LabelMap(_a.AreaLabels());
        // The delimiters are either the last point of each area or the first one after it;
        // the final delimiter tells which.
        bool meshed = pointCount != null && pointCount.Length > 0 && pointCount[pointCount.Length - 1] == vertices - 1;
        // start carries over from one area to the next, so each area's points are the run from the
        // previous stop to this one.
        int start = 0;
        for (int i = 0; i < n && name != null && i < name.Length; i++)
        {
            // An area with no delimiter entry takes every remaining point up to vertices.
            int stop = pointCount != null && i < pointCount.Length ? pointCount[i] + (meshed ? 1 : 0) : vertices;
            string analysis = name[i], label, st;
            // Unlike members, an area with no label entry gets an empty story, not a fallback.
            if (!labels.TryGetValue(analysis, out var o)) { label = analysis; st = ""; }
            else { label = o.Label; st = o.Story; }

            string property = "", guidValue = "";
            bool opening = false;
            // These three return codes are not checked; failures leave the empty or false starting
            // values.
            _m.AreaObj.GetProperty(analysis, ref property);
            _m.AreaObj.GetOpening(analysis, ref opening);
            _m.AreaObj.GetGUID(analysis, ref guidValue);

            var orient = orientation != null && i < orientation.Length ? orientation[i] : eAreaDesignOrientation.Other;
            var p = new Panel {
                Key = Member.MakeKey(label, st),
                Label = label, Story = st,
                Kind = orient == eAreaDesignOrientation.Floor ? "floor"
                     : orient == eAreaDesignOrientation.Wall  ? "wall"
                     : orient == eAreaDesignOrientation.Null ? "null" : "other",
                UniqueName = analysis, Guid = guidValue,
                Property = opening ? "" : property, Opening = opening,
            };
            // The v < vertices bound stops a delimiter that points past the end from reading
            // beyond the point arrays.
            for (int v = start; v < stop && v < vertices; v++)
                p.Points.Add(new Point3(At(x, v), At(y, v), At(z, v)));
            start = stop;
            _s.Areas.Add(p);
        }
    }

    private void Supports()
    {
        int n = 0;
        string[] name = null;
        double[] x = null, y = null, z = null;
        // When the points cannot be listed, no supports are written and no problem is recorded.
        if (_m.PointObj.GetAllPoints(ref n, ref name, ref x, ref y, ref z, "Global") != 0) return;
        for (int i = 0; i < n && name != null && i < name.Length; i++)
        {
            // Six flags, one for each degree of freedom; a point counts as a support when at least
            // one of them is set, and a failed call or null array skips the point.
            bool[] r = new bool[6];
            if (_m.PointObj.GetRestraint(name[i], ref r) != 0 || r == null) continue;
            if (!r.Any(v => v)) continue;
            _s.Supports.Add(new Support { Point = name[i], At = new Point3(At(x, i), At(y, i), At(z, i)), Restraint = r });
        }
    }

    // --- the concrete design, if it has been run -----------------------------

    private void Design()
    {
        // The design results are attached before any checks, so even a model without results
        // carries the code name and the explanation below.
        var d = new DesignResults(); _s.Design = d;
        string code = "";
        _m.DesignConcrete.GetCode(ref code);
        d.Code = code;
        // Without results the tables are not read at all.
        if (!_m.DesignConcrete.GetResultsAvailable())
        {
            d.Problems.Add("ETABS has no concrete design results for this model. Run Design ▸ Concrete Frame " +
                "Design ▸ Start Design/Check, then send it again.");
            return;
        }
        // Each summary row is one station along a beam; rows share a beam when their label and
        // story give the same key, so a beam collects all its stations here.
        var summary = Table("Concrete Beam Design Summary - " + code, d);
        if (summary != null)
            foreach (var row in summary.Rows)
            {
                var b = BeamFor(d, summary, row);
                b.Stations.Add(new BeamStation { X = Num(summary, row, "Station"),
                    AsTop = Num(summary, row, "AsTop"), AsBottom = Num(summary, row, "AsBot"),
                    AsMinTop = Num(summary, row, "AsMinTop"), AsMinBottom = Num(summary, row, "AsMinBot"),
                    Avs = Num(summary, row, "VRebar"),
                    TorsionLong = Num(summary, row, "TLngRebar"), TorsionHoops = Num(summary, row, "TTrnRebar"),
                    TotalTop = Num(summary, row, "totTopRebar"), TotalBottom = Num(summary, row, "totBotRebar"),
                    TotalShear = Num(summary, row, "totTrnRebar"),
                    ComboTop = summary.Get(row, "AsTopCombo"), ComboBottom = summary.Get(row, "AsBotCombo") });
                // Messages from every station are gathered on the beam, with blanks, "No Message"
                // and repeats left out.
                Messages(b.Warnings, summary.Get(row, "WarnMsg"));
                Messages(b.Errors, summary.Get(row, "ErrMsg"));
            }
        // Both envelope tables are read even if the summary was missing; a missing table only
        // skips its own loop.
        var flex = Table("Concrete Beam Flexure Envelope - " + code, d);
        var shear = Table("Concrete Beam Shear Envelope - " + code, d);
        if (flex != null)
            foreach (var row in flex.Rows)
            {
                var b = BeamFor(d, flex, row); var end = EndFor(b, flex.Get(row, "Location"));
                // Each row fills its I, J or Mid end; a later row for the same end overwrites the
                // earlier values.
                end.AsTop = Num(flex, row, "AsTop"); end.AsBottom = Num(flex, row, "AsBot");
                end.MomentTop = Num(flex, row, "MomentTop"); end.MomentBottom = Num(flex, row, "MomentBot");
            }
        if (shear != null)
            foreach (var row in shear.Rows)
            {
                var b = BeamFor(d, shear, row); var end = EndFor(b, shear.Get(row, "Location"));
                end.Avs = Num(shear, row, "VRebar"); end.Shear = Num(shear, row, "Shear");
            }
        var columns = Table("Concrete Column Design Summary - " + code, d);
        if (columns != null)
            foreach (var row in columns.Rows)
            {
                // A column appears in several rows, one per station; they are merged by label and
                // story key.
                string key = Member.MakeKey(columns.Get(row, "Label"), columns.Get(row, "Story"));
                var c = d.Column(key);
                // Label, story, unique name, section and design option are taken from the first
                // row seen; the option is trimmed and lower-cased.
                if (c == null) { c = new ColumnDesign { Key = key, Label = columns.Get(row, "Label"), Story = columns.Get(row, "Story"),
                        UniqueName = columns.Get(row, "UniqueName"), Section = columns.Get(row, "DesignSect"), Option = (columns.Get(row, "DesignOpt") ?? "").Trim().ToLowerInvariant() }; d.Columns.Add(c); }
                double pm = Num(columns, row, "PMMRatio");
                // The highest PMM ratio wins along with its combination; with >=, a tie takes the
                // later row's combination.
                if (pm >= c.Ratio) { c.Ratio = pm; c.Combo = columns.Get(row, "PMMCombo"); }
                // The steel areas keep their maxima over all rows, each taken separately, so they
                // may come from different stations.
                c.As = Math.Max(c.As, Num(columns, row, "As"));
                c.AsMin = Math.Max(c.AsMin, Num(columns, row, "AsMin"));
                c.AvMajor = Math.Max(c.AvMajor, Num(columns, row, "VMajRebar"));
                c.AvMinor = Math.Max(c.AvMinor, Num(columns, row, "VMinRebar"));
                Messages(c.Warnings, columns.Get(row, "WarnMsg")); Messages(c.Errors, columns.Get(row, "ErrMsg"));
            }
        // Stations are sorted by their distance along the beam, since table rows may not arrive in
        // that order.
        foreach (var b in d.Beams) b.Stations = b.Stations.OrderBy(s => s.X).ToList();
    }

    private EtabsTableData Table(string key, DesignResults d)
    {
        var t = _a.ReadTable(key, null, null);
        // A missing table is recorded in the design problems and null is returned, which the
        // caller's null check turns into skipping that table.
        if (t == null || t.ReturnCode != 0) { d.Problems.Add("ETABS would not give the table «" + key + "»."); return null; }
        return t;
    }

    private static BeamDesign BeamFor(DesignResults d, EtabsTableData t, string[] row)
    {
        // Beams are found or created by label and story key; the first row for a key supplies its
        // unique name and section.
        string key = Member.MakeKey(t.Get(row, "Label"), t.Get(row, "Story"));
        var b = d.Beam(key);
        if (b != null) return b;
        b = new BeamDesign { Key = key, Label = t.Get(row, "Label"), Story = t.Get(row, "Story"),
            UniqueName = t.Get(row, "UniqueName"), Section = t.Get(row, "DesignSect") };
        d.Beams.Add(b);
        return b;
    }

    private static BeamEnd EndFor(BeamDesign b, string location)
    {
        string where = (location ?? "").Trim();
        string end = where.EndsWith("I", StringComparison.OrdinalIgnoreCase) ? "I"
            : where.EndsWith("J", StringComparison.OrdinalIgnoreCase) ? "J" : "Mid";
        var e = b.End(end);
        if (e == null) { e = new BeamEnd { Location = end }; b.Ends.Add(e); }
        return e;
    }

    private static void Messages(List<string> into, string text)
    {
        // Blank text and "No Message" are ignored; kept messages are trimmed and added only once.
        if (string.IsNullOrWhiteSpace(text) || string.Equals(text.Trim(), "No Message", StringComparison.OrdinalIgnoreCase)) return;
        if (!into.Contains(text.Trim())) into.Add(text.Trim());
    }

    private static double Num(EtabsTableData t, string[] row, string field)
        => double.TryParse(t.Get(row, field), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
    /// <summary>
    /// Index helpers: a null array or an index past its end gives 0, the fallback, or "" instead of
    /// throwing.
    /// </summary>
    private static double At(double[] values, int i) => values != null && i < values.Length ? values[i] : 0;
    private static bool At(bool[] values, int i, bool fallback) => values != null && i < values.Length ? values[i] : fallback;
    private static string At(string[] values, int i) => values != null && i < values.Length ? values[i] ?? "" : "";
    /// <summary>
    /// An empty or null array gives 0, which makes grid lines on the other axis start and end at 0.
    /// </summary>
    private static double Min(double[] v) => v != null && v.Length > 0 ? v.Min() : 0;
    private static double Max(double[] v) => v != null && v.Length > 0 ? v.Max() : 0;
}
