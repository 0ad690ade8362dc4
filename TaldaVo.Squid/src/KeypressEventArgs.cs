/*
 * Event data for one key event: a key code and its press type, both fixed by the constructor and
 * read-only afterward.
 */
using System;

namespace TaldaVo.Squid
    {
    public class KeypressEventArgs : EventArgs
        {
        public KeypressEventArgs(SquidKeyCode keyCode, KeyEventType keyPressType)
            {
            KeyCode = keyCode;
            KeyPressType = keyPressType;
            }
        public SquidKeyCode KeyCode { get; private set; }
        public KeyEventType KeyPressType { get; private set; }
        }
    }
