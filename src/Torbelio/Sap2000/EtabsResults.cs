namespace Torbelio.Sap2000;

/// <summary>The base and the stories, bottom to top. Blank: no points and at most one story.</summary>
public sealed class EtabsStories
{
    public double Base { get; set; }
    public List<EtabsStory> Stories { get; set; } = new();
    public bool Blank { get; set; }
}

/// <summary>A story: its elevation, and its height from the story below.</summary>
public sealed class EtabsStory
{
    public string Name { get; set; } = "";
    public double Elevation { get; set; }
    public double Height { get; set; }
    public bool Master { get; set; }
    public string SimilarTo { get; set; } = "";
}

/// <summary>Each object's name with its label and story.</summary>
public sealed class EtabsLabels
{
    public int ReturnCode { get; set; }
    public string[] Names { get; set; } = [];
    public string[] Labels { get; set; } = [];
    public string[] Stories { get; set; } = [];
}

public sealed class EtabsDiaphragm
{
    public string Name { get; set; } = "";
    public bool SemiRigid { get; set; }
}

/// <summary>An area property; Kind is "slab", "wall", "deck" or "other", Shell the shell type's number.</summary>
public sealed class EtabsAreaProperty
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Material { get; set; } = "";
    public double Thickness { get; set; }
    public int Shell { get; set; }
}

/// <summary>A database table: its fields and rows, and the version an edit must name.</summary>
public sealed class EtabsTableData
{
    public int ReturnCode { get; set; }
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public string[] Fields { get; set; } = [];
    public List<string[]> Rows { get; set; } = new();

    /// <summary>
    /// The cell of the row under the field, matched without regard to case, or null when the field
    /// is null or missing: with fields Name and C, ("name") of ["EX", "0.1"] gives "EX" and ("K") null.
    /// </summary>
    public string? Get(string[] row, string? field)
    {
        if (field == null) return null;
        int i = Array.FindIndex(Fields, f => string.Equals(f, field, StringComparison.OrdinalIgnoreCase));
        return i >= 0 && i < row.Length ? row[i] : null;
    }
}

public sealed class EtabsTableInfo
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public int Import { get; set; }
    public bool Empty { get; set; }
}

/// <summary>How a table edit went: the return code, the counts and the short log.</summary>
public sealed class EtabsTableEdit
{
    public int ReturnCode { get; set; }
    public string Log { get; set; } = "";
    public int Fatal { get; set; }
    public int Errors { get; set; }
    public int Warnings { get; set; }
}

/// <summary>A modal case; Kind is "Eigen" or "Ritz".</summary>
public sealed class EtabsModalCase
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public int MaxModes { get; set; }
    public int MinModes { get; set; }
}

public sealed class EtabsPierDesign
{
    public string Story { get; set; } = "";
    public string Pier { get; set; } = "";
    public string Station { get; set; } = "";
    public string DesignType { get; set; } = "";
    public double ReinfPercent { get; set; }
    public double DCRatio { get; set; }
    public string Warning { get; set; } = "";
    public string Error { get; set; } = "";
}

public sealed class EtabsStoryDrift
{
    public string Story { get; set; } = "";
    public string Case { get; set; } = "";
    public string Step { get; set; } = "";
    public string Direction { get; set; } = "";
    public double Drift { get; set; }
    public string Label { get; set; } = "";
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
}

/// <summary>A pier's forces, F = P V2 V3 T M2 M3.</summary>
public sealed class EtabsPierForce
{
    public string Story { get; set; } = "";
    public string Pier { get; set; } = "";
    public string Case { get; set; } = "";
    public string Location { get; set; } = "";
    public double[] F { get; set; } = [];
}

/// <summary>A grid line of an unrotated system: Axis "X" or "Y", its ordinate shifted by the system's origin.</summary>
public sealed class EtabsGridLine
{
    public string Axis { get; set; } = "";
    public string Id { get; set; } = "";
    public double Ordinate { get; set; }
}
