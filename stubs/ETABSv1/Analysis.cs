// Part of the plain ETABS stand-in (see cSapModel.cs): the run, its results and the design summaries.
// The stand-in analyses and designs nothing: results and summaries are the rows whoever plays ETABS
// puts into the public lists below, given back as the calls ask for them.
namespace ETABSv1;

public class cAnalyze
{
    private readonly cSapModel _m;
    internal cAnalyze(cSapModel m) => _m = m;

    public int SetActiveDOF(ref bool[] dof)
    {
        var d = dof;
        return _m.Edit(() => d.Length == 6 ? cPointObj.Set(() => _m.S.ActiveDof = (bool[])d.Clone()) : 1);
    }

    public int GetActiveDOF(ref bool[] dof)
    {
        dof = (bool[])_m.S.ActiveDof.Clone();
        return 0;
    }

    /// <summary>Marks every case as run and locks the model.</summary>
    public int RunAnalysis() => _m.Edit(() =>
    {
        foreach (var c in _m.S.Cases.Values) c.Run = true;
        _m.S.Locked = true;
        return 0;
    });

    /// <summary>Each case's status: 4 when it has run, 1 when it has not.</summary>
    public int GetCaseStatus(ref int numberItems, ref string[] caseName, ref int[] status)
    {
        // The status here is only ever 4 or 1, whereas ETABS can also report 2 (could not start)
        // and 3 (not finished). The results calls below never read the run flag, so rows put in
        // for a case that has not run still come back; ETABS gives no results for such a case.
        status = _m.S.Cases.Values.Select(c => c.Run ? 4 : 1).ToArray();
        return cSapModel.Out(_m.S.Cases.Keys, ref numberItems, ref caseName);
    }
}

/// <summary>The cases and combinations whose results the results calls give.</summary>
public class cResultsSetup
{
    private readonly cSapModel _m;
    internal cResultsSetup(cSapModel m) => _m = m;

    public int DeselectAllCasesAndCombosForOutput()
    {
        _m.S.Output.Clear();
        return 0;
    }

    public int SetCaseSelectedForOutput(string name, bool selected) => Select(_m.S.Cases.ContainsKey(name), name, selected);
    public int SetComboSelectedForOutput(string name, bool selected) => Select(_m.S.Combos.ContainsKey(name), name, selected);

    private int Select(bool known, string name, bool selected)
    {
        if (!known) return 1;
        if (selected) _m.S.Output.Add(name); else _m.S.Output.Remove(name);
        return 0;
    }
}

public class cResults
{
    private readonly cSapModel _m;
    internal cResults(cSapModel m) => (_m, Setup) = (m, new cResultsSetup(m));

    public cResultsSetup Setup { get; }

    /// <summary>A joint's six values in a case: F1 F2 F3 M1 M2 M3, or U1 U2 U3 R1 R2 R3.</summary>
    public sealed record JointRow(string Joint, string Case, double[] Values);
    /// <summary>A frame's P V2 V3 T M2 M3 at a station, metres from its I end.</summary>
    public sealed record FrameRow(string Frame, double Station, string Case, double[] Values);
    /// <summary>A mode's period and its mass ratios Ux Uy Uz Rx Ry Rz.</summary>
    public sealed record ModeRow(string Case, int Mode, double Period, double[] Ratios);
    /// <summary>The base reactions Fx Fy Fz Mx My Mz about the origin.</summary>
    public sealed record BaseRow(string Case, double[] Values);
    public sealed record DriftRow(string Story, string Case, string Direction, double Drift, string Label, double X, double Y, double Z);
    /// <summary>A pier's P V2 V3 T M2 M3 at its top or bottom.</summary>
    public sealed record PierRow(string Story, string Pier, string Case, string Location, double[] Values);

    public List<JointRow> JointReactions => _m.S.JointReactions;
    public List<JointRow> JointDisplacements => _m.S.JointDisplacements;
    public List<FrameRow> FrameForces => _m.S.FrameForces;
    public List<ModeRow> Modes => _m.S.Modes;
    public List<BaseRow> BaseReactions => _m.S.BaseReactions;
    public List<DriftRow> Drifts => _m.S.Drifts;
    public List<PierRow> PierForces => _m.S.PierForces;

