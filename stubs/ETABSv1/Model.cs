// Part of the plain ETABS stand-in (see cSapModel.cs): stories, grids, diaphragms, pier and spandrel
// labels, the model's file and its database tables.
using System.Globalization;
using System.Text.RegularExpressions;

namespace ETABSv1;

public class cStory
{
    private readonly cSapModel _m;
    internal cStory(cSapModel m) => _m = m;

    /// <summary>The base and each story bottom to top, its elevation the base plus the heights up to it.</summary>
    public int GetStories_2(ref double baseElevation, ref int numberStories, ref string[] storyNames, ref double[] storyElevations,
        ref double[] storyHeights, ref bool[] isMasterStory, ref string[] similarToStory, ref bool[] spliceAbove, ref double[] spliceHeight, ref int[] color)
    {
        var s = _m.S.Stories;
        baseElevation = _m.S.BaseElevation;
        (storyElevations, storyHeights, isMasterStory) = (s.Select(_m.S.Elevation).ToArray(), s.Select(x => x.Height).ToArray(), s.Select(x => x.Master).ToArray());
        (similarToStory, spliceAbove, spliceHeight, color) = (s.Select(x => x.SimilarTo).ToArray(), s.Select(x => x.Splice).ToArray(),
            s.Select(x => x.SpliceHeight).ToArray(), s.Select(x => x.Color).ToArray());
        return cSapModel.Out(s.Select(x => x.Name), ref numberStories, ref storyNames);
    }

    /// <summary>Replaces the stories, bottom to top; a model with points refuses, as ETABS does through its API.</summary>
    public int SetStories_2(double baseElevation, int numberStories, ref string[] storyNames, ref double[] storyHeights, ref bool[] isMasterStory,
        ref string[] similarToStory, ref bool[] spliceAbove, ref double[] spliceHeight, ref int[] color)
    {
        var (names, heights, master, similar, splice, spliceAt, colors) = (storyNames, storyHeights, isMasterStory, similarToStory, spliceAbove, spliceHeight, color);
        return _m.Edit(() =>
        {
            if (_m.S.Points.Count > 0 || numberStories < 1 || new[] { names.Length, heights.Length, master.Length, similar.Length, splice.Length, spliceAt.Length, colors.Length }.Min() < numberStories
                || names.Take(numberStories).Any(string.IsNullOrEmpty) || names.Take(numberStories).Distinct().Count() < numberStories || heights.Take(numberStories).Any(h => h <= 0))
                return 1;
            _m.S.BaseElevation = baseElevation;
            _m.S.Stories.Clear();
            for (int i = 0; i < numberStories; i++)
                _m.S.Stories.Add(new StoryData { Name = names[i], Height = heights[i], Master = master[i], SimilarTo = similar[i], Splice = splice[i], SpliceHeight = spliceAt[i], Color = colors[i] });
            return 0;
        });
    }

    /// <summary>Changes a story's height; every point at or above its old level moves with it.</summary>
    public int SetHeight(string name, double height) => _m.Edit(() =>
    {
        var story = _m.S.Stories.FirstOrDefault(s => s.Name == name);
        if (story == null || height <= 0) return 1;
        double level = _m.S.Elevation(story), shift = height - story.Height;
        foreach (var p in _m.S.Points.Values.Where(p => p.Z >= level - 1e-6)) p.Z += shift;
        story.Height = height;
        return 0;
    });
}

/// <summary>Cartesian grid systems, which whoever plays ETABS defines with <see cref="SetGridSys"/>.</summary>
public class cGridSys
{
    private readonly cSapModel _m;
    internal cGridSys(cSapModel m) => _m = m;

    /// <summary>Defines or replaces a cartesian grid system: its origin, its rotation in degrees and its lines.</summary>
    public int SetGridSys(string name, double x0, double y0, double rotation, string[] xIds, double[] xOrdinates, string[] yIds, double[] yOrdinates)
    {
        if (string.IsNullOrEmpty(name) || xIds.Length != xOrdinates.Length || yIds.Length != yOrdinates.Length) return 1;
        _m.S.Grids.RemoveAll(g => g.Name == name);
        _m.S.Grids.Add(new GridData { Name = name, X0 = x0, Y0 = y0, Rotation = rotation, XIds = xIds, X = xOrdinates, YIds = yIds, Y = yOrdinates });
        return 0;
    }

