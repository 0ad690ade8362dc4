using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ConnectLink.Instruction
{
    /// <summary>
    /// Shows the update guide of UpdateInstructionWindow one step at a time. Next runs the step's device
    /// action (StepActionHandler) and goes on when it succeeded, or to the guide's error step when not.
    /// </summary>
    public partial class InstructionGuide : UserControl
    {
        private readonly StepActionHandler _actions = new StepActionHandler();
        private Instruction _instruction;

        public InstructionGuide()
        {
            InitializeComponent();
            _actions.StepActionPerformed += Actions_StepActionPerformed;
        }

        public void SetInstructions(Instruction instruction)
        {
            if (_instruction != null)
            {
                _instruction.StepChanged -= Instruction_StepChanged;
            }
            _instruction = instruction;
            _instruction.StepChanged += Instruction_StepChanged;
            ShowStep();
        }

        private void Instruction_StepChanged(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ShowStep));
                return;
            }
            ShowStep();
        }

        private void ShowStep()
        {
            InstructionStep step = _instruction.CurrentStep;
            tbTitle.Text = step != null ? step.Title : string.Empty;
            tbText.Text = step != null ? step.Text : string.Empty;
            imgStep.Source = step != null && File.Exists(step.ImageLocation)
                ? new BitmapImage(new Uri(Path.GetFullPath(step.ImageLocation)))
                : null;
            btnNext.Visibility = _instruction.IsLastStep ? Visibility.Collapsed : Visibility.Visible;
            btnDone.Visibility = _instruction.IsLastStep ? Visibility.Visible : Visibility.Collapsed;
            btnNext.IsEnabled = true;
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            InstructionStep step = _instruction.CurrentStep;
            if (step == null || string.IsNullOrEmpty(step.Action))
            {
                _instruction.MoveNextStep();
                return;
            }
            btnNext.IsEnabled = false;
            _actions.PerformStepAction(Window.GetWindow(this), _instruction, step.Action);
        }

        private void BtnBack_OnClick(object sender, RoutedEventArgs e)
        {
            _instruction.MovePreviousStep(Window.GetWindow(this));
        }

        /// <summary>A device found by its step is kept for the steps after it.</summary>
        private void Actions_StepActionPerformed(object sender, StepActionHandler.StepResultValues e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.ResultType == StepActionHandler.StepActionResult.Complete)
                {
                    if (e.ResultData != null)
                    {
                        _instruction.DevicePath = e.ResultData;
                    }
                    _instruction.MoveNextStep();
                }
                else
                {
                    _instruction.MoveErrorStep(Window.GetWindow(this));
                }
                btnNext.IsEnabled = true;
            }));
        }
    }
}
