// Part of the plain ETABS stand-in (see cSapModel.cs): materials, frame sections, area properties and bars.
namespace ETABSv1;

/// <summary>
/// Imitates the ETABS property interfaces for materials, frame sections, area properties and bar
/// sizes, each kept in a dictionary keyed by name in the model state reached through _m.S. Setters
/// run inside _m.Edit and return 0 on success, or 1 when a name, material, section, load pattern or
/// bar is missing or a size or thickness is not above zero. Getters read the same dictionaries back
/// through ref parameters. Bars can be put only on a rectangular or circular section, and setting
/// column bars clears the beam bars, and the reverse.
/// </summary>
public class cPropMaterial
{
    private readonly cSapModel _m;
    internal cPropMaterial(cSapModel m) => _m = m;
    private Dictionary<string, MaterialData> Materials => _m.S.Materials;
    private static int Set(Action set) => cPointObj.Set(set);

    /// <summary>Adds a material of the type, or changes an existing one's type.</summary>
    public int SetMaterial(string name, eMatType matType, int color, string notes, string guid) => _m.Edit(() =>
    {
        if (string.IsNullOrEmpty(name) || !Enum.IsDefined(matType)) return 1;
        if (Materials.TryGetValue(name, out var old)) old.Type = matType;
        else Materials[name] = new MaterialData { Type = matType };
        return 0;
    });

    public int GetNameList(ref int n, ref string[] names, eMatType matType = 0) =>
        cSapModel.Out(Materials.Where(x => matType == 0 || x.Value.Type == matType).Select(x => x.Key), ref n, ref names);

    public int GetTypeOAPI(string name, ref eMatType matType, ref int symType)
    {
        if (!Materials.TryGetValue(name, out var x)) return 1;
        (matType, symType) = (x.Type, 0);
        return 0;
    }

    /// <summary>
    /// The temp argument is ignored here, so each material keeps one set of properties, whereas
    /// ETABS stores them against the temperature given for temperature-dependent materials.
    /// </summary>
    public int SetMPIsotropic(string name, double e, double u, double a, double temp) =>
        _m.Edit(() => Materials.TryGetValue(name, out var x) ? Set(() => (x.Isotropic, x.E, x.Nu, x.Alpha) = (true, e, u, a)) : 1);

    public int SetMPUniaxial(string name, double e, double a, double temp) =>
        _m.Edit(() => Materials.TryGetValue(name, out var x) ? Set(() => (x.Isotropic, x.E, x.Nu, x.Alpha) = (false, e, 0, a)) : 1);

    /// <summary>The isotropic properties, with G = E / 2(1 + ν); a uniaxial material has none.</summary>
    public int GetMPIsotropic(string name, ref double e, ref double u, ref double a, ref double g)
    {
        if (!Materials.TryGetValue(name, out var x) || !x.Isotropic) return 1;
        (e, u, a, g) = (x.E, x.Nu, x.Alpha, x.E / (2 * (1 + x.Nu)));
        return 0;
    }

    /// <summary>Option 1 gives the weight per volume, 2 the mass per volume; the other follows at g = 9.80665 m/s².</summary>
    public int SetWeightAndMass(string name, int option, double value, double temp) => _m.Edit(() =>
        !Materials.TryGetValue(name, out var x) ? 1
        : option == 1 ? Set(() => (x.Weight, x.Mass) = (value, value / 9.80665))
        : option == 2 ? Set(() => (x.Weight, x.Mass) = (value * 9.80665, value)) : 1);

    public int GetWeightAndMass(string name, ref double w, ref double m)
    {
        if (!Materials.TryGetValue(name, out var x)) return 1;
        (w, m) = (x.Weight, x.Mass);
        return 0;
    }

    public int SetOConcrete_1(string name, double fc, bool isLightweight, double fcsFactor, int sSType, int sSHysType,
        double strainAtFc, double strainUltimate, double finalSlope, double frictionAngle, double dilatationalAngle, double temp) => _m.Edit(() =>
        Materials.TryGetValue(name, out var x) && x.Type == eMatType.Concrete
            ? Set(() => (x.Concrete, x.ConcreteFlags) = (new[] { fc, fcsFactor, strainAtFc, strainUltimate, finalSlope, frictionAngle, dilatationalAngle }, (isLightweight, sSType, sSHysType)))
            : 1);

