/*
 * Wraps a single Finale page built from the given message and re-raises its Finish, Back and
 * Restart as this step's events, with this step as sender and null event arguments. Display stays
 * null until Reset is called, which sets it to that page.
 */
using System;
using System.Windows.Controls;
using HQTools.Displays;

namespace HQTools.Steps {
	class FinaleStep : IWizardStep {

		public UserControl Display { get; private set; }

		public event EventHandler<EventArgs> Back;

		public event EventHandler<EventArgs> DisplayChanged;

		public event EventHandler<EventArgs> Next;

		public event EventHandler<EventArgs> Finish;
		public event EventHandler<EventArgs> Restart;

		public bool ShowNext { get; set; }
		public bool ShowBack { get; set; }
		public bool ShowReset { get; set; }

		Finale m_finale;

		public FinaleStep(string msg) {
			m_finale = new Finale(msg);
			m_finale.Finish += m_finale_Finish;
			m_finale.Back += m_finale_Back;
			m_finale.Restart += m_finale_Restart;
		}

		void m_finale_Restart(object sender, EventArgs e) {
			if(Restart != null) {
				Restart(this, null);
			}
		}

		void m_finale_Back(object sender, EventArgs e) {
			if(Back != null) {
				Back(this, null);
			}
		}

		void m_finale_Finish(object sender, EventArgs e) {
			if(Finish != null) {
				Finish(this, null);
			}
		}

		/// <summary>
		/// Callers must call Reset before reading Display, since the constructor never assigns it.
		/// </summary>
		public void Reset() {
			Display = m_finale;
		}

		public void Dispose() {
			if(m_finale != null) {
				m_finale.Finish -= m_finale_Finish;
				m_finale.Back -= m_finale_Back;
				m_finale.Restart -= m_finale_Restart;
			}
		}
	}
}
