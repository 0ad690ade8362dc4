using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Gui.Wizard
{
  /// <summary>
  /// Owns the step list and the dialog, and acts as the dialog's DataContext. Title, CurrentStep
  /// and Steps are binding sources, so changes to them must raise PropertyChanged.
  /// </summary>
  public abstract class WizardRunner : INotifyPropertyChanged
  {
    public abstract string WizardName { get; }
    private WizardWindow m_wizardWindow;
    private ObservableCollection<IWizardStep> m_steps;
    private int m_currentStepNumber;
    private ClassLogger m_logger;
    private string m_title;

    #region Overridables
    /// <summary>
    /// This method is called so that the runner can set up his steps. Use SetupStep
    /// for each step. The WizardRunner maintains them in a list and executes a step
    /// by calling SetStartup(), ExecuteStep().
    /// </summary>
    protected abstract void SetupSteps();

    #endregion

    #region Utility
    /// <summary>
    /// Call this to execute the wizard. The prep work will be done for you. Your job
    /// is just to call it from the runner that's calling you.
    /// </summary>
    public void Run()
    {
      // Log this so people can know there wizard is running
      m_logger = new ClassLogger(LoggingLibrary.Gui, "WizardRunner");
      // m_logger is created here. The CreateLogEntry helpers therefore work only once Run has
      // started.
      m_logger.CreateLogEntry(ErrorSeverity.Debug, "Run", "Starting " + WizardName + " wizard", string.Empty);

      // Instantiate Wizard Objects
      m_steps = new ObservableCollection<IWizardStep>();
      // The window exists before SetupSteps runs, so SetupSteps may call SetDebugControl or
      // SetFinishEnabled.
      m_wizardWindow = new WizardWindow();
      m_wizardWindow.UserResponseIndicated += wizardWindow_userResponseIndicated;

      // Setup - and don't forget to invoke Runner setup so people can add steps
      SetupSteps();

      // Throws ArgumentOutOfRangeException if SetupSteps added no step.
      CreateLogEntry(ErrorSeverity.Debug, "Run", "Preparing to run " + m_steps[0].Header);
      // The field is set directly, without notifications, because the window is not bound yet.
      // setEnabled runs explicitly below.
      m_currentStepNumber = 0;

      setEnabled();

      showStepCountTitle();

      // Execute the wizard
      m_wizardWindow.DataContext = this;
      // Blocks until the window is hidden or closed. Every button response is processed during
      // this call.
      m_wizardWindow.ShowDialog();

      // Shutdown the wizard
      m_wizardWindow.UserResponseIndicated -= wizardWindow_userResponseIndicated;
      CleanUpSteps();
      m_wizardWindow.Close();
      // WizardWindow returns null after Run ends.
      m_wizardWindow = null;

      // Log this so people can know there wizard has ended
      m_logger.CreateLogEntry(ErrorSeverity.Debug, "Run", "Ending " + WizardName + " wizard", string.Empty);
    }

    private void showStepCountTitle()
    {
      // Shown one-based; index 0 of 3 steps gives "Step 1 of 3".
      m_title = string.Format("Step {0} of {1}", m_currentStepNumber + 1, m_steps.Count);
      OnPropertyChanged("Title");
    }

    public int NumberOfSteps
    {
      get { return m_steps.Count; }
    }

    /// <summary>
    /// Gets the current step object.
    /// </summary>
    public IWizardStep CurrentStep
    {
      get { return m_steps[m_currentStepNumber]; }
    }

    /// <summary>
    /// Gets the current step that the wizard is on. Offset by 1.
    /// </summary>
    public int CurrentStepNumber
    {
      // The getter is one-based, but the setter takes the zero-based index. Setting 2 selects the
      // third step, and the getter then returns 3.
      get { return m_currentStepNumber + 1; }
      protected set
      {
        if (m_currentStepNumber != value)
        {
          m_currentStepNumber = value;
          // Buttons are refreshed before the bindings are told about the new step.
          setEnabled();

          OnPropertyChanged("CurrentStepNumber");
          OnPropertyChanged("CurrentStep");
          showStepCountTitle();
        }
      }
    }

    /// <summary>
    /// Gets the step count title of the wizard.
    /// </summary>
    public string Title
    {
      get { return m_title; }
    }

    /// <summary>
    /// Gets the view steps so that a WizardView can bind to them.
    /// </summary>
    public ObservableCollection<IWizardStep> Steps
    {
      get { return m_steps; }
    }


    /// <summary>
    /// Gets Wizard window so that a WizardHost can display it.
    /// </summary>
    public WizardWindow WizardWindow
    {
      get { return m_wizardWindow; }
    }

    /// <summary>
    /// Overrides should call base so the list is emptied after the dialog returns.
    /// </summary>
    protected virtual void CleanUpSteps()
    {
      m_steps.Clear();
    }

    /// <summary>
    /// Sets the activity upper right content. This control content will be placed in the 
    /// upper right hand common area and is visible on all steps.
    /// </summary>
    /// <param name="control">Content to be displayed.</param>
    protected void SetDebugControl(Control control)
    {
      m_wizardWindow.SetDebugContent(control);
    }

    /// <summary>
    /// To be called from a step that must enable the Finish button to complete the wizard run.
    /// </summary>
    /// <param name="enabled">Enable or disable the finish button.</param>
    protected void SetFinishEnabled(bool enabled)
    {
      m_wizardWindow.SetFinishEnabled(enabled);
    }

    protected virtual void SetEnabledInternal()
    {
      m_wizardWindow.SetEnabled(EnableBack(), EnableForward());
    }

    /// <summary>
    /// This method is called internally to determine if the back button is enabled.
    /// You may implement this method to control flow through back button enablement.
    /// The default implementation disables it on the first step.
    /// </summary>
    /// <returns>True if the back button is enabled.</returns>
    protected virtual bool EnableBack()
    {
      // With a single step, both this and EnableForward return false.
      return m_currentStepNumber > 0;
    }
    /// <summary>
    /// This method is called internally to determine if the forward button is enabled.
    /// You may implement this method to control flow through forward button enablement.
    /// The default implementation disables it on the last step.
    /// </summary>
    /// <returns>True if the forward button is enabled.</returns>
    protected virtual bool EnableForward()
    {
      // On an empty list, Count - 1 is -1, so this is false.
      return m_currentStepNumber < m_steps.Count - 1;
    }

    private void setEnabled()
    {
      SetEnabledInternal();
    }

    #endregion

    #region LOGGING
    /// <summary>
    /// Creates a log entry given a severity, method name, and a message.
    /// </summary>
    /// <param name="severity">Severity of this log call.</param>
    /// <param name="methodName">Calling method name.</param>
    /// <param name="message">Message to log.</param>
    protected void CreateLogEntry(ErrorSeverity severity, string methodName, string message)
    {
      m_logger.CreateLogEntry(severity, methodName, message, string.Empty);
    }

    /// <summary>
    /// Creates a log entry given an exception, method name, and additional message.
    /// </summary>
    /// <param name="ex">Exception to log.</param>
    /// <param name="methodName">Calling method name.</param>
    /// <param name="message">Additional message to log.</param>
    protected void CreateLogEntry(Exception ex, string methodName, string message)
    {
      m_logger.CreateLogEntry(ex, methodName, message, string.Empty);
    }
    #endregion

    #region Wizard button handling
    /// <summary>
    /// This is the internal method implementation that can be overridden.
    /// Default: (Default should be taken in almost all instances)
    ///   Increment or decrement the current step accordingly
    ///   Hide the wizard window on cancel or finish.
    /// 
    /// Normal sequence of events is:
    ///   Back, Forward, Cancel, Finish
    /// </summary>
    /// <param name="response">The user response from the wizard.</param>
    protected virtual void ProcessResponseInternal(WizardWindow.UserResponse response)
    {
      // The bounds checks keep the index within 0..Count-1, even if an override enables a button
      // at either end.
      switch (response)
      {
        case WizardWindow.UserResponse.Back:
          if (m_currentStepNumber > 0)
          {
            CurrentStepNumber = m_currentStepNumber - 1;
          }
          break;
        case WizardWindow.UserResponse.Forward:
            if (m_currentStepNumber < m_steps.Count - 1)
            {
              CurrentStepNumber = m_currentStepNumber + 1;
            }
          break;
        case WizardWindow.UserResponse.Cancel:
          // Cancel only hides the window; Finish is not called. Hiding ends ShowDialog in Run.
          m_wizardWindow.Hide();
          break;
        case WizardWindow.UserResponse.Finish:
          // Finish runs while the window is still visible, then Hide ends ShowDialog.
          Finish();
          m_wizardWindow.Hide();
          break;
      }
    }
    #endregion

    /// <summary>
    /// Sets the back and forward buttons to be enabled or disabled.
    /// 
    /// You should not have to call this method explicitly. Instead, all you have to do
    /// is override EnableBack() or EnableForward() in your runner class to control whether
    /// the buttons are enabled or not. This method is also called automatically when you
    /// change the step.
    /// </summary>
    /// <param name="backEnabled"></param>
    /// <param name="forwardEnabled"></param>
    protected void SetBackForwardEnabled(bool backEnabled, bool forwardEnabled)
    {
      // These values hold only until the next step change, which recomputes them through
      // EnableBack and EnableForward.
      m_wizardWindow.SetEnabled(backEnabled, forwardEnabled);
    }

    protected virtual void Finish()
    {
    }

    /// <summary>
    /// Invoked to process the WizardWindow response.
    /// Development should NOT have to override ProcessResponse... Only override
    /// ProcessResponseInternal if needed.
    /// </summary>
    /// <param name="response">WizardWindow response.</param>
    private void ProcessResponse(WizardWindow.UserResponse response)
    {
      // Logged before processing, so the header names the step the response applies to.
      CreateLogEntry(ErrorSeverity.Debug, "ProcessResponse", string.Format("User responded {0} to step {1}.", response, CurrentStep.Header));
      ProcessResponseInternal(response);
    }

    private void wizardWindow_userResponseIndicated(object sender, System.Windows.RoutedEventArgs e)
    {
      // Only WizardResponseEventArgs carries a response; other args are ignored.
      var args = e as WizardResponseEventArgs;
      if (args != null)
        ProcessResponse(args.Response);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