    public int GetOConcrete_1(string name, ref double fc, ref bool isLightweight, ref double fcsFactor, ref int sSType, ref int sSHysType,
        ref double strainAtFc, ref double strainUltimate, ref double finalSlope, ref double frictionAngle, ref double dilatationalAngle)
    {
        if (!Materials.TryGetValue(name, out var x) || x.Concrete.Length == 0) return 1;
        var c = x.Concrete;
        (fc, fcsFactor, strainAtFc, strainUltimate, finalSlope, frictionAngle, dilatationalAngle) = (c[0], c[1], c[2], c[3], c[4], c[5], c[6]);
        (isLightweight, sSType, sSHysType) = x.ConcreteFlags;
        return 0;
    }

    public int SetOSteel_1(string name, double fy, double fu, double eFy, double eFu, int sSType, int sSHysType,
        double strainAtHardening, double strainAtMaxStress, double strainAtRupture, double finalSlope, double temp) =>
        SetSteel(name, eMatType.Steel, new[] { fy, fu, eFy, eFu, strainAtHardening, strainAtMaxStress, strainAtRupture, finalSlope }, (sSType, sSHysType, false));

    public int GetOSteel_1(string name, ref double fy, ref double fu, ref double eFy, ref double eFu, ref int sSType, ref int sSHysType,
        ref double strainAtHardening, ref double strainAtMaxStress, ref double strainAtRupture, ref double finalSlope, double temp)
    {
        if (!Materials.TryGetValue(name, out var x) || x.Type != eMatType.Steel || x.Steel.Length == 0) return 1;
        var s = x.Steel;
        (fy, fu, eFy, eFu, strainAtHardening, strainAtMaxStress, strainAtRupture, finalSlope) = (s[0], s[1], s[2], s[3], s[4], s[5], s[6], s[7]);
        (sSType, sSHysType) = (x.SteelFlags.Curve, x.SteelFlags.Parameter);
        return 0;
    }

    public int SetORebar_1(string name, double fy, double fu, double eFy, double eFu, int sSType, int sSHysType,
        double strainAtHardening, double strainUltimate, double finalSlope, bool useCaltransSsDefaults, double temp) =>
        SetSteel(name, eMatType.Rebar, new[] { fy, fu, eFy, eFu, strainAtHardening, strainUltimate, finalSlope }, (sSType, sSHysType, useCaltransSsDefaults));

    public int GetORebar_1(string name, ref double fy, ref double fu, ref double eFy, ref double eFu, ref int sSType, ref int sSHysType,
        ref double strainAtHardening, ref double strainUltimate, ref double finalSlope, ref bool useCaltransSsDefaults, double temp)
    {
        if (!Materials.TryGetValue(name, out var x) || x.Type != eMatType.Rebar || x.Steel.Length == 0) return 1;
        var s = x.Steel;
        (fy, fu, eFy, eFu, strainAtHardening, strainUltimate, finalSlope) = (s[0], s[1], s[2], s[3], s[4], s[5], s[6]);
        (sSType, sSHysType, useCaltransSsDefaults) = x.SteelFlags;
        return 0;
    }

    private int SetSteel(string name, eMatType type, double[] values, (int, int, bool) flags) =>
        _m.Edit(() => Materials.TryGetValue(name, out var x) && x.Type == type ? Set(() => (x.Steel, x.SteelFlags) = (values, flags)) : 1);

    /// <summary>The mass source: from elements, added masses and load patterns, each pattern of which must exist.</summary>
    public int SetMassSource_1(ref bool includeElements, ref bool includeAddedMass, ref bool includeLoads, int numberLoads, ref string[] loadPat, ref double[] sf)
    {
        var (e, a, l, p, f) = (includeElements, includeAddedMass, includeLoads, loadPat, sf);
        return _m.Edit(() => p.Length < numberLoads || f.Length < numberLoads || p.Take(numberLoads).Any(x => !_m.S.Patterns.ContainsKey(x)) ? 1
            : Set(() => _m.S.MassSource = (e, a, l, p.Take(numberLoads).ToArray(), f.Take(numberLoads).ToArray())));
    }
}

public class cPropFrame
{
    private readonly cSapModel _m;
    internal cPropFrame(cSapModel m) => _m = m;
    private Dictionary<string, SectionData> Sections => _m.S.Sections;
    private static int Set(Action set) => cPointObj.Set(set);

