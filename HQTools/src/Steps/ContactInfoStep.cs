/*
 * Runs a two-page contact-info step: the registered-user page comes first and the
 * default-inspector page second, and both pages feed their buttons into the same three handlers.
 * Which page is current is held only in Display, so onNext and onPrev compare it with the two
 * fields to decide whether to move inside the step (raising DisplayChanged) or to pass Back or
 * Next out to the wizard. Restart from either page is forwarded unchanged.
 */
using System;
using System.Windows.Controls;
using HQTools.Displays;

namespace HQTools.Steps {
	class ContactInfoStep : IWizardStep {

		public UserControl Display { get; private set; }

		public event EventHandler<EventArgs> Back;

		public event EventHandler<EventArgs> DisplayChanged;

		public event EventHandler<EventArgs> Next;

		public event EventHandler<EventArgs> Restart;

		public event EventHandler<EventArgs> Finish;

		public bool ShowNext { get; set; }
		public bool ShowBack { get; set; }
		public bool ShowReset { get; set; }

		private readonly ContactInfoDisplay m_registrationInfoDisplay;
		private readonly ContactInfoDisplay m_inspectorInfoDisplay;

		public ContactInfoStep() {
			m_registrationInfoDisplay = new ContactInfoDisplay(ContactInfoDisplay.ContactInfoDisplayType.RegisteredUser);
			m_registrationInfoDisplay.Next += onNext;
			m_registrationInfoDisplay.Back += onPrev;
			m_registrationInfoDisplay.Restart += onRestart;

            m_inspectorInfoDisplay = new ContactInfoDisplay(ContactInfoDisplay.ContactInfoDisplayType.DefaultInspector);
			m_inspectorInfoDisplay.Next += onNext;
			m_inspectorInfoDisplay.Back += onPrev;
			m_inspectorInfoDisplay.Restart += onRestart;

			// Starting on the registration page is what makes the first Back leave the step and
			// the first Next move to the inspector page.
			Display = m_registrationInfoDisplay;
		}

		public void Reset() { }

		public void Dispose() {
			if(m_registrationInfoDisplay != null) {
				m_registrationInfoDisplay.Next -= onNext;
				m_registrationInfoDisplay.Back -= onPrev;
				m_registrationInfoDisplay.Restart -= onRestart;
			}

			if(m_inspectorInfoDisplay != null) {
				m_inspectorInfoDisplay.Next -= onNext;
				m_inspectorInfoDisplay.Back -= onPrev;
				m_inspectorInfoDisplay.Restart -= onRestart;
			}
		}

		void onRestart(object sender, EventArgs e) {
			EventHandler<EventArgs> handler = Restart;
			if(handler != null) { handler(sender, e); }
		}

		/// <summary>
		/// Next on the registration page swaps to the inspector page and notifies; only Next on the
		/// inspector page leaves the step, passing the page on as sender. If Display is neither
		/// page, nothing happens.
		/// </summary>
		void onNext(object sender, EventArgs e)
        {
            if (Display == m_registrationInfoDisplay)
            {
                Display = m_inspectorInfoDisplay;
                onDisplayChanged();
            }
            else if (Display == m_inspectorInfoDisplay)
			{
                EventHandler<EventArgs> handler = Next;
                if (handler != null) { handler(sender, e); }
			}
		}

        /// <summary>
        /// Mirror of onNext: Back on the inspector page returns to the registration page, and Back
        /// on the registration page is raised to the wizard.
        /// </summary>
        void onPrev(object sender, EventArgs e)
        {
            if (Display == m_registrationInfoDisplay)
            {
                EventHandler<EventArgs> handler = Back;
                if (handler != null)
                {
                    handler(sender, e);
                }
            }
            else if (Display == m_inspectorInfoDisplay)
            {
                Display = m_registrationInfoDisplay;
                onDisplayChanged();
            }
        }

		/// <summary>
		/// Raised with this step as sender, unlike the forwarded events, which keep the page as
		/// sender.
		/// </summary>
		void onDisplayChanged() {
			EventHandler<EventArgs> handler = DisplayChanged;
			if(handler != null) { handler(this, EventArgs.Empty); }
		}
	}
}
