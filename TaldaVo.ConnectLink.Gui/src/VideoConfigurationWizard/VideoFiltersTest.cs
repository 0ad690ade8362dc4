/*
 * Holds an empty placeholder class with only a default constructor.
 */
namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
    public class VideoFiltersTest
    {
        public VideoFiltersTest() { }
    }
}