    /// <summary>Adds or replaces a section of a material that exists, with every size above zero.</summary>
    private int Add(string name, eFramePropType type, string material, double area, params double[] sizes) => _m.Edit(() =>
    {
        if (string.IsNullOrEmpty(name) || !_m.S.Materials.ContainsKey(material) || sizes.Any(s => s <= 0)) return 1;
        double Size(int i) => i < sizes.Length ? sizes[i] : 0;
        Sections[name] = new SectionData { Type = type, Material = material, T3 = Size(0), T2 = Size(1), Tf = Size(2), Tw = Size(3), T2b = Size(4), Tfb = Size(5), Area = area };
        return 0;
    });

    public int SetRectangle(string name, string matProp, double t3, double t2, int color, string notes, string guid) =>
        Add(name, eFramePropType.Rectangular, matProp, t3 * t2, t3, t2);

    public int SetCircle(string name, string matProp, double t3, int color, string notes, string guid) =>
        Add(name, eFramePropType.Circle, matProp, Math.PI * t3 * t3 / 4, t3);

    public int SetISection(string name, string matProp, double t3, double t2, double tf, double tw, double t2b, double tfb, int color, string notes, string guid) =>
        Add(name, eFramePropType.I, matProp, t2 * tf + t2b * tfb + (t3 - tf - tfb) * tw, t3, t2, tf, tw, t2b, tfb);

    public int SetTube(string name, string matProp, double t3, double t2, double tf, double tw, int color, string notes, string guid) =>
        Add(name, eFramePropType.Box, matProp, t3 * t2 - (t3 - 2 * tf) * (t2 - 2 * tw), t3, t2, tf, tw);

    public int SetPipe(string name, string matProp, double t3, double tw, int color, string notes, string guid) =>
        Add(name, eFramePropType.Pipe, matProp, Math.PI / 4 * (t3 * t3 - (t3 - 2 * tw) * (t3 - 2 * tw)), t3, t3, tw, tw);

    public int SetChannel(string name, string matProp, double t3, double t2, double tf, double tw, int color, string notes, string guid) =>
        Add(name, eFramePropType.Channel, matProp, 2 * t2 * tf + (t3 - 2 * tf) * tw, t3, t2, tf, tw);

    public int SetAngle(string name, string matProp, double t3, double t2, double tf, double tw, int color, string notes, string guid) =>
        Add(name, eFramePropType.Angle, matProp, t2 * tf + (t3 - tf) * tw, t3, t2, tf, tw);

    public int SetTee(string name, string matProp, double t3, double t2, double tf, double tw, int color, string notes, string guid) =>
        Add(name, eFramePropType.T, matProp, t2 * tf + (t3 - tf) * tw, t3, t2, tf, tw);

    /// <summary>
    /// Only the area and the two depths are kept; the shear areas, torsion constant, moments of
    /// inertia, section moduli and radii of gyration that ETABS stores for a general section are
    /// dropped here and cannot be read back.
    /// </summary>
    public int SetGeneral(string name, string matProp, double t3, double t2, double area, double as2, double as3, double torsion,
        double i22, double i33, double s22, double s33, double z22, double z33, double r22, double r33, int color, string notes, string guid) =>
        Add(name, eFramePropType.General, matProp, area, t3, t2);

    /// <summary>A tapered section from one section to another that exist; its type is none the callers name.</summary>
    public int SetNonPrismatic(string name, int numberItems, ref string[] startSec, ref string[] endSec, ref double[] myLength, ref int[] myType,
        ref int[] eI33, ref int[] eI22, int color, string notes, string guid)
    {
        // Only the first start section's material is stored; the segment lengths, length types and
        // EI variations that ETABS keeps for a nonprismatic section are ignored here.
        var (s, e) = (startSec, endSec);
        return _m.Edit(() => numberItems < 1 || s.Take(numberItems).Concat(e.Take(numberItems)).Any(x => !Sections.ContainsKey(x)) ? 1
            : Set(() => Sections[name] = new SectionData { Material = Sections[s[0]].Material }));
    }

    public int GetNameList(ref int n, ref string[] names, eFramePropType propType = 0) =>
        cSapModel.Out(Sections.Where(x => propType == 0 || x.Value.Type == propType).Select(x => x.Key), ref n, ref names);

    public int GetMaterial(string name, ref string matProp)
    {
        if (!Sections.TryGetValue(name, out var x)) return 1;
        matProp = x.Material;
        return 0;
    }

