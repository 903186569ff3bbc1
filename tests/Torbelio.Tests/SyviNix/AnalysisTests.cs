/*
 * Runs the EtabsFrame model through analysis and design by way of the adapter, and reads back
 * results and design rows that the tests place straight into the model's collections after the
 * run. Each test builds its own frame, so no state carries between tests. The first test keeps a
 * fixed order: it sets patterns and a combination, runs the analysis (which locks the model),
 * selects cases for output, reads the results, runs the design and reads it, and finally unlocks.
 * The second test writes database tables, merging rows by key or replacing them, and checks that a
 * refused edit leaves nothing behind.
 */
using ETABSv1;

namespace Torbelio.Tests.SyviNix;

/// <summary>The run, the results of the cases selected for output, the design codes, combinations and summaries, and the tables.</summary>
public class AnalysisTests
{
    /// <summary>
    /// Every seeded result row uses these six components, so each read can be matched by position:
    /// F3 is the third component, 3.0, and the frame moment M3 is the sixth, 6.0.
    /// </summary>
    private static readonly double[] Six = { 1, 2, 3, 4, 5, 6 };

    [Fact]
    public void TheRunItsResultsAndTheDesignAreRead()
    {
        var (m, a) = EtabsFrame.Build();
        Assert.Equal(0, a.LoadPatternsAdd("DEAD", (int)eLoadPatternType.Dead, 1, true));
        Assert.Equal(0, a.LoadPatternsAdd("LIVE", 0, 0, true));
        Assert.Equal(0, a.RespComboAdd("U1", 0));
        Assert.Equal(0, a.RespComboSetCaseList("U1", 0, "DEAD", 1.4));

        // The adapter accepts a case whose name starts with '~', but the status list and the name
        // list below report only DEAD and LIVE.
        Assert.Equal(0, a.StaticLinearSetCase("~derived"));
        Assert.Equal(0, a.AnalyzeRunAnalysis());
        Assert.True(a.GetModelIsLocked());
        // Each pattern added with its last argument set to true gets a case of its own name. Both
        // cases report status 4 after the run and go back to 1 after the unlock at the end.
        Assert.Equal(new[] { "DEAD 4", "LIVE 4" }, a.AnalyzeGetCaseStatus().Names.Zip(a.AnalyzeGetCaseStatus().Status, (n, x) => $"{n} {x}"));
        Assert.Equal(new[] { "DEAD", "LIVE" }, a.LoadCasesGetNameList().Names);
        // While the model is locked, adding a point is refused, and so is a second run.
        Assert.NotEqual(0, a.PointObjAddCartesian(1, 1, 1, "X", "Global"));
        Assert.NotEqual(0, a.AnalyzeRunAnalysis());

        // Results are written into the model directly. The adapter returns only the rows whose
        // case or combination is selected for output, so the LIVE row for A1-0 is filtered out
        // below.
        m.Results.JointReactions.Add(new("A1-0", "DEAD", Six));
        m.Results.JointReactions.Add(new("A1-0", "LIVE", Six));
        m.Results.JointReactions.Add(new("B1-0", "U1", Six));
        m.Results.JointDisplacements.Add(new("C2-7", "U1", Six));
        m.Results.FrameForces.Add(new("CA1-1", 0, "U1", Six));
        m.Results.BaseReactions.Add(new("DEAD", Six));
        m.Results.Modes.Add(new("DEAD", 1, 0.5, new[] { 0.7, 0.1, 0, 0, 0, 0.05 }));
        m.Results.Drifts.Add(new("Story2", "U1", "X", 0.002, "C2-7", 12, 5, 7));
        m.Results.PierForces.Add(new("Story1", "P1", "DEAD", "Bottom", Six));
        // The test deselects everything first and then selects DEAD and U1. SNOW is neither a case
        // nor a combination, so selecting it fails.
        Assert.Equal(0, a.ResultsSetupDeselectAllCasesAndCombos());
        Assert.Equal(0, a.ResultsSetupSetCaseSelectedForOutput("DEAD"));
        Assert.Equal(0, a.ResultsSetupSetComboSelectedForOutput("U1"));
        Assert.NotEqual(0, a.ResultsSetupSetCaseSelectedForOutput("SNOW"));

        // A1-0 has a DEAD row and a LIVE row, but only DEAD is selected: one result, with F3 =
        // Six[2] = 3.
        var react = a.ResultsJointReact("A1-0");
        Assert.Equal((1, 3.0), (react.NumberResults, react.F3[0]));
        Assert.Equal(new[] { "DEAD", "U1" }, a.ResultsJointReactGroup("ALL").Case);
        // Both 'ALL' and 'All' are accepted as the all-objects group; the unknown group 'Floors'
        // returns an error code.
        Assert.Equal(Six, a.ResultsJointDispl("All").Values.Single());
        Assert.NotEqual(0, a.ResultsJointDispl("Floors").ReturnCode);
        Assert.Equal(6.0, a.ResultsFrameForce("ALL").M3.Single());
        Assert.Equal(Six, a.ResultsBaseReact().Values.Single());
        Assert.Equal(0.5, a.ResultsModalPeriod().Period.Single());
        // The six participating mass ratios are read as Ux first and Rz last, which gives 0.7 and
        // 0.05 here.
        Assert.Equal((0.7, 0.05), (a.ResultsModalParticipatingMassRatios().Ux.Single(), a.ResultsModalParticipatingMassRatios().Rz.Single()));
        Assert.Equal(("Story2", 0.002), (a.StoryDrifts().Single().Story, a.StoryDrifts().Single().Drift));
        Assert.Equal(Six, a.PierForces().Single().F);

        // The steel code given in lower case reads back in upper case. The concrete code 'ACI 318'
        // with no edition is refused, while 'ACI_318_19' is accepted and reads back as 'ACI
        // 318-19'.
        Assert.Equal(0, a.DesignSteelSetCode("aisc 360-16"));
        Assert.Equal("AISC 360-16", a.DesignSteelGetCode());
        Assert.NotEqual(0, a.DesignConcreteSetCode("ACI 318"));
        Assert.Equal(0, a.DesignConcreteSetCode("ACI_318_19"));
        Assert.Equal("ACI 318-19", a.DesignConcreteGetCode());
        Assert.Equal(0, a.DesignSteelSetComboStrength("U1", true));
        Assert.Equal(0, a.DesignConcreteSetComboStrength("U1", true));
        Assert.Equal(new[] { "U1" }, a.DesignSteelGetComboStrength().Names);
        Assert.Equal(new[] { "U1" }, a.DesignConcreteGetComboStrength().Names);

        // The beam summary is refused until StartDesign has run; after that, the seeded steel,
        // concrete and pier rows are read back.
        Assert.NotEqual(0, a.DesignConcreteGetSummaryResultsBeam("ALL").ReturnCode);
        Assert.Equal(0, a.DesignSteelStartDesign());
        Assert.Equal(0, a.DesignConcreteStartDesign());
        m.DesignSteel.Summaries.Add(new("CA1-1", 0.8, 1, 0, "U1", "", ""));
        m.DesignConcrete.Beams.Add(new("G1A-1", 0, "U1", 0.0012, "U1", 0.0006, "U1", 0.0008, "U1", 0, "U1", 0, "", ""));
        m.DesignConcrete.Columns.Add(new("CA1-1", 1, 0, "U1", 0.0016, 0.6, "U1", 0.0005, "U1", 0.0004, "", ""));
        m.DesignShearWall.Piers.Add(new("Story1", "P1", "Bottom", "Boundary", 0.8, 0.7, "", ""));
        Assert.Equal(0.8, a.DesignSteelGetSummaryResults("ALL").Ratio.Single());
        Assert.Equal(0.0012, a.DesignConcreteGetSummaryResultsBeam("ALL").TopArea.Single());
        Assert.Equal(0.6, a.DesignConcreteGetSummaryResultsColumn("All").PMMRatio.Single());
        Assert.Equal(("P1", 0.7), (a.ShearWallPierSummary().Single().Pier, a.ShearWallPierSummary().Single().DCRatio));

        // Unlocking sets the status of both cases back to 1.
        Assert.Equal(0, a.SetModelIsLocked(false));
        Assert.Equal(new[] { 1, 1 }, a.AnalyzeGetCaseStatus().Status);
    }