    /// <summary>The rows of the cases and combinations selected for output.</summary>
    private List<T> Shown<T>(IEnumerable<T> rows, Func<T, string> of) => rows.Where(r => _m.S.Output.Contains(of(r))).ToList();

    /// <summary>The rows for one object, or for every object when the group "All" is asked.</summary>
    private bool Pick<T>(List<T> rows, Func<T, string> obj, Func<T, string> of, string name, eItemTypeElm item, ICollection<string> known, out List<T> picked)
    {
        // Besides objects and groups, ETABS also takes element names and the current selection,
        // and it accepts any defined group. This stub knows only object names and the group "All".
        // Any item type other than GroupElm is read as an object name.
        picked = Shown(rows.Where(r => item == eItemTypeElm.GroupElm || obj(r) == name), of);
        return item == eItemTypeElm.GroupElm ? string.Equals(name, "All", StringComparison.OrdinalIgnoreCase) : known.Contains(name);
    }

    public int JointReact(string name, eItemTypeElm itemTypeElm, ref int numberResults, ref string[] obj, ref string[] elm, ref string[] loadCase,
        ref string[] stepType, ref double[] stepNum, ref double[] f1, ref double[] f2, ref double[] f3, ref double[] m1, ref double[] m2, ref double[] m3) =>
        Joints(JointReactions, name, itemTypeElm, ref numberResults, ref obj, ref elm, ref loadCase, ref stepType, ref stepNum, ref f1, ref f2, ref f3, ref m1, ref m2, ref m3);

    public int JointDispl(string name, eItemTypeElm itemTypeElm, ref int numberResults, ref string[] obj, ref string[] elm, ref string[] loadCase,
        ref string[] stepType, ref double[] stepNum, ref double[] u1, ref double[] u2, ref double[] u3, ref double[] r1, ref double[] r2, ref double[] r3) =>
        Joints(JointDisplacements, name, itemTypeElm, ref numberResults, ref obj, ref elm, ref loadCase, ref stepType, ref stepNum, ref u1, ref u2, ref u3, ref r1, ref r2, ref r3);

    private int Joints(List<JointRow> rows, string name, eItemTypeElm item, ref int n, ref string[] obj, ref string[] elm, ref string[] loadCase,
        ref string[] stepType, ref double[] stepNum, ref double[] v1, ref double[] v2, ref double[] v3, ref double[] v4, ref double[] v5, ref double[] v6)
    {
        if (!Pick(rows, r => r.Joint, r => r.Case, name, item, _m.S.Points.Keys, out var l)) return 1;
        (elm, loadCase, stepType, stepNum) = (l.Select(r => r.Joint).ToArray(), l.Select(r => r.Case).ToArray(), l.Select(_ => "").ToArray(), new double[l.Count]);
        (v1, v2, v3) = (l.Select(r => r.Values[0]).ToArray(), l.Select(r => r.Values[1]).ToArray(), l.Select(r => r.Values[2]).ToArray());
        (v4, v5, v6) = (l.Select(r => r.Values[3]).ToArray(), l.Select(r => r.Values[4]).ToArray(), l.Select(r => r.Values[5]).ToArray());
        return cSapModel.Out(l.Select(r => r.Joint), ref n, ref obj);
    }

    public int FrameForce(string name, eItemTypeElm itemTypeElm, ref int numberResults, ref string[] obj, ref double[] objSta, ref string[] elm,
        ref double[] elmSta, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
        ref double[] p, ref double[] v2, ref double[] v3, ref double[] t, ref double[] m2, ref double[] m3)
    {
        if (!Pick(FrameForces, r => r.Frame, r => r.Case, name, itemTypeElm, _m.S.Frames.Keys, out var l)) return 1;
        (objSta, elm, elmSta, loadCase) = (l.Select(r => r.Station).ToArray(), l.Select(r => r.Frame).ToArray(), l.Select(r => r.Station).ToArray(), l.Select(r => r.Case).ToArray());
        (stepType, stepNum) = (l.Select(_ => "").ToArray(), new double[l.Count]);
        (p, v2, v3) = (l.Select(r => r.Values[0]).ToArray(), l.Select(r => r.Values[1]).ToArray(), l.Select(r => r.Values[2]).ToArray());
        (t, m2, m3) = (l.Select(r => r.Values[3]).ToArray(), l.Select(r => r.Values[4]).ToArray(), l.Select(r => r.Values[5]).ToArray());
        return cSapModel.Out(l.Select(r => r.Frame), ref numberResults, ref obj);
    }

