/*
 * Wraps a license agreement page and forwards only its Next event to the wizard, keeping the page
 * as sender; Display always returns the one page made in the constructor.
 */
using System;
using System.Windows.Controls;
using HQTools.Displays;

namespace HQTools.Steps {
	class LicenseAgreementStep : IWizardStep {

		public UserControl Display {
			get { return m_agreement; }
		}
        public string WelcomeMsg;
        public string DescriptionMsg;

		readonly LicenseAgreementDisplay m_agreement;


		public LicenseAgreementStep() {
			m_agreement = new LicenseAgreementDisplay();
			m_agreement.Next += onNext;
		}

		public void Reset() { }

		public event EventHandler<EventArgs> Back;

		public event EventHandler<EventArgs> DisplayChanged;

		public event EventHandler<EventArgs> Next;

		public event EventHandler<EventArgs> Restart;

		public event EventHandler<EventArgs> Finish;

		public bool ShowNext { get; set; }

		public bool ShowBack { get; set; }

		public bool ShowReset { get; set; }

		public void Dispose() {
			if(m_agreement != null) {
				m_agreement.Next -= onNext;
			}
		}

		/// <summary>
		/// Passes the page through as sender rather than this step.
		/// </summary>
		void onNext(object sender, EventArgs e) {
			EventHandler<EventArgs> handler = Next;
			if(handler != null) { handler(sender, e); }
		}
	}
}
