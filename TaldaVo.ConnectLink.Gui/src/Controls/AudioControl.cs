using TaldaVo.ConnectLink.Gui.Windows;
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

        /// <summary>
        /// The alert open about the end of a recording, which the remote's keys then work; null
        /// when none is open. (What opens it is not in the tree.)
        /// </summary>
        public Alert RecordEndedAlert { get; set; }

        public new string OutputSoundFile
        {
            get { return mOutputSoundFile ?? base.OutputSoundFile; }
            set { mOutputSoundFile = value; }
        }
    }
}