    /// <summary>Each mode's period, with its frequency 1/T, circular frequency 2π/T and eigenvalue (2π/T)².</summary>
    public int ModalPeriod(ref int numberResults, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
        ref double[] period, ref double[] frequency, ref double[] circFreq, ref double[] eigenValue)
    {
        var l = Shown(Modes, r => r.Case);
        (stepType, stepNum, period) = (l.Select(_ => "Mode").ToArray(), l.Select(r => (double)r.Mode).ToArray(), l.Select(r => r.Period).ToArray());
        (frequency, circFreq, eigenValue) = (l.Select(r => 1 / r.Period).ToArray(), l.Select(r => 2 * Math.PI / r.Period).ToArray(),
            l.Select(r => Math.Pow(2 * Math.PI / r.Period, 2)).ToArray());
        return cSapModel.Out(l.Select(r => r.Case), ref numberResults, ref loadCase);
    }

    /// <summary>Each mode's mass ratios, with their running sums over the modes of its case.</summary>
    public int ModalParticipatingMassRatios(ref int numberResults, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
        ref double[] period, ref double[] ux, ref double[] uy, ref double[] uz, ref double[] sumUx, ref double[] sumUy, ref double[] sumUz,
        ref double[] rx, ref double[] ry, ref double[] rz, ref double[] sumRx, ref double[] sumRy, ref double[] sumRz)
    {
        var l = Shown(Modes, r => r.Case);
        double[] Ratio(int k) => l.Select(r => r.Ratios[k]).ToArray();
        double[] Sum(int k) => l.Select((r, i) => l.Take(i + 1).Where(q => q.Case == r.Case).Sum(q => q.Ratios[k])).ToArray();
        (stepType, stepNum, period) = (l.Select(_ => "Mode").ToArray(), l.Select(r => (double)r.Mode).ToArray(), l.Select(r => r.Period).ToArray());
        (ux, uy, uz, rx, ry, rz) = (Ratio(0), Ratio(1), Ratio(2), Ratio(3), Ratio(4), Ratio(5));
        (sumUx, sumUy, sumUz, sumRx, sumRy, sumRz) = (Sum(0), Sum(1), Sum(2), Sum(3), Sum(4), Sum(5));
        return cSapModel.Out(l.Select(r => r.Case), ref numberResults, ref loadCase);
    }

    public int BaseReact(ref int numberResults, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
        ref double[] fx, ref double[] fy, ref double[] fz, ref double[] mx, ref double[] my, ref double[] mz, ref double gx, ref double gy, ref double gz)
    {
        var l = Shown(BaseReactions, r => r.Case);
        (stepType, stepNum, gx, gy, gz) = (l.Select(_ => "").ToArray(), new double[l.Count], 0, 0, 0);
        (fx, fy, fz) = (l.Select(r => r.Values[0]).ToArray(), l.Select(r => r.Values[1]).ToArray(), l.Select(r => r.Values[2]).ToArray());
        (mx, my, mz) = (l.Select(r => r.Values[3]).ToArray(), l.Select(r => r.Values[4]).ToArray(), l.Select(r => r.Values[5]).ToArray());
        return cSapModel.Out(l.Select(r => r.Case), ref numberResults, ref loadCase);
    }

    public int StoryDrifts(ref int numberResults, ref string[] story, ref string[] loadCase, ref string[] stepType, ref double[] stepNum,
        ref string[] direction, ref double[] drift, ref string[] label, ref double[] x, ref double[] y, ref double[] z)
    {
        var l = Shown(Drifts, r => r.Case);
        (loadCase, stepType, stepNum, direction, drift) = (l.Select(r => r.Case).ToArray(), l.Select(_ => "").ToArray(), new double[l.Count],
            l.Select(r => r.Direction).ToArray(), l.Select(r => r.Drift).ToArray());
        (label, x, y, z) = (l.Select(r => r.Label).ToArray(), l.Select(r => r.X).ToArray(), l.Select(r => r.Y).ToArray(), l.Select(r => r.Z).ToArray());
        return cSapModel.Out(l.Select(r => r.Story), ref numberResults, ref story);
    }

