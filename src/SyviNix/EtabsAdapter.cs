/*
 * Wraps a live ETABS model object behind the adapter interfaces. Most members forward one call to
 * the ETABS API, copy caller arrays before passing them by ref, and return the API's integer code,
 * which the code treats as success when it is 0. Read members collect the API's by-ref output
 * arrays into result objects and turn null arrays into empty ones. Some operations go through the
 * database-tables helper instead: user-coefficient seismic patterns, concrete strength combos,
 * diaphragm assignments and spectrum functions. Story editing runs EnsureStories, then
 * WriteStories, then AddStoriesOnTop, which exports to e2k text, inserts STORY lines, re-imports
 * and restores object names by coordinates. StoryProblem holds the message from the last refused
 * story edit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Torbelio.Sap2000;

namespace SyviNix
{
    /// <summary>
    /// Builds and reads an ETABS model through the attached live ETABS object, mirroring the other adapters.
    /// </summary>
    public sealed class EtabsAdapter : IEtabsAdapter, ISapAdapter, IStructureSource
    {
        /// <summary>
        /// Every call in the adapter goes through this model object. The constructor makes sure it
        /// is never null.
        /// </summary>
        private readonly ETABSv1.cSapModel _m;

        /// <summary>
        /// Throws ArgumentNullException for a null model, so no member needs its own null check on
        /// _m.
        /// </summary>
        public EtabsAdapter(ETABSv1.cSapModel model)
        {
            _m = model ?? throw new ArgumentNullException(nameof(model));
        }

        /// <summary>
        /// Passed as the item-type argument of the object setters and getters, so each call acts on
        /// the named object alone and not on a group or the selection.
        /// </summary>
        private const ETABSv1.eItemType Objects = ETABSv1.eItemType.Objects;
        /// <summary>
        /// Item type for the results queries that take a group name, such as frame forces and the
        /// joint rows.
        /// </summary>
        private const ETABSv1.eItemTypeElm GroupElm = ETABSv1.eItemTypeElm.GroupElm;
        /// <summary>
        /// Name of the thin membrane slab property that LoadFloor creates or reuses for areas added
        /// without a property.
        /// </summary>
        public const string LoadFloorName = "ENG-LOADFLOOR";
        /// <summary>
        /// Key of the database table that holds auto-seismic user-coefficient load patterns.
        /// AutoSeismicSetUserCoefficient upserts rows into it and AutoSeismicGetUserCoefficient
        /// reads them back.
        /// </summary>
        private const string UserCoefficientTable = "Load Pattern Definitions - Auto Seismic - User Coefficient";
        /// <summary>
        /// Backing field for the lazily created Tables helper. It stays null until Tables is first
        /// read.
        /// </summary>
        private EtabsTables _tables;

        /// <summary>Reads the model's structure.</summary>
        public object ReadStructure(bool design) => new StructureExport(this).Read(design);

        /// <summary>The live ETABS model.</summary>
        public ETABSv1.cSapModel Model => _m;

        /// <summary>Which program this adapter drives.</summary>
        public string Program => "ETABS";

        /// <summary>
        /// The int is cast straight to eUnits with no range check, so the caller must pass a value
        /// that exists in that enum.
        /// </summary>
        public int InitializeNewModel(int units) => _m.InitializeNewModel((ETABSv1.eUnits)units);
        public int FileNewBlank() => _m.File.NewBlank();

        /// <summary>Sets the model's unit system.</summary>
        public int SetPresentUnits(int units) => _m.SetPresentUnits((ETABSv1.eUnits)units);
        /// <summary>
        /// The API takes the flags by ref, so a clone is passed and ETABS cannot write back into
        /// the caller's array.
        /// </summary>
        public int SetActiveDof(bool[] dof) { var d = (bool[])dof.Clone(); return _m.Analyze.SetActiveDOF(ref d); }
        /// <summary>
        /// The code name is first translated by EtabsCodes.Steel, so the caller uses that helper's
        /// vocabulary and not the ETABS string. The concrete setter below works the same way
        /// through EtabsCodes.Concrete.
        /// </summary>
        public int DesignSteelSetCode(string code) => _m.DesignSteel.SetCode(EtabsCodes.Steel(code));
        public int DesignConcreteSetCode(string code) => _m.DesignConcrete.SetCode(EtabsCodes.Concrete(code));

        /// <summary>
        /// The trailing -1 and the two empty strings fill the API's optional color, notes and GUID
        /// arguments. The section setters below use the same three values.
        /// </summary>
        public int PropMaterialSetMaterial(string name, int type) => _m.PropMaterial.SetMaterial(name, (ETABSv1.eMatType)type, -1, "", "");
        /// <summary>
        /// The final 0 is the temperature argument. The same holds for the weight-and-mass setter
        /// below and for the uniaxial setter further down.
        /// </summary>
        public int PropMaterialSetMpIsotropic(string name, double e, double nu, double alpha) => _m.PropMaterial.SetMPIsotropic(name, e, nu, alpha, 0);
        public int PropMaterialSetWeightAndMass(string name, int option, double value) => _m.PropMaterial.SetWeightAndMass(name, option, value, 0);
        /// <summary>
        /// Only fy, fu, efy and efu come from the caller. Every remaining stress-strain argument is
        /// the same fixed value for every steel material this adapter defines.
        /// </summary>
        public int PropMaterialSetOSteel(string name, double fy, double fu, double efy, double efu) => _m.PropMaterial.SetOSteel_1(name, fy, fu, efy, efu, 1, 0, .02, .10, .20, -0.1, 0);
        /// <summary>
        /// Only fc comes from the caller. The lightweight flag is always false, and the other curve
        /// arguments are fixed for every concrete material.
        /// </summary>
        public int PropMaterialSetOConcrete(string name, double fc) => _m.PropMaterial.SetOConcrete_1(name, fc, false, 0, 2, 2, 0.0022, 0.0052, -0.1, 0, 0, 0);

        // Steel reinforcement for concrete design.
        public int PropMaterialSetMpUniaxial(string name, double e, double alpha) => _m.PropMaterial.SetMPUniaxial(name, e, alpha, 0);
        /// <summary>
        /// Only the four strengths come from the caller. The remaining rebar curve arguments are
        /// fixed, as in the steel setter.
        /// </summary>
        public int PropMaterialSetORebar(string name, double fy, double fu, double efy, double efu) => _m.PropMaterial.SetORebar_1(name, fy, fu, efy, efu, 1, 1, .02, .10, -0.1, false, 0);

        /// <summary>
        /// Each section setter below passes its dimensions straight through in the API's own order
        /// and adds the color, notes and GUID defaults.
        /// </summary>
        public int PropFrameSetISection(string name, string material, double t3, double t2, double tf, double tw, double t2b, double tfb)
            => _m.PropFrame.SetISection(name, material, t3, t2, tf, tw, t2b, tfb, -1, "", "");
        public int PropFrameSetRectangle(string name, string material, double t3, double t2)
            => _m.PropFrame.SetRectangle(name, material, t3, t2, -1, "", "");
        public int PropFrameSetCircle(string name, string material, double t3)
            => _m.PropFrame.SetCircle(name, material, t3, -1, "", "");
        public int PropFrameSetTube(string name, string material, double t3, double t2, double tf, double tw)
            => _m.PropFrame.SetTube(name, material, t3, t2, tf, tw, -1, "", "");
        public int PropFrameSetPipe(string name, string material, double t3, double tw)
            => _m.PropFrame.SetPipe(name, material, t3, tw, -1, "", "");
        public int PropFrameSetChannel(string name, string material, double t3, double t2, double tf, double tw)
            => _m.PropFrame.SetChannel(name, material, t3, t2, tf, tw, -1, "", "");
        public int PropFrameSetAngle(string name, string material, double t3, double t2, double tf, double tw)
            => _m.PropFrame.SetAngle(name, material, t3, t2, tf, tw, -1, "", "");
        public int PropFrameSetTee(string name, string material, double t3, double t2, double tf, double tw)
            => _m.PropFrame.SetTee(name, material, t3, t2, tf, tw, -1, "", "");
        /// <summary>
        /// Copies the SapSectionProps fields one by one, in the positional order that SetGeneral
        /// expects after the two depths.
        /// </summary>
        public int PropFrameSetGeneral(string name, string material, double t3, double t2, SapSectionProps p)
            => _m.PropFrame.SetGeneral(name, material, t3, t2, p.Area, p.As2, p.As3, p.Torsion, p.I22, p.I33, p.S22, p.S33, p.Z22, p.Z33, p.R22, p.R33, -1, "", "");

        /// <summary>
        /// Defines a non-prismatic section with one segment that runs from section start to section
        /// end. The segment length and type are the fixed values 1.0 and 1. ei33 and ei22 select
        /// how EI varies along the segment about each axis.
        /// </summary>
        public int PropFrameSetNonPrismatic(string name, string start, string end, int ei33, int ei22)
        {
            var names = new[] { start }; var toNames = new[] { end };
            var loc = new[] { 1.0 }; var type = new[] { 1 };
            var iz = new[] { ei33 }; var iy = new[] { ei22 };
            return _m.PropFrame.SetNonPrismatic(name, 1, ref names, ref toNames, ref loc, ref type, ref iz, ref iy, -1, "", "");
        }

        /// <summary>
        /// Pure pass-through. The bar counts, sizes and spacing reach ETABS unchanged, and
        /// toBeDesigned tells ETABS whether to design or check the layout.
        /// </summary>
        public int PropFrameSetRebarColumn(string name, string matLong, string matConfine, int pattern, int confineType,
            double cover, int numberCBars, int numberR3Bars, int numberR2Bars, string rebarSize, string tieSize,
            double tieSpacing, int number2DirTieBars, int number3DirTieBars, bool toBeDesigned)
            => _m.PropFrame.SetRebarColumn(name, matLong, matConfine, pattern, confineType, cover,
                numberCBars, numberR3Bars, numberR2Bars, rebarSize, tieSize, tieSpacing,
                number2DirTieBars, number3DirTieBars, toBeDesigned);

        /// <summary>
        /// The four corner areas are passed as given, after the top and bottom covers.
        /// </summary>
        public int PropFrameSetRebarBeam(string name, string matLong, string matConfine, double coverTop, double coverBot,
            double topLeftArea, double topRightArea, double botLeftArea, double botRightArea)
            => _m.PropFrame.SetRebarBeam(name, matLong, matConfine, coverTop, coverBot, topLeftArea, topRightArea, botLeftArea, botRightArea);

        /// <summary>
        /// Area and diameter are read into locals and then dropped, so only the return code reaches
        /// the caller. This makes the call an existence check for a bar name.
        /// </summary>
        public int PropRebarGetRebarProps(string name)
        {
            double area = 0, diam = 0;
            return _m.PropRebar.GetRebarProps(name, ref area, ref diam);
        }

        /// <summary>
        /// ETABS stores rebar area and diameter slaved to each other and has no call that changes a
        /// named bar's size, so this reports that it is not supported.
        /// </summary>
        public int PropRebarSetProp(string name, double area, double diameter) => -99;
        /// <summary>
        /// ETABS may give the new point a name of its own. When a name was requested and differs
        /// from the created one, the point is renamed. A return of 2 means the point exists but
        /// under ETABS's name: for example, asking for "P7" and getting "12" leaves "12" if
        /// ChangeName fails.
        /// </summary>
        public int PointObjAddCartesian(double x, double y, double z, string name, string csys)
        {
            string created = "";
            int ret = _m.PointObj.AddCartesian(x, y, z, ref created, name, csys, false, 0);
            // An empty requested name skips the rename, so the point keeps whatever name ETABS
            // chose.
            if (ret == 0 && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(created)
                && !string.Equals(created, name, StringComparison.Ordinal)
                && _m.PointObj.ChangeName(created, name) != 0) return 2;
            return ret;
        }
        /// <summary>
        /// Both setters clone the caller's array before the by-ref call. The spring call passes
        /// true and false as its two trailing options.
        /// </summary>
        public int PointObjSetRestraint(string name, bool[] restraint) { var r = (bool[])restraint.Clone(); return _m.PointObj.SetRestraint(name, ref r, Objects); }
        public int PointObjSetSpring(string name, double[] springs) { var s = (double[])springs.Clone(); return _m.PointObj.SetSpring(name, ref s, Objects, true, false); }

        /// <summary>
        /// Same create-then-rename rule as for points. A return of 2 means the frame exists under
        /// the name ETABS gave it.
        /// </summary>
        public int FrameObjAddByPoint(string i, string j, string section, string name)
        {
            string created = "";
            int ret = _m.FrameObj.AddByPoint(i, j, ref created, section, name);
            if (ret == 0 && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(created)
                && !string.Equals(created, name, StringComparison.Ordinal)
                && _m.FrameObj.ChangeName(created, name) != 0) return 2;
            return ret;
        }

        public int FrameObjSetLocalAxes(string name, double angle) => _m.FrameObj.SetLocalAxes(name, angle, Objects);
        /// <summary>
        /// All four arrays are cloned so ETABS cannot change the caller's copies through ref. Each
        /// end needs six release flags and six fixity values.
        /// </summary>
        public int FrameObjSetReleases(string name, bool[] releaseI, bool[] releaseJ, double[] fixityI, double[] fixityJ)
        {
            var ri = (bool[])releaseI.Clone(); var rj = (bool[])releaseJ.Clone();
            var fi = (double[])fixityI.Clone(); var fj = (double[])fixityJ.Clone();
            return _m.FrameObj.SetReleases(name, ref ri, ref rj, ref fi, ref fj, Objects);
        }
        public int FrameObjSetEndLengthOffset(string name, bool autoOffset, double offsetI, double offsetJ, double rigid) => _m.FrameObj.SetEndLengthOffset(name, autoOffset, offsetI, offsetJ, rigid, Objects);
        public int FrameObjSetOutputStations(string name, int type, double maxSegSize, int minSections, bool noAtEnds, bool noAtPointLoads) => _m.FrameObj.SetOutputStations(name, type, maxSegSize, minSections, noAtEnds, noAtPointLoads, Objects);
        public int FrameObjSetModifiers(string name, double[] modifiers) { var m = (double[])modifiers.Clone(); return _m.FrameObj.SetModifiers(name, ref m, Objects); }

        /// <summary>
        /// type is cast to eLoadPatternType without a check. addAnalysisCase asks ETABS to create a
        /// matching linear static case at the same time.
        /// </summary>
        public int LoadPatternsAdd(string name, int type, double selfWeight, bool addAnalysisCase) => _m.LoadPatterns.Add(name, (ETABSv1.eLoadPatternType)type, selfWeight, addAnalysisCase);
        public int LoadPatternsDelete(string name) => _m.LoadPatterns.Delete(name);

        public int StaticLinearSetCase(string name) => _m.LoadCases.StaticLinear.SetCase(name);
        /// <summary>
        /// Builds a load list in which every entry is a load pattern. The count passed to ETABS is
        /// the pattern count, so scaleFactors is expected to have the same length as patterns.
        /// </summary>
        public int StaticLinearSetLoads(string name, string[] patterns, double[] scaleFactors)
        {
            // One "Load" type string per pattern. This is the API's way of saying the named entry
            // is a load pattern.
            var types = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(patterns, _ => "Load"));
            var names = (string[])patterns.Clone();
            var sf = (double[])scaleFactors.Clone();
            return _m.LoadCases.StaticLinear.SetLoads(name, names.Length, ref types, ref names, ref sf);
        }

        public int StaticNonlinearSetCase(string name) => _m.LoadCases.StaticNonlinear.SetCase(name);
        public int StaticNonlinearSetGeometricNonlinearity(string name, int type) => _m.LoadCases.StaticNonlinear.SetGeometricNonlinearity(name, type);
        /// <summary>
        /// Same construction as the linear version, sent to the nonlinear static case.
        /// </summary>
        public int StaticNonlinearSetLoads(string name, string[] patterns, double[] scaleFactors)
        {
            var types = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(patterns, _ => "Load"));
            var names = (string[])patterns.Clone();
            var sf = (double[])scaleFactors.Clone();
            return _m.LoadCases.StaticNonlinear.SetLoads(name, names.Length, ref types, ref names, ref sf);
        }

        /// <summary>Starts a case from another case's end point.</summary>
        public int StaticLinearSetInitialCase(string name, string initialCase) => _m.LoadCases.StaticLinear.SetInitialCase(name, initialCase);

        public int RespComboAdd(string name, int type) => _m.RespCombo.Add(name, type);
        /// <summary>
        /// termType is cast to eCNameType, which tells whether termName is a load case or another
        /// combination. The type goes by ref, so a local copy is passed.
        /// </summary>
        public int RespComboSetCaseList(string name, int termType, string termName, double scaleFactor)
        {
            var t = (ETABSv1.eCNameType)termType;
            return _m.RespCombo.SetCaseList(name, ref t, termName, scaleFactor);
        }

        /// <summary>
        /// Clones the six force values before the by-ref call. replace decides whether existing
        /// loads of this pattern on the joint are replaced or added to.
        /// </summary>
        public int PointObjSetLoadForce(string joint, string pattern, double[] values, bool replace, string csys)
        {
            var v = (double[])values.Clone();
            return _m.PointObj.SetLoadForce(joint, pattern, ref v, replace, csys, Objects);
        }

        /// <summary>Imposed displacement at a point in a load pattern.</summary>
        public int PointObjSetLoadDispl(string joint, string pattern, double[] values, bool replace, string csys)
        {
            var v = (double[])values.Clone();
            return _m.PointObj.SetLoadDispl(joint, pattern, ref v, replace, csys, Objects);
        }

        public int FrameObjSetLoadDistributed(string frame, string pattern, int type, int dir, double start, double end, double startValue, double endValue, string csys, bool relativeDistance, bool replace)
            => _m.FrameObj.SetLoadDistributed(frame, pattern, type, dir, start, end, startValue, endValue, csys, relativeDistance, replace, Objects);

        public int FrameObjSetLoadPoint(string frame, string pattern, int type, int dir, double distance, double value, string csys, bool relativeDistance, bool replace)
            => _m.FrameObj.SetLoadPoint(frame, pattern, type, dir, distance, value, csys, relativeDistance, replace, Objects);

        /// <summary>Redraws the model view.</summary>
        public int ViewRefreshView(int window, bool zoom) => _m.View.RefreshView(window, zoom);

        /// <summary>Locks or unlocks the model. A locked model refuses every add, delete, edit and run.</summary>
        public int SetModelIsLocked(bool locked) => _m.SetModelIsLocked(locked);

        /// <summary>Whether the model is locked.</summary>
        public bool GetModelIsLocked() => _m.GetModelIsLocked();

        /// <summary>
        /// Moves a point through the selection-based EditGeneral.Move. The selection is cleared
        /// first so only this point moves. If selecting fails, its code is returned and nothing
        /// moves. The finally block clears the selection again even when Move throws, so later
        /// selection-based calls start from nothing.
        /// </summary>
        public int EditPointMove(string name, double dx, double dy, double dz)
        {
            _m.SelectObj.ClearSelection();
            int ret = _m.PointObj.SetSelected(name, true, Objects);
            if (ret != 0) { return ret; }
            try { return _m.EditGeneral.Move(dx, dy, dz); }
            finally { _m.SelectObj.ClearSelection(); }
        }
        public int PointObjDeleteSpecialPoint(string name) => _m.PointObj.DeleteSpecialPoint(name, Objects);
        public int FrameObjDelete(string name) => _m.FrameObj.Delete(name, Objects);

        public int FrameObjSetSection(string name, string section) => _m.FrameObj.SetSection(name, section, Objects, 0, 0);

        public int FrameObjDeleteLoadDistributed(string frame, string pattern) => _m.FrameObj.DeleteLoadDistributed(frame, pattern, Objects);
        public int FrameObjDeleteLoadPoint(string frame, string pattern) => _m.FrameObj.DeleteLoadPoint(frame, pattern, Objects);
        public int PointObjDeleteLoadForce(string joint, string pattern) => _m.PointObj.DeleteLoadForce(joint, pattern, Objects);
        public int PointObjDeleteLoadDispl(string joint, string pattern) => _m.PointObj.DeleteLoadDispl(joint, pattern, Objects);
        public int LoadCasesDelete(string name) => _m.LoadCases.Delete(name);
        public int RespComboDelete(string name) => _m.RespCombo.Delete(name);

        /// <summary>
        /// A null or empty path both reach File.Save as an empty string.
        /// </summary>
        public int FileSave(string path) => !string.IsNullOrEmpty(path) ? _m.File.Save(path) : _m.File.Save("");
        public int FileOpen(string path) => _m.File.OpenFile(path);
        public int AnalyzeRunAnalysis() => _m.Analyze.RunAnalysis();

        /// <summary>
        /// ETABS result queries report only the cases and combinations selected for output, so
        /// these calls must come before the Results reads below.
        /// </summary>
        public int ResultsSetupDeselectAllCasesAndCombos() => _m.Results.Setup.DeselectAllCasesAndCombosForOutput();
        public int ResultsSetupSetComboSelectedForOutput(string name) => _m.Results.Setup.SetComboSelectedForOutput(name, true);
        public int ResultsSetupSetCaseSelectedForOutput(string name) => _m.Results.Setup.SetCaseSelectedForOutput(name, true);

        /// <summary>
        /// Reads reactions at one joint with ObjectElm item type. Null output arrays become empty
        /// arrays. Load case and step columns are read but not returned, so rows line up only by
        /// index with the selected cases.
        /// </summary>
        public JointReact ResultsJointReact(string joint)
        {
            int n = 0;
            string[] obj = null, elm = null, loadCase = null, stepType = null;
            double[] stepNum = null, f1 = null, f2 = null, f3 = null, m1 = null, m2 = null, m3 = null;
            int ret = _m.Results.JointReact(joint, ETABSv1.eItemTypeElm.ObjectElm, ref n, ref obj, ref elm, ref loadCase, ref stepType, ref stepNum, ref f1, ref f2, ref f3, ref m1, ref m2, ref m3);
            return new JointReact { ReturnCode = ret, NumberResults = n, F1 = f1 ?? System.Array.Empty<double>(), F2 = f2 ?? System.Array.Empty<double>(), F3 = f3 ?? System.Array.Empty<double>(), M1 = m1 ?? System.Array.Empty<double>(), M2 = m2 ?? System.Array.Empty<double>(), M3 = m3 ?? System.Array.Empty<double>() };
        }

        /// <summary>
        /// Returns the eUnits value as its integer, which is the form SetPresentUnits and
        /// InitializeNewModel accept back.
        /// </summary>
        public int GetPresentUnits()
        {
            return (int)_m.GetPresentUnits();
        }

        // ── Model definition, read ──
        public SapNameList PointObjGetNameList() => List((ref int n, ref string[] s) => _m.PointObj.GetNameList(ref n, ref s));
        /// <summary>
        /// Coordinates are always read in the Global coordinate system and in the present units.
        /// </summary>
        public SapCoords PointObjGetCoordCartesian(string name)
        {
            double x = 0, y = 0, z = 0;
            int c = _m.PointObj.GetCoordCartesian(name, ref x, ref y, ref z, "Global");
            return new SapCoords { ReturnCode = c, X = x, Y = y, Z = z };
        }
        /// <summary>
        /// Six trims or pads the returned flags to exactly six, one per degree of freedom, whatever
        /// length ETABS hands back.
        /// </summary>
        public SapFlags PointObjGetRestraint(string name)
        {
            var v = new bool[6];
            int c = _m.PointObj.GetRestraint(name, ref v);
            return new SapFlags { ReturnCode = c, Values = Six(v) };
        }
        /// <summary>
        /// All arrays are parallel by index, with Count rows. Object names and step numbers are
        /// dropped, and a null array becomes empty so callers can index without null checks.
        /// </summary>
        public SapJointForces PointObjGetLoadForce(string joint)
        {
            int n = 0;
            string[] obj = null, pattern = null, csys = null;
            int[] step = null;
            double[] f1 = null, f2 = null, f3 = null, m1 = null, m2 = null, m3 = null;
            int c = _m.PointObj.GetLoadForce(joint, ref n, ref obj, ref pattern, ref step, ref csys, ref f1, ref f2, ref f3, ref m1, ref m2, ref m3, Objects);
            return new SapJointForces { ReturnCode = c, Count = n, Pattern = pattern ?? System.Array.Empty<string>(), Csys = csys ?? System.Array.Empty<string>(),
                F1 = f1 ?? System.Array.Empty<double>(), F2 = f2 ?? System.Array.Empty<double>(), F3 = f3 ?? System.Array.Empty<double>(),
                M1 = m1 ?? System.Array.Empty<double>(), M2 = m2 ?? System.Array.Empty<double>(), M3 = m3 ?? System.Array.Empty<double>() };
        }

        public SapNameList FrameObjGetNameList() => List((ref int n, ref string[] s) => _m.FrameObj.GetNameList(ref n, ref s));
        /// <summary>
        /// Null end names become empty strings, so a failed call returns ReturnCode with two empty
        /// ends.
        /// </summary>
        public SapEnds FrameObjGetPoints(string name)
        {
            string i = "", j = "";
            int c = _m.FrameObj.GetPoints(name, ref i, ref j);
            return new SapEnds { ReturnCode = c, I = i ?? "", J = j ?? "" };
        }
        /// <summary>
        /// Only the section name is returned. The auto-select list name that ETABS also reports is
        /// discarded.
        /// </summary>
        public SapText FrameObjGetSection(string name)
        {
            string section = "", sauto = "";
            int c = _m.FrameObj.GetSection(name, ref section, ref sauto);
            return new SapText { ReturnCode = c, Value = section ?? "" };
        }

        /// <summary>
        /// Returns parallel arrays per load. Rd1 and Rd2 take the first two distance outputs in API
        /// order, while the second pair, d1 and d2, is read but not returned.
        /// </summary>
        public SapDistributedLoads FrameObjGetLoadDistributed(string frame)
        {
            int n = 0;
            string[] obj = null, pattern = null, csys = null;
            int[] loadType = null, dir = null;
            double[] replaceDist1 = null, replaceDist2 = null, d1 = null, d2 = null, v1 = null, v2 = null;
            int c = _m.FrameObj.GetLoadDistributed(frame, ref n, ref obj, ref pattern, ref loadType, ref csys,
                ref dir, ref replaceDist1, ref replaceDist2, ref d1, ref d2, ref v1, ref v2, Objects);
            return new SapDistributedLoads { ReturnCode = c, Count = n, Pattern = pattern ?? System.Array.Empty<string>(), Type = loadType ?? System.Array.Empty<int>(),
                Csys = csys ?? System.Array.Empty<string>(), Dir = dir ?? System.Array.Empty<int>(), Rd1 = replaceDist1 ?? System.Array.Empty<double>(), Rd2 = replaceDist2 ?? System.Array.Empty<double>(),
                Val1 = v1 ?? System.Array.Empty<double>(), Val2 = v2 ?? System.Array.Empty<double>() };
        }

        /// <summary>
        /// Both property name lists pass 0 as the API's filter argument.
        /// </summary>
        public SapNameList PropFrameGetNameList() => List((ref int n, ref string[] s) => _m.PropFrame.GetNameList(ref n, ref s, 0));
        public SapNameList PropMaterialGetNameList() => List((ref int n, ref string[] s) => _m.PropMaterial.GetNameList(ref n, ref s, 0));
        /// <summary>
        /// Load pattern, load case and combination name lists pass through Visible, so names
        /// starting with "~" never reach the caller.
        /// </summary>
        public SapNameList LoadPatternsGetNameList() => Visible(List((ref int n, ref string[] s) => _m.LoadPatterns.GetNameList(ref n, ref s)));
        /// <summary>
        /// The value starts as Dead only because the API needs an initialized ref. If the call
        /// fails, Dead is what comes back, and ReturnCode shows the failure.
        /// </summary>
        public SapNumber LoadPatternsGetLoadType(string name)
        {
            var v = ETABSv1.eLoadPatternType.Dead;
            int c = _m.LoadPatterns.GetLoadType(name, ref v);
            return new SapNumber { ReturnCode = c, Value = (int)v };
        }
        public SapNumber LoadPatternsGetSelfWtMultiplier(string name)
        {
            double v = 0;
            int c = _m.LoadPatterns.GetSelfWTMultiplier(name, ref v);
            return new SapNumber { ReturnCode = c, Value = v };
        }
        public SapNameList LoadCasesGetNameList() => Visible(List((ref int n, ref string[] s) => _m.LoadCases.GetNameList(ref n, ref s, 0)));
        public SapNameList RespComboGetNameList() => Visible(List((ref int n, ref string[] s) => _m.RespCombo.GetNameList(ref n, ref s)));

        /// <summary>ETABS keeps its own bookkeeping cases and combos (names set off with a ~) in its name lists; the UI shows what the modeller asked for.</summary>
        private static SapNameList Visible(SapNameList list)
        {
            // A null list counts as empty, and empty names are dropped along with "~" names. For
            // example, {"DEAD", "~LLRF", ""} becomes {"DEAD"}.
            list.Names = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(list.Names ?? new string[0], n => !string.IsNullOrEmpty(n) && !n.StartsWith("~", StringComparison.Ordinal)));
            return list;
        }
        /// <summary>
        /// Returns the combination's terms. IsCombo marks terms that are combinations and not load
        /// cases.
        /// </summary>
        public SapComboTerms RespComboGetCaseList(string name)
        {
            int n = 0;
            ETABSv1.eCNameType[] type = null;
            string[] names = null;
            double[] sf = null;
            int c = _m.RespCombo.GetCaseList(name, ref n, ref type, ref names, ref sf);
            names ??= System.Array.Empty<string>(); sf ??= System.Array.Empty<double>();
            // Names, factors and flags are aligned to the shorter of the names and factors arrays.
            // If the type array is null or shorter, the remaining terms stay false, meaning load
            // case.
            int len = Math.Min(names.Length, sf.Length);
            var isCombo = new bool[len];
            for (int i = 0; i < len && type != null && i < type.Length; i++) { isCombo[i] = type[i] == ETABSv1.eCNameType.LoadCombo; }
            return new SapComboTerms { ReturnCode = c, Names = names, Sf = sf, IsCombo = isCombo };
        }
        /// <summary>
        /// Reads the combination type as a plain int through the OAPI variant, so no enum cast is
        /// needed.
        /// </summary>
        public SapNumber RespComboGetType(string name)
        {
            int t = 0;
            int c = _m.RespCombo.GetTypeOAPI(name, ref t);
            return new SapNumber { ReturnCode = c, Value = t };
        }
        /// <summary>
        /// Pre-sized to six because ETABS fills the array by ref. Six normalizes whatever comes
        /// back.
        /// </summary>
        public SapFlags AnalyzeGetActiveDof()
        {
            var v = new bool[6];
            int c = _m.Analyze.GetActiveDOF(ref v);
            return new SapFlags { ReturnCode = c, Values = Six(v) };
        }
        /// <summary>
        /// Only the release flags at each end are returned. The partial-fixity springs fI and fJ
        /// are read but dropped.
        /// </summary>
        public SapReleases FrameObjGetReleases(string name)
        {
            bool[] rI = new bool[6], rJ = new bool[6];
            double[] fI = new double[6], fJ = new double[6];
            int c = _m.FrameObj.GetReleases(name, ref rI, ref rJ, ref fI, ref fJ);
            return new SapReleases { ReturnCode = c, I = Six(rI), J = Six(rJ) };
        }

        public int SelectObjClearSelection() => _m.SelectObj.ClearSelection();
        public int FrameObjSetSelected(string name, bool selected) => _m.FrameObj.SetSelected(name, selected, Objects);
        public int PointObjSetSelected(string name, bool selected) => _m.PointObj.SetSelected(name, selected, Objects);

        /// <summary>Defines a rigid diaphragm; <see cref="PointObjSetConstraint"/> assigns joints to it.</summary>
        public int ConstraintDefSetDiaphragm(string name) => _m.Diaphragm.SetDiaphragm(name, false);
        /// <summary>
        /// Uses the DefinedDiaphragm option, so the joint follows the named diaphragm and not one
        /// derived from its area objects.
        /// </summary>
        public int PointObjSetConstraint(string joint, string constraint) => _m.PointObj.SetDiaphragm(joint, ETABSv1.eDiaphragmOption.DefinedDiaphragm, constraint);

        /// <summary>ETABS generates the code's default design combinations.</summary>
        public int RespComboAddDesignDefaultCombos(bool steel, bool concrete, bool aluminum, bool coldFormed)
            => _m.RespCombo.AddDesignDefaultCombos(steel, concrete, aluminum, coldFormed);

        /// <summary>The last analysis's status, one entry per case.</summary>
        public SapCaseStatus AnalyzeGetCaseStatus()
        {
            // Returns case names and their status codes as two parallel arrays, with ETABS's "~"
            // cases left out.
            int n = 0;
            string[] names = null;
            int[] status = null;
            int c = _m.Analyze.GetCaseStatus(ref n, ref names, ref status);
            names ??= System.Array.Empty<string>(); status ??= System.Array.Empty<int>();
            // Filters indices, not names, so the names and status arrays stay paired after
            // removing "~" entries. For example, names {"DEAD", "~x", "MODAL"} with status {4, 4,
            // 2} keep indices 0 and 2.
            var keep = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(
                System.Linq.Enumerable.Range(0, Math.Min(names.Length, status.Length)),
                // ETABS's own derived cases (names starting with ~) are bookkeeping, not the model's cases.
                i => !string.IsNullOrEmpty(names[i]) && !names[i].StartsWith("~", StringComparison.Ordinal)));
            return new SapCaseStatus { ReturnCode = c,
                Names = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(keep, i => names[i])),
                Status = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(keep, i => status[i])) };
        }

        /// <summary>
        /// Frame forces for every frame in the group. "ALL" is normalized by Group. Station and
        /// step columns are dropped, and the six force arrays stay parallel with Obj and Case.
        /// </summary>
        public SapFrameForces ResultsFrameForce(string group)
        {
            int n = 0;
            string[] obj = null, elm = null, loadCase = null, stepType = null;
            double[] objSta = null, elmSta = null, stepNum = null, p = null, v2 = null, v3 = null, t = null, m2 = null, m3 = null;
            int c = _m.Results.FrameForce(Group(group), GroupElm, ref n, ref obj, ref objSta, ref elm, ref elmSta, ref loadCase, ref stepType, ref stepNum,
                ref p, ref v2, ref v3, ref t, ref m2, ref m3);
            return new SapFrameForces { ReturnCode = c, Count = n, Obj = obj ?? System.Array.Empty<string>(), Case = loadCase ?? System.Array.Empty<string>(),
                P = p ?? System.Array.Empty<double>(), V2 = v2 ?? System.Array.Empty<double>(), V3 = v3 ?? System.Array.Empty<double>(),
                T = t ?? System.Array.Empty<double>(), M2 = m2 ?? System.Array.Empty<double>(), M3 = m3 ?? System.Array.Empty<double>() };
        }
        /// <summary>
        /// Displacements and group reactions share one reader, and the flag picks the API call.
        /// </summary>
        public SapJointRows ResultsJointDispl(string group) => JointRows(true, group);
        public SapJointRows ResultsJointReactGroup(string group) => JointRows(false, group);
        /// <summary>
        /// Both API calls fill the same output shape. Rows then turns the six column arrays into
        /// one array per result row, holding U1..R3 for displacements or F1..M3 for reactions.
        /// </summary>
        private SapJointRows JointRows(bool displacement, string group)
        {
            int n = 0;
            string[] obj = null, elm = null, loadCase = null, stepType = null;
            double[] stepNum = null, f1 = null, f2 = null, f3 = null, m1 = null, m2 = null, m3 = null;
            int c = displacement
                ? _m.Results.JointDispl(Group(group), GroupElm, ref n, ref obj, ref elm, ref loadCase, ref stepType, ref stepNum, ref f1, ref f2, ref f3, ref m1, ref m2, ref m3)
                : _m.Results.JointReact(Group(group), GroupElm, ref n, ref obj, ref elm, ref loadCase, ref stepType, ref stepNum, ref f1, ref f2, ref f3, ref m1, ref m2, ref m3);
            return new SapJointRows { ReturnCode = c, Count = n, Obj = obj ?? System.Array.Empty<string>(), Case = loadCase ?? System.Array.Empty<string>(), Values = Rows(n, f1, f2, f3, m1, m2, m3) };
        }
        /// <summary>
        /// Only the case name and period of each mode are kept. Frequencies and eigenvalues are
        /// read but dropped.
        /// </summary>
        public SapModes ResultsModalPeriod()
        {
            int n = 0;
            string[] names = null, stepType = null;
            double[] stepNum = null, period = null, freq = null, circ = null, eigenVal = null;
            int c = _m.Results.ModalPeriod(ref n, ref names, ref stepType, ref stepNum, ref period, ref freq, ref circ, ref eigenVal);
            return new SapModes { ReturnCode = c, Case = names ?? System.Array.Empty<string>(), Period = period ?? System.Array.Empty<double>() };
        }
        /// <summary>
        /// Each row holds FX, FY, FZ, MX, MY and MZ. The global point x, y and z at which ETABS
        /// reports the moments is read but not returned.
        /// </summary>
        public SapBaseReactions ResultsBaseReact()
        {
            int n = 0;
            string[] names = null, stepType = null;
            double[] stepNum = null, fx = null, fy = null, fz = null, mx = null, my = null, mz = null;
            double x = 0, y = 0, z = 0;
            int c = _m.Results.BaseReact(ref n, ref names, ref stepType, ref stepNum, ref fx, ref fy, ref fz, ref mx, ref my, ref mz, ref x, ref y, ref z);
            return new SapBaseReactions { ReturnCode = c, Case = names ?? System.Array.Empty<string>(), Values = Rows(n, fx, fy, fz, mx, my, mz) };
        }

        // ── Code checks ──
        public int DesignSteelStartDesign() => _m.DesignSteel.StartDesign();
        /// <summary>
        /// Steel design summary for a group, with eItemType.Group. Location is read but dropped,
        /// and every other output array is null-safe.
        /// </summary>
        public SapDesignSummary DesignSteelGetSummaryResults(string group)
        {
            int n = 0;
            string[] frame = null, combo = null, error = null, warning = null;
            double[] ratio = null, location = null;
            int[] ratioType = null;
            int c = _m.DesignSteel.GetSummaryResults(Group(group), ref n, ref frame, ref ratio, ref ratioType, ref location,
                ref combo, ref error, ref warning, ETABSv1.eItemType.Group);
            return new SapDesignSummary { ReturnCode = c, Frame = frame ?? System.Array.Empty<string>(), Ratio = ratio ?? System.Array.Empty<double>(), RatioType = ratioType ?? System.Array.Empty<int>(), Combo = combo ?? System.Array.Empty<string>(), Error = error ?? System.Array.Empty<string>(), Warning = warning ?? System.Array.Empty<string>() };
        }

        /// <summary>
        /// Writes one user-coefficient auto-seismic row through the tables. It returns 1 without
        /// writing when the model has no stories, because TopStory needs one. dir 1 means X, dir 2
        /// means Y. The sign of ecc picks the plain, plus-eccentric or minus-eccentric flag, so
        /// exactly one flag is "Yes" when dir is 1 or 2. For example, dir 1 with ecc -0.05 sets
        /// XDirMinusE and EccRatio 0.05.
        /// </summary>
        public int AutoSeismicSetUserCoefficient(string name, int dir, double ecc, bool userZ, double topZ, double bottomZ, double c, double k)
        {
            var stories = StoryNames();
            if (stories.Count == 0) { return 1; }
            // Keys are matched case-insensitively. TopStory is stories[0], which is the highest
            // story because StoryNames sorts by elevation downward. The pattern always spans down
            // to "Base".
            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["Name"] = name, ["IsAuto"] = "No",
                ["XDir"] = Yes(dir == 1 && Math.Abs(ecc) < 1e-9), ["XDirPlusE"] = Yes(dir == 1 && ecc >= 1e-9), ["XDirMinusE"] = Yes(dir == 1 && ecc <= -1e-9),
                ["YDir"] = Yes(dir == 2 && Math.Abs(ecc) < 1e-9), ["YDirPlusE"] = Yes(dir == 2 && ecc >= 1e-9), ["YDirMinusE"] = Yes(dir == 2 && ecc <= -1e-9),
                ["EccRatio"] = N(Math.Abs(ecc) < 1e-9 ? 0.05 : Math.Abs(ecc)),
                ["TopStory"] = stories[0], ["BotStory"] = "Base", ["OverStory"] = "", ["OverDiaph"] = "", ["OverEcc"] = "",
                ["C"] = N(c), ["K"] = N(k)
            };
            // Upserts by the Name column, so a second call with the same name replaces that
            // pattern's row and does not add another.
            return Tables.Upsert(UserCoefficientTable, "Name", name, row);
        }

        /// <summary>
        /// Rebuilds dir and signed ecc from the row written by AutoSeismicSetUserCoefficient. It
        /// returns ReturnCode 1 when the table cannot be read or has no row with this exact name.
        /// </summary>
        public SapUserCoefficient AutoSeismicGetUserCoefficient(string name)
        {
            var table = Tables.Read(UserCoefficientTable, true, "", null);
            if (table == null) { return new SapUserCoefficient { ReturnCode = 1 }; }
            var row = table.Rows.FirstOrDefault(r => string.Equals(table.Get(r, "Name"), name, StringComparison.Ordinal));
            if (row == null) { return new SapUserCoefficient { ReturnCode = 1 }; }
            // X flags are checked before Y. dir is 0 when no direction flag is "Yes".
            int dir = IsYes(table.Get(row, "XDir")) || IsYes(table.Get(row, "XDirPlusE")) || IsYes(table.Get(row, "XDirMinusE")) ? 1
                    : IsYes(table.Get(row, "YDir")) || IsYes(table.Get(row, "YDirPlusE")) || IsYes(table.Get(row, "YDirMinusE")) ? 2 : 0;
            double ecc = Num(table.Get(row, "EccRatio"));
            // The sign comes only from the PlusE or MinusE flags. A row with XDir or YDir set
            // reads back as Ecc 0 even though EccRatio stores 0.05, which matches what the setter
            // was given.
            double signed = IsYes(table.Get(row, "XDirPlusE")) || IsYes(table.Get(row, "YDirPlusE")) ? ecc
                          : IsYes(table.Get(row, "XDirMinusE")) || IsYes(table.Get(row, "YDirMinusE")) ? -ecc : 0;
            return new SapUserCoefficient { ReturnCode = 0, Dir = dir, Ecc = signed, C = Num(table.Get(row, "C")), K = Num(table.Get(row, "K")) };
        }

        /// <summary>
        /// The three include flags are copied because the API takes them by ref. The pattern count
        /// passed is patterns.Length, so factors must match it.
        /// </summary>
        public int SourceMassSetMassSource(string name, bool elements, bool masses, bool loads, bool isDefault, string[] patterns, double[] factors)
        {
            bool e = elements, m = masses, l = loads;
            var p = (string[])patterns.Clone();
            var f = (double[])factors.Clone();
            return _m.PropMaterial.SetMassSource_1(ref e, ref m, ref l, p.Length, ref p, ref f);
        }

        public int DesignSteelSetComboStrength(string name, bool selected) => _m.DesignSteel.SetComboStrength(name, selected);
        /// <summary>ETABS's cDesignSteel has no SetComboAutoGenerate; nothing is done.</summary>
        public int DesignSteelSetComboAutoGenerate(bool autoGenerate) => 0;
        /// <summary>
        /// Names of the steel design strength combinations, taken straight from the API.
        /// </summary>
        public SapNameList DesignSteelGetComboStrength() => List((ref int n, ref string[] s) => _m.DesignSteel.GetComboStrength(ref n, ref s));
        public int DesignConcreteSetComboStrength(string name, bool selected) => _m.DesignConcrete.SetComboStrength(name, selected);
        /// <summary>As for steel: cDesignConcrete has no SetComboAutoGenerate.</summary>
        public int DesignConcreteSetComboAutoGenerate(bool autoGenerate) => 0;

        /// <summary>cDesignConcrete has no GetComboStrength; the design combination table is read instead.</summary>
        public SapNameList DesignConcreteGetComboStrength()
        {
            // Keeps rows whose ComboType contains "Strength" in any case, takes their ComboName,
            // and drops empty and duplicate names. For example, rows (Strength, "C1"),
            // (Deflection, "C2"), (Strength, "C1") give {"C1"}.
            const string table = "Concrete Frame Design Load Combination Data";
            var data = Tables.Read(table, false, "", null);
            if (data == null) { return new SapNameList { ReturnCode = 1 }; }
            var names = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Where(
                System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(data.Rows, r => (data.Get(r, "ComboType") ?? "").IndexOf("Strength", StringComparison.OrdinalIgnoreCase) >= 0),
                    r => data.Get(r, "ComboName")), n => !string.IsNullOrEmpty(n))));
            return new SapNameList { ReturnCode = 0, Names = names };
        }

        /// <summary>
        /// Returns rigid diaphragms that are actually used. The ETABS name list is filtered to
        /// entries whose GetDiaphragm succeeds with semi false, and then to names that appear in a
        /// joint or area diaphragm assignment table. The order of ETABS's list is kept. A failed
        /// name list is returned as is.
        /// </summary>
        public SapNameList ConstraintDefGetSpecialRigidDiaphragmList()
        {
            var all = List((ref int n, ref string[] names) => _m.Diaphragm.GetNameList(ref n, ref names));
            if (all.ReturnCode != 0) { return all; }
            var rigid = new List<string>();
            foreach (var n in all.Names)
            {
                bool semi = false;
                if (_m.Diaphragm.GetDiaphragm(n, ref semi) == 0 && !semi) { rigid.Add(n); }
            }
            // A rigid diaphragm with no joint or area assigned to it acts on nothing; offer only the ones that do something.
            var used = new HashSet<string>(AssignedDiaphragms(), StringComparer.Ordinal);
            return new SapNameList { ReturnCode = 0, Names = rigid.Where(used.Contains).ToArray() };
        }

        /// <summary>
        /// Of the ratio arrays, only UX, UY and RZ per mode are kept, alongside case name and
        /// period. The cumulative sums are read but dropped.
        /// </summary>
        public SapModalRatios ResultsModalParticipatingMassRatios()
        {
            int n = 0;
            string[] names = null, stepType = null;
            double[] stepNum = null, period = null, ux = null, uy = null, uz = null, sumUx = null, sumUy = null, sumUz = null,
                rx = null, ry = null, rz = null, sumRx = null, sumRy = null, sumRz = null;
            int c = _m.Results.ModalParticipatingMassRatios(ref n, ref names, ref stepType, ref stepNum, ref period, ref ux, ref uy, ref uz,
                ref sumUx, ref sumUy, ref sumUz, ref rx, ref ry, ref rz, ref sumRx, ref sumRy, ref sumRz);
            return new SapModalRatios { ReturnCode = c, Case = names ?? System.Array.Empty<string>(), Period = period ?? System.Array.Empty<double>(), Ux = ux ?? System.Array.Empty<double>(),
                                          Uy = uy ?? System.Array.Empty<double>(), Rz = rz ?? System.Array.Empty<double>() };
        }

        public int DesignConcreteStartDesign() => _m.DesignConcrete.StartDesign();
        /// <summary>
        /// Concrete beam design summary for a group. Required areas and governing combinations are
        /// kept as parallel arrays. TLCombo and TTCombo are read but not returned.
        /// </summary>
        public SapConcreteBeams DesignConcreteGetSummaryResultsBeam(string group)
        {
            int n = 0;
            string[] frame = null, topCombo = null, botCombo = null, vMajorCombo = null, tlCombo = null, ttCombo = null, error = null, warning = null;
            double[] location = null, topArea = null, botArea = null, vMajorArea = null, tlArea = null, ttArea = null;
            int c = _m.DesignConcrete.GetSummaryResultsBeam(Group(group), ref n, ref frame, ref location, ref topCombo,
                ref topArea, ref botCombo, ref botArea, ref vMajorCombo, ref vMajorArea,
                ref tlCombo, ref tlArea, ref ttCombo, ref ttArea, ref error, ref warning, ETABSv1.eItemType.Group);
            return new SapConcreteBeams { ReturnCode = c, Frame = frame ?? System.Array.Empty<string>(), Location = location ?? System.Array.Empty<double>(),
                TopCombo = topCombo ?? System.Array.Empty<string>(), TopArea = topArea ?? System.Array.Empty<double>(), BotCombo = botCombo ?? System.Array.Empty<string>(), BotArea = botArea ?? System.Array.Empty<double>(),
                VMajorCombo = vMajorCombo ?? System.Array.Empty<string>(), VMajorArea = vMajorArea ?? System.Array.Empty<double>(), TLArea = tlArea ?? System.Array.Empty<double>(), TTArea = ttArea ?? System.Array.Empty<double>(),
                Error = error ?? System.Array.Empty<string>(), Warning = warning ?? System.Array.Empty<string>() };
        }
        /// <summary>
        /// Concrete column summary for a group. Option is ETABS's design or check flag per row, and
        /// PMMRatio is only meaningful where ETABS checked the column.
        /// </summary>
        public SapConcreteColumns DesignConcreteGetSummaryResultsColumn(string group)
        {
            int n = 0;
            string[] frame = null, pmmCombo = null, vMajorCombo = null, vMinorCombo = null, error = null, warning = null;
            int[] optionD = null;
            double[] location = null, pmmArea = null, pmmRatio = null, avMajor = null, avMinor = null;
            int c = _m.DesignConcrete.GetSummaryResultsColumn(Group(group), ref n, ref frame, ref optionD, ref location, ref pmmCombo, ref pmmArea, ref pmmRatio,
                ref vMajorCombo, ref avMajor, ref vMinorCombo, ref avMinor, ref error, ref warning, ETABSv1.eItemType.Group);
            return new SapConcreteColumns { ReturnCode = c, Frame = frame ?? System.Array.Empty<string>(), Option = optionD ?? System.Array.Empty<int>(), Location = location ?? System.Array.Empty<double>(),
                PMMCombo = pmmCombo ?? System.Array.Empty<string>(), PMMArea = pmmArea ?? System.Array.Empty<double>(), PMMRatio = pmmRatio ?? System.Array.Empty<double>(),
                VMajorCombo = vMajorCombo ?? System.Array.Empty<string>(), AVMajor = avMajor ?? System.Array.Empty<double>(), VMinorCombo = vMinorCombo ?? System.Array.Empty<string>(), AVMinor = avMinor ?? System.Array.Empty<double>(),
                Error = error ?? System.Array.Empty<string>(), Warning = warning ?? System.Array.Empty<string>() };
        }

        /// <summary>
        /// Pre-sized to eight because ETABS fills frame modifiers by ref. The value is kept as
        /// returned, with an empty fallback only if the API nulls it.
        /// </summary>
        public SapValues FrameObjGetModifiers(string name)
        {
            var v = new double[8];
            int c = _m.FrameObj.GetModifiers(name, ref v);
            return new SapValues { ReturnCode = c, Values = v ?? System.Array.Empty<double>() };
        }

        // ── Shell elements ──
        /// <summary>Adds an area by its points. An area without a property that ETABS refuses gets the load-floor slab instead.</summary>
        public int AreaObjAddByPoint(string[] points, string name, string property)
        {
            // An empty property becomes "None". Only in that case is a refused add retried with
            // the load-floor slab. A named property that ETABS refuses returns its error
            // unchanged.
            string prop = AreaProperty(property);
            int a = AddArea(points, name, prop);
            if (a != 0 && string.Equals(prop, "None", StringComparison.OrdinalIgnoreCase))
            {
                var resolved = LoadFloor();
                if (resolved != null) { a = AddArea(points, name, resolved); }
            }
            return a;
        }
        /// <summary>
        /// Clones the point list for the by-ref call and applies the same create-then-rename rule
        /// as points and frames, returning 2 when the rename fails.
        /// </summary>
        private int AddArea(string[] points, string name, string property)
        {
            var p = (string[])points.Clone();
            string created = "";
            int ret = _m.AreaObj.AddByPoint(p.Length, ref p, ref created, property, name);
            if (ret == 0 && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(created)
                && !string.Equals(created, name, StringComparison.Ordinal)
                && _m.AreaObj.ChangeName(created, name) != 0) return 2;
            return ret;
        }
        private string LoadFloor()
        {
            // Reuses the load-floor property when a property with exactly that name already
            // exists, so repeated fallbacks do not redefine it.
            if (List((ref int n, ref string[] s) => _m.PropArea.GetNameList(ref n, ref s, 0)).Names.Contains(LoadFloorName))
                return LoadFloorName;
            // The first concrete material, otherwise the first material of any kind.
            string material = null;
            foreach (var candidate in List((ref int n, ref string[] s) => _m.PropMaterial.GetNameList(ref n, ref s, 0)).Names)
            {
                // kind starts as Steel so that a failed type query is never taken for concrete.
                // The ?? keeps the first material seen, and a concrete material replaces it and
                // ends the loop.
                var kind = ETABSv1.eMatType.Steel;
                int symmetry = 0;
                if (_m.PropMaterial.GetTypeOAPI(candidate, ref kind, ref symmetry) == 0 && kind == ETABSv1.eMatType.Concrete) { material = candidate; break; }
                material = material ?? candidate;
            }
            // With no materials at all, or if ETABS refuses the slab, null is returned and
            // AreaObjAddByPoint keeps its first error.
            if (material == null) { return null; }
            // A membrane slab of thickness 0.001 in the present length units. It only carries and
            // distributes load.
            if (_m.PropArea.SetSlab(LoadFloorName, ETABSv1.eSlabType.Slab, ETABSv1.eShellType.Membrane, material, 0.001, -1, "", "") != 0) { return null; }
            // The load floor adds no mass and no weight of its own.
            var modifiers = new double[] { 1, 1, 1, 1, 1, 1, 1, 1, 0, 0 };
            _m.PropArea.SetModifiers(LoadFloorName, ref modifiers);
            return LoadFloorName;
        }
        public int AreaObjDelete(string name) => _m.AreaObj.Delete(name, Objects);

        /// <summary>
        /// The load is added to existing loads (replace false is not used here; the true argument
        /// is the API's replace flag) in the Global system. If ETABS refuses the to-frame version,
        /// the fallback returns the code of the plain uniform load.
        /// </summary>
        public int AreaObjSetLoadUniformToFrame(string area, string pattern, double value, int dir, int dist)
        {
            // Where ETABS will not distribute the load onto the frames, it is put on the area itself.
            if (_m.AreaObj.SetLoadUniformToFrame(area, pattern, value, dir, dist, true, "Global", Objects) == 0) return 0;
            return _m.AreaObj.SetLoadUniform(area, pattern, value, dir, true, "Global", Objects);
        }
        public int AreaObjDeleteLoadUniformToFrame(string area, string pattern) => _m.AreaObj.DeleteLoadUniformToFrame(area, pattern, Objects);

        public SapNameList AreaObjGetNameList() => List((ref int n, ref string[] s) => _m.AreaObj.GetNameList(ref n, ref s));
        /// <summary>
        /// Returns the area's corner point names in ETABS order. Count n is not returned
        /// separately.
        /// </summary>
        public SapNameList AreaObjGetPoints(string name)
        {
            int n = 0;
            string[] points = null;
            int c = _m.AreaObj.GetPoints(name, ref n, ref points);
            return new SapNameList { ReturnCode = c, Names = points ?? System.Array.Empty<string>() };
        }
        /// <summary>
        /// A null property becomes empty.
        /// </summary>
        public SapText AreaObjGetProperty(string name)
        {
            string property = "";
            int c = _m.AreaObj.GetProperty(name, ref property);
            return new SapText { ReturnCode = c, Value = property ?? "" };
        }
        /// <summary>
        /// Parallel arrays per load. The area names returned by ETABS are read but dropped because
        /// only one area was asked for.
        /// </summary>
        public SapAreaLoads AreaObjGetLoadUniformToFrame(string name)
        {
            int n = 0;
            string[] areas = null, pattern = null, csys = null;
            int[] dir = null, dist = null;
            double[] value = null;
            int c = _m.AreaObj.GetLoadUniformToFrame(name, ref n, ref areas, ref pattern, ref csys, ref dir, ref value, ref dist, Objects);
            return new SapAreaLoads { ReturnCode = c, Pattern = pattern ?? System.Array.Empty<string>(), Csys = csys ?? System.Array.Empty<string>(), Dir = dir ?? System.Array.Empty<int>(), Value = value ?? System.Array.Empty<double>(), Dist = dist ?? System.Array.Empty<int>() };
        }

        /// <summary>
        /// Name, version and level as ETABS reports them, with the return code.
        /// </summary>
        public ProgramInfo GetProgramInfo()
        {
            string name = "", version = "", level = "";
            int c = _m.GetProgramInfo(ref name, ref version, ref level);
            return new ProgramInfo { ReturnCode = c, Name = name, Version = version, Level = level };
        }
        /// <summary>
        /// Asks for the full path. A name ending in ".$et" or ".e2k" is mapped to the ".EDB" beside
        /// it, and both suffixes are four characters long. For example, "tower.e2k" becomes
        /// "tower.EDB". Other names pass through unchanged, and null becomes empty.
        /// </summary>
        public string GetModelFilename() { var f = _m.GetModelFilename(true) ?? ""; return f.EndsWith(".$et", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".e2k", StringComparison.OrdinalIgnoreCase) ? f.Substring(0, f.Length - 4) + ".EDB" : f; }

        /// <summary>
        /// Message from the last story edit that returned non-zero. EnsureStories and SetStories
        /// clear it first, and WriteStories and AddStoriesOnTop set it when they refuse or fail.
        /// </summary>
        public string StoryProblem { get; private set; } = "";

        /// <summary>
        /// Makes the model's stories cover the given level elevations. ETABS will not take a story away from,
        /// insert one into or rename one in a model that has objects through its API; adding on top is the
        /// supported edit.
        /// </summary>
        public int EnsureStories(IEnumerable<double> levels)
        {
            // Returns 1 when stories cannot be read and 0 when there is nothing to do. Otherwise
            // it returns WriteStories' result.
            StoryProblem = "";
            var actual = ReadStories();
            if (actual == null) { return 1; }
            // Drops NaN and rounds to four decimals. The sorted set also removes duplicates, so
            // 3.00001 and 3.0 collapse to one wanted level.
            var wanted = new SortedSet<double>(levels.Where(z => !double.IsNaN(z)).Select(z => Math.Round(z, 4)));
            if (wanted.Count == 0) { return 0; }
            var baseZ = actual.Base;
            var elevations = actual.Stories.Select(s => s.Elevation).ToList();
            // A blank model's one story is the empty template: the wanted levels replace it.
            bool fresh = actual.Blank;
            // On a blank model the lowest wanted level becomes the base, and the rest become new
            // stories above it.
            if (fresh) { baseZ = wanted.Min; elevations.Clear(); }
            // A level is added only when it lies more than 1e-3 above the base and no existing
            // story is within 1e-3 of it. For example, with base 0, stories at 3 and 6, and wanted
            // {0, 3, 6, 9}, only 9 is added.
            var add = wanted.Where(z => z > baseZ + 1e-3d && !elevations.Any(e => Math.Abs(e - z) < 1e-3d)).ToList();
            if (!fresh && add.Count == 0) { return 0; }
            var union = elevations.Concat(add).OrderBy(z => z).ToList();
            if (union.Count == 0) { return 0; }
            // Existing stories looked up by rounded elevation, so a union entry that matches keeps
            // its current name.
            var byElevation = actual.Stories.ToDictionary(s => Math.Round(s.Elevation, 4), s => s);
            // Names already taken, compared case-insensitively, so a minted "story2" cannot clash
            // with "Story2".
            var used = new HashSet<string>(actual.Stories.Select(s => s.Name), StringComparer.OrdinalIgnoreCase);
            int number = 1;
            var names = new List<string>();
            var heights = new List<double>();
            double under = baseZ;
            foreach (var elevation in union)
            {
                string minted;
                // On a fresh model every story gets a minted name, even when an elevation matches
                // the template story.
                if (!fresh && byElevation.TryGetValue(Math.Round(elevation, 4), out var story))
                {
                    minted = story.Name;
                }
                else
                {
                    // Mints "Story" plus the next number. Outside a fresh model it skips taken
                    // names: with Story1 and Story2 existing at 3 and 6, the new story at 9
                    // becomes Story3.
                    do { minted = "Story" + number++; } while (used.Contains(minted) && !fresh);
                    used.Add(minted);
                }
                names.Add(minted);
                // Heights are gaps between consecutive elevations, measured from the base for the
                // first. For example, base 0 and union {3, 6, 9} give heights {3, 3, 3}.
                heights.Add(elevation - under);
                under = elevation;
            }
            return WriteStories(baseZ, names.ToArray(), heights.ToArray(), actual);
        }

        /// <summary>
        /// Writes the story list: whole on a model without objects, otherwise only by changing heights of the
        /// existing stories and adding new ones on top.
        /// </summary>
        private int WriteStories(double baseZ, string[] names, double[] heights, EtabsStories current)
        {
            // A model that is missing, blank or has no points gets its whole story list replaced
            // in one SetStories_2 call. Every story is a master story, similar to "None", with no
            // splice and color 0.
            var count = names.Length;
            if (current == null || current.Blank || PointCount() == 0)
            {
                var storyNames = names.ToArray();
                var storyHeights = heights.ToArray();
                var master = Enumerable.Repeat(true, count).ToArray();
                var similar = Enumerable.Repeat("None", count).ToArray();
                var splice = new bool[count];
                var spliceHeight = new double[count];
                var color = Enumerable.Repeat(0, count).ToArray();
                return _m.Story.SetStories_2(baseZ, count, ref storyNames, ref storyHeights, ref master, ref similar, ref splice, ref spliceHeight, ref color);
            }
            // Only here, with objects present, is the base fixed. A shift above 1e-4 is refused
            // with a message that shows the kept base in metres.
            if (Math.Abs(baseZ - current.Base) > 1e-4)
            {
                StoryProblem = "ETABS cannot move the base of a model that has objects; the base stays at " + current.Base.ToString("0.###", CultureInfo.InvariantCulture) + " m.";
                return 1;
            }
            var stories = current.Stories;
            // The new list may not be shorter than the existing one, because removing stories is
            // refused on a model with objects.
            if (count < stories.Count)
            {
                StoryProblem = "ETABS cannot remove a story from a model that has objects through its API. Do it in ETABS (Edit ▸ Edit Stories and Grid Systems), then ask again.";
                return 1;
            }
            // Existing stories are sorted by elevation and names follow the same bottom-up order.
            // So the first stories.Count names must equal the current ones. Any mismatch means a
            // story was inserted below the top or renamed, and that is refused.
            for (int i = 0; i < stories.Count; i++)
            {
                if (!string.Equals(names[i], stories[i].Name, StringComparison.OrdinalIgnoreCase))
                {
                    StoryProblem = "ETABS cannot insert a story between two that exist, or rename one, in a model that has objects through its API (" + names[i] + " where " + stories[i].Name + " is). Do it in ETABS (Edit ▸ Edit Stories and Grid Systems), then ask again.";
                    return 1;
                }
            }
            // Heights are changed one story at a time, and differences under 1e-6 are skipped. The
            // first refusal stops the loop, and heights already changed stay changed.
            for (int i = 0; i < stories.Count; i++)
            {
                if (Math.Abs(heights[i] - stories[i].Height) < 1e-6) { continue; }
                int rh = _m.Story.SetHeight(stories[i].Name, heights[i]);
                if (rh != 0) { StoryProblem = "ETABS would not change the height of " + stories[i].Name + "."; return rh; }
            }
            if (count == stories.Count) { return 0; }
            // Whatever lies beyond the existing stories is added on top, in bottom-up order.
            return AddStoriesOnTop(names.Skip(stories.Count).ToArray(), heights.Skip(stories.Count).ToArray());
        }

        /// <summary>
        /// Adds stories above a model that has objects: the model is exported as e2k text, the stories are written
        /// into its STORIES block, the text is imported back and the objects get their old names again.
        /// </summary>
        private int AddStoriesOnTop(string[] names, double[] heights)
        {
            // The caller's units are saved here and restored on every exit below, because the work
            // that follows runs in kN, m and C.
            var units = _m.GetPresentUnits();
            // The heights come in the caller's units: a 3500 mm story is 3.5 m.
            var toMetres = LengthInMm() / 1000d;
            var path = GetModelFilename();
            // A model opened from a file is saved back to that path at the end. Otherwise a dated
            // copy is saved in the temp folder first, so the state before the import still exists
            // on disk.
            var openedFromFile = !string.IsNullOrEmpty(path) && File.Exists(path);
            _m.SetPresentUnits(ETABSv1.eUnits.kN_m_C);
            // Coordinates are captured in metres. Rename calls Where again after the import, with
            // units reset to kN_m_C, so both sets of keys are comparable.
            var before = Where();

            var dir = Path.Combine(Path.GetTempPath(), "SyviNix");
            Directory.CreateDirectory(dir);
            // Millisecond timestamp, so repeated calls write separate export and backup files.
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");
            var exported = Path.Combine(dir, "stories-" + stamp + ".e2k");
            if (!openedFromFile) { _m.File.Save(Path.Combine(dir, "before-stories-" + stamp + ".EDB")); }
            // Export failure, or a missing file after a reported success, ends the edit before
            // anything in the model changes.
            if (_m.File.ExportFile(exported, ETABSv1.eFileTypeIO.Text) != 0 || !File.Exists(exported))
            {
                _m.SetPresentUnits(units);
                StoryProblem = "ETABS would not write the model as text to add the stories to.";
                return 1;
            }
            var lines = File.ReadAllLines(exported).ToList();
            // Index of the "$ STORIES" header line, or -1 when the export has none.
            int header = lines.FindIndex(l => l.TrimStart().StartsWith("$ STORIES", StringComparison.OrdinalIgnoreCase));
            var unitLine = lines.FirstOrDefault(l => l.TrimStart().StartsWith("UNITS", StringComparison.OrdinalIgnoreCase)) ?? "";
            // Collects every double-quoted value on the UNITS line in order. For example, UNITS
            // "KN" "M" "C" gives {"KN", "M", "C"}.
            var quoted = System.Text.RegularExpressions.Regex.Matches(unitLine, "\"([^\"]*)\"").Cast<System.Text.RegularExpressions.Match>().Select(x => x.Groups[1].Value).ToList();
            // The second quoted value on the e2k UNITS line is the length unit. Heights are turned
            // into metres and multiplied by this factor, so a 3.5 m story in a model written in mm
            // becomes HEIGHT 3500. An unknown unit gives 0, and the import is then refused.
            double perMetre = quoted.Count > 1 ? PerMetre(quoted[1]) : 0;
            // Looks only at the STORY lines directly under the header. If any of them mentions
            // TOWER, the model is treated as towered and left alone.
            bool towered = header >= 0 && lines.Skip(header + 1).TakeWhile(l => l.TrimStart().StartsWith("STORY", StringComparison.OrdinalIgnoreCase)).Any(l => l.IndexOf("TOWER", StringComparison.OrdinalIgnoreCase) >= 0);
            if (header < 0 || perMetre <= 0 || towered)
            {
                _m.SetPresentUnits(units);
                StoryProblem = towered
                    ? "This model has towers; stories are added to it in ETABS by hand (Edit ▸ Edit Stories and Grid Systems)."
                    : "The model's text file did not read as expected (" + (header < 0 ? "no STORIES block" : "units «" + unitLine.Trim() + "»") + ").";
                return 1;
            }
            // The STORIES block lists the stories from the top down.
            var cut = new List<string>();
            // Walks names from last to first because the block is top-down. With names {Story3,
            // Story4}, Story4 is written first and sits above Story3.
            for (int i = names.Length - 1; i >= 0; i--)
            {
                // Each height becomes caller units to metres to file units. For example, 3500
                // given in mm with a file in MM gives 3500 × 0.001 × 1000 = 3500. The "R" format
                // writes the double so that it parses back to the same value.
                cut.Add("  STORY \"" + names[i] + "\"  HEIGHT " + (heights[i] * toMetres * perMetre).ToString("R", CultureInfo.InvariantCulture) + " MASTERSTORY \"Yes\"  ");
            }
            // The new lines go directly under the header, so they sit at the top of the block,
            // above the existing stories.
            lines.InsertRange(header + 1, cut);
            File.WriteAllLines(exported, lines);

            // The edited text is imported back into ETABS, and the result decides whether names
            // are restored. Units are reset to kN_m_C afterwards because the import can leave the
            // model in the file's units.
            int result = _m.File.ImportFile(exported, ETABSv1.eFileTypeIO.Text, 1);
            _m.SetPresentUnits(ETABSv1.eUnits.kN_m_C);
            if (result != 0)
            {
                // On import failure the edited text file is left in the temp folder, and its path
                // is put in the message.
                _m.SetPresentUnits(units);
                StoryProblem = "ETABS would not read the model back with the new stories (ImportFile returned " + result + "). The text file is " + exported + ".";
                return result;
            }
            // Old names are restored by position before saving. When the model came from a file,
            // that file is overwritten with the re-imported model.
            var lost = Rename(before);
            if (openedFromFile) { _m.File.Save(path); }
            _m.SetPresentUnits(units);
            if (lost.Count > 0)
            {
                // At most eight lost names are listed, then an ellipsis. The stories are in place
                // but the model's names no longer all match what the caller knows, so 1 is
                // returned.
                StoryProblem = "The stories were added, but " + lost.Count + " object(s) could not be found again to keep their names: " + string.Join(", ", lost.Take(8)) + (lost.Count > 8 ? " …" : "") + ". Read the model again before changing it.";
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Length units per metre for an e2k unit string, matched after trimming and in any case.
        /// Inch and foot come from 1 in = 0.0254 m and 1 ft = 0.3048 m. Any other unit gives 0,
        /// which AddStoriesOnTop refuses.
        /// </summary>
        private static double PerMetre(string unit)
        {
            switch ((unit ?? "").Trim().ToUpperInvariant())
            {
                case "M": return 1d;
                case "CM": return 100d;
                case "MM": return 1000d;
                case "IN": return 39.37007874015748;
                case "FT": return 3.280839895013123;
                default: return 0d;
            }
        }

        /// <summary>
        /// Rounds to four decimals in invariant culture, so points that differ by less than the
        /// rounding get the same key. For example, (1.23456, 0, 3) becomes "1.2346|0.0000|3.0000".
        /// </summary>
        private static string Key(double x, double y, double z)
            => string.Format(CultureInfo.InvariantCulture, "{0:0.0000}|{1:0.0000}|{2:0.0000}", x, y, z);

        /// <summary>Where every point, frame and area sits, by coordinates, so objects can be found again after an import.</summary>
        private Places Where()
        {
            // Keys points by coordinates, frames by "start key>end key", and areas by their sorted
            // point keys joined with ";". An object whose point cannot be located is left out, so
            // it is neither matched nor reported lost.
            var places = new Places();
            var pointAt = new Dictionary<string, string>();
            int n = 0;
            string[] names = null;
            _m.PointObj.GetNameList(ref n, ref names);
            foreach (var point in names ?? new string[0])
            {
                double x = 0, y = 0, z = 0;
                if (_m.PointObj.GetCoordCartesian(point, ref x, ref y, ref z, "Global") == 0)
                {
                    var key = Key(x, y, z);
                    pointAt[point] = key;
                    places.Points[point] = key;
                }
            }
            n = 0;
            names = null;
            _m.FrameObj.GetNameList(ref n, ref names);
            foreach (var frame in names ?? new string[0])
            {
                string i = "", j = "";
                // A frame is recorded only when both end points were located above.
                if (_m.FrameObj.GetPoints(frame, ref i, ref j) == 0 && pointAt.TryGetValue(i, out var atI) && pointAt.TryGetValue(j, out var atJ))
                {
                    places.Frames[frame] = atI + ">" + atJ;
                }
            }
            n = 0;
            names = null;
            _m.AreaObj.GetNameList(ref n, ref names);
            foreach (var area in names ?? new string[0])
            {
                int count = 0;
                string[] points = null;
                if (_m.AreaObj.GetPoints(area, ref count, ref points) == 0 && points != null)
                {
                    // An area is skipped when any corner point is missing from pointAt.
                    var keys = points.Select(p => pointAt.TryGetValue(p, out var at) ? at : null).ToList();
                    if (!keys.Any(k => k == null))
                    {
                        // Sorting makes the key independent of which corner ETABS lists first or
                        // which way the area winds.
                        keys.Sort(StringComparer.Ordinal);
                        places.Areas[area] = string.Join(";", keys);
                    }
                }
            }
            return places;
        }

        /// <summary>Gives the objects found again at their old places their old names; returns the names that were lost.</summary>
        private List<string> Rename(Places before)
        {
            // Places are read again after the import. Points are renamed first, then frames and
            // then areas. Each kind is matched only against its own kind.
            var now = Where();
            var lost = new List<string>();
            lost.AddRange(RenameKind(before.Points, now.Points, (a, b) => _m.PointObj.ChangeName(a, b)));
            // A frame may come back drawn the other way round.
            var reversed = now.Frames.ToDictionary(p => p.Key, p => string.Join(">", Enumerable.Reverse(p.Value.Split('>'))));
            // reversed maps each current frame to its "J>I" key, so a frame whose ends swapped
            // still matches its old "I>J" place.
            lost.AddRange(RenameKind(before.Frames, now.Frames, (a, b) => _m.FrameObj.ChangeName(a, b), reversed));
            lost.AddRange(RenameKind(before.Areas, now.Areas, (a, b) => _m.AreaObj.ChangeName(a, b)));
            return lost;
        }

        private static List<string> RenameKind(Dictionary<string, string> before, Dictionary<string, string> now, Func<string, string, int> change, Dictionary<string, string> alternate = null)
        {
            // The first object found at a place claims it. Alternate keys are added only where no
            // direct key exists, so a direct match always wins over a reversed one.
            var byPlace = new Dictionary<string, string>();
            foreach (var entry in now)
            {
                if (!byPlace.ContainsKey(entry.Value)) { byPlace[entry.Value] = entry.Key; }
            }
            if (alternate != null)
            {
                foreach (var entry in alternate)
                {
                    if (!byPlace.ContainsKey(entry.Value)) { byPlace[entry.Value] = entry.Key; }
                }
            }
            var moves = new List<KeyValuePair<string, string>>();
            var lost = new List<string>();
            foreach (var entry in before)
            {
                // An old object with no object at its place is lost. Removing the place once
                // claimed means two old objects at one place cannot both map to the same new
                // object.
                if (!byPlace.TryGetValue(entry.Value, out var current)) { lost.Add(entry.Key); continue; }
                byPlace.Remove(entry.Value);
                if (!string.Equals(current, entry.Key, StringComparison.Ordinal))
                {
                    // Only objects whose name actually differs are renamed.
                    moves.Add(new KeyValuePair<string, string>(current, entry.Key));
                }
            }
            // Through temporary names first, so a swap of two names does not collide.
            for (int i = 0; i < moves.Count; i++) { change(moves[i].Key, "~eng" + i); }
            // Second pass from the temporary names to the old ones. For example, swapping A and B
            // goes A→~eng0, B→~eng1, then ~eng0→B, ~eng1→A. A failed final rename counts its old
            // name as lost.
            for (int i = 0; i < moves.Count; i++)
            {
                if (change("~eng" + i, moves[i].Value) != 0) { lost.Add(moves[i].Value); }
            }
            return lost;
        }

        /// <summary>
        /// Returns the count from the point name list, or 0 if the call leaves it unset.
        /// WriteStories and ReadStories use it to tell whether a model has objects.
        /// </summary>
        private int PointCount()
        {
            int n = 0;
            string[] names = null;
            _m.PointObj.GetNameList(ref n, ref names);
            return n;
        }

        /// <summary>
        /// Returns null when the story query fails. Missing or short output arrays give zero or
        /// empty values per story. Stories come back sorted by ascending elevation.
        /// </summary>
        public EtabsStories ReadStories()
        {
            double baseElevation = 0;
            int n = 0;
            string[] names = null, similar = null;
            double[] elevations = null, heights = null, spliceHeight = null;
            bool[] master = null, splice = null;
            int[] color = null;
            if (_m.Story.GetStories_2(ref baseElevation, ref n, ref names, ref elevations, ref heights, ref master, ref similar, ref splice, ref spliceHeight, ref color) != 0)
            {
                return null;
            }
            var stories = new List<EtabsStory>();
            for (int i = 0; i < n && names != null && i < names.Length; i++)
            {
                stories.Add(new EtabsStory
                {
                    Name = names[i] ?? "",
                    Elevation = elevations != null && i < elevations.Length ? elevations[i] : 0d,
                    Height = heights != null && i < heights.Length ? heights[i] : 0d,
                    Master = master != null && i < master.Length && master[i],
                    SimilarTo = similar == null || i >= similar.Length ? "" : similar[i] ?? ""
                });
            }
            stories = stories.OrderBy(s => s.Elevation).ToList();
            // Blank means no points and at most one story, which is the empty template state that
            // EnsureStories replaces outright.
            return new EtabsStories { Base = baseElevation, Stories = stories, Blank = PointCount() == 0 && !(stories.Count > 1) };
        }

        /// <summary>
        /// Story names from the top down. A failed read gives an empty list, which
        /// AutoSeismicSetUserCoefficient treats as no stories.
        /// </summary>
        private List<string> StoryNames()
        {
            var stories = ReadStories();
            if (stories == null) { return new List<string>(); }
            return stories.Stories.OrderByDescending(s => s.Elevation).Select(s => s.Name).ToList();
        }

        /// <summary>
        /// Yields the Diaphragm column of the joint and area assignment tables, skipping tables
        /// that cannot be read and values that are empty or "None". Names can repeat, and the
        /// caller puts them into a set.
        /// </summary>
        private IEnumerable<string> AssignedDiaphragms()
        {
            foreach (var key in new[] { "Joint Assignments - Diaphragms", "Area Assignments - Diaphragms" })
            {
                var table = Tables.Read(key, false, "", null);
                if (table == null) { continue; }
                foreach (var row in table.Rows)
                {
                    var diaphragm = table.Get(row, "Diaphragm");
                    if (!string.IsNullOrEmpty(diaphragm) && !string.Equals(diaphragm, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return diaphragm;
                    }
                }
            }
        }

        /// <summary>
        /// Maps an empty or null property to "None", the name ETABS uses for no property.
        /// </summary>
        private static string AreaProperty(string property) => !string.IsNullOrEmpty(property) ? property : "None";

        /// <summary>
        /// The helper is created on first use and then shared by every table-based member of this
        /// adapter.
        /// </summary>
        public EtabsTables Tables => _tables ?? (_tables = new EtabsTables(_m));

        /// <summary>
        /// Runs a name-list call with fresh locals and turns a null array into an empty one, so
        /// callers can enumerate Names without a null check.
        /// </summary>
        private static SapNameList List(NameListCall call)
        {
            int n = 0;
            string[] names = null;
            int c = call(ref n, ref names);
            return new SapNameList { ReturnCode = c, Names = names ?? new string[0] };
        }

        /// <summary>
        /// "ALL" in any case becomes "All", the spelling ETABS expects for the built-in group.
        /// Every other name passes through unchanged.
        /// </summary>
        private static string Group(string group) => string.Equals(group, "ALL", StringComparison.OrdinalIgnoreCase) ? "All" : group;

        /// <summary>
        /// Pads or trims to exactly six flags. For example, null gives six false and eight values
        /// give the first six.
        /// </summary>
        private static bool[] Six(bool[] values)
        {
            var six = new bool[6];
            for (int i = 0; i < 6 && values != null && i < values.Length; i++) { six[i] = values[i]; }
            return six;
        }

        /// <summary>
        /// The row count is the smallest of count and every column length, and a null column counts
        /// as zero. For example, count 3 with one column of length 2 gives 2 rows. Each row holds
        /// one value per column, in argument order.
        /// </summary>
        private static double[][] Rows(int count, params double[][] columns)
        {
            int n = count;
            foreach (var column in columns) { n = Math.Min(n, column != null ? column.Length : 0); }
            var rows = new double[Math.Max(n, 0)][];
            for (int r = 0; r < rows.Length; r++)
            {
                rows[r] = new double[columns.Length];
                for (int c = 0; c < columns.Length; c++) { rows[r][c] = columns[c][r]; }
            }
            return rows;
        }

        private static string Yes(bool value) => value ? "Yes" : "No";
        private static bool IsYes(string value) => string.Equals(value?.Trim(), "Yes", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Invariant culture and up to ten decimals with no trailing zeros, so 0.05 writes "0.05"
        /// and 1.0 writes "1".
        /// </summary>
        internal static string N(double value) => value.ToString("0.##########", CultureInfo.InvariantCulture);
        /// <summary>
        /// Invariant parse of a table cell. Anything that does not parse, including null, reads as
        /// 0.
        /// </summary>
        internal static double Num(string value)
            => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0d;

        /// <summary>
        /// Unlike EnsureStories, this writes the caller's names and heights as given, with no name
        /// minting. It goes through the same WriteStories rules, so on a model with objects only
        /// heights and new top stories are accepted. Missing or mismatched arrays return 1.
        /// </summary>
        public int SetStories(double baseElevation, string[] names, double[] heights)
        {
            if (names == null || heights == null || names.Length == 0 || names.Length != heights.Length) { return 1; }
            StoryProblem = "";
            return WriteStories(baseElevation, (string[])names.Clone(), (double[])heights.Clone(), ReadStories());
        }

        /// <summary>
        /// Runs a label-list call and turns null arrays into empty ones. Names, labels and stories
        /// stay parallel by index.
        /// </summary>
        private static EtabsLabels Labels(LabelCall call)
        {
            int n = 0;
            string[] names = null, labels = null, stories = null;
            int c = call(ref n, ref names, ref labels, ref stories);
            return new EtabsLabels { ReturnCode = c, Names = names ?? new string[0], Labels = labels ?? new string[0], Stories = stories ?? new string[0] };
        }
        public EtabsLabels PointLabels() => Labels((ref int n, ref string[] a, ref string[] b, ref string[] c) => _m.PointObj.GetLabelNameList(ref n, ref a, ref b, ref c));
        public EtabsLabels FrameLabels() => Labels((ref int n, ref string[] a, ref string[] b, ref string[] c) => _m.FrameObj.GetLabelNameList(ref n, ref a, ref b, ref c));
        public EtabsLabels AreaLabels() => Labels((ref int n, ref string[] a, ref string[] b, ref string[] c) => _m.AreaObj.GetLabelNameList(ref n, ref a, ref b, ref c));

        /// <summary>
        /// Returns the orientation enum as an int, or 0 when the query fails.
        /// </summary>
        public int FrameDesignOrientation(string name)
        {
            var orientation = ETABSv1.eFrameDesignOrientation.Other;
            if (_m.FrameObj.GetDesignOrientation(name, ref orientation) != 0) { return 0; }
            return (int)orientation;
        }
        public int AreaDesignOrientation(string name)
        {
            var orientation = ETABSv1.eAreaDesignOrientation.Other;
            if (_m.AreaObj.GetDesignOrientation(name, ref orientation) != 0) { return 0; }
            return (int)orientation;
        }

        /// <summary>
        /// Returns a name only for joints that follow a defined diaphragm. Disconnected joints,
        /// joints with other options and failed queries all give "".
        /// </summary>
        public string PointDiaphragm(string name)
        {
            var option = ETABSv1.eDiaphragmOption.Disconnect;
            string diaphragm = "";
            if (_m.PointObj.GetDiaphragm(name, ref option, ref diaphragm) != 0) { return ""; }
            if (option != ETABSv1.eDiaphragmOption.DefinedDiaphragm) { return ""; }
            return diaphragm ?? "";
        }
        /// <summary>
        /// Treats "None" as no diaphragm, so callers see either a real name or "".
        /// </summary>
        public string AreaDiaphragm(string name)
        {
            string diaphragm = "";
            if (_m.AreaObj.GetDiaphragm(name, ref diaphragm) != 0) { return ""; }
            return string.Equals(diaphragm, "None", StringComparison.OrdinalIgnoreCase) ? "" : diaphragm ?? "";
        }
        /// <summary>
        /// Lists every diaphragm with its semi-rigid flag. Names whose query fails are left out.
        /// </summary>
        public List<EtabsDiaphragm> Diaphragms()
        {
            var all = new List<EtabsDiaphragm>();
            foreach (var name in List((ref int n, ref string[] s) => _m.Diaphragm.GetNameList(ref n, ref s)).Names)
            {
                bool semi = false;
                if (_m.Diaphragm.GetDiaphragm(name, ref semi) == 0) { all.Add(new EtabsDiaphragm { Name = name, SemiRigid = semi }); }
            }
            return all;
        }
        public int AreaSetDiaphragm(string area, string diaphragm) => _m.AreaObj.SetDiaphragm(area, diaphragm);

        /// <summary>
        /// Each property is tried as slab, then wall, then deck, and the first query that succeeds
        /// decides its Kind. A property that none of them accepts is listed as "other" with no
        /// material or thickness.
        /// </summary>
        public List<EtabsAreaProperty> AreaProperties()
        {
            var all = new List<EtabsAreaProperty>();
            foreach (var name in List((ref int n, ref string[] s) => _m.PropArea.GetNameList(ref n, ref s, 0)).Names)
            {
                string material = "", notes = "", guid = "";
                double thickness = 0;
                int color = 0;
                // These starting values exist only because the API takes them by ref. The getter
                // that succeeds overwrites them.
                var shell = ETABSv1.eShellType.ShellThin;
                var slab = ETABSv1.eSlabType.Slab;
                if (_m.PropArea.GetSlab(name, ref slab, ref shell, ref material, ref thickness, ref color, ref notes, ref guid) == 0)
                {
                    all.Add(new EtabsAreaProperty { Name = name, Kind = "slab", Material = material, Thickness = thickness, Shell = (int)shell });
                    continue;
                }
                var wall = ETABSv1.eWallPropType.Specified;
                if (_m.PropArea.GetWall(name, ref wall, ref shell, ref material, ref thickness, ref color, ref notes, ref guid) == 0)
                {
                    all.Add(new EtabsAreaProperty { Name = name, Kind = "wall", Material = material, Thickness = thickness, Shell = (int)shell });
                    continue;
                }
                var deck = ETABSv1.eDeckType.Filled;
                if (_m.PropArea.GetDeck(name, ref deck, ref shell, ref material, ref thickness, ref color, ref notes, ref guid) == 0)
                {
                    all.Add(new EtabsAreaProperty { Name = name, Kind = "deck", Material = material, Thickness = thickness, Shell = (int)shell });
                    continue;
                }
                all.Add(new EtabsAreaProperty { Name = name, Kind = "other" });
            }
            return all;
        }
        /// <summary>
        /// Both ints are cast straight to the ETABS enums, and the color, notes and GUID defaults
        /// are added as for other properties.
        /// </summary>
        public int SetSlabProperty(string name, int slabType, int shellType, string material, double thickness)
            => _m.PropArea.SetSlab(name, (ETABSv1.eSlabType)slabType, (ETABSv1.eShellType)shellType, material, thickness, -1, "", "");
        /// <summary>
        /// Walls are always defined as Specified walls with the given shell type, material and
        /// thickness.
        /// </summary>
        public int SetWallProperty(string name, int shellType, string material, double thickness)
            => _m.PropArea.SetWall(name, ETABSv1.eWallPropType.Specified, (ETABSv1.eShellType)shellType, material, thickness, -1, "", "");
        /// <summary>
        /// An empty property is sent as "None".
        /// </summary>
        public int AreaSetProperty(string area, string property) => _m.AreaObj.SetProperty(area, AreaProperty(property), Objects);
        /// <summary>
        /// The load replaces earlier uniform loads of this pattern (the true argument) and acts in
        /// the Global system.
        /// </summary>
        public int AreaSetLoadUniform(string area, string pattern, double value, int dir) => _m.AreaObj.SetLoadUniform(area, pattern, value, dir, true, "Global", Objects);
        public int AreaDeleteLoadUniform(string area, string pattern) => _m.AreaObj.DeleteLoadUniform(area, pattern, Objects);
        public SapAreaLoads AreaGetLoadUniform(string area)
        {
            int n = 0;
            string[] areas = null, pattern = null, csys = null;
            int[] dir = null;
            double[] value = null;
            int c = _m.AreaObj.GetLoadUniform(area, ref n, ref areas, ref pattern, ref csys, ref dir, ref value, Objects);
            // Dist is all zeros, sized to the number of loads, so the result has the same shape as
            // the to-frame reader.
            return new SapAreaLoads { ReturnCode = c, Pattern = pattern ?? System.Array.Empty<string>(), Csys = csys ?? System.Array.Empty<string>(), Dir = dir ?? System.Array.Empty<int>(), Value = value ?? System.Array.Empty<double>(), Dist = new int[(pattern ?? System.Array.Empty<string>()).Length] };
        }

        /// <summary>
        /// The pier getters return "" both when the query fails and when the assigned label is
        /// "None".
        /// </summary>
        public string AreaPier(string area)
        {
            string pier = "";
            return _m.AreaObj.GetPier(area, ref pier) != 0 ? "" : None(pier);
        }
        public string AreaSpandrel(string area)
        {
            string spandrel = "";
            return _m.AreaObj.GetSpandrel(area, ref spandrel) != 0 ? "" : None(spandrel);
        }
        public string FramePier(string frame)
        {
            string pier = "";
            return _m.FrameObj.GetPier(frame, ref pier) != 0 ? "" : None(pier);
        }
        /// <summary>
        /// Defines the label first when it is new. A null from DefinePier or DefineSpandrel means
        /// carry on with the assignment, while a number is the code of the failed definition and
        /// skips it.
        /// </summary>
        public int AreaSetPier(string area, string pier) => DefinePier(pier) ?? _m.AreaObj.SetPier(area, pier, Objects);
        public int AreaSetSpandrel(string area, string spandrel) => DefineSpandrel(spandrel) ?? _m.AreaObj.SetSpandrel(area, spandrel, Objects);
        public int FrameSetPier(string frame, string pier) => DefinePier(pier) ?? _m.FrameObj.SetPier(frame, pier, Objects);
        public int FrameSetSpandrel(string frame, string spandrel) => DefineSpandrel(spandrel) ?? _m.FrameObj.SetSpandrel(frame, spandrel, Objects);

        /// <summary>
        /// Pier label names, or an empty list when the call fails.
        /// </summary>
        public List<string> PierNames() => List((ref int n, ref string[] s) => _m.PierLabel.GetNameList(ref n, ref s)).Names.ToList();
        public List<string> SpandrelNames()
        {
            int n = 0;
            string[] names = null;
            bool[] multiStory = null;
            // Multi-story flags are read but not returned, and a failed call gives an empty list.
            if (_m.SpandrelLabel.GetNameList(ref n, ref names, ref multiStory) != 0) { return new List<string>(); }
            return (names ?? new string[0]).ToList();
        }

        /// <summary>Defines the pier label when it is new; the error code if that fails, otherwise null.</summary>
        private int? DefinePier(string pier)
        {
            // An empty or "None" label needs no definition, so the assignment goes ahead with that
            // value. The membership check is case-sensitive.
            if (string.IsNullOrEmpty(pier) || string.Equals(pier, "None", StringComparison.OrdinalIgnoreCase)) { return null; }
            if (PierNames().Contains(pier)) { return null; }
            int ret = _m.PierLabel.SetPier(pier);
            return ret != 0 ? ret : (int?)null;
        }
        private int? DefineSpandrel(string spandrel)
        {
            if (string.IsNullOrEmpty(spandrel) || string.Equals(spandrel, "None", StringComparison.OrdinalIgnoreCase)) { return null; }
            if (SpandrelNames().Contains(spandrel)) { return null; }
            // New spandrels are defined with the multi-story flag false.
            int ret = _m.SpandrelLabel.SetSpandrel(spandrel, false);
            return ret != 0 ? ret : (int?)null;
        }
        /// <summary>
        /// Maps "None" in any case, null and empty to "", and keeps other values.
        /// </summary>
        private static string None(string value)
            => !string.IsNullOrEmpty(value) && !string.Equals(value, "None", StringComparison.OrdinalIgnoreCase) ? value : "";

        public EtabsTableData ReadTable(string key, string[] fields, string group)
        {
            // Reads the table for the given fields and group, with a null group sent as "". An
            // unreadable table comes back as a data object holding ReturnCode 1 and the key, never
            // as null.
            var table = Tables.Read(key, false, group ?? "", fields);
            if (table == null) { table = new EtabsTableData { ReturnCode = 1, Key = key }; }
            return table;
        }
        /// <summary>
        /// Implemented explicitly because the class already has a property named Tables, and this
        /// method shares that name.
        /// </summary>
        List<EtabsTableInfo> IEtabsAdapter.Tables() => Tables.Available();
        /// <summary>
        /// A null row list is sent as empty. replaceAll and keyField are passed to the helper
        /// unchanged.
        /// </summary>
        public EtabsTableEdit EditTable(string key, string keyField, List<Dictionary<string, string>> rows, bool replaceAll)
            => Tables.Edit(key, keyField, rows ?? new List<Dictionary<string, string>>(), replaceAll);

        /// <summary>
        /// Writes one table row per period and value pair, each carrying the function name and the
        /// same damping. It returns 1 without writing when the arrays are missing, empty or of
        /// different lengths.
        /// </summary>
        public int SetSpectrumFunction(string name, double[] periods, double[] values, double damping)
        {
            if (periods == null || values == null || periods.Length == 0 || periods.Length != values.Length) { return 1; }
            var rows = new List<Dictionary<string, string>>();
            for (int i = 0; i < periods.Length; i++)
            {
                rows.Add(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Name"] = name, ["Period"] = N(periods[i]), ["Value"] = N(values[i]), ["DampRatio"] = N(damping)
                });
            }
            // The last argument is false, so existing rows are not all replaced.
            return Tables.Edit("Functions - Response Spectrum - User Defined", "Name", rows, false).ReturnCode;
        }

        /// <summary>
        /// Creates or resets the case and then sets one load, its modal case and its eccentricity,
        /// stopping at the first non-zero code.
        /// </summary>
        public int SetSpectrumCase(string name, string direction, string function, double scale, double eccentricity, string modalCase)
        {
            var spectrum = _m.LoadCases.ResponseSpectrum;
            int ret = spectrum.SetCase(name);
            if (ret != 0) { return ret; }
            // "Y" in any case, or exactly "U2", gives U2. Anything else, including "X" or null,
            // gives U1.
            var loadName = new[] { string.Equals(direction, "Y", StringComparison.OrdinalIgnoreCase) || direction == "U2" ? "U2" : "U1" };
            var func = new[] { function };
            var sf = new[] { scale };
            var csys = new[] { "Global" };
            // One Global load row with angle 0.
            var angle = new double[1];
            ret = spectrum.SetLoads(name, 1, ref loadName, ref func, ref sf, ref csys, ref angle);
            if (ret != 0) { return ret; }
            // An empty modal case leaves whatever modal case ETABS already assigns to the spectrum
            // case.
            if (!string.IsNullOrEmpty(modalCase))
            {
                ret = spectrum.SetModalCase(name, modalCase);
                if (ret != 0) { return ret; }
            }
            return spectrum.SetEccentricity(name, eccentricity);
        }

        /// <summary>
        /// Ritz cases and eigen cases are set through their own API objects, and ModalKind picks
        /// which one.
        /// </summary>
        public int SetModalModes(string modalCase, int maxModes, int minModes)
            => ModalKind(modalCase) == "Ritz"
                ? _m.LoadCases.ModalRitz.SetNumberModes(modalCase, maxModes, minModes)
                : _m.LoadCases.ModalEigen.SetNumberModes(modalCase, maxModes, minModes);

        /// <summary>
        /// Lists the modal cases with their kind and mode limits. A failed mode query gives 0 for
        /// both limits, and a failed name list gives an empty list.
        /// </summary>
        public List<EtabsModalCase> ModalCases()
        {
            var cases = new List<EtabsModalCase>();
            int n = 0;
            string[] names = null;
            if (_m.LoadCases.GetNameList(ref n, ref names, ETABSv1.eLoadCaseType.Modal) != 0) { return cases; }
            foreach (var name in names ?? new string[0])
            {
                int max = 0, min = 0;
                var kind = ModalKind(name);
                int ret = kind == "Ritz" ? _m.LoadCases.ModalRitz.GetNumberModes(name, ref max, ref min) : _m.LoadCases.ModalEigen.GetNumberModes(name, ref max, ref min);
                cases.Add(new EtabsModalCase { Name = name, Kind = kind, MaxModes = ret == 0 ? max : 0, MinModes = ret == 0 ? min : 0 });
            }
            return cases;
        }

        /// <summary>
        /// Only a successful query with subtype 2 counts as Ritz. Any failure is reported as Eigen.
        /// </summary>
        private string ModalKind(string name)
        {
            var type = ETABSv1.eLoadCaseType.Modal;
            int subType = 0;
            if (_m.LoadCases.GetTypeOAPI(name, ref type, ref subType) != 0 || subType != 2) { return "Eigen"; }
            return "Ritz";
        }

        /// <summary>
        /// The design-code getters return "" when the query fails.
        /// </summary>
        public string DesignSteelGetCode()
        {
            string code = "";
            return _m.DesignSteel.GetCode(ref code) != 0 ? "" : code ?? "";
        }
        public string DesignConcreteGetCode()
        {
            string code = "";
            return _m.DesignConcrete.GetCode(ref code) != 0 ? "" : code ?? "";
        }

        /// <summary>
        /// Reads the shear-wall pier design summary and keeps story, pier, station, design type,
        /// reinforcement percent, D/C ratio, warning and error. An API failure or a null pier array
        /// gives an empty list.
        /// </summary>
        public List<EtabsPierDesign> ShearWallPierSummary()
        {
            string[] story = null, pier = null, station = null, designType = null, pierSecType = null, edgeBar = null, endBar = null;
            double[] barSpacing = null, reinfPercent = null, currPercent = null, dcRatio = null;
            string[] pierLeg = null;
            double[] legX1 = null, legY1 = null, legX2 = null, legY2 = null, edgeLeft = null, edgeRight = null, asLeft = null, asRight = null,
                shearAv = null, stressCompLeft = null, stressCompRight = null, stressLimitLeft = null, stressLimitRight = null,
                cDepthLeft = null, cLimitLeft = null, cDepthRight = null, cLimitRight = null, rotDemand = null, rotCapacity = null,
                normCompStress = null, normCompStressLimit = null, cDepth = null, bZoneLeft = null, bZoneRight = null, bZoneLength = null;
            string[] warning = null, error = null;
            var piers = new List<EtabsPierDesign>();
            if (_m.DesignShearWall.GetPierSummaryResults(ref story, ref pier, ref station, ref designType, ref pierSecType, ref edgeBar, ref endBar,
                    ref barSpacing, ref reinfPercent, ref currPercent, ref dcRatio, ref pierLeg, ref legX1, ref legY1, ref legX2, ref legY2,
                    ref edgeLeft, ref edgeRight, ref asLeft, ref asRight, ref shearAv, ref stressCompLeft, ref stressCompRight,
                    ref stressLimitLeft, ref stressLimitRight, ref cDepthLeft, ref cLimitLeft, ref cDepthRight, ref cLimitRight,
                    ref rotDemand, ref rotCapacity, ref normCompStress, ref normCompStressLimit, ref cDepth, ref bZoneLeft, ref bZoneRight,
                    ref bZoneLength, ref warning, ref error) != 0 || pier == null)
            {
                return piers;
            }
            // The pier array sets the row count. At pads any shorter column with "" or 0.
            for (int i = 0; i < pier.Length; i++)
            {
                piers.Add(new EtabsPierDesign
                {
                    Story = At(story, i), Pier = At(pier, i), Station = At(station, i), DesignType = At(designType, i),
                    ReinfPercent = At(reinfPercent, i), DCRatio = At(dcRatio, i), Warning = At(warning, i), Error = At(error, i)
                });
            }
            return piers;
        }

        /// <summary>
        /// One entry per drift row, limited to n and to the story array's length. A failed query
        /// gives an empty list.
        /// </summary>
        public List<EtabsStoryDrift> StoryDrifts()
        {
            int n = 0;
            string[] story = null, loadCase = null, stepType = null, direction = null, label = null;
            double[] stepNum = null, drift = null, x = null, y = null, z = null;
            var drifts = new List<EtabsStoryDrift>();
            if (_m.Results.StoryDrifts(ref n, ref story, ref loadCase, ref stepType, ref stepNum, ref direction, ref drift, ref label, ref x, ref y, ref z) != 0)
            {
                return drifts;
            }
            for (int i = 0; i < n && story != null && i < story.Length; i++)
            {
                drifts.Add(new EtabsStoryDrift
                {
                    Story = At(story, i), Case = At(loadCase, i), Step = At(stepType, i), Direction = At(direction, i),
                    Drift = At(drift, i), Label = At(label, i), X = At(x, i), Y = At(y, i), Z = At(z, i)
                });
            }
            return drifts;
        }

        /// <summary>
        /// Each pier force row packs P, V2, V3, T, M2 and M3 into F in that order.
        /// </summary>
        public List<EtabsPierForce> PierForces()
        {
            int n = 0;
            string[] story = null, pier = null, loadCase = null, location = null;
            double[] p = null, v2 = null, v3 = null, t = null, m2 = null, m3 = null;
            var forces = new List<EtabsPierForce>();
            if (_m.Results.PierForce(ref n, ref story, ref pier, ref loadCase, ref location, ref p, ref v2, ref v3, ref t, ref m2, ref m3) != 0)
            {
                return forces;
            }
            for (int i = 0; i < n && pier != null && i < pier.Length; i++)
            {
                forces.Add(new EtabsPierForce
                {
                    Story = At(story, i), Pier = At(pier, i), Case = At(loadCase, i), Location = At(location, i),
                    F = new[] { At(p, i), At(v2, i), At(v3, i), At(t, i), At(m2, i), At(m3, i) }
                });
            }
            return forces;
        }

        /// <summary>The grid lines of every grid system that is not rotated.</summary>
        public List<EtabsGridLine> GridLines()
        {
            // Rotated systems (rz above 1e-6) and systems whose query fails are skipped. Ordinates
            // are shifted by the system origin, so xo 10 with ordinate 5 gives X 15.
            var lines = new List<EtabsGridLine>();
            foreach (var name in List((ref int n, ref string[] s) => _m.GridSys.GetNameList(ref n, ref s)).Names)
            {
                double xo = 0, yo = 0, rz = 0;
                string type = "";
                int numX = 0, numY = 0;
                string[] idX = null, idY = null, bubbleX = null, bubbleY = null;
                double[] ordinateX = null, ordinateY = null;
                bool[] visibleX = null, visibleY = null;
                if (_m.GridSys.GetGridSys_2(name, ref xo, ref yo, ref rz, ref type, ref numX, ref numY, ref idX, ref idY,
                        ref ordinateX, ref ordinateY, ref visibleX, ref visibleY, ref bubbleX, ref bubbleY) != 0 || Math.Abs(rz) > 1e-6)
                {
                    continue;
                }
                for (int i = 0; i < numX && idX != null && i < idX.Length; i++)
                {
                    lines.Add(new EtabsGridLine { Axis = "X", Id = idX[i], Ordinate = xo + At(ordinateX, i) });
                }
                for (int i = 0; i < numY && idY != null && i < idY.Length; i++)
                {
                    lines.Add(new EtabsGridLine { Axis = "Y", Id = idY[i], Ordinate = yo + At(ordinateY, i) });
                }
            }
            return lines;
        }

        /// <summary>Selects the cases and combinations the database tables show; null shows them all.</summary>
        public int SetDisplayCases(IEnumerable<string> names)
        {
            // The names given are matched against the model's cases and combinations with an
            // ordinal comparison, and unknown names are ignored. null selects every case and
            // combination.
            var cases = List((ref int n, ref string[] s) => _m.LoadCases.GetNameList(ref n, ref s, 0)).Names;
            var combos = List((ref int n, ref string[] s) => _m.RespCombo.GetNameList(ref n, ref s)).Names;
            string[] shownCases, shownCombos;
            if (names == null)
            {
                shownCases = cases;
                shownCombos = combos;
            }
            else
            {
                var wanted = new HashSet<string>(names, StringComparer.Ordinal);
                shownCases = cases.Where(wanted.Contains).ToArray();
                shownCombos = combos.Where(wanted.Contains).ToArray();
            }
            int rc = _m.DatabaseTables.SetLoadCasesSelectedForDisplay(ref shownCases);
            int rk = _m.DatabaseTables.SetLoadCombinationsSelectedForDisplay(ref shownCombos);
            // Both selections are always attempted. The case selection's code is returned if it
            // failed, otherwise the combination selection's code.
            return rc == 0 ? rk : rc;
        }

        /// <summary>The rebar whose diameter is within 0.6 mm of the given one, or null.</summary>
        public string RebarNamed(double mm)
        {
            // Converts each bar diameter from present units to mm and keeps the nearest one, and
            // the first bar wins a tie. For example, in metres a 0.016 diameter is 16 mm, which is
            // within 0.6 of a request for 16.5 mm. Nothing within 0.6 mm gives null.
            int n = 0;
            string[] names = null, guids = null;
            double[] areas = null, diameters = null;
            if (_m.PropRebar.GetNameListWithData(ref n, ref names, ref areas, ref diameters, ref guids) != 0 || names == null) { return null; }
            double toMm = LengthInMm();
            string found = null;
            double best = double.MaxValue;
            for (int i = 0; i < names.Length && diameters != null && i < diameters.Length; i++)
            {
                double off = Math.Abs(diameters[i] * toMm - mm);
                if (off < best) { best = off; found = names[i]; }
            }
            return best <= 0.6 ? found : null;
        }

        /// <summary>
        /// Millimetres per present length unit. Metres, unlisted units and a failed query all give
        /// 1000.
        /// </summary>
        private double LengthInMm()
        {
            var force = ETABSv1.eForce.kN;
            var length = ETABSv1.eLength.m;
            var temperature = ETABSv1.eTemperature.C;
            if (_m.GetPresentUnits_2(ref force, ref length, ref temperature) != 0) { return 1000d; }
            switch (length)
            {
                case ETABSv1.eLength.inch: return 25.4;
                case ETABSv1.eLength.ft: return 304.8;
                case ETABSv1.eLength.micron: return 0.001;
                case ETABSv1.eLength.mm: return 1d;
                case ETABSv1.eLength.cm: return 10d;
                default: return 1000d;
            }
        }

        /// <summary>
        /// Index-safe reads: a null array or an index past its end gives "" or 0, and a null string
        /// gives "".
        /// </summary>
        private static string At(string[] values, int i) => values == null || i >= values.Length ? "" : values[i] ?? "";
        private static double At(double[] values, int i) => values == null || i >= values.Length ? 0d : values[i];

        /// <summary>
        /// Maps object names to the coordinate keys built by Where. Each dictionary is kept per
        /// object kind so Rename matches only like with like.
        /// </summary>
        private sealed class Places
        {
            public Dictionary<string, string> Points = new Dictionary<string, string>();
            public Dictionary<string, string> Frames = new Dictionary<string, string>();
            public Dictionary<string, string> Areas = new Dictionary<string, string>();
        }

        /// <summary>
        /// Named delegates are needed because the lambdas take ref parameters, which Func and
        /// Action cannot express.
        /// </summary>
        private delegate int LabelCall(ref int n, ref string[] names, ref string[] labels, ref string[] stories);
        private delegate int NameListCall(ref int count, ref string[] names);
    }
}
