/// <summary>
/// Axis sets for random movement, from none to all three.
/// </summary>
public enum RandomMoveCoordinates
{
    None,
    XY,
    XZ,
    YZ,
    XYZ
}