    public int PierForce(ref int numberResults, ref string[] storyName, ref string[] pierName, ref string[] loadCase, ref string[] location,
        ref double[] p, ref double[] v2, ref double[] v3, ref double[] t, ref double[] m2, ref double[] m3)
    {
        var l = Shown(PierForces, r => r.Case);
        (pierName, loadCase, location) = (l.Select(r => r.Pier).ToArray(), l.Select(r => r.Case).ToArray(), l.Select(r => r.Location).ToArray());
        (p, v2, v3) = (l.Select(r => r.Values[0]).ToArray(), l.Select(r => r.Values[1]).ToArray(), l.Select(r => r.Values[2]).ToArray());
        (t, m2, m3) = (l.Select(r => r.Values[3]).ToArray(), l.Select(r => r.Values[4]).ToArray(), l.Select(r => r.Values[5]).ToArray());
        return cSapModel.Out(l.Select(r => r.Story), ref numberResults, ref storyName);
    }
}

/// <summary>Steel frame design: its code, strength combinations and, once started, the summaries.</summary>
public class cDesignSteel
{
    private readonly cSapModel _m;
    internal cDesignSteel(cSapModel m) => _m = m;

    /// <summary>A frame's ratio and its kind, at a station, for a combination.</summary>
    public sealed record SummaryRow(string Frame, double Ratio, int RatioType, double Location, string Combo, string Error, string Warning);
    public List<SummaryRow> Summaries => _m.S.SteelSummaries;

    private static readonly string[] Codes = { "AISC 360-22", "AISC 360-16", "AISC 360-10", "Eurocode 3-2005", "CSA S16-19", "AS 4100-2020" };

    /// <summary>
    /// A code name outside these six returns 1 here, even though ETABS accepts a wider range of
    /// steel design codes.
    /// </summary>
    public int SetCode(string codeName) => Codes.Contains(codeName) ? cPointObj.Set(() => _m.S.SteelCode = codeName) : 1;

    public int GetCode(ref string codeName)
    {
        codeName = _m.S.SteelCode;
        return 0;
    }

    public int SetComboStrength(string name, bool selected) =>
        _m.S.Combos.TryGetValue(name, out var c) ? cPointObj.Set(() => c.SteelStrength = selected) : 1;

    public int GetComboStrength(ref int numberItems, ref string[] myName) =>
        cSapModel.Out(_m.S.Combos.Where(c => c.Value.SteelStrength).Select(c => c.Key), ref numberItems, ref myName);

    /// <summary>
    /// ETABS works out the summaries when design starts. This stub only sets the flag, so the
    /// summary rows stay exactly as they were filled in, whatever code or strength combinations are
    /// set.
    /// </summary>
    public int StartDesign() => cPointObj.Set(() => _m.S.SteelDesigned = true);

    public int GetSummaryResults(string name, ref int numberItems, ref string[] frameName, ref double[] ratio, ref int[] ratioType,
        ref double[] location, ref string[] comboName, ref string[] errorSummary, ref string[] warningSummary, eItemType itemType)
    {
        if (!_m.S.SteelDesigned || !cDesignConcrete.Group(name, itemType, _m.S.Frames.Keys)) return 1;
        var l = Summaries.Where(r => itemType == eItemType.Group || r.Frame == name).ToList();
        (ratio, ratioType, location) = (l.Select(r => r.Ratio).ToArray(), l.Select(r => r.RatioType).ToArray(), l.Select(r => r.Location).ToArray());
        (comboName, errorSummary, warningSummary) = (l.Select(r => r.Combo).ToArray(), l.Select(r => r.Error).ToArray(), l.Select(r => r.Warning).ToArray());
        return cSapModel.Out(l.Select(r => r.Frame), ref numberItems, ref frameName);
    }
}

/// <summary>Concrete frame design: its code, strength combinations and, once started, the summaries.</summary>
public class cDesignConcrete
{
    private readonly cSapModel _m;
    internal cDesignConcrete(cSapModel m) => _m = m;

