// A small concrete frame taken from ETABS to its rebar detail. The ETABS stand-in plays ETABS: the
// frame is built through the adapter, the grid is drawn and ETABS's concrete design tables are
// written as ETABS would fill them; then the project reads the model and details it.
using System.Globalization;
using ETABSv1;
using SyviNix;
using Torbelio.Structure;
using Torbelio.Structure.Detailing;

var etabs = new cSapModel();
var a = new EtabsAdapter(etabs);
void Ok(int code, string what) { if (code != 0) throw new InvalidOperationException($"ETABS refused {what} ({code})."); }

// Two bays of 6 m along X by one of 5 m along Y, two storeys of 3.5 m, in kN and m.
double[] xs = { 0, 6, 12 }, ys = { 0, 5 }, levels = { 0, 3.5, 7 };
string[] xIds = { "A", "B", "C" }, yIds = { "1", "2" };
string P(int x, int y, int l) => $"{xIds[x]}{yIds[y]}-{l}";

Ok(a.InitializeNewModel((int)eUnits.kN_m_C), "the units");
Ok(a.PropMaterialSetMaterial("C28", (int)eMatType.Concrete), "the concrete");
Ok(a.PropMaterialSetMpIsotropic("C28", 25e6, 0.2, 1e-5), "the concrete's stiffness");
Ok(a.PropMaterialSetWeightAndMass("C28", 1, 24), "the concrete's weight");
Ok(a.PropMaterialSetOConcrete("C28", 28000), "the concrete's strength");
Ok(a.PropMaterialSetMaterial("A420", (int)eMatType.Rebar), "the rebar");
Ok(a.PropMaterialSetMpUniaxial("A420", 2e8, 1.17e-5), "the rebar's stiffness");
Ok(a.PropMaterialSetORebar("A420", 420000, 620000, 460000, 680000), "the rebar's strength");
Ok(a.PropFrameSetRectangle("C40", "C28", 0.4, 0.4), "the column section");
Ok(a.PropFrameSetRebarColumn("C40", "A420", "A420", 1, 1, 0.04, 0, 3, 3, "16", "10", 0.15, 2, 2, true), "the column bars");
Ok(a.PropFrameSetRectangle("G30x60", "C28", 0.6, 0.3), "the beam section");
Ok(a.PropFrameSetRebarBeam("G30x60", "A420", "A420", 0.05, 0.05, 0, 0, 0, 0), "the beam bars");
Ok(a.SetSlabProperty("S150", 1, (int)eShellType.ShellThin, "C28", 0.15), "the slab");
Ok(a.EnsureStories(levels), "the stories");

for (int l = 0; l < 3; l++)
    for (int y = 0; y < 2; y++)
        for (int x = 0; x < 3; x++)
            Ok(a.PointObjAddCartesian(xs[x], ys[y], levels[l], P(x, y, l), "Global"), "a point");
for (int y = 0; y < 2; y++)
    for (int x = 0; x < 3; x++)
    {
        Ok(a.PointObjSetRestraint(P(x, y, 0), new[] { true, true, true, true, true, true }), "a support");
        for (int l = 1; l < 3; l++) Ok(a.FrameObjAddByPoint(P(x, y, l - 1), P(x, y, l), "C40", $"C{xIds[x]}{yIds[y]}-{l}"), "a column");
    }
for (int l = 1; l < 3; l++)
{
    for (int y = 0; y < 2; y++)
        for (int x = 0; x < 2; x++)
            Ok(a.FrameObjAddByPoint(P(x, y, l), P(x + 1, y, l), "G30x60", $"B{yIds[y]}{xIds[x]}-{l}"), "a beam");
    for (int x = 0; x < 3; x++)
        Ok(a.FrameObjAddByPoint(P(x, 0, l), P(x, 1, l), "G30x60", $"B{xIds[x]}-{l}"), "a beam");
    for (int x = 0; x < 2; x++)
        Ok(a.AreaObjAddByPoint(new[] { P(x, 0, l), P(x + 1, 0, l), P(x + 1, 1, l), P(x, 1, l) }, $"F{xIds[x]}-{l}", "S150"), "a floor");
}

