/*
 * Sets load patterns, cases, combinations, loads, the mass source, a user-coefficient seismic
 * pattern, a response spectrum and modal cases on a fresh EtabsFrame model through the adapter,
 * then reads each one back. Besides the accepted calls, the tests check that references to unknown
 * patterns, cases or functions are refused. Several steps depend on earlier ones: case loads and
 * combination terms name patterns or cases that must already exist, and deleting a pattern also
 * drops the point and frame loads that used it. The seismic test shows that the user-coefficient
 * pattern is kept as one row of a database table keyed by Name.
 */
using ETABSv1;

namespace Torbelio.Tests.SyviNix;

/// <summary>Load patterns, cases, combinations, loads, the mass source, the seismic pattern, the spectrum and the modes.</summary>
public class LoadsTests
{
    [Fact]
    public void PatternsCasesCombinationsAndLoadsAreSetAndReadBack()
    {
        var (m, a) = EtabsFrame.Build();
        Assert.Equal(0, a.LoadPatternsAdd("DEAD", (int)eLoadPatternType.Dead, 1, true));
        Assert.Equal(0, a.LoadPatternsAdd("LIVE", 0, 0, false));
        // A pattern named with '~' is added successfully but is left out of the name list.
        Assert.Equal(0, a.LoadPatternsAdd("~hidden", 0, 0, false));
        Assert.Equal(new[] { "DEAD", "LIVE" }, a.LoadPatternsGetNameList().Names);
        Assert.Equal(((double)(int)eLoadPatternType.Dead, 1.0), (a.LoadPatternsGetLoadType("DEAD").Value, a.LoadPatternsGetSelfWtMultiplier("DEAD").Value));

        // GRAV combines DEAD × 1 and LIVE × 0.5. SNOW is not a pattern, so a load list that names
        // it is refused.
        Assert.Equal(0, a.StaticLinearSetCase("GRAV"));
        Assert.Equal(0, a.StaticLinearSetLoads("GRAV", new[] { "DEAD", "LIVE" }, new[] { 1.0, 0.5 }));
        Assert.NotEqual(0, a.StaticLinearSetLoads("GRAV", new[] { "SNOW" }, new[] { 1.0 }));
        // PDELTA is a nonlinear case with geometric nonlinearity 1, and GRAV is set to start from
        // it.
        Assert.Equal(0, a.StaticNonlinearSetCase("PDELTA"));
        Assert.Equal(0, a.StaticNonlinearSetGeometricNonlinearity("PDELTA", 1));
        Assert.Equal(0, a.StaticNonlinearSetLoads("PDELTA", new[] { "DEAD" }, new[] { 1.0 }));
        Assert.Equal(0, a.StaticLinearSetInitialCase("GRAV", "PDELTA"));
        // LIVE was added with its last argument set to false, so it has no case of its own. DEAD,
        // added with true, does have one.
        Assert.Equal(new[] { "DEAD", "GRAV", "PDELTA" }, a.LoadCasesGetNameList().Names);

        // U1 combines DEAD × 1.2 and GRAV × 1.6. ENV is of type 1 and holds U1 as a combination
        // term (LoadCombo), which is why IsCombo reads true.
        Assert.Equal(0, a.RespComboAdd("U1", 0));
        Assert.Equal(0, a.RespComboSetCaseList("U1", 0, "DEAD", 1.2));
        Assert.Equal(0, a.RespComboSetCaseList("U1", 0, "GRAV", 1.6));
        Assert.Equal(0, a.RespComboAdd("ENV", 1));
        Assert.Equal(0, a.RespComboSetCaseList("ENV", (int)eCNameType.LoadCombo, "U1", 1));
        var terms = a.RespComboGetCaseList("ENV");
        Assert.Equal(("U1", true), (terms.Names.Single(), terms.IsCombo.Single()));
        Assert.Equal(new[] { 1.2, 1.6 }, a.RespComboGetCaseList("U1").Sf);
        Assert.Equal(1.0, a.RespComboGetType("ENV").Value);
        // GRAV is a term of U1, and U1 is a term of ENV; deleting either of them is refused. ENV,
        // which nothing refers to, can be deleted, and after that only U1 is left.
        Assert.NotEqual(0, a.LoadCasesDelete("GRAV"));
        Assert.NotEqual(0, a.RespComboDelete("U1"));
        Assert.Equal(0, a.RespComboDelete("ENV"));
        Assert.Equal(new[] { "U1" }, a.RespComboGetNameList().Names);

        // A point force of −10 in the third component, under LIVE, on the upper-level joint B1-7.
        Assert.Equal(0, a.PointObjSetLoadForce("B1-7", "LIVE", new double[] { 0, 0, -10, 0, 0, 0 }, true, "Global"));
        var force = a.PointObjGetLoadForce("B1-7");
        Assert.Equal((1, "LIVE", -10.0), (force.Count, force.Pattern[0], force.F3[0]));
        Assert.Equal(0, a.PointObjSetLoadDispl("A1-0", "DEAD", new double[] { 0, 0, -0.01, 0, 0, 0 }, true, "Global"));
        // The distances 0 and 3 are given as absolute (relative set to false). G1A-1 runs 6 m from
        // A to B, so they read back as the relative 0 and 0.5, with values 5 and 8.
        Assert.Equal(0, a.FrameObjSetLoadDistributed("G1A-1", "DEAD", 1, 10, 0, 3, 5, 8, "Global", false, true));
        var line = a.FrameObjGetLoadDistributed("G1A-1");
        Assert.Equal((0.0, 0.5, 5.0, 8.0), (line.Rd1[0], line.Rd2[0], line.Val1[0], line.Val2[0]));
        Assert.Equal(0, a.FrameObjSetLoadPoint("G1A-1", "LIVE", 1, 10, 0.5, 20, "Global", true, true));
        // A thin-shell slab takes its load itself, the load floor hands it on to the frames.
        Assert.Equal(0, a.AreaObjSetLoadUniformToFrame("FA-1", "LIVE", -2, 10, 2));
        // FA-1's S150 is a thin shell, so it keeps the −2 as a uniform area load and has no
        // to-frame entry.
        Assert.Empty(a.AreaObjGetLoadUniformToFrame("FA-1").Pattern);
        Assert.Equal(new[] { -2.0 }, a.AreaGetLoadUniform("FA-1").Value);
        // T1 has no property, so it gets the load floor and keeps the −3 as a load passed to
        // frames, with distribution 2.
        Assert.Equal(0, a.AreaObjAddByPoint(new[] { "A1-7", "B1-7", "B2-7" }, "T1", null));
        Assert.Equal(0, a.AreaObjSetLoadUniformToFrame("T1", "LIVE", -3, 10, 2));
        Assert.Equal((-3.0, 2), (a.AreaObjGetLoadUniformToFrame("T1").Value.Single(), a.AreaObjGetLoadUniformToFrame("T1").Dist.Single()));

        // The mass source is taken from DEAD × 1; naming the unknown pattern SNOW is refused.
        Assert.Equal(0, a.SourceMassSetMassSource("MS", true, false, true, true, new[] { "DEAD" }, new[] { 1.0 }));
        Assert.NotEqual(0, a.SourceMassSetMassSource("MS", true, false, true, true, new[] { "SNOW" }, new[] { 1.0 }));

        // Deleting LIVE also removes B1-7's point force. The distributed load is removed pattern
        // by pattern.
        Assert.Equal(0, a.LoadPatternsDelete("LIVE"));
        Assert.Equal(0, a.PointObjGetLoadForce("B1-7").Count);
        Assert.Equal(0, a.FrameObjDeleteLoadDistributed("G1A-1", "DEAD"));
        Assert.Equal(0, a.FrameObjGetLoadDistributed("G1A-1").Count);
    }

