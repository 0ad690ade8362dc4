namespace ConnectLink.Instruction
{
    public partial class Instruction
    {
        partial void ShowGuide(object window)
        {
            var updateWindow = window as UpdateInstructionWindow;
            if (updateWindow != null)
            {
                updateWindow.RemoveInstruction();
            }
        }
    }
}