// ETABS's part: the grid, then the concrete design and its tables, under each member's label and story.
Ok(etabs.GridSys.SetGridSys("G1", 0, 0, 0, xIds, xs, yIds, ys), "the grid");
Ok(a.DesignConcreteSetCode("ACI 318-19"), "the design code");
Ok(a.DesignConcreteStartDesign(), "the design");
string N(double v) => v.ToString("R", CultureInfo.InvariantCulture);
var summary = new List<Dictionary<string, string>>();
var flexure = new List<Dictionary<string, string>>();
var shear = new List<Dictionary<string, string>>();
var columns = new List<Dictionary<string, string>>();
var labels = a.FrameLabels();
for (int i = 0; i < labels.Names.Length; i++)
{
    var row = new Dictionary<string, string> { ["Story"] = labels.Stories[i], ["Label"] = labels.Labels[i], ["UniqueName"] = labels.Names[i] };
    Dictionary<string, string> With(params (string Field, string Value)[] cells)
    {
        var r = new Dictionary<string, string>(row);
        foreach (var (f, v) in cells) r[f] = v;
        return r;
    }
    if (a.FrameDesignOrientation(labels.Names[i]) == (int)eFrameDesignOrientation.Column)
    {
        // The lower columns carry more: 20 cm² against 16 cm² above.
        double steel = labels.Stories[i] == "Story1" ? 0.0020 : 0.0016;
        columns.Add(With(("DesignSect", "C40"), ("DesignOpt", "Design"), ("PMMCombo", "DCon2"), ("PMMRatio", "0.62"),
            ("As", N(steel)), ("AsMin", "0.0016"), ("VMajRebar", "0.0004"), ("VMinRebar", "0.0004")));
        continue;
    }
    var ends = a.FrameObjGetPoints(labels.Names[i]);
    var (pi, pj) = (a.PointObjGetCoordCartesian(ends.I), a.PointObjGetCoordCartesian(ends.J));
    double length = Math.Sqrt(Math.Pow(pj.X - pi.X, 2) + Math.Pow(pj.Y - pi.Y, 2));
    // Hogging steel at the supports, sagging steel mid-span, shear at the ends: more in the 6 m bays.
    double top = length > 5.5 ? 0.0012 : 0.0009, bottom = length > 5.5 ? 0.0008 : 0.0006;
    foreach (var f in new[] { 0, 0.25, 0.5, 0.75, 1 })
    {
        double end = Math.Abs(2 * f - 1);
        summary.Add(With(("DesignSect", "G30x60"), ("Station", N(f * length)), ("AsTop", N(top * (1 + 2 * end) / 3)), ("AsTopCombo", "DCon2"),
            ("AsBot", N(bottom * (2 - end) / 2)), ("AsBotCombo", "DCon2"), ("AsMinTop", "0.0004"), ("AsMinBot", "0.0004"),
            ("VRebar", N(0.0008 * (1 + end) / 2)), ("TLngRebar", "0"), ("TTrnRebar", "0")));
    }
    foreach (var (location, at) in new[] { ("End-I", 0.0), ("Middle", 0.5), ("End-J", 1.0) })
    {
        double end = Math.Abs(2 * at - 1);
        flexure.Add(With(("Location", location), ("AsTop", N(top * (1 + 2 * end) / 3)), ("AsBot", N(bottom * (2 - end) / 2))));
        shear.Add(With(("Location", location), ("VRebar", N(0.0008 * (1 + end) / 2))));
    }
}
Ok(a.EditTable("Concrete Beam Design Summary - ACI 318-19", null, summary, true).ReturnCode, "the beam summary");
Ok(a.EditTable("Concrete Beam Flexure Envelope - ACI 318-19", null, flexure, true).ReturnCode, "the beam flexure envelope");
Ok(a.EditTable("Concrete Beam Shear Envelope - ACI 318-19", null, shear, true).ReturnCode, "the beam shear envelope");
Ok(a.EditTable("Concrete Column Design Summary - ACI 318-19", null, columns, true).ReturnCode, "the column summary");

// The project's part: read the model with its design, detail it, print the memo and the schedule.
var model = (StructureModel)a.ReadStructure(true);
foreach (var problem in model.Problems.Concat(model.Design?.Problems ?? new())) Console.WriteLine("! " + problem);
var detail = Detailer.Run(model);
Console.WriteLine(DetailText.Report(detail));
Console.WriteLine();
Console.WriteLine(DetailText.ScheduleText(detail));
