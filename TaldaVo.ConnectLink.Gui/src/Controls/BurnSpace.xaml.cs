/*
 * Draws a circular usage gauge. PercentFull splits a non-negative percentage into a main part
 * capped at 100 and an overflow remainder, then converts each part to degrees. It passes these to
 * FillAngle and OverflowFillAngle. Those two setters store the raw angle in their dependency
 * property, normalize it into the 0–360 range and push it to the burnSpaceWedge and overflowWedge
 * elements defined in the markup. The four color properties read and replace the public brush
 * fields, which the constructor fills with defaults before loading the markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for BurnSpace.xaml
    /// </summary>
    public partial class BurnSpace : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Backing store for FillAngle, defaulting to 90 degrees; it holds the value as passed to
        /// the setter, before normalization.
        /// </summary>
        public static readonly DependencyProperty FillAngleProperty =
            DependencyProperty.Register("FillAngle", typeof(double),
          typeof(BurnSpace),
          new FrameworkPropertyMetadata(
              90.0,
              FrameworkPropertyMetadataOptions.None
              ));

        /// <summary>
        /// Backing store for OverflowFillAngle, defaulting to 0, likewise holding the unnormalized
        /// angle.
        /// </summary>
        public static readonly DependencyProperty OverflowFillAngleProperty =
            DependencyProperty.Register("OverflowFillAngle", typeof(double),
          typeof(BurnSpace),
          new FrameworkPropertyMetadata(
              0.0,
              FrameworkPropertyMetadataOptions.None
              ));

        #endregion

        #region Data Members

        public SolidColorBrush BackgroundBrush;
        public SolidColorBrush UnusedSpaceBrush;
        public SolidColorBrush UsedSpaceBrush;
        public SolidColorBrush OverflowBrush;

        /// <summary>
        /// Percent shown by the main wedge, kept between 0 and 100 by the PercentFull setter.
        /// </summary>
        protected int m_percentFull = 25;
        /// <summary>
        /// Percent beyond 100, stored as the remainder modulo 100.
        /// </summary>
        protected int m_overflowPercent = 0;

        #endregion

        #region Constructors

        public BurnSpace()
        {
            BackgroundBrush = new SolidColorBrush(Colors.AntiqueWhite);
            UnusedSpaceBrush = new SolidColorBrush(Colors.Gray);
            UsedSpaceBrush = new SolidColorBrush(Colors.Firebrick);
            OverflowBrush = new SolidColorBrush(Colors.Red);
          
            InitializeComponent();
        }

        #endregion

        #region FillAngle

        /// <summary>
        /// The getter returns the stored raw angle, while the wedge receives a normalized copy.
        /// </summary>
        public double FillAngle
        {
            get { return (double)GetValue(FillAngleProperty); }
            set
            {
                double newValue = value;
                SetValue(FillAngleProperty, value);

                // Angles beyond a full turn keep their sign and lose whole turns: 370 becomes 10
                // and -400 becomes -40, while 720 becomes 0, so two full turns show an empty
                // wedge.
                if (Math.Abs(newValue) > 360)
                {
                    if (newValue >= 0)
                        newValue = newValue % 360D;
                    else
                        newValue = -(Math.Abs(newValue) % 360D);
                }
                // Negative angles become the equivalent positive one, so -40 draws as 320 and -360
                // as 0.
                if (newValue < 0)
                    newValue += 360D;
                
                // the Arc does not work when drawing a full circle. this if prevents this scenario
                if (newValue == 360)
                    newValue = 359.9;

                burnSpaceWedge.WedgeAngle = newValue;
            }
        }

        #endregion

        #region OverflowFillAngle

        /// <summary>
        /// Same normalization as FillAngle, applied to the overflow wedge; 108 passes through
        /// unchanged and 360 is drawn as 359.9.
        /// </summary>
        public double OverflowFillAngle
        {
            get { return (double)GetValue(OverflowFillAngleProperty); }
            set
            {
                double newValue = value;
                SetValue(OverflowFillAngleProperty, value);

                if (Math.Abs(newValue) > 360)
                {
                    if (newValue >= 0)
                        newValue = newValue % 360D;
                    else
                        newValue = -(Math.Abs(newValue) % 360D);
                }
                if (newValue < 0)
                    newValue += 360D;

                // the Arc does not work when drawing a full circle. this if prevents this scenario
                if (newValue == 360)
                    newValue = 359.9;

                overflowWedge.WedgeAngle = newValue;
            }
        }

        #endregion

        #region PercentFull

        [System.ComponentModel.Description("Sets the Percent Full")]
        [System.ComponentModel.Category("Values")]
        [System.ComponentModel.Browsable(true)]
        public int PercentFull
        {
            // Reports the main and overflow parts added together, so after setting 130 it reads
            // 100 + 30 = 130.
            get { return m_percentFull + m_overflowPercent; }
            set
            {
                // Zero is accepted and empties both wedges; only negative values throw.
                if (value < 0)
                {
                    // throw an exception/error
                    throw new ArgumentOutOfRangeException("BurnSpace.PercentFull setter - PercentFull property must be greater than 0.");
                }

                m_percentFull = value;
                // Setting 130 gives 100 in the main part and 30 in the overflow, while 100 itself
                // stays in the main part with no overflow.
                if (m_percentFull > 100)
                {
                    //set PercentFull to max 100, calculate overflow and set OverflowPercentFull
                    m_overflowPercent = m_percentFull % 100;
                    m_percentFull = 100;
                }
                else
                {
                    m_overflowPercent = 0;
                }

                // convert the % to an angle in the 360 degree circle
                FillAngle = 3.6 * m_percentFull;
                OverflowFillAngle = 3.6 * m_overflowPercent;

            }
        }

        #endregion

        #region BackgroundColor

        [System.ComponentModel.Description("Sets the Background Color")]
        [System.ComponentModel.Category("Values")]
        [System.ComponentModel.Browsable(true)]
        public System.Windows.Media.Color BackgroundColor
        {
            get { return BackgroundBrush.Color; }
            // Replaces the field with a new brush instead of changing the color of the existing
            // one; the other three color setters do the same.
            set { BackgroundBrush = new SolidColorBrush(value); }
        }

        #endregion

        #region UnusedSpaceColor

        [System.ComponentModel.Description("Sets the Unused Space Color")]
        [System.ComponentModel.Category("Values")]
        [System.ComponentModel.Browsable(true)]
        public System.Windows.Media.Color UnusedSpaceColor
        {
            get { return UnusedSpaceBrush.Color; }
            set { UnusedSpaceBrush = new SolidColorBrush(value); }
        }

        #endregion

        #region UsedSpaceColor

        [System.ComponentModel.Description("Sets the Used Space Color")]
        [System.ComponentModel.Category("Values")]
        [System.ComponentModel.Browsable(true)]
        public System.Windows.Media.Color UsedSpaceColor
        {
            get { return UsedSpaceBrush.Color; }
            set { UsedSpaceBrush = new SolidColorBrush(value); }
        }

        #endregion

        #region OverflowColor

        [System.ComponentModel.Description("Sets the Space Overflow Color")]
        [System.ComponentModel.Category("Values")]
        [System.ComponentModel.Browsable(true)]
        public System.Windows.Media.Color OverflowColor
        {
            get { return OverflowBrush.Color; }
            set { OverflowBrush = new SolidColorBrush(value); }
        }

        #endregion

    }
}
