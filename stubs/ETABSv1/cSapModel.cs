// A plain stand-in for ETABS's API object (ETABSv1.cSapModel), so that the project's adapter runs
// without ETABS, which is the host program and is not rebuilt here. It is an in-memory model with
// only the calls the adapter makes, plus what a user would do in ETABS itself (define grid systems
// and modal cases, fill results). It takes no part in the engineering: analysis and design results
// are rows that whoever plays ETABS fills, and it computes none of them.
namespace ETABSv1;

/// <summary>The model: what is set is held as given, in the units in force, and read back.</summary>
public class cSapModel
{
    internal ModelState S;

    public cSapModel()
    {
        S = new ModelState(eUnits.kN_m_C);
        Analyze = new cAnalyze(this); AreaObj = new cAreaObj(this); DatabaseTables = new cDatabaseTables(this);
        DesignConcrete = new cDesignConcrete(this); DesignShearWall = new cDesignShearWall(this); DesignSteel = new cDesignSteel(this);
        Diaphragm = new cDiaphragm(this); EditGeneral = new cEditGeneral(this); File = new cFile(this); FrameObj = new cFrameObj(this);
        GridSys = new cGridSys(this); LoadCases = new cLoadCases(this); LoadPatterns = new cLoadPatterns(this); PierLabel = new cPierLabel(this);
        PointObj = new cPointObj(this); PropArea = new cPropArea(this); PropFrame = new cPropFrame(this); PropMaterial = new cPropMaterial(this);
        PropRebar = new cPropRebar(this); RespCombo = new cRespCombo(this); Results = new cResults(this); SelectObj = new cSelectObj(this);
        SpandrelLabel = new cSpandrelLabel(this); Story = new cStory(this); View = new cView();
    }

    public cAnalyze Analyze { get; }
    public cAreaObj AreaObj { get; }
    public cDatabaseTables DatabaseTables { get; }
    public cDesignConcrete DesignConcrete { get; }
    public cDesignShearWall DesignShearWall { get; }
    public cDesignSteel DesignSteel { get; }
    public cDiaphragm Diaphragm { get; }
    public cEditGeneral EditGeneral { get; }
    public cFile File { get; }
    public cFrameObj FrameObj { get; }
    public cGridSys GridSys { get; }
    public cLoadCases LoadCases { get; }
    public cLoadPatterns LoadPatterns { get; }
    public cPierLabel PierLabel { get; }
    public cPointObj PointObj { get; }
    public cPropArea PropArea { get; }
    public cPropFrame PropFrame { get; }
    public cPropMaterial PropMaterial { get; }
    public cPropRebar PropRebar { get; }
    public cRespCombo RespCombo { get; }
    public cResults Results { get; }
    public cSelectObj SelectObj { get; }
    public cSpandrelLabel SpandrelLabel { get; }
    public cStory Story { get; }
    public cView View { get; }

    /// <summary>Starts a new, empty model in the given units; units the stand-in does not know are refused.</summary>
    public int InitializeNewModel(eUnits units)
    {
        if (!Enum.IsDefined(units)) return 1;
        S = new ModelState(units);
        return 0;
    }

    public eUnits GetPresentUnits() => S.Units;

    /// <summary>Units are not converted: values stay as they were given, whatever units are set later.</summary>
    public int SetPresentUnits(eUnits units)
    {
        if (!Enum.IsDefined(units)) return 1;
        S.Units = units;
        return 0;
    }

    public int GetPresentUnits_2(ref eForce force, ref eLength length, ref eTemperature temperature)
    {
        (force, length, temperature) = (eForce.kN, eLength.m, eTemperature.C);
        return 0;
    }

    public string GetModelFilename(bool includePath) => includePath ? S.File : Path.GetFileName(S.File);
    public bool GetModelIsLocked() => S.Locked;
    /// <summary>Locks or unlocks the model; unlocking it discards the analysis and the design, so no
    /// case has run and no results or design summaries are left.</summary>
    public int SetModelIsLocked(bool locked)
    {
        if (!locked)
        {
            foreach (var c in S.Cases.Values) c.Run = false;
            S.JointReactions.Clear(); S.JointDisplacements.Clear(); S.FrameForces.Clear(); S.Modes.Clear();
            S.BaseReactions.Clear(); S.Drifts.Clear(); S.PierForces.Clear();
            S.SteelSummaries.Clear(); S.ConcreteBeams.Clear(); S.ConcreteColumns.Clear(); S.PierDesigns.Clear();
            S.SteelDesigned = S.ConcreteDesigned = false;
        }
        S.Locked = locked;
        return 0;
    }

