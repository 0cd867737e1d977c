/// <summary>
/// Classifies the kinds of placement spot a piece of furniture can occupy.
/// </summary>
public enum FurniturePlaceType
{
    None,
    Rectangle,
    Square,
    RectangleTable,
    RoundTable,
    CompostBin,
    DecorFloorSquare,
    OnTable
}
