/*
 * Immutable event data pairing the player's new and previous states, raised by the player on every
 * state change. It derives from the WPF RoutedEventArgs but is passed through an ordinary
 * EventHandler.
 */
using System.Windows;

namespace TaldaVo.Media
{
    public class MediaPlayerStateChangedEventArgs : RoutedEventArgs
    {
        private readonly MediaPlayerState m_newPlayerState;
        private readonly MediaPlayerState m_previousPlayerState;

        public MediaPlayerStateChangedEventArgs(MediaPlayerState newPlayerState, MediaPlayerState previousPlayerState)
        {
            m_newPlayerState = newPlayerState;
            m_previousPlayerState = previousPlayerState;
        }

        public MediaPlayerState NewPlayerState
        {
            get { return m_newPlayerState; }
        }

        public MediaPlayerState PreviousPlayerState
        {
            get { return m_previousPlayerState; }
        }
    }
}
