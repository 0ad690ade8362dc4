/*
 * Lists key codes; Unknown comes first, so it is the default.
 */
namespace TaldaVo.Squid
{
	public enum SquidKeyCode
	{
		Unknown, AutologVideo, Browse, Camera, Down, LedBrightness, Left, Menu, Microphone, Play, Power, Right, Rotate, Select, Sonde, Text, UserVideo, Zero, Up
	}
}
