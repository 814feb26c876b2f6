/// <summary>
/// Saved state of an Originator, kept by the Caretaker for undo. Subclasses add the fields.
/// </summary>
public class Memento
{
}