    public int GetNameList(ref int numberNames, ref string[] myName) => cSapModel.Out(_m.S.Grids.Select(g => g.Name), ref numberNames, ref myName);

    public int GetGridSys_2(string name, ref double xo, ref double yo, ref double rz, ref string gridSysType, ref int numXLines, ref int numYLines,
        ref string[] gridLineIDX, ref string[] gridLineIDY, ref double[] ordinateX, ref double[] ordinateY, ref bool[] visibleX, ref bool[] visibleY,
        ref string[] bubbleLocX, ref string[] bubbleLocY)
    {
        var g = _m.S.Grids.FirstOrDefault(x => x.Name == name);
        if (g == null) return 1;
        (xo, yo, rz, gridSysType, numXLines, numYLines) = (g.X0, g.Y0, g.Rotation, "Cartesian", g.X.Length, g.Y.Length);
        (gridLineIDX, gridLineIDY, ordinateX, ordinateY) = ((string[])g.XIds.Clone(), (string[])g.YIds.Clone(), (double[])g.X.Clone(), (double[])g.Y.Clone());
        (visibleX, visibleY, bubbleLocX, bubbleLocY) = (Enumerable.Repeat(true, g.X.Length).ToArray(), Enumerable.Repeat(true, g.Y.Length).ToArray(),
            Enumerable.Repeat("End", g.X.Length).ToArray(), Enumerable.Repeat("Start", g.Y.Length).ToArray());
        return 0;
    }

    /// <summary>A cartesian system's lines; it has no general lines.</summary>
    public int GetGridSysCartesian(string name, ref double xo, ref double yo, ref double rz, ref bool storyRangeIsDefault, ref string topStory,
        ref string bottomStory, ref double bubbleSize, ref int gridColor, ref int numXLines, ref string[] gridLineIDX, ref double[] ordinateX,
        ref bool[] visibleX, ref string[] bubbleLocX, ref int numYLines, ref string[] gridLineIDY, ref double[] ordinateY, ref bool[] visibleY,
        ref string[] bubbleLocY, ref int numGenLines, ref string[] gridLineIDGen, ref double[] gridX1, ref double[] gridY1, ref double[] gridX2,
        ref double[] gridY2, ref bool[] visibleGen, ref string[] bubbleLocGen)
    {
        string type = "";
        if (GetGridSys_2(name, ref xo, ref yo, ref rz, ref type, ref numXLines, ref numYLines, ref gridLineIDX, ref gridLineIDY,
                ref ordinateX, ref ordinateY, ref visibleX, ref visibleY, ref bubbleLocX, ref bubbleLocY) != 0) return 1;
        (storyRangeIsDefault, topStory, bottomStory, bubbleSize, gridColor, numGenLines) = (true, "", "", 0, 0, 0);
        (gridLineIDGen, gridX1, gridY1, gridX2, gridY2, visibleGen, bubbleLocGen) = ([], [], [], [], [], [], []);
        return 0;
    }
}

public class cDiaphragm
{
    private readonly cSapModel _m;
    internal cDiaphragm(cSapModel m) => _m = m;

    public int SetDiaphragm(string name, bool semiRigid) =>
        _m.Edit(() => string.IsNullOrEmpty(name) || name == "None" ? 1 : cPointObj.Set(() => _m.S.Diaphragms[name] = semiRigid));

    public int GetDiaphragm(string name, ref bool semiRigid)
    {
        if (!_m.S.Diaphragms.TryGetValue(name, out var s)) return 1;
        semiRigid = s;
        return 0;
    }

    public int GetNameList(ref int numberNames, ref string[] myName) => cSapModel.Out(_m.S.Diaphragms.Keys, ref numberNames, ref myName);
}

public class cPierLabel
{
    private readonly cSapModel _m;
    internal cPierLabel(cSapModel m) => _m = m;

    public int SetPier(string name) => _m.Edit(() =>
        string.IsNullOrEmpty(name) || name == "None" ? 1 : cPointObj.Set(() => { if (!_m.S.Piers.Contains(name)) _m.S.Piers.Add(name); }));

