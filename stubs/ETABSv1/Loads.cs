// Part of the plain ETABS stand-in (see cSapModel.cs): load patterns, load cases and combinations.
namespace ETABSv1;

public class cLoadPatterns
{
    private readonly cSapModel _m;
    internal cLoadPatterns(cSapModel m) => _m = m;

    /// <summary>Adds a new pattern and, when asked, a linear static case of the same name that applies it once.</summary>
    public int Add(string name, eLoadPatternType myType, double selfWtMultiplier, bool addAnalysisCase) => _m.Edit(() =>
    {
        if (string.IsNullOrEmpty(name) || _m.S.Patterns.ContainsKey(name) || (addAnalysisCase && _m.S.Cases.ContainsKey(name))) return 1;
        _m.S.Patterns[name] = (myType, selfWtMultiplier);
        if (addAnalysisCase) _m.S.Cases[name] = new CaseData { Kind = "Linear", Loads = { ("Load", name, 1) } };
        return 0;
    });

    /// <summary>Deletes a pattern with every load in it.</summary>
    public int Delete(string name) => _m.Edit(() =>
    {
        if (!_m.S.Patterns.Remove(name)) return 1;
        foreach (var p in _m.S.Points.Values) { p.Forces.RemoveAll(l => l.Pattern == name); p.Displacements.RemoveAll(l => l.Pattern == name); }
        foreach (var f in _m.S.Frames.Values) { f.Distributed.RemoveAll(l => l.Pattern == name); f.PointLoads.RemoveAll(l => l.Pattern == name); }
        foreach (var a in _m.S.Areas.Values) { a.Uniform.RemoveAll(l => l.Pattern == name); a.ToFrame.RemoveAll(l => l.Pattern == name); }
        foreach (var c in _m.S.Cases.Values) c.Loads.RemoveAll(l => l.Type == "Load" && l.Name == name);
        return 0;
    });

    public int GetNameList(ref int n, ref string[] names) => cSapModel.Out(_m.S.Patterns.Keys, ref n, ref names);

    public int GetLoadType(string name, ref eLoadPatternType myType)
    {
        if (!_m.S.Patterns.TryGetValue(name, out var p)) return 1;
        myType = p.Type;
        return 0;
    }

    public int GetSelfWTMultiplier(string name, ref double selfWtMultiplier)
    {
        if (!_m.S.Patterns.TryGetValue(name, out var p)) return 1;
        selfWtMultiplier = p.SelfWeight;
        return 0;
    }
}

public class cLoadCases
{
    private readonly cSapModel _m;
    internal cLoadCases(cSapModel m)
    {
        _m = m;
        StaticLinear = new cStaticLinear(m); StaticNonlinear = new cStaticNonlinear(m); ResponseSpectrum = new cResponseSpectrum(m);
        ModalEigen = new cModalEigen(m, "Eigen"); ModalRitz = new cModalRitz(m, "Ritz");
    }

    public cStaticLinear StaticLinear { get; }
    public cStaticNonlinear StaticNonlinear { get; }
    public cResponseSpectrum ResponseSpectrum { get; }
    public cModalEigen ModalEigen { get; }
    public cModalRitz ModalRitz { get; }

    /// <summary>Deletes a case that no combination and no other case uses.</summary>
    public int Delete(string name) => _m.Edit(() =>
        _m.S.Combos.Values.Any(c => c.Terms.Any(t => t.Type != eCNameType.LoadCombo && t.Name == name))
        || _m.S.Cases.Values.Any(c => c.InitialCase == name || c.ModalCase == name) || !_m.S.Cases.Remove(name) ? 1 : 0);

    /// <summary>The cases of one type, or every case for type 0.</summary>
    public int GetNameList(ref int n, ref string[] names, eLoadCaseType caseType) =>
        cSapModel.Out(_m.S.Cases.Where(c => caseType == 0 || (caseType == eLoadCaseType.Modal && Modal(c.Value))).Select(c => c.Key), ref n, ref names);

    /// <summary>A modal case's type is Modal, with subtype 1 for Eigen and 2 for Ritz; other cases have type and subtype 0.</summary>
    public int GetTypeOAPI(string name, ref eLoadCaseType caseType, ref int subType)
    {
        if (!_m.S.Cases.TryGetValue(name, out var c)) return 1;
        (caseType, subType) = !Modal(c) ? (default, 0) : (eLoadCaseType.Modal, c.Kind == "Ritz" ? 2 : 1);
        return 0;
    }

    internal static bool Modal(CaseData c) => c.Kind == "Eigen" || c.Kind == "Ritz";

