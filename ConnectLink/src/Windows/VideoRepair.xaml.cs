/*
 * Dialog that gathers the codec and frame rate for re-encoding a video. The caller runs
 * SetVideoFile before showing it, which reads the input's media info and prefills both combo boxes
 * from the first video stream. After the dialog closes, the caller reads the public Proceed,
 * FormatType and FramesPerSecond fields. Begin sets Proceed only for codec index 0 or 1; Close
 * always clears it.
 */
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Video;

namespace ConnectLink.Windows
{
	/// <span class='selflink'>
	/// Interaction logic for VideoRepair.xaml
	/// </span>
	public partial class VideoRepair : Window
	{
        /// <summary>
        /// These defaults stay in effect when Begin is not pressed or no frame rate is selected.
        /// </summary>
        public double FramesPerSecond = 30; 
 		public Transcoder.FormatType FormatType = Transcoder.FormatType.MPEG4;
		string m_inputFile;
		string m_outputFile;
		VideoFileInfo m_inputVideoInfo;
		public bool Proceed;
		public VideoRepair()
		{
			this.InitializeComponent();
			Proceed = false;
		}

		public void SetVideoFile( string inputFile, MetaData inputMetaData, string outputFile)
		{
			m_inputFile = inputFile;
			m_outputFile = outputFile;
			// Both lists start at their first entry, so that entry stays selected when no video
			// stream info is found.
			comboCodecs.SelectedIndex =	comboFramrates.SelectedIndex = 0;
			m_inputVideoInfo = null;
			
			// Get Original Video Information
			Utilities.GetVideoMediaInfo(m_inputFile, ref m_inputVideoInfo, inputMetaData);
			
			// Displays the original info of the video in the dialog box
			if (m_inputVideoInfo != null && m_inputVideoInfo.VideoStreams != null && m_inputVideoInfo.VideoStreams.Count > 0)
			{
				txtOriginalCodec.Text = m_inputVideoInfo.VideoStreams[0].FormatType.ToString();
				txtOriginalFramerate.Text = m_inputVideoInfo.VideoStreams[0].VideoInfo.FramesPerSecond.ToString();

                comboFramrates.SelectedItem = m_inputVideoInfo.VideoStreams[0].VideoInfo.FramesPerSecond.ToString();
				
				// Sets the Codec depending on what it is original
				if (m_inputVideoInfo.VideoStreams[0].FormatType == Transcoder.FormatType.MPEG4)
					comboCodecs.SelectedIndex = 0;

				else if (m_inputVideoInfo.VideoStreams[0].FormatType == Transcoder.FormatType.H_264)
					comboCodecs.SelectedIndex = 1;
			}
		}

		private void btnBegin_Click(object sender, RoutedEventArgs e)
		{
			Proceed = true;
			// Index 0 maps to MPEG4 and 1 to H_264, matching SetVideoFile. Any other index, such
			// as -1 with nothing selected, clears Proceed, but the frame rate is still read and
			// the window closes.
			switch (comboCodecs.SelectedIndex)
			{
				case 0:
					FormatType = Transcoder.FormatType.MPEG4;
					break;
				case 1:
					FormatType = Transcoder.FormatType.H_264;
					break;
				default :
					Proceed = false;
					break;
			}

		    // If parsing fails FramesPerSecond becomes 0; with no selection the current value is kept.
		    if (comboFramrates.SelectedValue != null)
		        double.TryParse(comboFramrates.SelectedValue.ToString(), out FramesPerSecond);
			
			Close();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Proceed = false;
			Close();
		}
	}
}
