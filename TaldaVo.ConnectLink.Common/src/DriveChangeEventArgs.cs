using System;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Carried by DriveChangeEventHandler: the drive that was added or removed.
    /// </summary>
    public class DriveChangeEventArgs : EventArgs
    {
        public DriveChangeEventArgs(string drive)
        {
            Drive = drive;
        }

        public string Drive { get; private set; }
    }
}
