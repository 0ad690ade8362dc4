namespace TaldaVo.ConnectLink.ImageEditor
{
	/// <summary>
	/// The editing tool chosen in the image editor, one per tool command of CommandLibrary.
	/// </summary>
	public enum ToolMode
	{
		None,
		Arrow,
		Pen,
		Text,
		RegionSelect,
		FreeTransform
	}
}
