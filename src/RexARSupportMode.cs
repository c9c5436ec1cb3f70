/// <summary>
/// What the AR checker found out about the device; Unknown until it has decided.
/// </summary>
public enum RexARSupportMode
{
    None,
    Unknown,
    NoARSupport,
    ARCoreSupported,
    ARKitSupported
}