    /// <summary>Makes a case of the kind, or keeps one of that kind; a case of another kind is refused.</summary>
    internal static int SetCase(cSapModel m, string name, string kind) => m.Edit(() =>
    {
        if (string.IsNullOrEmpty(name)) return 1;
        if (m.S.Cases.TryGetValue(name, out var c)) return c.Kind == kind ? 0 : 1;
        m.S.Cases[name] = new CaseData { Kind = kind };
        return 0;
    });

    /// <summary>Sets a static case's loads; each is a load pattern that exists.</summary>
    internal static int SetLoads(cSapModel m, string name, string kind, int count, string[] types, string[] names, double[] scales) => m.Edit(() =>
    {
        if (!m.S.Cases.TryGetValue(name, out var c) || c.Kind != kind || types.Length < count || names.Length < count || scales.Length < count) return 1;
        if (Enumerable.Range(0, count).Any(i => types[i] != "Load" || !m.S.Patterns.ContainsKey(names[i]))) return 1;
        c.Loads.Clear();
        c.Loads.AddRange(Enumerable.Range(0, count).Select(i => (types[i], names[i], scales[i])));
        return 0;
    });
}

public class cStaticLinear
{
    private readonly cSapModel _m;
    internal cStaticLinear(cSapModel m) => _m = m;

    public int SetCase(string name) => cLoadCases.SetCase(_m, name, "Linear");

    public int SetLoads(string name, int numberLoads, ref string[] loadType, ref string[] loadName, ref double[] sf) =>
        cLoadCases.SetLoads(_m, name, "Linear", numberLoads, loadType, loadName, sf);

    /// <summary>Starts the case from the end of a nonlinear static case, or from zero for "".</summary>
    public int SetInitialCase(string name, string initialCase) => _m.Edit(() =>
        _m.S.Cases.TryGetValue(name, out var c) && c.Kind == "Linear"
        && (initialCase == "" || (_m.S.Cases.TryGetValue(initialCase, out var i) && i.Kind == "Nonlinear"))
            ? cPointObj.Set(() => c.InitialCase = initialCase) : 1);
}

public class cStaticNonlinear
{
    private readonly cSapModel _m;
    internal cStaticNonlinear(cSapModel m) => _m = m;

    public int SetCase(string name) => cLoadCases.SetCase(_m, name, "Nonlinear");

    public int SetLoads(string name, int numberLoads, ref string[] loadType, ref string[] loadName, ref double[] sf) =>
        cLoadCases.SetLoads(_m, name, "Nonlinear", numberLoads, loadType, loadName, sf);

    /// <summary>0 none, 1 P-delta, 2 P-delta and large displacements.</summary>
    public int SetGeometricNonlinearity(string name, int nLGeomType) => _m.Edit(() =>
        _m.S.Cases.TryGetValue(name, out var c) && c.Kind == "Nonlinear" && nLGeomType is >= 0 and <= 2 ? cPointObj.Set(() => c.Geometric = nLGeomType) : 1);
}

public class cResponseSpectrum
{
    private readonly cSapModel _m;
    internal cResponseSpectrum(cSapModel m) => _m = m;

    public int SetCase(string name) => cLoadCases.SetCase(_m, name, "Spectrum");

    /// <summary>The case's loads: a direction U1, U2 or U3 each, with a user spectrum function that the
    /// function table holds.</summary>
    public int SetLoads(string name, int numberLoads, ref string[] loadName, ref string[] func, ref double[] sf, ref string[] cSys, ref double[] ang)
    {
        var (dirs, funcs, scales, systems, angles) = (loadName, func, sf, cSys, ang);
        return _m.Edit(() =>
        {
            if (!Spectrum(name, out var c) || new[] { dirs.Length, funcs.Length, scales.Length, systems.Length, angles.Length }.Min() < numberLoads) return 1;
            var known = cDatabaseTables.Rows(_m, "Functions - Response Spectrum - User Defined", "Name");
            if (Enumerable.Range(0, numberLoads).Any(i => dirs[i] is not ("U1" or "U2" or "U3") || !known.Contains(funcs[i]))) return 1;
            c.Spectrum.Clear();
            c.Spectrum.AddRange(Enumerable.Range(0, numberLoads).Select(i => (dirs[i], funcs[i], scales[i], systems[i], angles[i])));
            return 0;
        });
    }

    public int SetModalCase(string name, string modalCase) => _m.Edit(() =>
        Spectrum(name, out var c) && _m.S.Cases.TryGetValue(modalCase, out var modal) && cLoadCases.Modal(modal) ? cPointObj.Set(() => c.ModalCase = modalCase) : 1);

