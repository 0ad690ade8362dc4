/*
 * Runs a wizard step in which the user watches a test video in simpler and simpler display modes
 * and accepts or rejects each one. The step starts at Advanced. If the user rejects Advanced, a
 * driver-update page is shown; from there the wizard's Advance moves on to Intermediate and Backup
 * returns to Advanced. Each change of step builds a new control, stores it as Content and raises
 * PropertyChanged("Content") so the host reloads it. The step also writes its progress to the
 * shared log display. It reports the result through VideoModeTestComplete, VideoModeTestChanged or
 * VideoModeTestFailed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TaldaVo.ConnectLink.Gui.Wizard;
using TaldaVo.ConnectLink.MediaPlayer;
using TaldaVo.ConnectLink.Common;
using System.Windows.Controls;
using System.Media;
using TaldaVo.ConnectLink.Common.Hardware;

namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
   public class VideoModeTest : IWizardStep, INotifyPropertyChanged
   {
      /// <summary>
      /// Holds either a VideoModeTestControl or a VideoDriverUpdateDisplay, and is exposed as
      /// Content.
      /// </summary>
      private Control m_control;
      private VideoConfigurationLogDisplay m_resultsControl;
      private readonly string m_videoPath;
      /// <summary>
      /// Decides both which control configureDisplay builds and how the Yes and No clicks are read.
      /// </summary>
      private StepType m_currentStep;

      /// <summary>
      /// AdvancedFailed shows only the driver page and has no video, so the Yes and No handlers do
      /// nothing in that state.
      /// </summary>
      public enum StepType
      {
         Advanced,
         AdvancedFailed,
         Intermediate,
         Basic
      }

      /// <summary>
      /// These are public delegate fields, not events, so subscribers attach with +=. Complete
      /// passes the accepted mode; Failed means the last available mode was rejected.
      /// </summary>
      public EventHandler<VideoModeCompleteEventArgs> VideoModeTestComplete;
      public EventHandler<EventArgs> VideoModeTestFailed;
      public EventHandler<EventArgs> VideoModeTestChanged;

      /// <summary>
      /// logDisplayControl is used at once, so it must not be null. configureDisplay runs first, so
      /// "Trying advanced display mode" is logged before "Testing video mode".
      /// </summary>
      public VideoModeTest(string videoPath, VideoConfigurationLogDisplay logDisplayControl)
      {
         m_resultsControl = logDisplayControl;
         m_videoPath = videoPath;
         m_currentStep = StepType.Advanced;
         configureDisplay();
         m_resultsControl.AddResult("Testing video mode ...");
      }

      public StepType CurrentStep
      {
         get { return m_currentStep; }
      }

      private void configureDisplay()
      {
         // Step values outside the enum leave the current control as it is.
         switch (m_currentStep)
         {
            case StepType.Advanced:
               configureDisplayMode (MediaDisplayMode.D3dImage);
               m_resultsControl.AddResult("Trying advanced display mode  ...");
               break;

            case StepType.AdvancedFailed:
               configureDriverUpdateDisplay();
               break;

            case StepType.Intermediate:
               configureDisplayMode(MediaDisplayMode.HostedWindow); 
               m_resultsControl.AddResult("Trying intermediate display mode  ...");
               break;

            case StepType.Basic:
               configureDisplayMode(MediaDisplayMode.SoftwareRendered);
               m_resultsControl.AddResult("Trying basic display mode  ...");
               break;

            default:
               break;
         }
      }

      /// <summary>
      /// Detaching first means the old control's buttons cannot call the handlers again after it is
      /// replaced.
      /// </summary>
      private void configureDisplayMode(MediaDisplayMode displayMode)
      {
         // clean up previous display
         cleanupControl();

         // setup new display
         setupVideoTestControl(displayMode);

         onPropertyChanged("Content");
      }

      private void configureDriverUpdateDisplay()
      {
         // clean up previous display
         cleanupControl();

         // setup new display
         setupDriverUpdateControl ();

         onPropertyChanged ("Content");
      }


      /// <summary>
      /// Only removes the button handlers. m_control is kept, so after a failure Content still
      /// returns the last control.
      /// </summary>
      private void cleanupControl()
      {
         if ((m_control != null) && (m_control is VideoModeTestControl))
         {
            VideoModeTestControl videoControl = m_control as VideoModeTestControl;

            videoControl.YesClicked -= videoControl_yesClicked;
            videoControl.NoClicked -= videoControl_noClicked;
         }
      }

      /// <summary>
      /// A mode other than the three listed gets no mode name, but its buttons are still wired.
      /// </summary>
      private void setupVideoTestControl(MediaDisplayMode displayMode)
      {
         m_control = new VideoModeTestControl(displayMode, m_videoPath);
         VideoModeTestControl videoControl = m_control as VideoModeTestControl;
         switch (displayMode)
         {
            case MediaDisplayMode.D3dImage:
               videoControl.SetModeName("Advanced");
               break;

            case MediaDisplayMode.HostedWindow:
               videoControl.SetModeName("Intermediate");
               break;

            case MediaDisplayMode.SoftwareRendered:
               videoControl.SetModeName("Basic");
               break;
         }
         videoControl.YesClicked += videoControl_yesClicked;
         videoControl.NoClicked += videoControl_noClicked;
      }

      /// <summary>
      /// Uses only the first adapter reported. If the list is null or empty, a placeholder named
      /// "unknown" is bound instead, so the page always has a DataContext.
      /// </summary>
      private void setupDriverUpdateControl()
      {
         ReadOnlyCollection<DriverData> driverData = Utilities.GetVideoDisplayAdapters();
         DriverData data = null;

         if ((driverData != null) && (driverData.Count > 0))
         {
            data = driverData[0];
         }
         else
         {
            data = new DriverData {Name = "unknown"};
         }

         m_control = new VideoDriverUpdateDisplay();
         VideoDriverUpdateDisplay driverDisplay = m_control as VideoDriverUpdateDisplay;
         driverDisplay.DataContext = data;
      }

      /// <summary>
      /// Called by the wizard's navigation. It restarts the Advanced test from any step.
      /// </summary>
      public void Backup()
      {
         m_currentStep = StepType.Advanced;
         configureDisplay();
      }

      /// <summary>
      /// Always moves to Intermediate, whatever the current step is. This is how the flow continues
      /// past the driver-update page.
      /// </summary>
      public void Advance()
      {
         m_currentStep = StepType.Intermediate;
         configureDisplay();
      }

      private void onVideoModeTestComplete(MediaDisplayMode mode)
      {
         // Copying the delegate to a local means a subscriber that detaches between the null check
         // and the call cannot cause a null call.
         EventHandler<VideoModeCompleteEventArgs> handler = VideoModeTestComplete;
         if (handler != null) handler(this, new VideoModeCompleteEventArgs(mode));
      }

      private void onVideoModeTestChanged()
      {
         EventHandler<EventArgs> handler = VideoModeTestChanged;
         if (handler != null) handler(this, EventArgs.Empty);
      }

      private void onVideoModeTestFailed()
      {
         EventHandler<EventArgs> handler = VideoModeTestFailed;
         if (handler != null) handler(this, EventArgs.Empty);
      }

      /// <summary>
      /// Example: No on Advanced logs the failure, moves to AdvancedFailed and shows the driver
      /// page. No on Intermediate goes on to Basic only when developer features are allowed;
      /// otherwise the test fails there. No on Basic always fails.
      /// </summary>
      void videoControl_noClicked(object sender, EventArgs e)
      {
         switch (m_currentStep)
         {
            case StepType.Advanced:
                  m_currentStep = StepType.AdvancedFailed;
                  m_resultsControl.AddResult("Advanced Mode Result:  FAILED");
                  configureDisplay();
                  onVideoModeTestChanged();
               break;

            case StepType.Intermediate:
               if (Utilities.IsAllowedDeveloperFeatures())
               {
                  m_currentStep = StepType.Basic;
                  m_resultsControl.AddResult("Intermediate Mode Result:  FAILED");
                  configureDisplay();
                  onVideoModeTestChanged();
               }
               else
               {
                  m_resultsControl.AddResult("Intermediate Mode Result:  FAILED");
                  cleanupControl();
                  onVideoModeTestFailed();
               }
               break;
               
            case StepType.Basic:
               m_resultsControl.AddResult("Basic Mode Result:  FAILED");
               cleanupControl();
               onVideoModeTestFailed();
               break;
         }
      }

      /// <summary>
      /// Yes reports the mode of the current step as the accepted mode. A Yes in AdvancedFailed is
      /// ignored.
      /// </summary>
      void videoControl_yesClicked(object sender, EventArgs e)
      {
         switch (m_currentStep)
         {
            case StepType.Advanced:
                  onVideoModeTestComplete(MediaDisplayMode.D3dImage);
               break;

            case StepType.Intermediate:
                  onVideoModeTestComplete(MediaDisplayMode.HostedWindow);
               break;

            case StepType.Basic:
                  onVideoModeTestComplete(MediaDisplayMode.SoftwareRendered);
               break;
         }
      }

      #region IWizardStep Members

      public string Header
      {
          get { return "Video Mode Test"; }
      }

      public string Description
      {
          get { return "Determines the video display capabilities of your system."; }
      }

      public Control Content
      {
          get { return m_control; }
      }

      public Control DebugContent
      {
          // This step has no debug view.
          get { return null; }
      }


      #endregion

      #region INotifyPropertyChanged Members
      public event PropertyChangedEventHandler PropertyChanged;

      private void onPropertyChanged(string propertyName)
      {
         PropertyChangedEventHandler handler = PropertyChanged;
         if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
      }
      #endregion
   }
}
