namespace RenderingGeneric
{
    /// <summary>
    /// What the SelectionEngine needs from an object that can be picked with the mouse.
    /// </summary>
    public interface ISelectable
    {
        uint SelectionID { get; set; }
        int SelectionPass { get; set; }
        bool IsSelectable { get; set; }
        bool IsMouseOver { get; set; }

        void RenderForSelection(RenderingContext rc);
        void UnregisterSelectable();

        bool MouseMove(SelectableMouse3dEvent e);
        void MouseEnter();
        void MouseLeave();
        bool MouseDown(SelectableMouse3dEvent e);
        void MouseUp(SelectableMouse3dEvent e);
        void MouseClick(SelectableMouse3dEvent e);
    }
}
