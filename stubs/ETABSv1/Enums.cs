namespace ETABSv1;

// The enumerations the callers name, with only the members they name. The numbers are the stand-in's
// own; an int the caller casts to one of them that names no member is read as that member's absence.

public enum eUnits { kN_m_C = 1 }
public enum eForce { kN = 1 }
public enum eLength { m = 1, inch, ft, micron, mm, cm }
public enum eTemperature { C = 1 }
public enum eMatType { Steel = 1, Concrete, Rebar, ColdFormed, Tendon }
public enum eItemType { Objects = 1, Group }
public enum eItemTypeElm { ObjectElm = 1, GroupElm }
public enum eLoadPatternType { Dead = 1 }
/// <summary>A combination term: LoadCombo names a combination, any other value a load case.</summary>
public enum eCNameType { LoadCombo = 1 }
public enum eDiaphragmOption { DefinedDiaphragm = 1, Disconnect }
public enum eFileTypeIO { Text = 1 }
/// <summary>0 asks a name list for every case.</summary>
public enum eLoadCaseType { Modal = 1 }
public enum eFrameDesignOrientation { Other = 1, Column, Beam, Brace }
public enum eAreaDesignOrientation { Other = 1, Floor, Wall, Null }
public enum eShellType { ShellThin = 1, Membrane }
public enum eSlabType { Slab = 1 }
public enum eWallPropType { Specified = 1 }
public enum eDeckType { Filled = 1 }
public enum eFramePropType { General = 1, Rectangular, Circle, I, Box, Channel, Angle, DblAngle, Pipe, T, ConcreteTee }
