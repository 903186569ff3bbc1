using Torbelio.Structure;

namespace Torbelio.Structure.Detailing;

/// <summary>A named plan line: the name it carries and its two ends.</summary>
public sealed class PlanGrid
{
    /// <summary>The name the grid carries in the plan drawing. Null for a grid without a name.</summary>
    public string? Label { get; set; }
    /// <summary>One end of the line in plan coordinates (metres).</summary>
    public Point3 A { get; set; }
    /// <summary>
    /// The other end of the line.
    /// </summary>
    public Point3 B { get; set; }

    /// <summary>
    /// Both ends and the label are set through the properties after construction.
    /// </summary>
    public PlanGrid()
    {
    }
}
