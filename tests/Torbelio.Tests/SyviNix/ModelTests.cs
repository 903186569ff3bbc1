/*
 * Builds the EtabsFrame model, or a blank one, through the adapter and checks that geometry,
 * properties, assignments, grids, bars, files, stories and the lock read back as they were set.
 * Each edit is followed by a read of the same object. Deletions happen in an order that frees a
 * point before it is removed: a point is refused while a frame still ends on it. The story tests
 * set levels on an empty model and add one on top of a model that has objects. Each change that is
 * refused there returns 1 and gives its reason in StoryProblem.
 */
using ETABSv1;
using SyviNix;
using Torbelio.Structure;

namespace Torbelio.Tests.SyviNix;

/// <summary>A model built, read back and edited through the adapter, and its stories.</summary>
public class ModelTests
{
    /// <summary>
    /// All six degrees of freedom are restrained, matching the fixed bases that EtabsFrame sets at
    /// level 0.
    /// </summary>
    private static readonly bool[] Fixed = { true, true, true, true, true, true };

    [Fact]
    public void AModelIsBuiltAndReadBack()
    {
        var (m, a) = EtabsFrame.Build();

        Assert.Equal((int)eUnits.kN_m_C, a.GetPresentUnits());
        Assert.Equal(new[] { "C28", "A420" }, a.PropMaterialGetNameList().Names);
        Assert.Equal(new[] { "C40", "G30x60" }, a.PropFrameGetNameList().Names);
        var slab = Assert.Single(a.AreaProperties());
        Assert.Equal(("S150", "slab", "C28", 0.15), (slab.Name, slab.Kind, slab.Material, slab.Thickness));
        // Point names carry the level as written, such as "B2-3.5" for grid B2 at 3.5 m.
        var at = a.PointObjGetCoordCartesian("B2-3.5");
        Assert.Equal((6.0, 5.0, 3.5), (at.X, at.Y, at.Z));
        Assert.Equal(Fixed, a.PointObjGetRestraint("A1-0").Values);
        // Column CA1-1 runs from the base joint A1-0 up to A1-3.5.
        Assert.Equal(("A1-0", "A1-3.5"), (a.FrameObjGetPoints("CA1-1").I, a.FrameObjGetPoints("CA1-1").J));
        Assert.Equal("G30x60", a.FrameObjGetSection("G1A-1").Value);
        // The area's corners read back in the order they were given when it was created.
        Assert.Equal(new[] { "A1-3.5", "B1-3.5", "B2-3.5", "A2-3.5" }, a.AreaObjGetPoints("FA-1").Names);
        Assert.Equal("S150", a.AreaObjGetProperty("FA-1").Value);

        Assert.Equal(0, a.PointObjSetSpring("A1-0", new double[] { 1e5, 1e5, 1e5, 0, 0, 0 }));
        var released = new[] { false, false, false, false, true, true };
        Assert.Equal(0, a.FrameObjSetReleases("GB-2", new bool[6], released, new double[6], new double[6]));
        Assert.Equal(released, a.FrameObjGetReleases("GB-2").J);
        Assert.Equal(0, a.FrameObjSetEndLengthOffset("GB-2", false, 0.2, 0.2, 0.5));
        Assert.Equal(0, a.FrameObjSetModifiers("GB-2", new double[] { 1, 1, 1, 0.1, 0.35, 0.35, 1, 1 }));
        // Modifiers are read back by position: the sixth value is 0.35.
        Assert.Equal(0.35, a.FrameObjGetModifiers("GB-2").Values[5]);
        Assert.Equal(0, a.FrameObjSetLocalAxes("CA1-1", 90));

        // Moving C2-7 by 0.5 in Y takes it from 5 to 5.5.
        Assert.Equal(0, a.EditPointMove("C2-7", 0, 0.5, 0));
        Assert.Equal(5.5, a.PointObjGetCoordCartesian("C2-7").Y);
        Assert.Equal(0, a.FrameObjDelete("GC-2"));
        Assert.Equal(0, a.AreaObjDelete("FB-2"));
        // GC-2 and FB-2 are gone, but CC2-2 and G2B-2 still end at C2-7, so the point cannot be
        // deleted until both of them are removed.
        Assert.NotEqual(0, a.PointObjDeleteSpecialPoint("C2-7"));
        Assert.Equal(0, a.FrameObjDelete("CC2-2"));
        Assert.Equal(0, a.FrameObjDelete("G2B-2"));
        Assert.Equal(0, a.PointObjDeleteSpecialPoint("C2-7"));
        Assert.DoesNotContain("C2-7", a.PointObjGetNameList().Names);
        Assert.DoesNotContain("GC-2", a.FrameObjGetNameList().Names);
        // Deleting FB-2 leaves three of the four floors.
        Assert.Equal(new[] { "FA-1", "FB-1", "FA-2" }, a.AreaObjGetNameList().Names);
        // A name taken already leaves the new object under ETABS's own name.
        Assert.Equal(2, a.PointObjAddCartesian(20, 0, 0, "A1-0", "Global"));
    }