    /// <summary>A beam's steel at a station: top, bottom, shear, torsion longitudinal and transverse.</summary>
    public sealed record BeamRow(string Frame, double Location, string TopCombo, double TopArea, string BotCombo, double BotArea,
        string VMajorCombo, double VMajorArea, string TLCombo, double TLArea, string TTCombo, double TTArea, string Error, string Warning);
    /// <summary>A column's steel at a station: P-M-M area and ratio, and the shear steel each way.</summary>
    public sealed record ColumnRow(string Frame, int Option, double Location, string PMMCombo, double PMMArea, double PMMRatio,
        string VMajorCombo, double AVMajor, string VMinorCombo, double AVMinor, string Error, string Warning);
    public List<BeamRow> Beams => _m.S.ConcreteBeams;
    public List<ColumnRow> Columns => _m.S.ConcreteColumns;

    private static readonly string[] Codes = { "ACI 318-19", "ACI 318-14", "ACI 318-11", "Eurocode 2-2004", "CSA A23.3-19", "AS 3600-2018" };

    /// <summary>
    /// As with steel, a code name outside these six returns 1 here, even though ETABS accepts a
    /// wider range of concrete design codes.
    /// </summary>
    public int SetCode(string codeName) => Codes.Contains(codeName) ? cPointObj.Set(() => _m.S.ConcreteCode = codeName) : 1;

    public int GetCode(ref string codeName)
    {
        codeName = _m.S.ConcreteCode;
        return 0;
    }

    public int SetComboStrength(string name, bool selected) =>
        _m.S.Combos.TryGetValue(name, out var c) ? cPointObj.Set(() => c.ConcreteStrength = selected) : 1;

    public int StartDesign() => cPointObj.Set(() => _m.S.ConcreteDesigned = true);
    public bool GetResultsAvailable() => _m.S.ConcreteDesigned;

    public int GetSummaryResultsBeam(string name, ref int numberItems, ref string[] frameName, ref double[] location, ref string[] topCombo,
        ref double[] topArea, ref string[] botCombo, ref double[] botArea, ref string[] vMajorCombo, ref double[] vMajorArea,
        ref string[] tLCombo, ref double[] tLArea, ref string[] tTCombo, ref double[] tTArea, ref string[] errorSummary, ref string[] warningSummary, eItemType itemType)
    {
        if (!_m.S.ConcreteDesigned || !Group(name, itemType, _m.S.Frames.Keys)) return 1;
        var l = Beams.Where(r => itemType == eItemType.Group || r.Frame == name).ToList();
        (location, topCombo, topArea, botCombo, botArea) = (l.Select(r => r.Location).ToArray(), l.Select(r => r.TopCombo).ToArray(),
            l.Select(r => r.TopArea).ToArray(), l.Select(r => r.BotCombo).ToArray(), l.Select(r => r.BotArea).ToArray());
        (vMajorCombo, vMajorArea, tLCombo, tLArea, tTCombo, tTArea) = (l.Select(r => r.VMajorCombo).ToArray(), l.Select(r => r.VMajorArea).ToArray(),
            l.Select(r => r.TLCombo).ToArray(), l.Select(r => r.TLArea).ToArray(), l.Select(r => r.TTCombo).ToArray(), l.Select(r => r.TTArea).ToArray());
        (errorSummary, warningSummary) = (l.Select(r => r.Error).ToArray(), l.Select(r => r.Warning).ToArray());
        return cSapModel.Out(l.Select(r => r.Frame), ref numberItems, ref frameName);
    }

    public int GetSummaryResultsColumn(string name, ref int numberItems, ref string[] frameName, ref int[] myOption, ref double[] location,
        ref string[] pMMCombo, ref double[] pMMArea, ref double[] pMMRatio, ref string[] vMajorCombo, ref double[] aVMajor,
        ref string[] vMinorCombo, ref double[] aVMinor, ref string[] errorSummary, ref string[] warningSummary, eItemType itemType)
    {
        if (!_m.S.ConcreteDesigned || !Group(name, itemType, _m.S.Frames.Keys)) return 1;
        var l = Columns.Where(r => itemType == eItemType.Group || r.Frame == name).ToList();
        (myOption, location, pMMCombo, pMMArea, pMMRatio) = (l.Select(r => r.Option).ToArray(), l.Select(r => r.Location).ToArray(),
            l.Select(r => r.PMMCombo).ToArray(), l.Select(r => r.PMMArea).ToArray(), l.Select(r => r.PMMRatio).ToArray());
        (vMajorCombo, aVMajor, vMinorCombo, aVMinor) = (l.Select(r => r.VMajorCombo).ToArray(), l.Select(r => r.AVMajor).ToArray(),
            l.Select(r => r.VMinorCombo).ToArray(), l.Select(r => r.AVMinor).ToArray());
        (errorSummary, warningSummary) = (l.Select(r => r.Error).ToArray(), l.Select(r => r.Warning).ToArray());
        return cSapModel.Out(l.Select(r => r.Frame), ref numberItems, ref frameName);
    }

