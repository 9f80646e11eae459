/*
 * Placement choices: first or last, or before or after a reference command.
 */
namespace ELREVIA.PackageDesigner
{
    public enum InsertionPosition
    {
        First,
        Last,
        Before,
        After
    }
}