    [Fact]
    public void TablesAreReadMergedByKeyOrReplacedAndARefusedEditIsCancelled()
    {
        var (m, a) = EtabsFrame.Build();
        // The same table key is used for every merge, replace and read in this test.
        const string key = "Frame Assignments - Summary";
        Dictionary<string, string> Row(string label, string note) => new() { ["Label"] = label, ["Note"] = note };

        // A table that has never been written reads back as success with no rows.
        var empty = a.ReadTable(key, null, null);
        Assert.Equal((0, 0), (empty.ReturnCode, empty.Rows.Count));
        Assert.Equal(0, a.EditTable(key, "Label", new() { Row("A", "1"), Row("B", "1") }, false).ReturnCode);
        // The key field and the column names match regardless of case. 'label' finds Label, and
        // the row with LABEL = B updates B's Note to 2 and adds the column Extra; C is appended as
        // a new row.
        var merged = a.EditTable(key, "label", new() { new() { ["LABEL"] = "B", ["Note"] = "2", ["Extra"] = "x" }, Row("C", "2") }, false);
        Assert.Equal(0, merged.ReturnCode);
        var t = a.ReadTable(key, null, null);
        Assert.Equal(new[] { "Label", "Note", "Extra" }, t.Fields);
        // Fields keep the order they were first seen in. A row with no Extra value reads an empty
        // string, which is why "A 1 " ends with a space.
        Assert.Equal(new[] { "A 1 ", "B 2 x", "C 2 " }, t.Rows.Select(r => string.Join(" ", r)));
        // The field filter 'note' matches regardless of case, and the group 'Floors' returns 1.
        Assert.Equal(new[] { "Note" }, a.ReadTable(key, new[] { "note" }, null).Fields);
        Assert.Equal(1, a.ReadTable(key, null, "Floors").ReturnCode);
        Assert.Contains(((Torbelio.Sap2000.IEtabsAdapter)a).Tables(), x => x.Key == key);

        // With replace set to true and no key, the table is cleared and holds only D.
        Assert.Equal(0, a.EditTable(key, null, new() { Row("D", "3") }, true).ReturnCode);
        Assert.Equal(new[] { "D" }, a.ReadTable(key, new[] { "Label" }, null).Rows.Select(r => r[0]));
        // A table the model is made from is not written here: the edit is refused and cancelled.
        var refused = a.EditTable("Joint Assignments - Diaphragms", "UniqueName", new() { new() { ["UniqueName"] = "A1-7", ["Diaphragm"] = "D1" } }, false);
        // The refused edit returns 1 and a log message. A later edit of another table still
        // succeeds, and the refused table stays empty.
        Assert.Equal((1, "ETABS would not take the rows for «Joint Assignments - Diaphragms»."), (refused.ReturnCode, refused.Log));
        Assert.Equal(0, a.EditTable(key, "Label", new() { Row("E", "4") }, false).ReturnCode);
        Assert.Empty(a.ReadTable("Joint Assignments - Diaphragms", null, null).Rows);
        // LastLog counts the whole table after the merge, D and E, so it reports 2 rows even
        // though only E was sent.
        Assert.Equal("Table «Frame Assignments - Summary»: 2 rows imported.", a.Tables.LastLog);

        Assert.Equal(0, a.LoadPatternsAdd("DEAD", 1, 1, true));
        Assert.Equal(0, a.LoadPatternsAdd("LIVE", 0, 0, true));
        Assert.Equal(0, a.EditTable("Joint Reactions", null, new() { new() { ["Joint"] = "A1-0", ["OutputCase"] = "DEAD" }, new() { ["Joint"] = "A1-0", ["OutputCase"] = "LIVE" } }, true).ReturnCode);
        // Display cases filter table reads: with only LIVE set, one row remains, and its column 1
        // is OutputCase. Passing null clears the filter, and both rows come back.
        Assert.Equal(0, a.SetDisplayCases(new[] { "LIVE" }));
        Assert.Equal("LIVE", a.ReadTable("Joint Reactions", null, null).Rows.Single()[1]);
        Assert.Equal(0, a.SetDisplayCases(null));
        Assert.Equal(2, a.ReadTable("Joint Reactions", null, null).Rows.Count);
    }
}
