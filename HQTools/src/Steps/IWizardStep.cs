using System;
using System.Windows.Controls;

namespace HQTools.Steps
{
    /// <summary>
    /// A page of the wizard; a step may replace Display internally and signals that through
    /// DisplayChanged.
    /// </summary>
    internal interface IWizardStep : IDisposable
    {
        UserControl Display { get;}

        event EventHandler<EventArgs> Back;
        event EventHandler<EventArgs> DisplayChanged;
        event EventHandler<EventArgs> Next;
        event EventHandler<EventArgs> Finish;
        event EventHandler<EventArgs> Restart;

        void Reset();
    }

    /// <summary>
    /// Position of a step in the wizard; First suppresses Back and Restart wiring.
    /// </summary>
    public enum WizardStepType
    {
        First,
        Middle,
        Last,
        // DBResetStep run as a contact-sync tool of its own: no Back or Restart.
        SyncContacts
    }
}
