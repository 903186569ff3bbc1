namespace Torbelio.Sap2000;

// What the adapters' calls give back. ReturnCode is the program's own, 0 for success; arrays are
// never null, and empty when the program gave nothing.

/// <summary>The properties of a general section, in the model's units.</summary>
public sealed class SapSectionProps
{
    public double Area { get; set; }
    public double As2 { get; set; }
    public double As3 { get; set; }
    public double Torsion { get; set; }
    public double I22 { get; set; }
    public double I33 { get; set; }
    public double S22 { get; set; }
    public double S33 { get; set; }
    public double Z22 { get; set; }
    public double Z33 { get; set; }
    public double R22 { get; set; }
    public double R33 { get; set; }
}

/// <summary>One joint's reactions, a row per case in the output selection.</summary>
public sealed class JointReact
{
    public int ReturnCode { get; set; }
    public int NumberResults { get; set; }
    public double[] F1 { get; set; } = [];
    public double[] F2 { get; set; } = [];
    public double[] F3 { get; set; } = [];
    public double[] M1 { get; set; } = [];
    public double[] M2 { get; set; } = [];
    public double[] M3 { get; set; } = [];
}

public sealed class SapNameList
{
    public int ReturnCode { get; set; }
    public string[] Names { get; set; } = [];
}

