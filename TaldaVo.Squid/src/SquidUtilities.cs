/*
 * Turns raw tokens into enum values: key-name strings, single-character press and counter codes,
 * and a power-source byte. Each method is a self-contained lookup with no shared state, so the
 * calls can come in any order. Any input that is not matched maps to its enum's Unknown member
 * instead of throwing, so callers must check for Unknown themselves.
 */
namespace TaldaVo.Squid
    {
    public static class SquidUtilities
        {
        /// <summary>
        /// Matching is exact and case-sensitive, so "up" or " UP" falls through to Unknown; a null
        /// string matches no case and also returns Unknown.
        /// </summary>
        public static SquidKeyCode GetSquidKeyCode (string keyCodeString)
            {
            switch (keyCodeString)
                {
                case "AUTOVIDEO":
                    return SquidKeyCode.AutologVideo;
                case "BROWSE":
                    return SquidKeyCode.Browse;
                case "CAMERA":
                    return SquidKeyCode.Camera;
                case "DOWN":
                    return SquidKeyCode.Down;
                case "LEDBRIGHT":
                    return SquidKeyCode.LedBrightness;
                case "LEFT":
                    return SquidKeyCode.Left;
                case "MENU":
                    return SquidKeyCode.Menu;
                case "MIC":
                    return SquidKeyCode.Microphone;
                case "PLAY":
                    return SquidKeyCode.Play;
                case "POWER":
                    return SquidKeyCode.Power;
                case "RIGHT":
                    return SquidKeyCode.Right;
                case "ROTATE":
                    return SquidKeyCode.Rotate;
                case "SELECT":
                    return SquidKeyCode.Select;
                case "SONDE":
                    return SquidKeyCode.Sonde;
                case "TEXT":
                    return SquidKeyCode.Text;
                case "USERVIDEO":
                    return SquidKeyCode.UserVideo;
                case "ZERO":
                    return SquidKeyCode.Zero;
                case "UP":
                    return SquidKeyCode.Up;
                default:
                    return SquidKeyCode.Unknown;
                }
            }

        /// <summary>
        /// Only uppercase 'L' and 'S' are recognized; lowercase 'l' gives Unknown.
        /// </summary>
        public static KeyEventType GetKeyPressType (char keyPressChar)
            {
            if (keyPressChar == 'L')
                return KeyEventType.LongPress;
            else if (keyPressChar == 'S')
                return KeyEventType.ShortPress;
            else
                return KeyEventType.Unknown;
            }

        /// <summary>
        /// Any character other than uppercase 'A' or 'R', including the lowercase forms, returns
        /// Unknown.
        /// </summary>
        public static SquidCounterType GetCounterType (char counterTypeChar)
            {
            if (counterTypeChar == 'A')
                return SquidCounterType.Absolute;
            else if (counterTypeChar == 'R')
                return SquidCounterType.Relative;
            else
                return SquidCounterType.Unknown;
            }

        /// <summary>
        /// Only 0x00 and 0x01 are defined; for example, 0x02 or 0xFF returns Unknown and is not
        /// read as a bit flag.
        /// </summary>
        public static PowerSource GetPowerSource (byte sourceByte)
            {
            if (sourceByte == 0x00)
                return PowerSource.Battery;
            else if (sourceByte == 0x01)
                return PowerSource.Ac;
            else
                return PowerSource.Unknown;
            }
        }
    }
