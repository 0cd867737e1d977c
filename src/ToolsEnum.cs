/// <summary>
/// Item data ids of the tools that scripts check by id.
/// </summary>
public enum ToolsEnum : ushort
{
    Hammer = 304,
}