    [Fact]
    public void LabelsOrientationsDiaphragmsPiersGridsBarsAndTheFileAreRead()
    {
        var (m, a) = EtabsFrame.Build();

        // FrameLabels returns Names and Stories as arrays matched by index, so the story of CA1-2
        // is found through its name's position.
        var frames = a.FrameLabels();
        Assert.Equal("Story2", frames.Stories[Array.IndexOf(frames.Names, "CA1-2")]);
        Assert.Equal("Base", a.PointLabels().Stories[0]);
        Assert.Equal((int)eFrameDesignOrientation.Column, a.FrameDesignOrientation("CA1-1"));
        Assert.Equal((int)eFrameDesignOrientation.Beam, a.FrameDesignOrientation("GA-1"));
        Assert.Equal((int)eAreaDesignOrientation.Floor, a.AreaDesignOrientation("FA-1"));

        // D1 is assigned to a point and D2 to an area. A point with no diaphragm reads "".
        // Diaphragms() is called before D3 exists and lists D1 and D2.
        Assert.Equal(0, a.ConstraintDefSetDiaphragm("D1"));
        Assert.Equal(0, a.ConstraintDefSetDiaphragm("D2"));
        Assert.Equal(0, a.PointObjSetConstraint("A1-3.5", "D1"));
        Assert.Equal(0, a.AreaSetDiaphragm("FA-2", "D2"));
        Assert.Equal(("D1", "", "D2"), (a.PointDiaphragm("A1-3.5"), a.PointDiaphragm("A1-0"), a.AreaDiaphragm("FA-2")));
        Assert.Equal(new[] { "D1", "D2" }, a.Diaphragms().Select(d => d.Name));
        Assert.Equal(0, a.ConstraintDefSetDiaphragm("D3"));
        // D3 is rigid but holds nothing, so it is not offered.
        Assert.Equal(new[] { "D1", "D2" }, a.ConstraintDefGetSpecialRigidDiaphragmList().Names);

        // Assigning "None" gives GA-1 no spandrel. Unassigned piers and spandrels read "", so only
        // P1 and S1 are named.
        Assert.Equal(0, a.FrameSetPier("CA1-1", "P1"));
        Assert.Equal(0, a.AreaSetSpandrel("FA-1", "S1"));
        Assert.Equal(0, a.FrameSetSpandrel("GA-1", "None"));
        Assert.Equal(("P1", "S1", "", ""), (a.FramePier("CA1-1"), a.AreaSpandrel("FA-1"), a.AreaPier("FA-1"), a.FramePier("CA1-2")));
        Assert.Equal(new[] { "P1", "S1" }, a.PierNames().Concat(a.SpandrelNames()));

        // The grid system "Turned", rotated by 30, adds no lines. "Shifted" adds its origin to its
        // ordinates: P becomes 1 + 100 = 101 and Q becomes 2 + 50 = 52.
        m.GridSys.SetGridSys("Turned", 0, 0, 30, new[] { "X1" }, new[] { 0.0 }, new[] { "Y1" }, new[] { 0.0 });
        m.GridSys.SetGridSys("Shifted", 100, 50, 0, new[] { "P" }, new[] { 1.0 }, new[] { "Q" }, new[] { 2.0 });
        Assert.Equal(new[] { "X A 0", "X B 6", "X C 12", "Y 1 0", "Y 2 5", "X P 101", "Y Q 52" }, a.GridLines().Select(g => $"{g.Axis} {g.Id} {g.Ordinate}"));

        // A diameter of 16.2 returns the bar "16"; a diameter of 17 returns none.
        Assert.Equal(("16", null), (a.RebarNamed(16.2), a.RebarNamed(17)));
        Assert.Equal(0, a.PropRebarGetRebarProps("20"));
        Assert.Equal(-99, a.PropRebarSetProp("20", 3.1e-4, 0.02));

        // A new model has an empty file name. Saving as frame.$et records frame.EDB. An empty name
        // saves again successfully. Opening a missing file fails, and reopening the save restores
        // both stories.
        var dir = Directory.CreateTempSubdirectory().FullName;
        Assert.Equal("", a.GetModelFilename());
        Assert.Equal(0, a.FileSave(Path.Combine(dir, "frame.$et")));
        Assert.Equal(Path.Combine(dir, "frame.EDB"), a.GetModelFilename());
        Assert.Equal(0, a.FileSave(""));
        Assert.NotEqual(0, a.FileOpen(Path.Combine(dir, "none.e2k")));
        Assert.Equal(0, a.FileOpen(Path.Combine(dir, "frame.$et")));
        Assert.Equal(new[] { "Story1", "Story2" }, a.ReadStories()!.Stories.Select(s => s.Name));
    }

