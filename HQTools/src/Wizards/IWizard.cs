/*
 * Declares a disposable wizard that moves forward and back through steps, exposes its current
 * control and reports display changes and finishing.
 */
using System;
using System.Windows.Controls;

namespace HQTools.Wizards
{
    internal interface IWizard : IDisposable
    {
        event EventHandler<EventArgs> DisplayChanged;
        event EventHandler<EventArgs> Finish;

        Control CurrentDisplay { get; }

        void LoadNextStep();

        void LoadPreviousStep();

        void Reset();
    }
}