    public int GetNameList(ref int numberNames, ref string[] myName) => cSapModel.Out(_m.S.Piers, ref numberNames, ref myName);
}

public class cSpandrelLabel
{
    private readonly cSapModel _m;
    internal cSpandrelLabel(cSapModel m) => _m = m;

    public int SetSpandrel(string name, bool isMultiStory) =>
        _m.Edit(() => string.IsNullOrEmpty(name) || name == "None" ? 1 : cPointObj.Set(() => _m.S.Spandrels[name] = isMultiStory));

    public int GetNameList(ref int numberNames, ref string[] myName, ref bool[] isMultiStory)
    {
        isMultiStory = _m.S.Spandrels.Values.ToArray();
        return cSapModel.Out(_m.S.Spandrels.Keys, ref numberNames, ref myName);
    }
}

/// <summary>There is no view to redraw.</summary>
public class cView
{
    public int RefreshView(int window, bool zoom) => 0;
}

/// <summary>The model's file: e2k text with its UNITS line and its $ STORIES block, top story first.</summary>
public class cFile
{
    private readonly cSapModel _m;
    internal cFile(cSapModel m) => _m = m;

    /// <summary>A new blank model in the units in force.</summary>
    public int NewBlank()
    {
        _m.S = new ModelState(_m.S.Units);
        return 0;
    }

    /// <summary>Writes the model to the path, "" for its own file, and makes that its file.</summary>
    public int Save(string fileName)
    {
        string path = string.IsNullOrEmpty(fileName) ? _m.S.File : fileName;
        if (string.IsNullOrEmpty(path) || ExportFile(path, eFileTypeIO.Text) != 0) return 1;
        _m.S.File = path;
        return 0;
    }

    /// <summary>Opens a file written by <see cref="Save"/>: a new model with its units and stories.</summary>
    public int OpenFile(string fileName)
    {
        if (!System.IO.File.Exists(fileName)) return 1;
        var open = new ModelState(_m.S.Units);
        if (!Read(fileName, open)) return 1;
        open.File = fileName;
        _m.S = open;
        return 0;
    }

    public int ExportFile(string fileName, eFileTypeIO fileType)
    {
        var s = _m.S;
        var lines = new List<string> { "$ CONTROLS", "  UNITS  \"KN\"  \"M\"  \"C\"", "", "$ STORIES - IN SEQUENCE FROM TOP" };
        lines.AddRange(Enumerable.Reverse(s.Stories).Select(x => $"  STORY \"{x.Name}\"  HEIGHT {N(x.Height)}  MASTERSTORY \"{(x.Master ? "Yes" : "No")}\""));
        lines.Add($"  STORY \"Base\"  ELEV {N(s.BaseElevation)}");
        try { System.IO.File.WriteAllLines(fileName, lines); return 0; }
        catch (IOException) { return 1; }
    }

    /// <summary>Reads the stories back from the text; the objects stay as they are.</summary>
    public int ImportFile(string fileName, eFileTypeIO fileType, int type) =>
        _m.Edit(() => System.IO.File.Exists(fileName) && Read(fileName, _m.S) ? 0 : 1);

    private static readonly Regex Story = new("^\\s*STORY\\s+\"([^\"]*)\"\\s+(HEIGHT|ELEV)\\s+(\\S+)(?:.*MASTERSTORY\\s+\"(\\w+)\")?", RegexOptions.IgnoreCase);

