namespace ConnectLink.Instruction
{
    public partial class Instruction
    {
        partial void ShowGuide(object window)
        {
            if (window != null)
            {
                ShowGuideIn(window);
            }
        }

        /// <summary>
        /// Apart from ShowGuide, so that it is compiled only when a window is given: Mono, which runs the
        /// tests without a window, has no WPF to load UpdateInstructionWindow's base class from.
        /// </summary>
        private static void ShowGuideIn(object window)
        {
            var updateWindow = window as UpdateInstructionWindow;
            if (updateWindow != null)
            {
                updateWindow.RemoveInstruction();
            }
        }
    }
}