    [Fact]
    public void AnAreaWithNoPropertyGetsTheLoadFloorAndOneWithAnUnknownOneIsRefused()
    {
        var (_, a) = EtabsFrame.Build();
        var corners = new[] { "A1-7", "B1-7", "B2-7" };

        // The unknown property S999 is refused. A null or empty property gives the area the load
        // floor: a C28 membrane slab 0.001 thick.
        Assert.NotEqual(0, a.AreaObjAddByPoint(corners, "T1", "S999"));
        Assert.Equal(0, a.AreaObjAddByPoint(corners, "T1", null));
        Assert.Equal(0, a.AreaObjAddByPoint(corners, "T2", ""));

        Assert.Equal((EtabsAdapter.LoadFloorName, EtabsAdapter.LoadFloorName), (a.AreaObjGetProperty("T1").Value, a.AreaObjGetProperty("T2").Value));
        var floor = a.AreaProperties().Single(p => p.Name == EtabsAdapter.LoadFloorName);
        Assert.Equal(("slab", "C28", 0.001, (int)eShellType.Membrane), (floor.Kind, floor.Material, floor.Thickness, floor.Shell));
    }

    [Fact]
    public void StoriesAreSetOnABlankModelAndAddedOnTopOfOneWithObjects()
    {
        var m = new cSapModel();
        var a = new EtabsAdapter(m);
        // On the blank model the list {6.5, 0, 3, 3.0, NaN} is sorted, the duplicate 3 is merged,
        // NaN is dropped and 0 becomes the base. This leaves Story1 at 3 with height 3, and Story2
        // at 6.5 with height 3.5.
        Assert.True(a.ReadStories()!.Blank);
        Assert.Equal(0, a.EnsureStories(new[] { 6.5, 0, 3, 3.0, double.NaN }));
        var blank = a.ReadStories()!;
        Assert.Equal(0.0, blank.Base);
        Assert.Equal(new[] { "Story1 3 3", "Story2 6.5 3.5" }, blank.Stories.Select(s => $"{s.Name} {s.Elevation} {s.Height}"));
        // The elevations are built from the base −1 and the heights: −1 + 4 = 3, then 3 + 3 = 6.
        Assert.Equal(0, a.SetStories(-1, new[] { "L1", "L2" }, new[] { 4.0, 3.0 }));
        Assert.Equal(new[] { "L1 3", "L2 6" }, a.ReadStories()!.Stories.Select(s => $"{s.Name} {s.Elevation}"));

        var (_, b) = EtabsFrame.Build();
        // Levels already there are kept; the one above them is added on top, through the model's text.
        Assert.Equal(0, b.EnsureStories(new[] { 3.5, 7, 10.5 }));
        // StoryProblem is empty after the add, Story3 sits at 10.5, and the existing points
        // remain.
        Assert.Equal("", b.StoryProblem);
        Assert.Equal(new[] { "Story1 3.5", "Story2 7", "Story3 10.5" }, b.ReadStories()!.Stories.Select(s => $"{s.Name} {s.Elevation}"));
        Assert.Contains("C2-7", b.PointObjGetNameList().Names);
        // Heights of 4, 3.5 and 3.5 raise Story1 to 4, so C2-7 moves from 7 to 4 + 3.5 = 7.5. The
        // levels 4 and 7.5 then already exist.
        Assert.Equal(0, b.SetStories(0, new[] { "Story1", "Story2", "Story3" }, new[] { 4.0, 3.5, 3.5 }));
        Assert.Equal(7.5, b.PointObjGetCoordCartesian("C2-7").Z);
        Assert.Equal(0, b.EnsureStories(new[] { 4.0, 7.5 }));

        // With objects present, the following are refused and explained in StoryProblem: a level
        // at 2, which falls between the base and Story1; dropping stories; and moving the base.
        // Heights whose count differs from the names also return 1.
        Assert.Equal(1, b.EnsureStories(new[] { 2.0 }));
        Assert.StartsWith("ETABS cannot insert a story between two that exist", b.StoryProblem);
        Assert.Equal(1, b.SetStories(0, new[] { "Story1" }, new[] { 4.0 }));
        Assert.StartsWith("ETABS cannot remove a story", b.StoryProblem);
        Assert.Equal(1, b.SetStories(0.5, new[] { "Story1", "Story2", "Story3" }, new[] { 4.0, 3.5, 3.5 }));
        Assert.Equal("ETABS cannot move the base of a model that has objects; the base stays at 0 m.", b.StoryProblem);
        Assert.Equal(1, b.SetStories(0, new[] { "Story1", "Story2" }, new[] { 4.0 }));
    }