    public int GetProgramInfo(ref string name, ref string version, ref string level)
    {
        (name, version, level) = ("ETABS", Version, "stand-in");
        return 0;
    }

    public int GetVersion(ref string version, ref double build)
    {
        (version, build) = (Version, 0);
        return 0;
    }

    private const string Version = "stand-in";

    /// <summary>Runs an edit unless the model is locked, which refuses every add, delete, edit and run.</summary>
    internal int Edit(Func<int> edit) => S.Locked ? 1 : edit();

    /// <summary>The story whose range holds the elevation: the lowest whose level is at or above it,
    /// within 1 mm, or the top one above them all; "Base" at or below the base.</summary>
    internal string StoryAt(double z) => z <= S.BaseElevation + 1e-3 ? "Base"
        : (S.Stories.FirstOrDefault(s => S.Elevation(s) >= z - 1e-3) ?? S.Stories.LastOrDefault())?.Name ?? "Base";

    /// <summary>The next free name among the numbers: "3" when "1" and "2" are taken.</summary>
    internal static string NextName<T>(IDictionary<string, T> taken)
    {
        int i = 1;
        while (taken.ContainsKey(i.ToString(System.Globalization.CultureInfo.InvariantCulture))) i++;
        return i.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Puts a list into the caller's count and array.</summary>
    internal static int Out<T>(IEnumerable<T> items, ref int n, ref T[] array)
    {
        array = items.ToArray();
        n = array.Length;
        return 0;
    }
}

/// <summary>Everything one model holds.</summary>
internal sealed class ModelState
{
    public ModelState(eUnits units)
    {
        Units = units;
        Stories.Add(new StoryData { Name = "Story1", Height = 3 });
        foreach (int mm in new[] { 10, 12, 16, 20, 25, 32 })
            Rebars[mm.ToString(System.Globalization.CultureInfo.InvariantCulture)] = (Math.PI * mm * mm / 4e6, mm / 1000.0);
    }

    public eUnits Units;
    public string File = "";
    public bool Locked;
    public bool[] ActiveDof = { true, true, true, true, true, true };
    public double BaseElevation;
    public readonly List<StoryData> Stories = new();
    public readonly Dictionary<string, PointData> Points = new();
    public readonly Dictionary<string, FrameData> Frames = new();
    public readonly Dictionary<string, AreaData> Areas = new();
    public readonly Dictionary<string, MaterialData> Materials = new();
    public readonly Dictionary<string, SectionData> Sections = new();
    public readonly Dictionary<string, AreaPropData> AreaProps = new();
    public readonly Dictionary<string, (double Area, double Diameter)> Rebars = new();
    public readonly Dictionary<string, (eLoadPatternType Type, double SelfWeight)> Patterns = new();
    public readonly Dictionary<string, CaseData> Cases = new();
    public readonly Dictionary<string, ComboData> Combos = new();
    public readonly Dictionary<string, bool> Diaphragms = new();
    public readonly List<string> Piers = new();
    public readonly Dictionary<string, bool> Spandrels = new();
    public readonly List<GridData> Grids = new();
    public (bool Elements, bool Masses, bool Loads, string[] Patterns, double[] Factors) MassSource = (true, false, false, [], []);
    public readonly Dictionary<string, TableData> Tables = new();
    public readonly Dictionary<string, TableData> Pending = new();
    public string[]? ShownCases, ShownCombos;
    public readonly HashSet<string> Output = new();
    public readonly List<cResults.JointRow> JointReactions = new(), JointDisplacements = new();
    public readonly List<cResults.FrameRow> FrameForces = new();
    public readonly List<cResults.ModeRow> Modes = new();
    public readonly List<cResults.BaseRow> BaseReactions = new();
    public readonly List<cResults.DriftRow> Drifts = new();
    public readonly List<cResults.PierRow> PierForces = new();
    public string SteelCode = "", ConcreteCode = "";
    public bool SteelDesigned, ConcreteDesigned;
    public readonly List<cDesignSteel.SummaryRow> SteelSummaries = new();
    public readonly List<cDesignConcrete.BeamRow> ConcreteBeams = new();
    public readonly List<cDesignConcrete.ColumnRow> ConcreteColumns = new();
    public readonly List<cDesignShearWall.PierRow> PierDesigns = new();

