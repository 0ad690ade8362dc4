/*
 * Drives a HID-attached device over a line-based ASCII command protocol. Each command goes out as
 * a 64-byte frame: a one-digit command id, a comma and the text, zero padding, a random byte and a
 * checksum, optionally re-encoded by SecurityManager. Incoming reports pass through
 * m_squidHid_reportAvailable, which checks the checksum and joins replies that span several
 * reports. Status echoes then go to HandleEchoNakPacket, and tagged data packets go to the
 * handlers in mCmdHandlers. A sender and the handlers meet through the shared m_commandEvents
 * table, where each pending id's CommandData carries an AutoResetEvent. Connect must run before
 * any command, because it subscribes to the HID events and resets the id counter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using TaldaVo.DeviceCommunications;

using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace TaldaVo.Squid
{
    public class Squid :
        IDisposable
    {
        // device identifiers constants
        public static ushort VENDOR_ID = 0x1C06;
        /// <summary>
        /// The three public ids are never read inside this class; they are static but not readonly,
        /// so any caller can reassign them.
        /// </summary>
        public static ushort PRODUCT_ID = 0x0110;
        public static ushort CAMERA_PRODUCT_ID = 0x0111;

        // general constants
        private const int WAIT_TIME_MS = 800;
        /// <summary>
        /// Command ids cycle from FIRST_COMMAND to MAX_COMMAND, 1 to 6, so at most six commands can
        /// be pending at once. An id travels as a single ASCII digit, and getCommandId turns one
        /// byte back into a number, so ids must stay below 10.
        /// </summary>
        private const byte MAX_COMMAND = 6;
        private const byte FIRST_COMMAND = 0x01;

        /// <summary>
        /// ASCII only: any non-ASCII character in a command string is encoded as '?'.
        /// </summary>
        private readonly Encoding m_encoding;

        /// <summary>
        /// Shared by every sender through addChksum, which locks on this instance because Random is
        /// not safe for concurrent use.
        /// </summary>
        private Random mRandomGenerator = new Random();

        // class members
        private readonly HidDevice m_squidHid;
        /// <summary>
        /// Pending commands keyed by id. Adds, removes and lookups take m_threadLockObject;
        /// getNextCommandId reads it under m_idLockObject instead. An entry stays here from send
        /// until removeCommandEvent runs.
        /// </summary>
        private readonly Dictionary<byte, CommandData> m_commandEvents;
        /// <summary>
        /// Next id to hand out; Connect resets it to FIRST_COMMAND.
        /// </summary>
        private byte m_nextCommand;
        private readonly Object m_idLockObject;
        private readonly Object m_threadLockObject;

        /// <summary>
        /// Reassembly state for a reply spanning several input reports. HandleIncomingPacket sets
        /// it when a packet declares more data than one report holds, and
        /// m_squidHid_reportAvailable counts, queues and joins the reports that follow. Only one
        /// split reply can be in progress at a time.
        /// </summary>
        private int m_expectedReports;
        private int m_receivedReports;
        private Queue<byte[]> m_savedReports;
        /// <summary>
        /// Held for the whole of m_squidHid_reportAvailable, so reassembly state and all packet
        /// handlers see one report at a time.
        /// </summary>
        private Object m_reportProcessingLock;
        /// <summary>
        /// Non-null only after Connect's protocol message got a SUCCEED echo. While set, outgoing
        /// formatted commands that require security are re-encoded, and incoming reports are
        /// decoded before their checksum is checked.
        /// </summary>
        private SecurityManager mDeviceSecurity;

        // events
        public event EventHandler<SquidResponseEventArgs> ResponseAvailable;
        /// <summary>
        /// KeyPressed is raised synchronously on the thread running the report handler, inside
        /// m_reportProcessingLock. ResponseAvailable and ReadErrorOccurred are queued to the thread
        /// pool instead, so their subscribers run on other threads and in no guaranteed order.
        /// </summary>
        public event EventHandler<KeypressEventArgs> KeyPressed;
        public event EventHandler<HidReadErrorEventArgs> ReadErrorOccurred;

        /// <summary>
        /// Performs no I/O. It registers one handler per three-letter reply tag; mCmdHandlers
        /// exists already because field initializers run before the constructor body.
        /// </summary>
        public Squid(HidDevice squidHid)
        {
            m_encoding = new ASCIIEncoding();
            m_squidHid = squidHid;
            m_commandEvents = new Dictionary<byte, CommandData>();
            m_idLockObject = new Object();
            m_threadLockObject = new Object();
            m_reportProcessingLock = new Object();
            m_savedReports = new Queue<byte[]>();

            mCmdHandlers["BAT"] = new HandleCmd(HandleBatteryCmd);
            mCmdHandlers["CAM"] = new HandleCmd(HandleCameraStatusCmd);
            mCmdHandlers["COT"] = new HandleCmd(HandleCounterTypeCmd);
            mCmdHandlers["COU"] = new HandleCmd(HandleCountDataCmd);
            mCmdHandlers["GPS"] = new HandleCmd(HandleGpsCmd);
            mCmdHandlers["KEY"] = new HandleCmd(HandleKeyCmd);
            mCmdHandlers["LED"] = new HandleCmd(HandleLedCmd);
            mCmdHandlers["MIC"] = new HandleCmd(HandleMicCmd);
            mCmdHandlers["ODO"] = new HandleCmd(HandleOdometerCmd);
            mCmdHandlers["REE"] = new HandleCmd(HandleReelInfoCmd);
            mCmdHandlers["SON"] = new HandleCmd(HandleSondeStatusCmd);
            mCmdHandlers["STA"] = new HandleCmd(HandleStatusInfoInfoCmd);
            mCmdHandlers["VER"] = new HandleCmd(HandleFirmwareVersionCmd);
            mCmdHandlers["EEP"] = new HandleCmd(HandleEepromStatusInfoCmd);
            mCmdHandlers["HRD"] = new HandleCmd(HandleHardwareVersionCmd);
            mCmdHandlers["SLA"] = new HandleCmd(HandleSlaveModeCmd);
            mCmdHandlers["EXP"] = new HandleCmd(HandleExternPowerCmd);
            mCmdHandlers["REC"] = new HandleCmd(HandleRecordLedStateCmd);
        }

        /// <summary>
        /// Empty; Dispose calls GC.SuppressFinalize, so it does not run for a disposed instance.
        /// </summary>
        ~Squid()
        {

        }

        public string DevicePath
        {
            get
            {
                if (m_squidHid != null)
                {
                    return m_squidHid.DevicePath;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Truncated to the first ten characters, so "ABCDEFGHIJKL" reads as "ABCDEFGHIJ". Connect
        /// passes the full untruncated serial to SecurityManager.
        /// </summary>
        public string DeviceSerialNumber
        {
            get
            {
                if (m_squidHid != null)
                {
                    if (m_squidHid.DeviceSerialNumber.Length > 10)
                    {
                        return m_squidHid.DeviceSerialNumber.Substring(0, 10);
                    }
                    else
                    {
                        return m_squidHid.DeviceSerialNumber;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Unlike DevicePath, this does not check m_squidHid for null.
        /// </summary>
        public bool IsConnected
        {
            get { return m_squidHid.IsConnected; }
        }

        /// <summary>
        /// Connects the Squid to the system via HID.
        /// </summary>
        public bool Connect()
        {
            // The return value reports only whether the secured protocol was set up. The HID stays
            // connected and usable for plain commands when it returns false.
            if (m_squidHid == null)
            {
                throw new Exception("No HID Device");
            }

            // Reconnecting first disconnects, which removes the handlers and drops pending
            // commands, so the subscriptions below are never doubled.
            if (IsConnected)
            {
                this.Disconnect();
            }


            // Handlers are attached before the device connects, so no report arriving right after
            // Connect is missed.
            m_squidHid.InputReportAvailable += m_squidHid_reportAvailable;
            m_squidHid.ReadErrorOccurred += m_squidHid_readErrorOccurred;

            m_nextCommand = FIRST_COMMAND;
            m_squidHid.Connect();

            // With an empty serial number the secured protocol is never tried, mDeviceSecurity
            // stays null and Connect returns false.
            if (!string.IsNullOrEmpty(m_squidHid.DeviceSerialNumber))
            {
                // try multiple times
                int retries = 2;
                // Up to two attempts, with a 200 ms pause after each failed one.
                while (retries > 0)
                {
                    retries--;
                    try
                    {
                        // Assigned before the message is sent, so the report handler already
                        // decodes the echo with it. It is cleared again if the attempt fails, and
                        // later traffic is then plain.
                        mDeviceSecurity = new SecurityManager(m_squidHid.DeviceSerialNumber);

                        byte id = getNextCommandId();
                        // Sent through sendRawCommand because the message is already a complete
                        // frame; it is not re-checksummed or re-encoded.
                        CommandData eventData = this.sendRawCommand(mDeviceSecurity.CreateProtocalMessage(id), id, true);

                        if (eventData != null)
                        {
                            this.removeCommandEvent(eventData);
                            return true;
                        }
                        else
                        {
                            Trace.WriteLine("Failed to change protocal");
                            mDeviceSecurity = null;
                        }

                        System.Threading.Thread.Sleep(200);
                    }
                    catch (Exception x)
                    {
                        Trace.WriteLine("Failed to change protocal: " + x.Message);
                        mDeviceSecurity = null;
                        System.Threading.Thread.Sleep(200);
                    }
                    
                }
            }

            if (mDeviceSecurity == null)
            {
                return false;
            }
            return true;
        }

        public bool IsSecurityEnabled
        {
            get
            {
                return mDeviceSecurity != null;
            }

        }

        /// <summary>
        /// Disconnects the Squid from the system.
        /// </summary>
        public void Disconnect()
        {
            // Closes every pending command's event and clears the table, so all ids are free for
            // the next Connect.
            if (m_squidHid != null)
            {
                m_squidHid.Disconnect();
                m_squidHid.ReadErrorOccurred -= m_squidHid_readErrorOccurred;
                m_squidHid.InputReportAvailable -= m_squidHid_reportAvailable;
            }

            if (m_commandEvents != null)
            {
                foreach (KeyValuePair<byte, CommandData> kvp in m_commandEvents)
                {
                    if (kvp.Value.ResetEvent != null)
                    {
                        kvp.Value.ResetEvent.Close();
                    }
                }
                m_commandEvents.Clear();
            }
        }

        /// <summary>
        /// Shuts down the Squid system.
        /// </summary>
        public void Shutdown()
        {   
            // Sent without waiting for data; whether the echo arrived is not checked.
            this.sendFormattedCommand("ShutDown\n",false);
        }

        public bool CancelPowerOff(uint waitDelay)
        {
            // Clamped to one digit, so 15 is sent as "WaitbeforeShdn,9\n". Returns true only when
            // the device echoed SUCCEED.
            if (waitDelay > 9)
            {
                waitDelay = 9;
            }

            CommandData eventData = this.sendFormattedCommand(string.Format("WaitbeforeShdn,{0}\n", waitDelay), false);
            if (eventData == null)
            {
                return false;
            }

            removeCommandEvent(eventData);
            return true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Disconnect runs before the device is disposed, so the event handlers are detached
            // from a live object.
            this.Disconnect();

            if (m_squidHid != null)
            {
                m_squidHid.Dispose();
            }

            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Forwarded from the HID layer; onReadErrorOccurred moves delivery to the thread pool.
        /// </summary>
        private void m_squidHid_readErrorOccurred(object sender,HidReadErrorEventArgs e)
        {
            this.onReadErrorOccurred(e);
        }

        /// <summary>
        /// Every getter follows the same steps. sendFormattedCommand returns once the echo says
        /// SUCCEED. The getter then waits up to WAIT_TIME_MS again for the data handler's signal,
        /// so the worst case is about 1600 ms, and it removes the entry whatever the outcome. A
        /// timeout or failure yields 0 here, which cannot be told apart from a real reading of 0.
        /// </summary>
        public int GetBatteryLevel()
        {
            string command = string.Empty;
            command = "GetBattery\n";

            int batteryLevel = 0;

            CommandData eventData = this.sendFormattedCommand(command,true);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        byte[] data = (byte[])eventData.Data;
                        // HandleBatteryCmd stores the raw payload. The first two bytes are read in
                        // machine byte order, so on a little-endian host 0x4B 0x00 gives 75.
                        batteryLevel = BitConverter.ToInt16(getShortBytes(data, 0), 0);
                    }
                }
                this.removeCommandEvent(eventData);
            }

            return batteryLevel;
        }

        public SquidCounterType GetCounterType()
        {
            string command = string.Empty;
            command = "GetCounterType\n";

            // Stays Unknown on a missing echo or data timeout. The value comes from
            // HandleCounterTypeCmd, answering the COT tag.
            SquidCounterType counterType = SquidCounterType.Unknown;

            CommandData eventData = this.sendFormattedCommand(command, true);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        counterType = (SquidCounterType)eventData.Data;
                    }
                }
                this.removeCommandEvent(eventData);
            }
            return counterType;
        }

        public SquidCommMode GetCommMode()
        {
            // Filled by HandleSlaveModeCmd, which answers the SLA tag with MASTER or SLAVE text.
            SquidCommMode commMode = SquidCommMode.Unknown;
            CommandData eventData = this.sendFormattedCommand("GetCommMode\n", true);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        commMode = (SquidCommMode)eventData.Data;
                    }
                }
                this.removeCommandEvent(eventData);
            }

            return commMode;
        }

		public SquidDeviceState GetDeviceState(SquidDevice device)
        {
            string command = string.Empty;
            // CAM, MIC, SON and REC replies answer these four commands. For any other SquidDevice
            // value the command stays empty, so only the id and a comma are sent.
            switch (device)
            {
                case SquidDevice.Camera:
                    command = "GetCamera\n";
                    break;
                case SquidDevice.Microphone:
                    command = "GetMic\n";
                    break;
                case SquidDevice.Sonde:
                    command = "GetSonde\n";
                    break;
                case SquidDevice.RecordLed:
                    command = "GetRecordLed\n";
                    break;
            }

            SquidDeviceState deviceState = SquidDeviceState.Unknown;

            CommandData eventData = this.sendFormattedCommand(command,true);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        deviceState = (SquidDeviceState)eventData.Data;
                    }
                }
                this.removeCommandEvent(eventData);
            }

            return deviceState;
        }

        public string GetFirmwareVersion()
        {
            string command = string.Empty;
            command = "GetVersion\n";

            string firmwareVersion = "Unknown";

            CommandData eventData = this.sendFormattedCommand(command,true);

            if (eventData != null)
            {
                // Two Trace messages tell the failure points apart: no SUCCEED echo, or an echo
                // without version data in time.
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS) && eventData.Data != null)
                {
                    firmwareVersion = (string)eventData.Data;
                }
                else
                {
                    Trace.WriteLine("Version response not received in time for device. Response timed out.");
                }
                
                this.removeCommandEvent(eventData);
            }
            else
            {
                Trace.WriteLine("Version response not received in time for device. ACK timed out.");
            }
            return firmwareVersion;
        }

        public SquidInfo GetReelInfo()
        {
            string command = string.Empty;
            command = "GetReelInfo\n";

            // A default SquidInfo is returned when no reel data arrives.
            SquidInfo squidInfo = new SquidInfo();

            CommandData eventData = this.sendFormattedCommand(command,true);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        squidInfo = (SquidInfo)eventData.Data;
                    }
                }
                this.removeCommandEvent(eventData);
            }
            return squidInfo;
        }

        public PowerSource GetPowerSource()
        {
            // HandleExternPowerCmd maps CONNECT to Ac and DISCONNECT to Battery.
            PowerSource powerSource = PowerSource.Unknown; ;
            CommandData eventData = this.sendFormattedCommand("GetExtPower\n", true);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        powerSource = (PowerSource)eventData.Data;
                    }
                }
                this.removeCommandEvent(eventData);
            }
            return powerSource;
        }

        public short GetLedBrightnessPercentage()
        {
            string command = string.Empty;
            command = "GetLed\n";
            // -1 means no usable answer. The device reports a zero-based level and
            // getBrightnessLevel adds one, so a reply of "49" returns 50.
            short percentage = -1;

            CommandData eventData = this.sendFormattedCommand(command,true);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        percentage = (short)eventData.Data;
                    }
                }
                this.removeCommandEvent(eventData);
            }
            return percentage;
        }

        public SquidStatusType GetStatus()
        {
            string command = string.Empty;
            command = "GetStatus\n";
            // Stays Unknown on a missing reply; decodeStatus maps the status byte.
            SquidStatusType squidStatus = SquidStatusType.Unknown;

            CommandData eventData = this.sendFormattedCommand(command,true);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        squidStatus = (SquidStatusType)eventData.Data;
                    }
                }
                this.removeCommandEvent(eventData);
            }

            return squidStatus;
        }

        public void Reset()
        {
        }

        public void SetCameraState(SquidDeviceState state)
        {
            // The enum name is uppercased into the command, so On becomes "SetCamera,ON\n".
            // Success means only that the device echoed SUCCEED; no state data is awaited.
            string command = string.Format("SetCamera,{0}\n",state.ToString().ToUpper()) ;

            CommandData eventData = this.sendFormattedCommand(command, false);

            if (eventData == null)
            {
                // The exception names CameraOff only for Off. On and any other value report
                // CameraOn.
                switch (state)
                {
                    case SquidDeviceState.On:
                    default:
                        throw new SquidCommandFailedException(SquidCommand.CameraOn);
                    case SquidDeviceState.Off:
                        throw new SquidCommandFailedException(SquidCommand.CameraOff);
                }

            }
            removeCommandEvent(eventData);
        }

        public void SetRecordLedState(SquidDeviceState state)
        {
            string command = string.Format("SetRecordLed,{0}\n", state.ToString().ToUpper());

            CommandData eventData = this.sendFormattedCommand(command, false);

            if (eventData == null)
            {
                switch (state)
                {
                    case SquidDeviceState.On:
                    default:
                        throw new SquidCommandFailedException(SquidCommand.RecordLedOn);
                    case SquidDeviceState.Off:
                        throw new SquidCommandFailedException(SquidCommand.RecordLedOff);
                }

            }
            removeCommandEvent(eventData);
        }

        public void SetCounterType(SquidCounterType counterType)
        {
            string command = "SetCounterType,";
            // Values other than Absolute and Relative leave the command as "SetCounterType," with
            // no value and no newline.
            switch (counterType)
            {
                case SquidCounterType.Absolute:
                    command += "A\n";
                    break;

                case SquidCounterType.Relative:
                    command += "R\n";
                    break;
            }

            CommandData eventData = this.sendFormattedCommand(command, false);

            if (eventData == null)
            {
                switch (counterType)
                {
                    case SquidCounterType.Absolute:
                        throw new SquidCommandFailedException(SquidCommand.CounterTypeAbsolute);
                    case SquidCounterType.Relative:
                    default:
                        throw new SquidCommandFailedException(SquidCommand.CounterTypeRelative);
                }

            }
            removeCommandEvent(eventData);
        }

        public void SetCommMode(SquidCommMode commMode)
        {
            string command;
            // Slave maps to the online command. Master and every other value map to the offline
            // command.
            switch (commMode)
            {
                case SquidCommMode.Slave:
                    command = "SetOnlineMode\n";
                    break;
                case SquidCommMode.Master:
                default:
                    command = "SetOfflineMode\n";
                    break;
            }

            CommandData eventData = this.sendFormattedCommand(command, false);

            if (eventData == null)
            {
                // Failure reports CommModeMaster only for Master, and CommModeSlave for any other
                // value.
                switch (commMode)
                {
                    case SquidCommMode.Master:
                        throw new SquidCommandFailedException(SquidCommand.CommModeMaster);
                    case SquidCommMode.Slave:
                    default:
                        throw new SquidCommandFailedException(SquidCommand.CommModeSlave);
                }

            }
            removeCommandEvent(eventData);
        }

        public void SetCounterZero()
        {
            // Like the other setters, it throws when the SUCCEED echo is missing and otherwise
            // frees the id at once.
            string command = "SetCounterZero\n";

            CommandData eventData = this.sendFormattedCommand(command, false);

            if (eventData == null)
            {
                throw new SquidCommandFailedException(SquidCommand.ZeroCount);
            }
            removeCommandEvent(eventData);
        }

        public void SetMicrophoneState(SquidDeviceState state)
        {
            // Built like SetCameraState, for example "SetMic,OFF\n".
            string command = string.Format("SetMic,{0}\n", state.ToString().ToUpper());

            CommandData eventData = this.sendFormattedCommand(command, false);

            if (eventData == null)
            {
                switch (state)
                {
                    case SquidDeviceState.On:
                    default:
                        throw new SquidCommandFailedException(SquidCommand.MicrophoneOn);
                    case SquidDeviceState.Off:
                        throw new SquidCommandFailedException(SquidCommand.MicrophoneOff);
                }

            }
            removeCommandEvent(eventData);
        }

        public void SetLedBrightnessPercentage(short percentage)
        {
            // Clamped to 1..100, then sent zero-based as two digits: 1 becomes "00", 50 becomes
            // "49" and 100 becomes "99". getBrightnessLevel adds the one back when reading.
            if (percentage <= 0)
            {
                percentage = 1;
            }
            if (percentage > 100)
            {
                percentage = 100;
            }
            string command = string.Format("SetLed,{0}\n", (percentage - 1).ToString("00"));

            CommandData eventData = this.sendFormattedCommand(command, false);

            if (eventData == null)
            {
                throw new SquidCommandFailedException(SquidCommand.SetLedBrightness);
            }
            removeCommandEvent(eventData);
        }

        public void SetSondeState(SquidDeviceState state)
        {
            // Built like SetCameraState, for example "SetSonde,ON\n".
            string command = string.Format("SetSonde,{0}\n", state.ToString().ToUpper());

            CommandData eventData = this.sendFormattedCommand(command, false);

            if (eventData == null)
            {
                switch (state)
                {
                    case SquidDeviceState.On:
                    default:
                        throw new SquidCommandFailedException(SquidCommand.SondeOn);
                    case SquidDeviceState.Off:
                        throw new SquidCommandFailedException(SquidCommand.SondeOff);
                }
            }
            removeCommandEvent(eventData);
        }

        public void StartContinuousCount()
        {
            // The resulting readings arrive later as COU packets, which HandleCountDataCmd always
            // raises through ResponseAvailable.
            CommandData eventData = this.sendFormattedCommand("StreamCount,FF\n", false);
            if (eventData == null)
            {
                throw new SquidCommandFailedException(SquidCommand.StartContinuousCount);  
            }
            removeCommandEvent(eventData);
        }

        public void StreamGPS()
        {
            // The resulting sentences arrive as GPS packets; HandleGpsCmd cuts them out of the
            // report text.
            CommandData eventData = this.sendFormattedCommand("StreamGps,FF\n", false);
            if (eventData == null)
            {
                throw new SquidCommandFailedException(SquidCommand.StreamGPS);
            }
            removeCommandEvent(eventData);
        }

        public void StopGPS()
        {
            CommandData eventData = this.sendFormattedCommand("StopGps\n", false);
            if (eventData == null)
            {
                throw new SquidCommandFailedException(SquidCommand.StreamGPS);
            }
            removeCommandEvent(eventData);
        }

        public void StartFixedCount(int numberOfRepetitions)
        {
            // Formatted with at least two digits, so 5 becomes "StreamCount,05\n" and 123 becomes
            // "StreamCount,123\n".
            CommandData eventData = this.sendFormattedCommand(string.Format("StreamCount,{0}\n", numberOfRepetitions.ToString("00")), false);
            if (eventData == null)
            {
                throw new SquidCommandFailedException(SquidCommand.StartFixedCount);
            }
            removeCommandEvent(eventData);
        }

        public void StopCount()
        {
            CommandData eventData = this.sendFormattedCommand("StopCount\n", false);
            if (eventData == null)
            {
                throw new SquidCommandFailedException(SquidCommand.StopCount);
            }
            removeCommandEvent(eventData);
        }

        public bool VerifyEepromImage()
        {
            const string COMMAND = "VrfEepromImage\n";
            bool verified = false;

            // Sent without the security transform. The EEP data handler stores the raw reply
            // bytes.
            CommandData eventData = this.sendFormattedCommand(COMMAND, true,false);

            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        string responseString =
                            new string(m_encoding.GetChars((byte[])eventData.Data, 0,
                                                           ((byte[])eventData.Data).Length));

                        // The payload must be exactly the ASCII text SUCCEED; any other reply or a
                        // timeout returns false.
                        verified = (responseString == "SUCCEED");
                    }
                }
                this.removeCommandEvent(eventData);
            }
            return verified;
        }

        public void UploadEepromImage(byte[] imageData)
        {
            // Exactly 128 bytes are required, handled as four 32-byte pages.
            if (imageData == null || imageData.Length != 128)
            {
                throw new ArgumentNullException();
            }

            // i takes the values 0, 32, 64 and 96, the start offsets of the four pages.
            for (int i = 0; i < 32 * 4; i += 32)
            {
                const int PAGE_LENGTH = 32; 
                int end = i + PAGE_LENGTH;

                byte id = this.getNextCommandId();
                // Pages are numbered from 1, so offset 64 gives "P3". For id 2 the prefix
                // "2,SetEepromImage,P3," is 20 bytes, and with 32 data bytes the newline lands at
                // index 52, clear of the two trailing bytes that addChksum writes.
                string commandPrefix = string.Format("{0},SetEepromImage,P{1},", id, i / PAGE_LENGTH + 1);

                byte[] command = new byte[64];
                int j = 0;
                for (; j < commandPrefix.Length; j++)
                {
                    // Each prefix character is cast straight to a byte; the prefix holds digits,
                    // letters and commas only.
                    command[j] = (byte)commandPrefix[j];
                }

                for (int k = i; k < end; k++)
                {
                    command[j++] =  imageData[k];
                }

                command[j] = 0x0A; // message terminator char = \n ASCII 0x0A

                this.addChksum(command); 

                // Sent raw, so the page is never re-encoded by SecurityManager. Only the echo is
                // awaited, and the id is freed at once.
                CommandData eventData = this.sendRawCommand(command, id, true);
                if (eventData != null)
                {
                    this.removeCommandEvent(eventData);
                }
                else
                {
                    // The message counts pages from 0, while the command counts from 1.
                    throw new Exception(string.Format("Uploading missed page #{0}.", i / PAGE_LENGTH));
                }
                // Short pause before the next page goes out.
                Thread.Sleep(50);
           
            }
        }

        public void WriteEepromImage()
        {
            const string COMMAND = "PrgEepromImage\n";

            // Sent without the security transform. It throws unless the device echoes SUCCEED.
            CommandData eventData = this.sendFormattedCommand(COMMAND, true, false);

            if (eventData == null)
            {
                throw new Exception("Could not write eeprom");
            }

           this.removeCommandEvent(eventData);

        }

        public void WriteHardwareVersion(string version)
        {
            // Exactly seven characters are required; a null or any other length throws before
            // anything is sent.
            if (version == null || version.Length != 7)
            {
                throw new ArgumentOutOfRangeException("Version");
            }

            // Sent without the security transform. A missing or non-SUCCEED echo falls through to
            // the exception below.
            CommandData eventData = this.sendFormattedCommand(string.Format("SetHardwareVer,{0}\n",version), false, false);

            if (eventData != null)
            {
                this.removeCommandEvent(eventData);
                return;
            }
            

            throw new Exception("Failed writing hardware version");
        }

        public byte[] GetHardwareVersion()
        {
            // Seven ASCII spaces serve as the default, and missing characters stay blank.
            byte[] hardwareVersion = {0x20,0x20,0x20,0x20, 0x20,0x20,0x20};
            const string COMMAND = "GetHardwareVer\n";

            CommandData eventData = this.sendFormattedCommand(COMMAND, true, false);
            if (eventData != null)
            {
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.Data != null)
                    {
                        // 4 bytes or 7 where spaces could be in response
                        byte[] response = (byte[])eventData.Data;
                        // A reply longer than four bytes fills the buffer from the left, keeping
                        // at most seven bytes. Exactly four bytes are right-aligned into positions
                        // 3 to 6, so "ABCD" becomes three spaces followed by "ABCD". Shorter
                        // replies leave all spaces.
                        if (response.Length > 4)
                        {
                            int count = 0;
                            
                            foreach (byte b in response)
                            {
                                hardwareVersion[count++] = b;
                                if (count >= hardwareVersion.Length)
                                {
                                    break;
                                }
                            }
                        }
                        else if (response.Length == 4)
                        {
                            hardwareVersion[3] = response[0];
                            hardwareVersion[4] = response[1];
                            hardwareVersion[5] = response[2];
                            hardwareVersion[6] = response[3];
                        }

                    }
                }

                this.removeCommandEvent(eventData);
            }

            return hardwareVersion;
        }

        public override string ToString()
        {
            if (m_squidHid != null)
            {
                return ("Squid: " + m_squidHid.DevicePath);
            }
            else
                return "Squid";
        }

        /// <summary>
        /// Status bytes 0 through 4 map to named states; any other byte gives Unknown.
        /// </summary>
        private SquidStatusType decodeStatus(byte b)
        {
            switch (b)
            {
                case 0x00:
                    return SquidStatusType.Okay;
                case 0x01:
                    return SquidStatusType.ReelNotCounting;
                case 0x02:
                    return SquidStatusType.ReelNotResponding;
                case 0x03:
                    return SquidStatusType.DataLinkCommError;
                case 0x04:
                    return SquidStatusType.VideoLost;         
                default:
                    return SquidStatusType.Unknown;
            }
        }

        /// <summary>
        /// Copies length bytes from startIndex; it throws if the source is too short.
        /// </summary>
        private byte[] getBytes(byte[] bytes, int startIndex,int length)
        {
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = bytes[startIndex + i];
            }
            return result;
        }

        /// <summary>
        /// Echo frames carry the id digit at byte 0. Data frames begin with 0x02 and carry it at
        /// byte 2. Subtracting 48, the ASCII code of '0', turns the digit back into a number, so
        /// '3' (51) gives 3. A non-digit byte wraps to an id that matches no pending entry.
        /// </summary>
        private byte getCommandId(byte[] report, bool isEcho)
        {
            return ((byte)(report[isEcho ? 0 : 2] - 48));
        }

        /// <summary>
        /// Parses the ASCII payload and adds one to undo the zero-based level sent by
        /// SetLedBrightnessPercentage; -1 if it does not parse.
        /// </summary>
        private short getBrightnessLevel(byte[] data)
        {
            string brightnessString = new string(m_encoding.GetChars(data));
            short brightnessLevel;
            if (!short.TryParse(brightnessString, out brightnessLevel))
            {
                return -1;
            }
            brightnessLevel++;
            return brightnessLevel;
        }

        private byte[] getIntBytes(byte[] bytes, int startIndex)
        {
            byte[] result = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                result[i] = bytes[startIndex+i];
            }
            return result;
        }

        private int getIntFromBytes(byte[] bytes)
        {
            // Reverses the caller's array in place, so bytes given most-significant first read
            // correctly with little-endian BitConverter. For example {0,0,1,0} reverses to
            // {0,1,0,0}, which gives 256.
            Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Hands out ids 1 to 6 in turn; after 6 the counter wraps back to 1. It throws when the
        /// next id is still pending. An id only counts as busy once its sender has added it to
        /// m_commandEvents.
        /// </summary>
        private byte getNextCommandId()
        {
            byte result;
            lock (m_idLockObject)
            {
                if (m_commandEvents.ContainsKey(m_nextCommand))
                {
                    throw new InvalidOperationException("more squid commands in process than allocated");
                }
                result = m_nextCommand;
                ++m_nextCommand;
                if (m_nextCommand > MAX_COMMAND)
                {
                    m_nextCommand = FIRST_COMMAND;
                }
            }
            return result;
        }

        private byte[] getShortBytes(byte[] bytes, int startIndex)
        {
            byte[] result = new byte[2];
            for (int i = 0; i < 2; i++)
            {
                result[i] = bytes[startIndex + i];
            }
            return result;
        }

        /// <summary>
        /// Runs subscribers synchronously on the report thread, while the report lock is held.
        /// </summary>
        private void onKeyPressed(KeyEventType keyPressType, SquidKeyCode keyCode)
        {
            EventHandler<KeypressEventArgs> handler = this.KeyPressed;
            if (handler != null)
            {
                handler(this, new KeypressEventArgs(keyCode,keyPressType));
            }
        }

        private void onResponseAvailable(SquidResponseEventArgs e)
        {
            EventHandler<SquidResponseEventArgs> handler = ResponseAvailable;
            if (handler != null)
            {
                // The handler is queued rather than called, so slow subscribers do not hold up
                // report processing. sendResponse reads the event again when it runs, so a
                // subscriber removed meanwhile is not called.
                ThreadPool.QueueUserWorkItem(sendResponse, e);
            }
        }

        private void onReadErrorOccurred(HidReadErrorEventArgs e)
        {
            EventHandler<HidReadErrorEventArgs> handler = ReadErrorOccurred;
            if (handler != null)
            {
                ThreadPool.QueueUserWorkItem(sendError, e);
            }
        }

        private void sendResponse(Object e)
        {
            EventHandler<SquidResponseEventArgs> handler = this.ResponseAvailable;
            if (handler != null)
            {
                handler(this, (SquidResponseEventArgs) e);
            }
        }

        private void sendError(object e)
        {
            EventHandler<HidReadErrorEventArgs> handler = this.ReadErrorOccurred;
            if (handler != null)
            {
                handler(this, (HidReadErrorEventArgs)e);
            }
        }

        private void sendCommandBytes(byte[] commandBytes)
        {
            int commandLength = commandBytes.Length;
            const int outputReportSize = 64;
            int index = 0;

            // A frame of up to 64 bytes is written as one report. Longer input is written in
            // 64-byte chunks, and the last chunk is written when the final input byte has been
            // copied.
            if (commandBytes.Length <= outputReportSize)
            {
                m_squidHid.WriteDeviceReport(commandBytes);
                return;
            }

            byte[] outputReportBytes = new byte[outputReportSize];

            for (int i = 0; i < commandLength; i++)
            {
                outputReportBytes[index] = commandBytes[i];
                ++index;

                if (i == commandLength - 1)
                {
                    // last report
                    m_squidHid.WriteDeviceReport(outputReportBytes);
                }
                else if (index == outputReportSize)
                {
                    // full report filled out
                    m_squidHid.WriteDeviceReport(outputReportBytes);
                    index = 0;
                }
            }
        }

        private CommandData sendFormattedCommand(string command, bool waitingFlag)
        {
            // Plain commands default to using the security transform whenever Connect has set it
            // up.
            return sendFormattedCommand(command, waitingFlag, true);
        }

        private CommandData sendFormattedCommand(string command, bool waitingFlag, bool requireSecurity)
        {
            CommandData eventData = null;
            // Placeholder until an id is reserved inside the loop.
            byte id = 0xFF;

            bool retry = true;
            int count = 0;
            bool success = false;
            while (retry && count < 2)
            {
                retry = false;

                // An entry already built is reused, so any later pass resends the same frame under
                // the same id.
                if (eventData == null)
                {
                    id = getNextCommandId();
                    byte[] commandData = new byte[64];
                    // For id 3 and "GetBattery\n" this gives "3,GetBattery\n", 13 bytes. Text
                    // longer than 64 bytes throws on the copy. Text reaching index 62 is
                    // overwritten by addChksum's random byte and checksum.
                    byte[] commandBytes = m_encoding.GetBytes(string.Format("{0},{1}", id,command));

                    for (int i = 0; i < commandBytes.Length; i++)
                    {
                        commandData[i] = commandBytes[i];
                    }
                    this.addChksum(commandData);

                    // The transform runs after the checksum is added, so the checksum covers the
                    // plain frame.
                    if (requireSecurity && mDeviceSecurity != null)
                    {
                        commandData = mDeviceSecurity.Parse64ByteData(commandData, true);
                    }

                    eventData = new CommandData
                                    {
                                        CommandId = id,
                                        CommandSent = commandData,
                                        ResetEvent = new AutoResetEvent(false),
                                        Waiting = waitingFlag
                                    };

                    // Registered before sending, so an echo that arrives quickly still finds its
                    // entry.
                    lock (m_threadLockObject)
                    {
                        m_commandEvents.Add(id, eventData);
                    }
                }

                this.sendCommandBytes(eventData.CommandSent);

                // The echo handler signals this AutoResetEvent, and this wait consumes that
                // signal. Getters then wait on the same event again for the data handler's second
                // signal; a data reply already stored before this wait woke shared the echo's
                // signal, so it is signalled again for the getter.
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    // A null CommandStatus means no echo was parsed, and it counts as failure like
                    // FAILED or BUSY.
                    if (eventData.CommandStatus.GetValueOrDefault())
                    {
                        success = true;
                        retry = false;
                        if (eventData.Data != null)
                        {
                            eventData.ResetEvent.Set();
                        }
                    }
                }

                if (retry)
                {
                    count++;
                }
            }


            // On success the caller owns the entry and must pass it to removeCommandEvent, or its
            // id stays busy and getNextCommandId will later throw for it.
            if (success)
            {
                return eventData;    
            }
            
            
            // Removal also closes the event, so a late echo for this id finds no entry and is only
            // traced.
            this.removeCommandEvent(eventData);
            return null;
        }


        private CommandData sendRawCommand(byte[] command, byte commandId, bool waitingFlag)
        {
            // The caller has already reserved commandId and built the finished frame; no checksum
            // or security transform is added here.
            CommandData eventData = new CommandData
            {
                CommandId = commandId,
                CommandSent = command,
                ResetEvent = new AutoResetEvent(false),
                Waiting = waitingFlag
            };

            lock (m_threadLockObject)
            {
                m_commandEvents.Add(commandId, eventData);
            }

            bool retry = true;
            int count = 0;
            bool success = false;
            while (retry && count < 2)
            {
                retry = false;
               

                this.sendCommandBytes(eventData.CommandSent);

                // Success needs a SUCCEED echo within WAIT_TIME_MS. Unlike sendFormattedCommand,
                // this does not re-signal for data already stored.
                if (eventData.ResetEvent.WaitOne(Squid.WAIT_TIME_MS))
                {
                    if (eventData.CommandStatus.GetValueOrDefault())
                    {
                        success = true;
                        retry = false;
                    }
                }

                if (retry)
                {
                    count++;
                }
            }


            if (success)
            {
                return eventData;    
            }
            
            
            this.removeCommandEvent(eventData);
            return null;
        }


        private void m_squidHid_reportAvailable(object sender, ReportAvailableEventArgs e)
        {

            byte[] tempBytes = null;
            bool processReport = true;

            bool validChksum = false;

            lock (m_reportProcessingLock)
            {
                // With security on, the decoded report is checked first; the raw report is
                // accepted instead when its own checksum passes. Either way the last byte is the
                // checksum, checked by verifyChksum.
                if (mDeviceSecurity != null)
                {
                    tempBytes = mDeviceSecurity.Parse64ByteData(e.Report, false);

                    validChksum = verifyChksum(tempBytes[tempBytes.Length - 1], tempBytes);

                    if (!validChksum)
                    {
                        // some commands have data verified unencrypted
                        if (verifyChksum(e.Report[e.Report.Length - 1], e.Report))
                        {
                            tempBytes = e.Report;
                            validChksum = true;
                        }
                    }
                }
                else
                {
                    tempBytes = e.Report;
                    validChksum = verifyChksum(tempBytes[tempBytes.Length - 1], tempBytes);
                }

                // handle responses spanning multiple reports
                if (m_expectedReports > 0)
                {
                    // While a split reply is pending, every report with a valid checksum is queued
                    // as the next part. Invalid ones are dropped without being counted, so a lost
                    // part keeps the reassembly waiting.
                    if (validChksum)
                    {
                        m_receivedReports++;

                        m_savedReports.Enqueue(tempBytes);

                        if (m_receivedReports == m_expectedReports)
                        {
                            int index = 0;
                            // Sized from the HID input length: with InputReportByteLength 65 and
                            // three parts the buffer holds 192 bytes.
                            byte[] rcvBytes = new byte[(m_squidHid.InputReportByteLength - 1) * m_receivedReports];

                            for (int i = 0; i < m_expectedReports; i++)
                            {
                                byte[] savedBytes = m_savedReports.Dequeue();

                                for (int j = 0; j < savedBytes.Length; j++)
                                {
                                    rcvBytes[index++] = savedBytes[j];
                                }
                            }

                            // The joined buffer starts with the first part's 0x02 header, so it
                            // goes through HandleIncomingPacket again, now long enough for the
                            // declared data.
                            tempBytes = rcvBytes;

                            // reset state
                            m_expectedReports = 0;
                            m_receivedReports = 0;
                        }
                        else
                        {
                            processReport = false;
                        }
                    }
                    else
                    {
                        processReport = false;
                    }
                }

                if (validChksum)
                {
                    if (processReport)
                    {
                        // Data packets begin with 0x02; every other frame is treated as a status
                        // echo.
                        if (tempBytes[0] == 0x02)
                        {
                            this.HandleIncomingPacket(tempBytes);
                        }
                        else
                        {
                            this.HandleEchoNakPacket(tempBytes);
                        }

                    }
                    else
                    {
                        Trace.WriteLine("Process reports == false");
                    }
                }
                else
                {
                    Trace.WriteLine("invalid checksum.  Ignoring report.");
                }

            }

        }
        
        private void HandleIncomingPacket(byte[] report)
        {
            // Expects the layout read below: id digit at byte 2, three-letter tag at bytes 4 to 6,
            // an Int16 length at bytes 8 and 9 in machine byte order, and data from byte 11.
            if (report[0] != 0x02)
            {
              throw new Exception("HandleIncomingPacket: Invalid call state.");
            }

            string command = string.Empty;
            short length = 0;
            byte commandId = 255;
            byte[] tempBytes;
            byte[] data;

            CommandData eventData = null;

            commandId = getCommandId(report, false);

            // eventData stays null for a reply with no pending id; the handlers then treat it as
            // unsolicited and raise events.
            lock (m_threadLockObject)
            {
                if (m_commandEvents.ContainsKey(commandId))
                {
                    eventData = m_commandEvents[commandId];
                }
            }

            command = new string(m_encoding.GetChars(report, 4, 3));

            tempBytes = getShortBytes(report,8);
            length = BitConverter.ToInt16(tempBytes, 0);

            // A zero or negative length is reported through ReadErrorOccurred with the report as
            // hex bytes, and the packet is dropped.
            if (length <= 0)
            {
                StringBuilder sb = new StringBuilder(report.Length * 5);
                sb.Append("Data length is <= zero. Message ignored: ");

                foreach (byte b in report)
                {
                    sb.AppendFormat("0x{0:X} ", b);
                }

                this.onReadErrorOccurred(new HidReadErrorEventArgs(0, sb.ToString()));

                return;
            }

            // The data fits when it leaves 14 bytes of the report unused; otherwise the reply
            // continues in later reports.
            if (length > report.Length - 14)
            {
                // not all report data in this report

                int tmpExpected = (m_squidHid.InputReportByteLength) - 1;

                // This report counts as the first part.
                m_receivedReports = 1;

                // Parts needed for the whole reply. With length 150 and InputReportByteLength 65:
                // (150 + 14) / 64 = 2.56, rounded up to 3 parts.
                m_expectedReports = (int)Math.Ceiling((double)(length+14) / (double)tmpExpected);

                // More than ten parts is rejected: reassembly is cancelled and the report is
                // reported as a read error.
                if (m_expectedReports > 10)
                {
                    m_expectedReports = 0;

                    StringBuilder sb = new StringBuilder(report.Length * 5);
                    sb.Append("Too many packets Ignoring message: ");

                    foreach (byte b in report)
                    {
                        sb.AppendFormat("0x{0:X} ", b);
                    }

                    this.onReadErrorOccurred(new HidReadErrorEventArgs(0, sb.ToString()));

                    return;
                }

                // This first part is queued and dispatch waits until all parts have arrived.
                m_savedReports.Enqueue(report);

                string savedDataString = new string(m_encoding.GetChars(report));
                if (savedDataString.Contains("$"))
                {
                    // first part of GPS data
                    return;
                }
            }
            else
            {

                data = this.getBytes(report, 11, length);

                HandleCmd hCmd = null;

                // Tags without a registered handler, and handlers that return false, only produce
                // a Trace line.
                if (mCmdHandlers.TryGetValue(command, out hCmd))
                {
                    if (!hCmd(report, eventData, data))
                    {
                        Trace.WriteLine("Error executing response cmd: " + command);
                        return;
                    }
                }
                else
                {
                    Trace.WriteLine("Could not find handler for: " + command);
                }
            }
        }
        
        private void HandleEchoNakPacket(byte[] report)
        {            
            // Echo frames must not start with 0x02; the report handler routes those to
            // HandleIncomingPacket.
            if (report[0] == 0x02)
            {
                throw new Exception("HandleEchoNakPacket: Invalid call state.");
            }

            // An echo such as "3,SUCCEED,..." gives id 3 from byte 0.
            byte commandId = getCommandId(report,true);

            CommandData eventData = null;

            lock (m_threadLockObject)
            {
                // An id with no pending entry is traced and dropped without signalling anything.
                if (m_commandEvents.ContainsKey(commandId))
                {
                    eventData = m_commandEvents[commandId];
                }

                // ignore if we don't know what commands are sending us data
                if (eventData == null)
                {
                    Trace.WriteLine("unknown data = " + m_encoding.GetString(report));
                    return;
                }
            }

            try
            {
                int commaIndex = 0;
                // The status word starts at byte 2, after the id digit and its comma, and ends at
                // the next comma.
                for (int i = 2; i < report.Length; i++)
                {
                    if (report[i] == ',')
                    {
                        commaIndex = i;
                        break;
                    }
                }

                // Without a comma after byte 2 nothing is parsed. CommandStatus then stays null,
                // and the sender still wakes but treats it as failure.
                if (commaIndex - 2 > 0)
                {
                    string statusMessage = m_encoding.GetString(report, 2, commaIndex - 2);

                    // Enum.Parse is case-sensitive and throws on any word other than UNKNOWN,
                    // BUSY, SUCCEED or FAILED. CommandStatus is true only for SUCCEED;
                    // StatusMessage keeps which one.
                    eventData.StatusMessage = (CommandStatusMessage)Enum.Parse(typeof(CommandStatusMessage), statusMessage);
                    eventData.CommandStatus = eventData.StatusMessage == CommandStatusMessage.SUCCEED;
                }
                
            }
            catch (Exception x)
            {
                Trace.WriteLine("Error parsing echo: " + x.Message);
                // A parse failure marks the command failed instead of leaving it unset.
                eventData.CommandStatus = false;
            }

            // Signalled on every path past the lookup while the entry is still registered, so the
            // sender wakes as soon as any echo for its id arrives.
            lock (m_threadLockObject)
            {
                CommandData current;
                // The object is compared, not just the id, so nothing is signalled when the sender
                // has already timed out and removed its entry or a newer command now holds the id.
                if (m_commandEvents.TryGetValue(commandId, out current) && current == eventData)
                {
                    eventData.ResetEvent.Set();
                }
            }
        }

        private enum CommandStatusMessage
        {
            UNKNOWN,
            BUSY,
            SUCCEED,
            FAILED
        }

        /// <summary>
        /// State for one pending command, shared between the sending thread and the report handler.
        /// </summary>
        private class CommandData
        {
            public byte[] CommandSent;

            public byte CommandId;

            /// <summary>
            /// Filled by the data handler for the tag, with a type that depends on it. BAT, EEP and
            /// HRD store the raw byte[]. Other handlers store a decoded value such as
            /// SquidDeviceState, a short, a string or a SquidInfo. Each getter casts to the type
            /// its handler stores.
            /// </summary>
            public Object Data;

            public CommandStatusMessage StatusMessage;

            public AutoResetEvent ResetEvent;

            /// <summary>
            /// Stays null until an echo arrives. True means the device answered SUCCEED.
            /// </summary>
            public bool? CommandStatus = null;

            /// <summary>
            /// True when a getter will wait for data. Handlers then store the result here and
            /// signal, instead of raising ResponseAvailable.
            /// </summary>
            public bool Waiting;
        }

        #region deviceHandleMethods
        /// <summary>
        /// report is the whole packet, cmdData the pending entry or null, and data the payload
        /// slice of declared length starting at byte 11. A false return is only traced.
        /// </summary>
        private delegate bool HandleCmd(byte[] report, CommandData cmdData, byte[] data);
        private Dictionary<string, HandleCmd> mCmdHandlers = new Dictionary<string, HandleCmd>();

        private bool HandleBatteryCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            // Unsolicited packets, and those for commands not waiting on data, are raised as
            // events. Otherwise the raw bytes go to the waiting getter.
            if ((cmdData == null || !cmdData.Waiting))
            {
                int batteryLevel = BitConverter.ToInt16(getShortBytes(data, 0), 0);
                var response = new SquidResponseEventArgs(SquidResponseType.Battery)
                {
                    BatteryLevel = batteryLevel
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = data;
                cmdData.ResetEvent.Set();
            }

            return true;
        }

        private bool HandleCameraStatusCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            SquidDeviceState state;
            // Only a zero first byte means Off; any other value means On.
            if (data[0] == 0x00)
            {
                state = SquidDeviceState.Off;
            }
            else
            {
                state = SquidDeviceState.On;
            }

            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.DeviceState)
                {
                    Device = SquidDevice.Camera,
                    DeviceState = state
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = state;
                cmdData.ResetEvent.Set();
            }

            return true;
        }

        private bool HandleCounterTypeCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            // The first payload byte is read as one ASCII character and mapped by SquidUtilities.
            char strCounterType = m_encoding.GetChars(new byte[] {data[0]})[0];
            SquidCounterType counterType = SquidUtilities.GetCounterType(strCounterType);

            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.CounterType)
                {
                    CounterType = counterType
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = counterType;
                cmdData.ResetEvent.Set();
            }


            return true;
        }

        /// <summary>
        /// Always raised as an event, even when a command is waiting. The first four payload bytes
        /// are read most-significant first, so 00 00 04 D2 gives 1234. A payload shorter than four
        /// bytes makes BitConverter throw.
        /// </summary>
        private bool HandleCountDataCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            int countValue = getIntFromBytes(data);
            var response = new SquidResponseEventArgs(SquidResponseType.Count)
            {
                CountInCm = countValue
            };

            onResponseAvailable(response);

            return true;
        }

        private bool HandleGpsCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            try
            {
                // Works on the whole report text, not the payload slice: it keeps everything from
                // the first '$' through the first following newline. With no '$' Substring throws
                // and the handler returns false. With no newline the result is empty.
                string nmeaString = m_encoding.GetString(report);

                nmeaString = nmeaString.Substring(nmeaString.IndexOf('$'));
                nmeaString = nmeaString.Substring(0, nmeaString.IndexOf('\n') + 1);

                var response = new SquidResponseEventArgs(SquidResponseType.GPS)
                {
                    NmeaString = nmeaString
                };

                onResponseAvailable(response);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private bool HandleKeyCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            // The first byte is the key event type; the remaining payload bytes form the key code
            // text.
            char keyEventChar = m_encoding.GetChars(new byte[] {data[0]})[0];
            string keyCode = new string(m_encoding.GetChars(data, 1, data.Length - 1));

            KeyEventType nativeKeypress = SquidUtilities.GetKeyPressType(keyEventChar);
            SquidKeyCode nativeKeycode = SquidUtilities.GetSquidKeyCode(keyCode);

            this.onKeyPressed(nativeKeypress, nativeKeycode);

            return true;
        }

        private bool HandleLedCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            // The result is -1 when the payload does not parse as a number.
            short brightness = this.getBrightnessLevel(data);

            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.LedBrightness)
                {
                    BrightnessLevel = brightness
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = brightness;
                cmdData.ResetEvent.Set();
            }
            return true;
        }

        private bool HandleMicCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            SquidDeviceState state;
            // Only a zero first byte means Off; any other value means On.
            if (data[0] == 0x00)
            {
                state = SquidDeviceState.Off;
            }
            else
            {
                state = SquidDeviceState.On;
            }

            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.DeviceState)
                {
                    Device = SquidDevice.Microphone,
                    DeviceState = state
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = state;
                cmdData.ResetEvent.Set();
            }

            return true;
        }

        private bool HandleOdometerCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            // Always false, so ODO packets only produce a Trace line.
            return false;
        }

        private bool HandleReelInfoCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            // This only happens during getReelInfo, no need to send a response
            if (cmdData == null)
            {
                // An unsolicited reel packet is dropped; the data is stored whether or not Waiting
                // is set.
                return false;
            }

            byte[] tempBytes = new byte[4];
            // After getIntFromBytes reverses the buffer it reads as data[0] + data[1]·256 +
            // data[2]·65536, so 0x10 0x27 0x00 gives 10000. CableType is taken from data[2] and
            // ReelType from data[3].
            tempBytes[1] = data[2];
            tempBytes[2] = data[1];
            tempBytes[3] = data[0];
            int cableLength = this.getIntFromBytes(tempBytes);
            SquidInfo squidInfo = new SquidInfo()
                                      {
                                          CableLength = cableLength, 
                                          CableType = data[2], 
                                          ReelType = data[3]
                                      };
            cmdData.Data = squidInfo;
            cmdData.ResetEvent.Set();

            return true;
        }

        private bool HandleSondeStatusCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            SquidDeviceState state;
            // Only a zero first byte means Off; any other value means On.
            if (data[0] == 0x00)
            {
                state = SquidDeviceState.Off;
            }
            else
            {
                state = SquidDeviceState.On;
            }

            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.DeviceState)
                {
                    Device = SquidDevice.Sonde,
                    DeviceState = state
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = state;
                cmdData.ResetEvent.Set();
            }


            return true;
        }

        private bool HandleStatusInfoInfoCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            byte bStatus = data[0];

            // decodeStatus maps the first payload byte.
            SquidStatusType status = this.decodeStatus(bStatus);

            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.Status)
                {
                    Status = status
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = status;
                cmdData.ResetEvent.Set();
            }

            return true;
        }

        private bool HandleFirmwareVersionCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            // This only happens during getVersion, no need to send a response
            if (cmdData == null)
            {
                // An unsolicited version packet is dropped.
                return false;
            }

            byte bVersion1 = data[0];
            byte bVersion2 = data[1];

            // Both bytes are printed in decimal, so 2 and 15 give "2.15".
            string version = bVersion1 + "." + bVersion2;
            cmdData.Data = version;
            cmdData.ResetEvent.Set();

            return true;
        }

        private bool HandleEepromStatusInfoCmd(byte[] report, CommandData cmdData, byte[] data)
        {
            // Only a waiting command receives the bytes; otherwise the packet is dropped silently.
            if (cmdData != null && cmdData.Waiting)
            {
                cmdData.Data = data;
                cmdData.ResetEvent.Set();
                return true;
            }

            return true;
        }

        private bool HandleHardwareVersionCmd(byte[] reportdata, CommandData cmdData, byte[] data)
        {
            // Only a waiting command receives the bytes; otherwise the packet is dropped silently.
            if (cmdData != null && cmdData.Waiting)
            {
                cmdData.Data = data;
                cmdData.ResetEvent.Set();
                return true;
            }

            return true;
        }

        private bool HandleSlaveModeCmd(byte[] reportdata, CommandData cmdData, byte[] data)
        {
            string commModeResponse = System.Text.Encoding.ASCII.GetString(data);

            SquidCommMode commMode;

            // The whole payload must equal MASTER or SLAVE, in any letter case; padding or
            // trailing bytes give Unknown.
            switch (commModeResponse.ToUpper())
            {
                case "MASTER":
                    commMode = SquidCommMode.Master;
                    break;
                case "SLAVE":
                    commMode = SquidCommMode.Slave;
                    break;
                default:
                    commMode = SquidCommMode.Unknown;
                    break;
            }


            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.CommMode)
                {
                    CommMode = commMode
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = commMode;
                cmdData.ResetEvent.Set();
            }

            return true;
        }

        private bool HandleExternPowerCmd(byte[] reportdata, CommandData cmdData, byte[] data)
        {
          
            string powerSourceResponse = System.Text.Encoding.ASCII.GetString(data);

            PowerSource powerSource;

            // The whole payload must equal CONNECT or DISCONNECT, in any letter case; anything
            // else gives Unknown.
            switch (powerSourceResponse.ToUpper())
            {
                case "DISCONNECT":
                    powerSource = PowerSource.Battery;
                    break;
                case "CONNECT":
                    powerSource = PowerSource.Ac;
                    break;
                default:
                    powerSource = PowerSource.Unknown;
                    break;
            }


            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.PowerSource)
                {
                    PowerSource = powerSource
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = powerSource;
                cmdData.ResetEvent.Set();
            }

            return true;
        }

        private bool HandleRecordLedStateCmd(byte[] reportdata, CommandData cmdData, byte[] data)
        {
            SquidDeviceState state;
            // Only a zero first byte means Off; any other value means On.
            if (data[0] == 0x00)
            {
                state = SquidDeviceState.Off;
            }
            else
            {
                state = SquidDeviceState.On;
            }

            if ((cmdData == null || !cmdData.Waiting))
            {
                var response = new SquidResponseEventArgs(SquidResponseType.DeviceState)
                {
                    Device = SquidDevice.RecordLed,
                    DeviceState = state
                };

                onResponseAvailable(response);
            }
            else
            {
                cmdData.Data = state;
                cmdData.ResetEvent.Set();
            }


            return true;
        }


        #endregion



        /// <summary>
        /// Frees the id and closes the event. Each entry returned by a successful send must pass
        /// through here once.
        /// </summary>
        private void removeCommandEvent(CommandData data)
        {
            lock (m_threadLockObject)
            {
                if (m_commandEvents != null)
                {
                    if (m_commandEvents.ContainsKey(data.CommandId))
                    {
                        m_commandEvents.Remove(data.CommandId);
                    }
                }
            }

            if (data.ResetEvent != null)
            {
                data.ResetEvent.Close();
            }

        }

        /// <summary>
        /// Adds every byte except the last into a uint and compares the low byte with chksum. For
        /// {0x10, 0x20, 0xF0, x} the sum is 0x120, so x must be 0x20.
        /// </summary>
        private bool verifyChksum(byte chksum, byte[] data)
        {
            uint sum = 0;
            for (int x = 0; x < data.Length - 1; ++x)
            {
                sum += data[x];
            }
            byte[] longbytes = BitConverter.GetBytes(sum);
            byte ub = longbytes[0];
            if (ub == chksum)
            {
                return true;
            }
            return false;
        }

        private void addChksum(byte[] data)
        {
            uint sum = 0;

            byte randomByte = 0;
            lock( mRandomGenerator )
            {
                 // Random.Next excludes its upper bound, so the byte ranges from 0 to 254. It is
                 // stored second to last before summing so the checksum covers it, and two frames
                 // of the same command usually differ.
                 randomByte = (byte) mRandomGenerator.Next(0x00,0xFF);
                 data[data.Length - 2] = randomByte;
            }

            // Same sum as verifyChksum: all bytes but the last, with the low byte stored in the
            // last position.
            for (int x = 0; x < data.Length - 1; ++x)
            {
                sum += data[x];
            }

            uint newchecksum = sum & 0xFF;
            data[data.Length - 1] = (byte) newchecksum;
        }
    }
}