    [Fact]
    public void APointOnAnotherIsThatPointAnObjectBetweenLevelsIsOnTheStoryAboveAndUnlockingDiscardsTheResults()
    {
        var (m, a) = EtabsFrame.Build();
        // A point 0.0005 above C2-7 is taken as C2-7 and renamed X. The count stays at 3 × 2 × 3 =
        // 18, and CC2-2 and FB-2 now name X.
        Assert.Equal(0, a.PointObjAddCartesian(12, 5, 7.0005, "X", "Global"));
        Assert.Equal(18, a.PointObjGetNameList().Names.Length);
        Assert.Equal(("X", "X"), (a.FrameObjGetPoints("CC2-2").J, a.AreaObjGetPoints("FB-2").Names[2]));
        Assert.Equal(0, a.EnsureStories(new[] { 3.5, 7, 10.5 }));
        Assert.Equal("", a.StoryProblem);

        // The beam at 5.2, between the levels 3.5 and 7, belongs to Story2, with Below = 7 − 5.2 =
        // 1.8.
        Assert.Equal(0, a.PointObjAddCartesian(0, 0, 5.2, "M1", "Global"));
        Assert.Equal(0, a.PointObjAddCartesian(6, 0, 5.2, "M2", "Global"));
        Assert.Equal(0, a.FrameObjAddByPoint("M1", "M2", "G30x60", "GM"));
        var beam = ((StructureModel)a.ReadStructure(false)).Members.Single(x => x.Label == "GM");
        Assert.Equal(("Story2", 1.8), (beam.Story, beam.Below));

        // Results and design rows are seeded after a run. After unlocking and running again, A1-0
        // has no results and the beam summary is refused: the seeded results and design are gone.
        Assert.Equal(0, a.LoadPatternsAdd("DEAD", (int)eLoadPatternType.Dead, 1, true));
        Assert.Equal(0, a.AnalyzeRunAnalysis());
        m.Results.JointReactions.Add(new("A1-0", "DEAD", new double[6]));
        Assert.Equal(0, a.DesignConcreteStartDesign());
        m.DesignConcrete.Beams.Add(new("GM", 0, "DEAD", 0.0012, "DEAD", 0.0006, "DEAD", 0.0008, "DEAD", 0, "DEAD", 0, "", ""));
        Assert.Equal(0, a.SetModelIsLocked(false));
        Assert.Equal(0, a.AnalyzeRunAnalysis());
        Assert.Equal(0, a.ResultsSetupSetCaseSelectedForOutput("DEAD"));
        Assert.Equal(0, a.ResultsJointReact("A1-0").NumberResults);
        Assert.NotEqual(0, a.DesignConcreteGetSummaryResultsBeam("ALL").ReturnCode);
    }
}