    /// <summary>No section here comes from a section property file.</summary>
    public int GetNameInPropFile(string name, ref string nameInFile, ref string fileName, ref string matProp, ref eFramePropType propType) => 1;

    public int GetAllFrameProperties_2(ref int n, ref string[] names, ref eFramePropType[] propType, ref double[] t3, ref double[] t2,
        ref double[] tf, ref double[] tw, ref double[] t2b, ref double[] tfb, ref double[] area)
    {
        var all = Sections.ToList();
        propType = all.Select(x => x.Value.Type).ToArray();
        (t3, t2, tf, tw) = (all.Select(x => x.Value.T3).ToArray(), all.Select(x => x.Value.T2).ToArray(), all.Select(x => x.Value.Tf).ToArray(), all.Select(x => x.Value.Tw).ToArray());
        (t2b, tfb, area) = (all.Select(x => x.Value.T2b).ToArray(), all.Select(x => x.Value.Tfb).ToArray(), all.Select(x => x.Value.Area).ToArray());
        return cSapModel.Out(all.Select(x => x.Key), ref n, ref names);
    }

    /// <summary>A rectangular or circular section's column bars; the materials and bar sizes must exist.</summary>
    public int SetRebarColumn(string name, string matPropLong, string matPropConfine, int pattern, int confineType, double cover,
        int numberCBars, int numberR3Bars, int numberR2Bars, string rebarSize, string tieSize, double tieSpacingLongit,
        int number2DirTieBars, int number3DirTieBars, bool toBeDesigned) => _m.Edit(() =>
        !Concrete(name, out var x) || !Bars(matPropLong, matPropConfine) || !_m.S.Rebars.ContainsKey(rebarSize) || !_m.S.Rebars.ContainsKey(tieSize) ? 1
            : Set(() => (x.Column, x.Beam) = (new ColumnBars(matPropLong, matPropConfine, pattern, confineType, cover, numberCBars, numberR3Bars,
                numberR2Bars, rebarSize, tieSize, tieSpacingLongit, number2DirTieBars, number3DirTieBars, toBeDesigned), null)));

    /// <summary>The column bars as set; the area fields are left at 0.</summary>
    public int GetRebarColumn_1(string name, ref string matPropLong, ref string matPropConfine, ref int pattern, ref int confineType, ref double cover,
        ref int numberCBars, ref int numberR3Bars, ref int numberR2Bars, ref string rebarSize, ref string tieSize, ref double tieSpacingLongit,
        ref int number2DirTieBars, ref int number3DirTieBars, ref bool toBeDesigned, ref string fileName, ref double area, ref double otherArea)
    {
        if (!Sections.TryGetValue(name, out var x) || x.Column is not { } c) return 1;
        (matPropLong, matPropConfine, pattern, confineType, cover) = (c.Long, c.Tie, c.Pattern, c.Confine, c.Cover);
        (numberCBars, numberR3Bars, numberR2Bars, rebarSize, tieSize, tieSpacingLongit) = (c.Circle, c.Along3, c.Along2, c.Size, c.TieSize, c.TieSpacing);
        (number2DirTieBars, number3DirTieBars, toBeDesigned, fileName, area, otherArea) = (c.Legs2, c.Legs3, c.ToBeDesigned, "", 0, 0);
        return 0;
    }

    public int SetRebarBeam(string name, string matPropLong, string matPropConfine, double coverTop, double coverBot,
        double topLeftArea, double topRightArea, double botLeftArea, double botRightArea) => _m.Edit(() =>
        !Concrete(name, out var x) || !Bars(matPropLong, matPropConfine) ? 1
            : Set(() => (x.Beam, x.Column) = ((matPropLong, matPropConfine, coverTop, coverBot, new[] { topLeftArea, topRightArea, botLeftArea, botRightArea }), null)));

    public int GetRebarBeam(string name, ref string matPropLong, ref string matPropConfine, ref double coverTop, ref double coverBot,
        ref double topLeftArea, ref double topRightArea, ref double botLeftArea, ref double botRightArea)
    {
        if (!Sections.TryGetValue(name, out var x) || x.Beam is not { } b) return 1;
        (matPropLong, matPropConfine, coverTop, coverBot) = (b.Long, b.Tie, b.CoverTop, b.CoverBottom);
        (topLeftArea, topRightArea, botLeftArea, botRightArea) = (b.Areas[0], b.Areas[1], b.Areas[2], b.Areas[3]);
        return 0;
    }

