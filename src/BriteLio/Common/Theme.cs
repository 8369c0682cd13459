namespace BriteLio.Common;

/// <summary>
/// The product themes the service can run under.
/// </summary>
public enum Theme
{
    TP,
    OB,
    PaperCut,
    boc,
    TypeC,
    ProsOF,
    ProsXF,
    DAP,
}
