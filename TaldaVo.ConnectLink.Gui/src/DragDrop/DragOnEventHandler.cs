namespace TaldaVo.ConnectLink.Gui.DragDrop
{
    /// <summary>
    /// Handler of DragDropController's DragOn, DragOnLeave and DroppedOn events.
    /// </summary>
    public delegate void DragOnEventHandler(object sender, DragOnEventArgs e);
}