    public int SetEccentricity(string name, double eccen) =>
        _m.Edit(() => Spectrum(name, out var c) ? cPointObj.Set(() => c.Eccentricity = eccen) : 1);

    private bool Spectrum(string name, out CaseData c) => _m.S.Cases.TryGetValue(name, out c!) && c.Kind == "Spectrum";
}

/// <summary>Modal cases solved for eigenvectors.</summary>
public class cModalEigen : cModal
{
    internal cModalEigen(cSapModel m, string kind) : base(m, kind) { }
}

/// <summary>Modal cases solved for Ritz vectors.</summary>
public class cModalRitz : cModal
{
    internal cModalRitz(cSapModel m, string kind) : base(m, kind) { }
}

public abstract class cModal
{
    private readonly cSapModel _m;
    private readonly string _kind;
    internal cModal(cSapModel m, string kind) => (_m, _kind) = (m, kind);

    /// <summary>Defines a modal case of this kind, with 12 modes at most and 1 at least, as a user would in ETABS.</summary>
    public int SetCase(string name) => cLoadCases.SetCase(_m, name, _kind);

    public int SetNumberModes(string name, int maxModes, int minModes) => _m.Edit(() =>
        _m.S.Cases.TryGetValue(name, out var c) && c.Kind == _kind && minModes >= 1 && maxModes >= minModes
            ? cPointObj.Set(() => (c.MaxModes, c.MinModes) = (maxModes, minModes)) : 1);

    public int GetNumberModes(string name, ref int maxModes, ref int minModes)
    {
        if (!_m.S.Cases.TryGetValue(name, out var c) || c.Kind != _kind) return 1;
        (maxModes, minModes) = (c.MaxModes, c.MinModes);
        return 0;
    }
}

public class cRespCombo
{
    private readonly cSapModel _m;
    internal cRespCombo(cSapModel m) => _m = m;
    private Dictionary<string, ComboData> Combos => _m.S.Combos;

    /// <summary>A new combination: 0 linear add, 1 envelope, 2 absolute add, 3 SRSS, 4 range add.</summary>
    public int Add(string name, int comboType) => _m.Edit(() =>
        string.IsNullOrEmpty(name) || Combos.ContainsKey(name) || comboType is < 0 or > 4 ? 1 : cPointObj.Set(() => Combos[name] = new ComboData { Type = comboType }));

    /// <summary>Deletes a combination that no other one uses.</summary>
    public int Delete(string name) => _m.Edit(() =>
        Combos.Values.Any(c => c.Terms.Any(t => t.Type == eCNameType.LoadCombo && t.Name == name)) || !Combos.Remove(name) ? 1 : 0);

    public int GetNameList(ref int n, ref string[] names) => cSapModel.Out(Combos.Keys, ref n, ref names);

    public int GetTypeOAPI(string name, ref int comboType)
    {
        if (!Combos.TryGetValue(name, out var c)) return 1;
        comboType = c.Type;
        return 0;
    }

    /// <summary>Adds a term, or sets the factor of one already there: a case that exists, or another combination.</summary>
    public int SetCaseList(string name, ref eCNameType cNameType, string cName, double sf)
    {
        var type = cNameType;
        return _m.Edit(() =>
        {
            if (!Combos.TryGetValue(name, out var c)) return 1;
            bool combo = type == eCNameType.LoadCombo;
            if (combo ? cName == name || !Combos.ContainsKey(cName) : !_m.S.Cases.ContainsKey(cName)) return 1;
            int at = c.Terms.FindIndex(t => (t.Type == eCNameType.LoadCombo) == combo && t.Name == cName);
            if (at >= 0) c.Terms[at] = (type, cName, sf); else c.Terms.Add((type, cName, sf));
            return 0;
        });
    }

    public int GetCaseList(string name, ref int numberItems, ref eCNameType[] cNameType, ref string[] cName, ref double[] sf)
    {
        if (!Combos.TryGetValue(name, out var c)) return 1;
        (cNameType, sf) = (c.Terms.Select(t => t.Type).ToArray(), c.Terms.Select(t => t.Scale).ToArray());
        return cSapModel.Out(c.Terms.Select(t => t.Name), ref numberItems, ref cName);
    }

    /// <summary>The code's default design combinations are the design code's engineering, which the
    /// stand-in does not hold: it makes none and says so.</summary>
    public int AddDesignDefaultCombos(bool designSteel, bool designConcrete, bool designAluminum, bool designColdFormed) => 1;
}
