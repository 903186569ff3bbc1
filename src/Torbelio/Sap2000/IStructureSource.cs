namespace Torbelio.Sap2000;

/// <summary>A program the structure is read from.</summary>
public interface IStructureSource
{
    /// <summary>Reads the model's structure, with the design when asked: a Torbelio.Structure.StructureModel.</summary>
    object ReadStructure(bool design);
}