    [Fact]
    public void TheUserCoefficientPatternIsOneTableRowWhoseFlagsCarryTheDirectionAndTheSign()
    {
        var (m, a) = EtabsFrame.Build();
        const string table = "Load Pattern Definitions - Auto Seismic - User Coefficient";

        // The arguments read back as direction, eccentricity, C and K: EQX is direction 1 with
        // eccentricity −0.05, C 0.12 and K 1; EQY is direction 2 with eccentricity 0, C 0.1 and K
        // 1.2.
        Assert.Equal(0, a.AutoSeismicSetUserCoefficient("EQX", 1, -0.05, false, 0, 0, 0.12, 1));
        Assert.Equal(0, a.AutoSeismicSetUserCoefficient("EQY", 2, 0, false, 0, 0, 0.1, 1.2));
        var x = a.AutoSeismicGetUserCoefficient("EQX");
        Assert.Equal((0, 1, -0.05, 0.12, 1.0), (x.ReturnCode, x.Dir, x.Ecc, x.C, x.K));
        var y = a.AutoSeismicGetUserCoefficient("EQY");
        Assert.Equal((2, 0.0, 1.2), (y.Dir, y.Ecc, y.K));
        var rows = a.ReadTable(table, null, null);
        var eqy = rows.Rows.Single(r => rows.Get(r, "Name") == "EQY");
        // EQY's row holds the direction and the sign as Yes/No flags: YDir is Yes and YDirPlusE is
        // No, and EccRatio holds 0.05 even though the getter returns 0. The story range runs from
        // Base up to Story2.
        Assert.Equal(("Yes", "No", "0.05", "Story2", "Base"), (rows.Get(eqy, "YDir"), rows.Get(eqy, "YDirPlusE"), rows.Get(eqy, "EccRatio"), rows.Get(eqy, "TopStory"), rows.Get(eqy, "BotStory")));

        // Written again, the pattern's row is replaced, not repeated.
        Assert.Equal(0, a.AutoSeismicSetUserCoefficient("EQX", 1, 0.05, false, 0, 0, 0.15, 1));
        // After the second write, EQX reads the new eccentricity 0.05 and C 0.15, and the table
        // still holds two rows.
        Assert.Equal((0.05, 0.15), (a.AutoSeismicGetUserCoefficient("EQX").Ecc, a.AutoSeismicGetUserCoefficient("EQX").C));
        Assert.Equal(2, a.ReadTable(table, null, null).Rows.Count);
        // Reading a pattern that was never set, EQZ, returns 1.
        Assert.Equal(1, a.AutoSeismicGetUserCoefficient("EQZ").ReturnCode);
        // A row given its key apart replaces the keyed row as well.
        Assert.Equal(0, a.Tables.Upsert(table, "Name", "EQY", new() { ["C"] = "0.2" }));
        // Upsert changes only C in the keyed row; the row count stays at 2, and the getter sees
        // 0.2.
        Assert.Equal((2, 0.2), (a.ReadTable(table, null, null).Rows.Count, a.AutoSeismicGetUserCoefficient("EQY").C));
    }

