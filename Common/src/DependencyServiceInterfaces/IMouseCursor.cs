/*
 * Lets shared code switch the pointer between arrow and hand cursors.
 */
namespace Common.DependencyServiceInterfaces
{
    public enum MouseCursorType
    {
        arrow,
        hand
    }

    public interface IMouseCursor
    {
        void SetCursor(MouseCursorType cursorType);
    }
}
