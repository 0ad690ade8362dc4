using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// Interaction logic for LevelMeter.xaml.
    /// </summary>
    public partial class LevelMeter : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the LevelMeter class.
        /// </summary>
        public LevelMeter()
        {
            // Bindings in the XAML resolve against this control's own Level and IsRecording.
            // Setting DataContext here replaces any DataContext the control would otherwise
            // inherit from its parent.
            this.InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// Level is a short and defaults to 0 until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register("Level", typeof(short), typeof(LevelMeter),
            new FrameworkPropertyMetadata((short)0));

        /// <summary>
        /// Gets or sets the Level value.
        /// </summary>
        public short Level
        {
            get { return (short)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        /// <summary>
        /// IsRecording defaults to false, so the meter starts out in the not-recording state.
        /// </summary>
        public static readonly DependencyProperty IsRecordingProperty =
            DependencyProperty.Register("IsRecording", typeof(bool), typeof(LevelMeter),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the IsRecording value.
        /// </summary>
        public bool IsRecording
        {
            get { return (bool)GetValue(IsRecordingProperty); }
            set { SetValue(IsRecordingProperty, value); }
        }
    }
}