    [Fact]
    public void TheSpectrumItsCaseAndTheModalCasesAreSet()
    {
        var (m, a) = EtabsFrame.Build();
        // The two modal cases are created straight on the model's load cases, without the adapter.
        Assert.Equal(0, m.LoadCases.ModalEigen.SetCase("Modal"));
        Assert.Equal(0, m.LoadCases.ModalRitz.SetCase("Ritz"));

        // The spectrum is given as three period/value pairs with 0.05 damping. A call whose arrays
        // differ in length (1 and 2) returns 1, and the table keeps the three rows from the first
        // call.
        Assert.Equal(0, a.SetSpectrumFunction("RS", new[] { 0.0, 0.5, 2.0 }, new[] { 0.4, 1.0, 0.25 }, 0.05));
        Assert.Equal(1, a.SetSpectrumFunction("RS", new[] { 0.0 }, new[] { 0.4, 1.0 }, 0.05));
        Assert.Equal(3, a.ReadTable("Functions - Response Spectrum - User Defined", null, null).Rows.Count);
        // SPX uses RS and the Ritz case. SPY names the unknown function NOPE and is refused.
        Assert.Equal(0, a.SetSpectrumCase("SPX", "X", "RS", 9.81, 0.05, "Ritz"));
        Assert.NotEqual(0, a.SetSpectrumCase("SPY", "Y", "NOPE", 9.81, 0.05, "Modal"));

        Assert.Equal(0, a.SetModalModes("Modal", 20, 3));
        Assert.Equal(0, a.SetModalModes("Ritz", 9, 1));
        // SPX is a spectrum case, not a modal case, so setting modes on it is refused. ModalCases
        // lists the name, the kind, the maximum modes and the minimum modes.
        Assert.NotEqual(0, a.SetModalModes("SPX", 9, 1));
        Assert.Equal(new[] { "Modal Eigen 20 3", "Ritz Ritz 9 1" }, a.ModalCases().Select(c => $"{c.Name} {c.Kind} {c.MaxModes} {c.MinModes}"));
    }
}
