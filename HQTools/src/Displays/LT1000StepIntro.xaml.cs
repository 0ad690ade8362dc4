/*
 * Wizard step page that turns four button clicks into four events, Back, Next, Skip and Restart.
 * Each event is raised with the control as sender and empty arguments, so the hosting wizard
 * decides what each click does.
 */
using System.Windows;
using System.Windows.Controls;

namespace HQTools.Displays
{
	/// <summary>
	/// Interaction logic for LT1000StepIntro.xaml
	/// </summary>
	public partial class LT1000StepIntro : UserControl
	{
		#region Events
        /// <summary>
        /// Clicks do nothing while no handler is attached, because each raiser checks the copied
        /// delegate for null first.
        /// </summary>
        public event System.EventHandler<System.EventArgs> Back;
        public event System.EventHandler<System.EventArgs> Next;
        public event System.EventHandler<System.EventArgs> Skip;
        public event System.EventHandler<System.EventArgs> Restart;
		#endregion Events

		#region Constructors
		/// <summary>
		/// Constructor for LT1000StepIntro Page.
		/// </summary>
		public LT1000StepIntro()
		{
			InitializeComponent();
		}
		#endregion Constructors

		#region Methods
		private void button_back_Click(object sender, RoutedEventArgs e)
		{
			onBack();
		}

		private void button_next_Click(object sender, RoutedEventArgs e)
		{
			onNext();
		}

		// Raise Back event.
		private void onBack()
		{
            // The delegate is copied to a local before the null check so the check and the call
            // use the same invocation list, even if a handler is removed in between.
            System.EventHandler<System.EventArgs> handler = Back;
			if(handler != null)
			{
				handler(this, System.EventArgs.Empty);
			}
		}

		// Raise Next event.
		private void onNext()
		{
            System.EventHandler<System.EventArgs> handler = Next;
			if(handler != null)
			{
				handler(this, System.EventArgs.Empty);
			}
		}

		// Raise Skip event.
		private void onSkip()
		{
            System.EventHandler<System.EventArgs> handler = Skip;
			if(handler != null)
			{
				handler(this, System.EventArgs.Empty);
			}
		}

		// Raise Restart event.
		private void onRestart()
		{
            System.EventHandler<System.EventArgs> handler = Restart;
			if(handler != null)
			{
				handler(this, System.EventArgs.Empty);
			}
		}

		private void button_skip_Click(object sender, RoutedEventArgs e)
		{
			onSkip();
		}

		private void button_startover_Click(object sender, RoutedEventArgs e)
		{
			onRestart();
		}
		#endregion Methods
	}
}