    public double Elevation(StoryData story) => BaseElevation + Stories.TakeWhile(s => s != story).Sum(s => s.Height) + story.Height;
}

internal sealed class StoryData
{
    public string Name = "";
    public double Height;
    public bool Master = true;
    public string SimilarTo = "None";
    public bool Splice;
    public double SpliceHeight;
    public int Color;
}

internal sealed class PointData
{
    public double X, Y, Z;
    public bool[] Restraint = new bool[6];
    public double[] Spring = new double[6];
    public string Diaphragm = "";
    public readonly List<(string Pattern, string Csys, double[] Values)> Forces = new(), Displacements = new();
    public bool Selected;
    public string Guid = System.Guid.NewGuid().ToString();
}

internal sealed class FrameData
{
    public string I = "", J = "", Section = "";
    public double Angle;
    public bool[] ReleaseI = new bool[6], ReleaseJ = new bool[6];
    public double[] FixityI = new double[6], FixityJ = new double[6];
    public double[] Modifiers = { 1, 1, 1, 1, 1, 1, 1, 1 };
    public (bool Auto, double I, double J, double Rigid) Offsets;
    public (int Type, double MaxSegment, int MinSections, bool NoAtEnds, bool NoAtPointLoads) Stations = (2, 0, 3, false, false);
    public readonly List<FrameLoad> Distributed = new(), PointLoads = new();
    public string Pier = "None", Spandrel = "None";
    public bool Selected;
    public string Guid = System.Guid.NewGuid().ToString();
}

internal sealed record FrameLoad(string Pattern, int Type, int Dir, double Rd1, double Rd2, double D1, double D2, double V1, double V2, string Csys);

internal sealed class AreaData
{
    public string[] Points = [];
    public string Property = "";
    public string Diaphragm = "None", Pier = "None", Spandrel = "None";
    public readonly List<(string Pattern, int Dir, double Value, int Dist, string Csys)> Uniform = new(), ToFrame = new();
    public string Guid = System.Guid.NewGuid().ToString();
}

internal sealed class MaterialData
{
    public eMatType Type;
    public bool Isotropic;
    public double E, Nu, Alpha, Weight, Mass;
    public double[] Concrete = [];       // fc, eps, lam, lamhd, lamt, lammod, mu
    public (bool Light, int Shear, int Weight) ConcreteFlags;
    public double[] Steel = [];          // fy, fu, efy, efu, and the curve's strains and slope
    public (int Curve, int Parameter, bool Underlying) SteelFlags;
}

internal sealed class SectionData
{
    public eFramePropType Type;
    public string Material = "";
    public double T3, T2, Tf, Tw, T2b, Tfb, Area;
    public ColumnBars? Column;
    public (string Long, string Tie, double CoverTop, double CoverBottom, double[] Areas)? Beam;
}

internal sealed record ColumnBars(string Long, string Tie, int Pattern, int Confine, double Cover, int Circle, int Along3, int Along2,
    string Size, string TieSize, double TieSpacing, int Legs2, int Legs3, bool ToBeDesigned);

internal sealed class AreaPropData
{
    public string Kind = "";             // "slab" or "wall"
    public eShellType Shell;
    public string Material = "";
    public double Thickness;
    public double[] Modifiers = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
}

internal sealed class CaseData
{
    public string Kind = "";             // "Linear", "Nonlinear", "Spectrum", "Eigen" or "Ritz"
    public readonly List<(string Type, string Name, double Scale)> Loads = new();
    public string InitialCase = "";
    public int Geometric;
    public int MaxModes = 12, MinModes = 1;
    public readonly List<(string Direction, string Function, double Scale, string Csys, double Angle)> Spectrum = new();
    public string ModalCase = "";
    public double Eccentricity;
    public bool Run;
}

internal sealed class ComboData
{
    public int Type;
    public readonly List<(eCNameType Type, string Name, double Scale)> Terms = new();
    public bool SteelStrength, ConcreteStrength;
}

internal sealed class GridData
{
    public string Name = "";
    public double X0, Y0, Rotation;
    public string[] XIds = [], YIds = [];
    public double[] X = [], Y = [];
}

internal sealed class TableData
{
    public string[] Fields = [];
    public List<string[]> Rows = new();
    public int Version = 1;
}
