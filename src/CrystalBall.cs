/// <summary>
/// Goal of crystal-ball levels: a droppable that counts when it drops off the board.
/// </summary>
public class CrystalBall : DroppableObject
{
}
