/// <summary>
/// Enumeration with two values: NotInited as zero, ForEveryUser as one.
/// </summary>
public enum SingleInstanceModes
{
    NotInited = 0,
    ForEveryUser = 1,
}
