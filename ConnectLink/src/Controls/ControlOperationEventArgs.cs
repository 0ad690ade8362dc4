/*
 * Bundles a video capture device, an audio input device and a Squid into routed event arguments;
 * the values are set once in the constructor and are read-only afterwards.
 */
using System.Windows;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.Squid;

namespace ConnectLink.Controls
{
  public class ControlOperationEventArgs : RoutedEventArgs
  {
    /// <summary>
    /// Arguments are stored as given with no null check, so handlers may receive null devices.
    /// </summary>
    public ControlOperationEventArgs( VideoCaptureDevice videoDevice, AudioInputDevice audioDevice, Squid squid )
    {
      this.VideoDevice = videoDevice;
      this.AudioDevice = audioDevice;
      this.SquidDevice = squid;
    }

    public VideoCaptureDevice VideoDevice
    {
      get; private set;
    }

    public AudioInputDevice AudioDevice
    {
      get; private set;
    }

    public Squid SquidDevice
    {
      get; private set;
    }
  }
}
