using ETABSv1;
using SyviNix;

namespace Torbelio.Tests.SyviNix;

/// <summary>
/// A small concrete frame built through the adapter on a new stand-in model, in kN and m: two bays of
/// 6 m along X on grids A, B, C by one of 5 m along Y on grids 1, 2, two storeys of 3.5 m, 0.4 square
/// columns "C40", 0.3 × 0.6 girders "G30x60", a 0.15 slab "S150" on each bay and fixed bases. Points are
/// named by grid and level, such as "A1-0" and "C2-7"; members by grid and storey, such as column "CA1-1",
/// girder "G1A-2" on line 1 from A, girder "GB-1" on line B, and floor "FA-1".
/// </summary>
internal static class EtabsFrame
{
    public static readonly double[] Xs = { 0, 6, 12 }, Ys = { 0, 5 }, Levels = { 0, 3.5, 7 };
    private static readonly string[] XIds = { "A", "B", "C" }, YIds = { "1", "2" };

    public static string Point(int x, int y, int level) => XIds[x] + YIds[y] + "-" + Levels[level];

    public static (cSapModel Model, EtabsAdapter Adapter) Build()
    {
        var m = new cSapModel();
        var a = new EtabsAdapter(m);
        Ok(a.InitializeNewModel((int)eUnits.kN_m_C));
        Ok(a.PropMaterialSetMaterial("C28", (int)eMatType.Concrete));
        Ok(a.PropMaterialSetMpIsotropic("C28", 25e6, 0.2, 1e-5));
        Ok(a.PropMaterialSetWeightAndMass("C28", 1, 24));
        Ok(a.PropMaterialSetOConcrete("C28", 28000));
        Ok(a.PropMaterialSetMaterial("A420", (int)eMatType.Rebar));
        Ok(a.PropMaterialSetMpUniaxial("A420", 2e8, 1.17e-5));
        Ok(a.PropMaterialSetORebar("A420", 420000, 620000, 460000, 680000));
        Ok(a.PropFrameSetRectangle("C40", "C28", 0.4, 0.4));
        Ok(a.PropFrameSetRebarColumn("C40", "A420", "A420", 1, 1, 0.04, 0, 3, 3, "16", "10", 0.15, 2, 2, true));
        Ok(a.PropFrameSetRectangle("G30x60", "C28", 0.6, 0.3));
        Ok(a.PropFrameSetRebarBeam("G30x60", "A420", "A420", 0.05, 0.05, 0, 0, 0, 0));
        Ok(a.SetSlabProperty("S150", 1, (int)eShellType.ShellThin, "C28", 0.15));
        Ok(a.EnsureStories(Levels));
        m.GridSys.SetGridSys("G1", 0, 0, 0, XIds, Xs, YIds, Ys);

        for (int l = 0; l < 3; l++)
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 3; x++)
                    Ok(a.PointObjAddCartesian(Xs[x], Ys[y], Levels[l], Point(x, y, l), "Global"));
        for (int y = 0; y < 2; y++)
            for (int x = 0; x < 3; x++)
            {
                Ok(a.PointObjSetRestraint(Point(x, y, 0), new[] { true, true, true, true, true, true }));
                for (int l = 1; l < 3; l++) Ok(a.FrameObjAddByPoint(Point(x, y, l - 1), Point(x, y, l), "C40", $"C{XIds[x]}{YIds[y]}-{l}"));
            }
        for (int l = 1; l < 3; l++)
        {
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 2; x++)
                    Ok(a.FrameObjAddByPoint(Point(x, y, l), Point(x + 1, y, l), "G30x60", $"G{YIds[y]}{XIds[x]}-{l}"));
            for (int x = 0; x < 3; x++)
                Ok(a.FrameObjAddByPoint(Point(x, 0, l), Point(x, 1, l), "G30x60", $"G{XIds[x]}-{l}"));
            for (int x = 0; x < 2; x++)
                Ok(a.AreaObjAddByPoint(new[] { Point(x, 0, l), Point(x + 1, 0, l), Point(x + 1, 1, l), Point(x, 1, l) }, $"F{XIds[x]}-{l}", "S150"));
        }
        return (m, a);
    }

    private static void Ok(int code) => Assert.Equal(0, code);
}