    /// <summary>The stories of the text, in metres; text in other units is refused.</summary>
    private static bool Read(string fileName, ModelState into)
    {
        var lines = System.IO.File.ReadAllLines(fileName);
        var units = lines.FirstOrDefault(l => l.TrimStart().StartsWith("UNITS", StringComparison.OrdinalIgnoreCase));
        if (units == null || Regex.Matches(units, "\"([^\"]*)\"").Select(x => x.Groups[1].Value).ElementAtOrDefault(1)?.ToUpperInvariant() != "M") return false;
        var stories = new List<StoryData>();
        double? baseZ = null;
        foreach (Match x in lines.Select(l => Story.Match(l)).Where(x => x.Success))
        {
            if (!double.TryParse(x.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return false;
            if (x.Groups[2].Value.Equals("ELEV", StringComparison.OrdinalIgnoreCase)) baseZ = v;
            else stories.Insert(0, new StoryData { Name = x.Groups[1].Value, Height = v, Master = !x.Groups[4].Value.Equals("No", StringComparison.OrdinalIgnoreCase) });
        }
        if (stories.Count == 0 || baseZ == null || stories.Any(s => s.Height <= 0)) return false;
        into.BaseElevation = baseZ.Value;
        into.Stories.Clear();
        into.Stories.AddRange(stories);
        return true;
    }

    private static string N(double v) => v.ToString("R", CultureInfo.InvariantCulture);
}

/// <summary>
/// The database tables: every key reads as a table, empty until written. An edit holds the rows until
/// ApplyEditedTables commits them. Three tables are made from the model itself and cannot be written:
/// the joint and area diaphragm assignments and the concrete design combinations.
/// </summary>
public class cDatabaseTables
{
    private readonly cSapModel _m;
    internal cDatabaseTables(cSapModel m) => _m = m;

    private const string JointDiaphragms = "Joint Assignments - Diaphragms", AreaDiaphragms = "Area Assignments - Diaphragms",
        ConcreteCombos = "Concrete Frame Design Load Combination Data";

    /// <summary>The table as it stands: a written one, one made from the model, or an empty one.</summary>
    private TableData Table(string key)
    {
        var s = _m.S;
        TableData Made(string[] fields, IEnumerable<string[]> rows) => new() { Fields = fields, Rows = rows.ToList() };
        return key switch
        {
            JointDiaphragms => Made(["Story", "Label", "UniqueName", "Diaphragm"],
                s.Points.Where(p => p.Value.Diaphragm != "").Select(p => new[] { _m.StoryAt(p.Value.Z), p.Key, p.Key, p.Value.Diaphragm })),
            AreaDiaphragms => Made(["Story", "Label", "UniqueName", "Diaphragm"],
                s.Areas.Where(a => a.Value.Diaphragm != "None").Select(a => new[] { _m.StoryAt(a.Value.Points.Max(p => s.Points[p].Z)), a.Key, a.Key, a.Value.Diaphragm })),
            ConcreteCombos => Made(["ComboType", "ComboName"], s.Combos.Where(c => c.Value.ConcreteStrength).Select(c => new[] { "Strength", c.Key })),
            _ => s.Tables.TryGetValue(key, out var t) ? t : new TableData(),
        };
    }

    /// <summary>The values of one field over a table's rows.</summary>
    internal static HashSet<string> Rows(cSapModel m, string key, string field)
    {
        var t = m.DatabaseTables.Table(key);
        int i = Array.FindIndex(t.Fields, f => string.Equals(f, field, StringComparison.OrdinalIgnoreCase));
        return i < 0 ? new() : t.Rows.Where(r => i < r.Length).Select(r => r[i]).ToHashSet();
    }

    private static bool Group(string group) => string.IsNullOrEmpty(group) || string.Equals(group, "All", StringComparison.OrdinalIgnoreCase);

    public int GetTableForEditingArray(string tableKey, string groupName, ref int tableVersion, ref string[] fieldsKeysIncluded, ref int numberRecords, ref string[] tableData)
    {
        if (!Group(groupName)) return 1;
        var t = Table(tableKey);
        (tableVersion, fieldsKeysIncluded, numberRecords, tableData) = (t.Version, (string[])t.Fields.Clone(), t.Rows.Count, t.Rows.SelectMany(r => r).ToArray());
        return 0;
    }

    /// <summary>The table as displayed: only the fields asked for, none meaning all, and where it has an
    /// OutputCase field, only the rows of the cases and combinations selected for display.</summary>
    public int GetTableForDisplayArray(string tableKey, ref string[] fieldKeyList, string groupName, ref int tableVersion,
        ref string[] fieldsKeysIncluded, ref int numberRecords, ref string[] tableData)
    {
        if (!Group(groupName)) return 1;
        var t = Table(tableKey);
        var asked = fieldKeyList ?? [];
        var keep = Enumerable.Range(0, t.Fields.Length).Where(i => asked.Length == 0 || asked.Contains(t.Fields[i], StringComparer.OrdinalIgnoreCase)).ToArray();
        int caseAt = Array.FindIndex(t.Fields, f => f.Equals("OutputCase", StringComparison.OrdinalIgnoreCase));
        var shown = _m.S.ShownCases == null && _m.S.ShownCombos == null ? null : (_m.S.ShownCases ?? []).Concat(_m.S.ShownCombos ?? []).ToHashSet();
        var rows = t.Rows.Where(r => caseAt < 0 || shown == null || (caseAt < r.Length && shown.Contains(r[caseAt]))).ToList();
        (tableVersion, fieldsKeysIncluded, numberRecords) = (t.Version, keep.Select(i => t.Fields[i]).ToArray(), rows.Count);
        tableData = rows.SelectMany(r => keep.Select(i => i < r.Length ? r[i] : "")).ToArray();
        return 0;
    }

    /// <summary>Holds the rows for the table. The version must be the one last read, the cells fill the
    /// rows, and the model must be unlocked; the tables made from the model are refused.</summary>
    public int SetTableForEditingArray(string tableKey, ref int tableVersion, ref string[] fieldsKeysIncluded, int numberRecords, ref string[] tableData)
    {
        var (version, fields, data) = (tableVersion, fieldsKeysIncluded, tableData);
        return _m.Edit(() =>
        {
            if (tableKey is JointDiaphragms or AreaDiaphragms or ConcreteCombos || version != Table(tableKey).Version
                || fields.Length == 0 || data.Length != numberRecords * fields.Length) return 1;
            _m.S.Pending[tableKey] = new TableData { Fields = (string[])fields.Clone(), Rows = data.Chunk(fields.Length).ToList(), Version = version + 1 };
            return 0;
        });
    }

    /// <summary>Commits every table held for editing, with a line of log for each.</summary>
    public int ApplyEditedTables(bool fillImportLog, ref int numFatalErrors, ref int numErrorMsgs, ref int numWarnMsgs, ref int numInfoMsgs, ref string importLog)
    {
        var pending = _m.S.Pending.ToList();
        if (_m.S.Locked) { (numFatalErrors, numErrorMsgs, numWarnMsgs, numInfoMsgs, importLog) = (1, 0, 0, 0, "Error: the model is locked."); return 1; }
        foreach (var t in pending) _m.S.Tables[t.Key] = t.Value;
        _m.S.Pending.Clear();
        (numFatalErrors, numErrorMsgs, numWarnMsgs, numInfoMsgs) = (0, 0, 0, pending.Count);
        importLog = fillImportLog ? string.Join("\n", pending.Select(t => $"Table «{t.Key}»: {t.Value.Rows.Count} rows imported.")) : "";
        return 0;
    }

    public int CancelTableEditing()
    {
        _m.S.Pending.Clear();
        return 0;
    }

    /// <summary>The tables that hold rows.</summary>
    public int GetAllTables(ref int numberTables, ref string[] tableKey, ref string[] tableName, ref int[] importType, ref bool[] isEmpty)
    {
        var keys = _m.S.Tables.Keys.Concat([JointDiaphragms, AreaDiaphragms, ConcreteCombos]).Where(k => Table(k).Rows.Count > 0).ToList();
        (tableName, importType, isEmpty) = (keys.ToArray(), keys.Select(k => k is JointDiaphragms or AreaDiaphragms or ConcreteCombos ? 0 : 1).ToArray(), new bool[keys.Count]);
        return cSapModel.Out(keys, ref numberTables, ref tableKey);
    }

    public int SetLoadCasesSelectedForDisplay(ref string[] caseList)
    {
        var l = caseList;
        return l.All(_m.S.Cases.ContainsKey) ? cPointObj.Set(() => _m.S.ShownCases = (string[])l.Clone()) : 1;
    }

    public int SetLoadCombinationsSelectedForDisplay(ref string[] comboList)
    {
        var l = comboList;
        return l.All(_m.S.Combos.ContainsKey) ? cPointObj.Set(() => _m.S.ShownCombos = (string[])l.Clone()) : 1;
    }
}
