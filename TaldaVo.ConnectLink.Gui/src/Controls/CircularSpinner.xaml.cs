/*
 * Code-behind for a spinner control that looks up a storyboard resource from its XAML and starts
 * it during construction, so the spinner animates as soon as it is created; callers can stop and
 * restart it later.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for CircularSpinner.xaml
    /// </summary>
    public partial class CircularSpinner : UserControl
    {
        private Storyboard m_rotation;

        public CircularSpinner()
        {
            InitializeComponent();
            // Must run after InitializeComponent so the control's XAML resources are loaded.
            m_rotation = (Storyboard)FindResource("rotateAnimation");

            StartAnimation();
        }

        public void StartAnimation()
        {
            if (m_rotation != null)
            {
                m_rotation.Begin();
            }
        }

        public void StopAnimation()
        {
            if (m_rotation != null)
            {
                m_rotation.Stop();
            }
        }
    }
}
