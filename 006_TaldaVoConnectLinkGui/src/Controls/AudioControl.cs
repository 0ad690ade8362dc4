using TaldaVo.ConnectLink.MediaPlayer.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// The sound recorder under the name the program's windows use. Setting OutputSoundFile (to
    /// an empty string) drops the finished recording; the next recording sets it again.
    /// </summary>
    public class AudioControl : SoundRecorder
    {
        private string mOutputSoundFile;

        public AudioControl()
        {
            NewRecordingComplete += (sender, path) => mOutputSoundFile = null;
        }

        public new string OutputSoundFile
        {
            get { return mOutputSoundFile ?? base.OutputSoundFile; }
            set { mOutputSoundFile = value; }
        }
    }
}
