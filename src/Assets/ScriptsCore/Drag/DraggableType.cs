/// <summary>
/// Tells the two kinds of draggable object apart: arrow or card.
/// </summary>
public enum DraggableType
{
    Arrow,
    Card
}