    private bool Concrete(string name, out SectionData x) =>
        Sections.TryGetValue(name, out x!) && (x.Type == eFramePropType.Rectangular || x.Type == eFramePropType.Circle);

    private bool Bars(params string[] materials) =>
        materials.All(n => _m.S.Materials.TryGetValue(n, out var x) && x.Type == eMatType.Rebar);
}

public class cPropArea
{
    private readonly cSapModel _m;
    internal cPropArea(cSapModel m) => _m = m;
    private Dictionary<string, AreaPropData> Props => _m.S.AreaProps;

    /// <summary>
    /// The slab type, color, notes and GUID are dropped in this stub, so GetSlab reports a plain
    /// slab with no color, whereas ETABS stores and returns the values given.
    /// </summary>
    public int SetSlab(string name, eSlabType slabType, eShellType shellType, string matProp, double thickness, int color, string notes, string guid) =>
        Add(name, "slab", shellType, matProp, thickness);

    /// <summary>
    /// The wall property type is dropped here, so GetWall reports Specified whatever was passed;
    /// ETABS stores the given type.
    /// </summary>
    public int SetWall(string name, eWallPropType wallPropType, eShellType shellType, string matProp, double thickness, int color, string notes, string guid) =>
        Add(name, "wall", shellType, matProp, thickness);

    private int Add(string name, string kind, eShellType shell, string material, double thickness) => _m.Edit(() =>
    {
        if (string.IsNullOrEmpty(name) || !Enum.IsDefined(shell) || !_m.S.Materials.ContainsKey(material) || thickness <= 0) return 1;
        Props[name] = new AreaPropData { Kind = kind, Shell = shell, Material = material, Thickness = thickness };
        return 0;
    });

    public int GetSlab(string name, ref eSlabType slabType, ref eShellType shellType, ref string matProp, ref double thickness, ref int color, ref string notes, ref string guid)
    {
        if (!Props.TryGetValue(name, out var x) || x.Kind != "slab") return 1;
        (slabType, shellType, matProp, thickness, color, notes, guid) = (eSlabType.Slab, x.Shell, x.Material, x.Thickness, -1, "", "");
        return 0;
    }

    public int GetWall(string name, ref eWallPropType wallPropType, ref eShellType shellType, ref string matProp, ref double thickness, ref int color, ref string notes, ref string guid)
    {
        if (!Props.TryGetValue(name, out var x) || x.Kind != "wall") return 1;
        (wallPropType, shellType, matProp, thickness, color, notes, guid) = (eWallPropType.Specified, x.Shell, x.Material, x.Thickness, -1, "", "");
        return 0;
    }

    /// <summary>Nothing here makes a deck.</summary>
    public int GetDeck(string name, ref eDeckType deckType, ref eShellType shellType, ref string matProp, ref double thickness, ref int color, ref string notes, ref string guid) => 1;

    public int SetModifiers(string name, ref double[] value)
    {
        var v = value;
        return _m.Edit(() => Props.TryGetValue(name, out var x) && v.Length == 10 ? cPointObj.Set(() => x.Modifiers = (double[])v.Clone()) : 1);
    }

    /// <summary>Every area property; the callers pass 0, for all of them.</summary>
    public int GetNameList(ref int n, ref string[] names, int propType = 0) => cSapModel.Out(Props.Keys, ref n, ref names);
}

/// <summary>The bars: a new model carries Ø10 to Ø32, named by their size in mm, held in metres.</summary>
public class cPropRebar
{
    private readonly cSapModel _m;
    internal cPropRebar(cSapModel m) => _m = m;

    public int GetRebarProps(string name, ref double area, ref double diameter)
    {
        if (!_m.S.Rebars.TryGetValue(name, out var x)) return 1;
        (area, diameter) = x;
        return 0;
    }

    /// <summary>
    /// Each GUID comes back as an empty string in this stub, whereas ETABS returns the GUID stored
    /// for each bar.
    /// </summary>
    public int GetNameListWithData(ref int n, ref string[] names, ref double[] areas, ref double[] diameters, ref string[] guids)
    {
        var all = _m.S.Rebars.ToList();
        (areas, diameters, guids) = (all.Select(x => x.Value.Area).ToArray(), all.Select(x => x.Value.Diameter).ToArray(), all.Select(_ => "").ToArray());
        return cSapModel.Out(all.Select(x => x.Key), ref n, ref names);
    }
}
