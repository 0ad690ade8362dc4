using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TaldaVo.ConnectLink.Common.Products;

namespace ConnectLink.Instruction
{
    /// <summary>
    /// One page of a device update guide: what the user reads and sees, and the device action
    /// (StepActionHandler) that the Next button runs.
    /// </summary>
    public class InstructionStep
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        /// <summary>Web address of the step's picture, replaced by the cached file once it is downloaded.</summary>
        public string ImageLocation { get; set; }

        public string Action { get; set; }

        /// <summary>Step that follows; empty for the next one in the list.</summary>
        public string Next { get; set; }

        /// <summary>Step shown when the action fails; empty for the guide's first error step.</summary>
        public string Error { get; set; }

        /// <summary>"error" and "cancel" steps are only reached through a failure or a cancel.</summary>
        public string Type { get; set; }

        public bool IsComplete { get; set; }
    }

    /// <summary>
    /// The update guide of a product, sent by the update service with its update check
    /// (UpdateCheckVersionInfo.instructions):
    /// &lt;Instructions&gt;&lt;Step id="" title="" text="" image="" action="" next="" error="" type=""/&gt;...&lt;/Instructions&gt;.
    /// The guide walks the steps in order; a failed action leads to an error step, a cancelled update
    /// to the cancel step, and Back returns along the steps taken.
    /// </summary>
    public partial class Instruction
    {
        private readonly Stack<InstructionStep> _taken = new Stack<InstructionStep>();
        private InstructionStep _currentStep;

        /// <summary>Raised when another step is to be shown.</summary>
        public event EventHandler StepChanged;

        public Instruction()
        {
            Steps = new List<InstructionStep>();
        }

        public Instruction(Product product, string instructions, string versionUrl, object window) : this()
        {
            Product = product;
            VersionURL = versionUrl;
            if (!string.IsNullOrEmpty(instructions))
            {
                foreach (XElement step in XElement.Parse(instructions).Elements("Step"))
                {
                    Steps.Add(new InstructionStep
                    {
                        Id = (string)step.Attribute("id") ?? string.Empty,
                        Title = (string)step.Attribute("title") ?? string.Empty,
                        Text = (string)step.Attribute("text") ?? step.Value,
                        ImageLocation = (string)step.Attribute("image") ?? string.Empty,
                        Action = (string)step.Attribute("action") ?? string.Empty,
                        Next = (string)step.Attribute("next") ?? string.Empty,
                        Error = (string)step.Attribute("error") ?? string.Empty,
                        Type = ((string)step.Attribute("type") ?? string.Empty).ToLowerInvariant()
                    });
                }
            }
            _currentStep = Steps.FirstOrDefault(IsGuideStep);
        }

        public Product Product { get; set; }

        /// <summary>The update service's address of the update package.</summary>
        public string VersionURL { get; set; }

        /// <summary>Where the device was found (a drive or a device path), set by its actions.</summary>
        public object DevicePath { get; set; }

        public List<InstructionStep> Steps { get; private set; }

        public InstructionStep CurrentStep
        {
            get { return _currentStep; }
        }

        public bool IsLastStep
        {
            get { return _currentStep == null || FollowingStep(_currentStep) == null; }
        }

        /// <summary>The step whose action runs now (update firmware, read the device).</summary>
        public InstructionStep GetUpdateStep()
        {
            return _currentStep;
        }

        /// <summary>The current step is done: on to its next step.</summary>
        public void MoveNextStep()
        {
            if (_currentStep == null)
            {
                return;
            }
            _currentStep.IsComplete = true;
            MoveTo(FollowingStep(_currentStep), true);
        }

        public void MovePreviousStep(object window)
        {
            if (_taken.Count > 0)
            {
                MoveTo(_taken.Pop(), false);
            }
        }

        public void MoveErrorStep(object window)
        {
            InstructionStep error = Find(_currentStep != null ? _currentStep.Error : null) ?? Steps.FirstOrDefault(s => s.Type == "error");
            ShowGuide(window);
            MoveTo(error, true);
        }

        public void MoveCancelStep(object window)
        {
            ShowGuide(window);
            MoveTo(Steps.FirstOrDefault(s => s.Type == "cancel"), true);
        }

        /// <summary>The steps after the current one are to be done again.</summary>
        public void ResetNextSteps()
        {
            int index = Steps.IndexOf(_currentStep);
            foreach (InstructionStep step in Steps.Skip(index + 1))
            {
                step.IsComplete = false;
            }
        }

        /// <summary>The update window shows its guide again instead of an update control.</summary>
        partial void ShowGuide(object window);

        private static bool IsGuideStep(InstructionStep step)
        {
            return step.Type != "error" && step.Type != "cancel";
        }

        private InstructionStep Find(string id)
        {
            return string.IsNullOrEmpty(id) ? null : Steps.FirstOrDefault(s => s.Id == id);
        }

        private InstructionStep FollowingStep(InstructionStep step)
        {
            return Find(step.Next) ?? Steps.Skip(Steps.IndexOf(step) + 1).FirstOrDefault(IsGuideStep);
        }

        private void MoveTo(InstructionStep step, bool remember)
        {
            if (step == null)
            {
                return;
            }
            if (remember && _currentStep != null)
            {
                _taken.Push(_currentStep);
            }
            _currentStep = step;
            StepChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