    /// <summary>The one group here is "All"; an object is asked for by its name.</summary>
    internal static bool Group(string name, eItemType itemType, ICollection<string> objects) =>
        itemType == eItemType.Group ? string.Equals(name, "All", StringComparison.OrdinalIgnoreCase) : objects.Contains(name);
}

/// <summary>Shear wall design: the pier summaries.</summary>
public class cDesignShearWall
{
    private readonly cSapModel _m;
    internal cDesignShearWall(cSapModel m) => _m = m;

    /// <summary>A pier's design at a station: its type, reinforcing percentage and demand/capacity ratio.</summary>
    public sealed record PierRow(string Story, string Pier, string Station, string DesignType, double ReinfPercent, double DCRatio, string Warning, string Error);
    public List<PierRow> Piers => _m.S.PierDesigns;

    /// <summary>The summaries; what a row does not hold comes back empty or 0.</summary>
    public int GetPierSummaryResults(ref string[] story, ref string[] pierLabel, ref string[] station, ref string[] designType, ref string[] pierSecType,
        ref string[] edgeBar, ref string[] endBar, ref double[] barSpacing, ref double[] reinfPercent, ref double[] currPercent, ref double[] dCRatio,
        ref string[] pierLeg, ref double[] legX1, ref double[] legY1, ref double[] legX2, ref double[] legY2, ref double[] edgeLeft, ref double[] edgeRight,
        ref double[] asLeft, ref double[] asRight, ref double[] shearAv, ref double[] stressCompLeft, ref double[] stressCompRight,
        ref double[] stressLimitLeft, ref double[] stressLimitRight, ref double[] cDepthLeft, ref double[] cLimitLeft, ref double[] cDepthRight,
        ref double[] cLimitRight, ref double[] inelasticRotDemand, ref double[] inelasticRotCapacity, ref double[] normCompStress,
        ref double[] normCompStressLimit, ref double[] cDepth, ref double[] bZoneL, ref double[] bZoneR, ref double[] bZoneLength,
        ref string[] warnMsg, ref string[] errMsg)
    {
        var l = Piers;
        int n = l.Count;
        string[] Texts() => Enumerable.Repeat("", n).ToArray();
        (story, pierLabel, station, designType, warnMsg, errMsg) = (l.Select(r => r.Story).ToArray(), l.Select(r => r.Pier).ToArray(),
            l.Select(r => r.Station).ToArray(), l.Select(r => r.DesignType).ToArray(), l.Select(r => r.Warning).ToArray(), l.Select(r => r.Error).ToArray());
        (reinfPercent, dCRatio) = (l.Select(r => r.ReinfPercent).ToArray(), l.Select(r => r.DCRatio).ToArray());
        (pierSecType, edgeBar, endBar, pierLeg) = (Texts(), Texts(), Texts(), Texts());
        (barSpacing, currPercent, legX1, legY1, legX2, legY2, edgeLeft, edgeRight) = (new double[n], new double[n], new double[n], new double[n], new double[n], new double[n], new double[n], new double[n]);
        (asLeft, asRight, shearAv, stressCompLeft, stressCompRight, stressLimitLeft, stressLimitRight) = (new double[n], new double[n], new double[n], new double[n], new double[n], new double[n], new double[n]);
        (cDepthLeft, cLimitLeft, cDepthRight, cLimitRight, inelasticRotDemand, inelasticRotCapacity) = (new double[n], new double[n], new double[n], new double[n], new double[n], new double[n]);
        (normCompStress, normCompStressLimit, cDepth, bZoneL, bZoneR, bZoneLength) = (new double[n], new double[n], new double[n], new double[n], new double[n], new double[n]);
        return 0;
    }
}
