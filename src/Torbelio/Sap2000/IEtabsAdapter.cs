/*
 * Declares the calls that only an ETABS adapter offers: stories, labels, diaphragms, piers and
 * spandrels, database tables, spectrum and modal cases, design codes and results. Every setter
 * returns an int code, and the frame example treats any non-zero code as a refusal. Readers return
 * the result classes, such as EtabsLabels or EtabsTableData.
 */
namespace Torbelio.Sap2000;

/// <summary>The calls only ETABS has: stories, labels, diaphragms, piers and spandrels, database tables,
/// modal cases, pier design and the drift and pier results.</summary>
public interface IEtabsAdapter
{
    string StoryProblem { get; }
    /// <summary>
    /// The frame example passes its floor levels, 0, 3.5 and 7 m, before adding any point.
    /// </summary>
    int EnsureStories(IEnumerable<double> levels);
    EtabsStories? ReadStories();
    int SetStories(double baseElevation, string[] names, double[] heights);
    EtabsLabels PointLabels();
    /// <summary>
    /// Names, Labels and Stories line up by index, so entry i of each describes the same frame.
    /// </summary>
    EtabsLabels FrameLabels();
    EtabsLabels AreaLabels();
    /// <summary>
    /// The frame example compares this with eFrameDesignOrientation.Column to sort columns from
    /// beams.
    /// </summary>
    int FrameDesignOrientation(string name);
    int AreaDesignOrientation(string name);
    string PointDiaphragm(string name);
    string AreaDiaphragm(string name);
    List<EtabsDiaphragm> Diaphragms();
    int AreaSetDiaphragm(string area, string diaphragm);
    List<EtabsAreaProperty> AreaProperties();
    int SetSlabProperty(string name, int slabType, int shellType, string material, double thickness);
    int SetWallProperty(string name, int shellType, string material, double thickness);
    int AreaSetProperty(string area, string property);
    int AreaSetLoadUniform(string area, string pattern, double value, int dir);
    int AreaDeleteLoadUniform(string area, string pattern);
    SapAreaLoads AreaGetLoadUniform(string area);
    string AreaPier(string area);
    string AreaSpandrel(string area);
    string FramePier(string frame);
    int AreaSetPier(string area, string pier);
    int AreaSetSpandrel(string area, string spandrel);
    int FrameSetPier(string frame, string pier);
    int FrameSetSpandrel(string frame, string spandrel);
    List<string> PierNames();
    List<string> SpandrelNames();
    EtabsTableData ReadTable(string key, string[]? fields, string? group);
    /// <summary>
    /// Each row maps a field name to its cell. The frame example passes a null keyField with
    /// replaceAll set, then checks ReturnCode.
    /// </summary>
    EtabsTableEdit EditTable(string key, string keyField, List<Dictionary<string, string>> rows, bool replaceAll);
    int SetSpectrumFunction(string name, double[] periods, double[] values, double damping);
    int SetSpectrumCase(string name, string direction, string function, double scale, double eccentricity, string modalCase);
    int SetModalModes(string modalCase, int maxModes, int minModes);
    List<EtabsModalCase> ModalCases();
    string DesignSteelGetCode();
    string DesignConcreteGetCode();
    List<EtabsPierDesign> ShearWallPierSummary();
    List<EtabsStoryDrift> StoryDrifts();
    List<EtabsPierForce> PierForces();
    List<EtabsGridLine> GridLines();
    int SetDisplayCases(IEnumerable<string>? names);
    string? RebarNamed(double mm);

    /// <summary>The database tables the model carries.</summary>
    List<EtabsTableInfo> Tables();
}