public sealed class SapCoords
{
    public int ReturnCode { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
}

/// <summary>Six flags, U1 U2 U3 R1 R2 R3.</summary>
public sealed class SapFlags
{
    public int ReturnCode { get; set; }
    public bool[] Values { get; set; } = [];
}

/// <summary>A joint's point loads, one entry per pattern.</summary>
public sealed class SapJointForces
{
    public int ReturnCode { get; set; }
    public int Count { get; set; }
    public string[] Pattern { get; set; } = [];
    public string[] Csys { get; set; } = [];
    public double[] F1 { get; set; } = [];
    public double[] F2 { get; set; } = [];
    public double[] F3 { get; set; } = [];
    public double[] M1 { get; set; } = [];
    public double[] M2 { get; set; } = [];
    public double[] M3 { get; set; } = [];
}

/// <summary>A frame's end points.</summary>
public sealed class SapEnds
{
    public int ReturnCode { get; set; }
    public string I { get; set; } = "";
    public string J { get; set; } = "";
}

public sealed class SapText
{
    public int ReturnCode { get; set; }
    public string Value { get; set; } = "";
}

/// <summary>A frame's distributed loads: Rd1 and Rd2 relative, Val1 and Val2 at those ends.</summary>
public sealed class SapDistributedLoads
{
    public int ReturnCode { get; set; }
    public int Count { get; set; }
    public string[] Pattern { get; set; } = [];
    public string[] Csys { get; set; } = [];
    public int[] Type { get; set; } = [];
    public int[] Dir { get; set; } = [];
    public double[] Rd1 { get; set; } = [];
    public double[] Rd2 { get; set; } = [];
    public double[] Val1 { get; set; } = [];
    public double[] Val2 { get; set; } = [];
}

public sealed class SapNumber
{
    public int ReturnCode { get; set; }
    public double Value { get; set; }
}

/// <summary>A combination's terms: name, scale factor and whether the term is itself a combination.</summary>
public sealed class SapComboTerms
{
    public int ReturnCode { get; set; }
    public string[] Names { get; set; } = [];
    public double[] Sf { get; set; } = [];
    public bool[] IsCombo { get; set; } = [];
}

/// <summary>A frame's end releases, six flags at each end.</summary>
public sealed class SapReleases
{
    public int ReturnCode { get; set; }
    public bool[] I { get; set; } = [];
    public bool[] J { get; set; } = [];
}

/// <summary>Each case's status after the last analysis.</summary>
public sealed class SapCaseStatus
{
    public int ReturnCode { get; set; }
    public string[] Names { get; set; } = [];
    public int[] Status { get; set; } = [];
}

public sealed class SapFrameForces
{
    public int ReturnCode { get; set; }
    public int Count { get; set; }
    public string[] Obj { get; set; } = [];
    public string[] Case { get; set; } = [];
    public double[] P { get; set; } = [];
    public double[] V2 { get; set; } = [];
    public double[] V3 { get; set; } = [];
    public double[] T { get; set; } = [];
    public double[] M2 { get; set; } = [];
    public double[] M3 { get; set; } = [];
}

/// <summary>Joint results, a row of six values per joint and case: F1 F2 F3 M1 M2 M3, or U1 … R3.</summary>
public sealed class SapJointRows
{
    public int ReturnCode { get; set; }
    public int Count { get; set; }
    public string[] Obj { get; set; } = [];
    public string[] Case { get; set; } = [];
    public double[][] Values { get; set; } = [];
}

public sealed class SapModes
{
    public int ReturnCode { get; set; }
    public string[] Case { get; set; } = [];
    public double[] Period { get; set; } = [];
}

/// <summary>Base reactions, a row of Fx Fy Fz Mx My Mz per case.</summary>
public sealed class SapBaseReactions
{
    public int ReturnCode { get; set; }
    public string[] Case { get; set; } = [];
    public double[][] Values { get; set; } = [];
}

/// <summary>Steel design, a row per frame.</summary>
public sealed class SapDesignSummary
{
    public int ReturnCode { get; set; }
    public string[] Frame { get; set; } = [];
    public double[] Ratio { get; set; } = [];
    public int[] RatioType { get; set; } = [];
    public string[] Combo { get; set; } = [];
    public string[] Error { get; set; } = [];
    public string[] Warning { get; set; } = [];
}

/// <summary>A user-coefficient seismic pattern: Dir 1 for X, 2 for Y, 0 for none; Ecc signed by the +E or −E flag.</summary>
public sealed class SapUserCoefficient
{
    public int ReturnCode { get; set; }
    public int Dir { get; set; }
    public double Ecc { get; set; }
    public double C { get; set; }
    public double K { get; set; }
}

public sealed class SapModalRatios
{
    public int ReturnCode { get; set; }
    public string[] Case { get; set; } = [];
    public double[] Period { get; set; } = [];
    public double[] Ux { get; set; } = [];
    public double[] Uy { get; set; } = [];
    public double[] Rz { get; set; } = [];
}

/// <summary>Concrete beam design, a row per frame and station.</summary>
public sealed class SapConcreteBeams
{
    public int ReturnCode { get; set; }
    public string[] Frame { get; set; } = [];
    public double[] Location { get; set; } = [];
    public string[] TopCombo { get; set; } = [];
    public double[] TopArea { get; set; } = [];
    public string[] BotCombo { get; set; } = [];
    public double[] BotArea { get; set; } = [];
    public string[] VMajorCombo { get; set; } = [];
    public double[] VMajorArea { get; set; } = [];
    public double[] TLArea { get; set; } = [];
    public double[] TTArea { get; set; } = [];
    public string[] Error { get; set; } = [];
    public string[] Warning { get; set; } = [];
}

/// <summary>Concrete column design, a row per frame and station.</summary>
public sealed class SapConcreteColumns
{
    public int ReturnCode { get; set; }
    public string[] Frame { get; set; } = [];
    public int[] Option { get; set; } = [];
    public double[] Location { get; set; } = [];
    public string[] PMMCombo { get; set; } = [];
    public double[] PMMArea { get; set; } = [];
    public double[] PMMRatio { get; set; } = [];
    public string[] VMajorCombo { get; set; } = [];
    public double[] AVMajor { get; set; } = [];
    public string[] VMinorCombo { get; set; } = [];
    public double[] AVMinor { get; set; } = [];
    public string[] Error { get; set; } = [];
    public string[] Warning { get; set; } = [];
}

/// <summary>A frame's eight property modifiers.</summary>
public sealed class SapValues
{
    public int ReturnCode { get; set; }
    public double[] Values { get; set; } = [];
}

/// <summary>An area's uniform loads, one entry per pattern.</summary>
public sealed class SapAreaLoads
{
    public int ReturnCode { get; set; }
    public string[] Pattern { get; set; } = [];
    public string[] Csys { get; set; } = [];
    public int[] Dir { get; set; } = [];
    public int[] Dist { get; set; } = [];
    public double[] Value { get; set; } = [];
}

public sealed class ProgramInfo
{
    public int ReturnCode { get; set; }
    public string Name { get; set; } = "";
    public string Version { get; set; } = "";
    public string Level { get; set; } = "";
}
