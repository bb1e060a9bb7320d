/*
 * Holds the shared vocabulary of the connections: error codes, device kinds, the argument classes
 * each notification carries, and schedule blocks. Every argument class passes id, name and ip to
 * DeviceConnEventArgs. Each adds read-only properties set once in its constructor, so a handler
 * cannot change what other handlers see.
 */
using System;
using System.Collections.Generic;

namespace DeviceConnections
{
    /// <summary>
    /// Members take implicit values 0 to 16 in the order written, and 0 is what an unassigned
    /// LastError field holds; inserting or reordering members changes those numbers.
    /// </summary>
    public enum LastError
    {
        CONN_CONNECT_DEVICE_ERROR,
        CONN_DISCONNECT_DEVICE_ERROR,
        CONN_NO_PARAMETERS_COM,
        CONN_ENABLEDEVICE,
        CONN_CLEAR_LOG,
        CONN_CLEAR_ALL_DATA,
        CONN_SET_DEVICE_TIME,
        CONN_SET_USERINFO,
        CONN_READ_USER,
        CONN_READ_ALL_USERS,
        CONN_GETFIRMWARE_VERSION,
        CONN_GET_GENERALLOG_DATA,
        CONN_MANUALDOOR_OPENING,
        CONN_SET_TZ_INFO,
        CONN_READ_CARD,
        CONN_ENROLL_FINGERPRINT,
        CONN_CANCEL_OPERATION
    }

    /// <summary>
    /// Each of these two enums has a single member, so its only value is also its default.
    /// </summary>
    public enum TimeTrackDevicesType
    {
        Suprema
    }

    public enum DevicesType
    {
        Suprema
    }

    /// <summary>
    /// What every notification of a reader carries: the reader's id, name and ip.
    /// </summary>
    public class DeviceConnEventArgs : EventArgs
    {
        public DeviceConnEventArgs(string idDevice, string name, string ip)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
    }

    public class DeviceConnErrorEventArgs : DeviceConnEventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string error)
            : base(idDevice, name, ip)
        {
            Date = date;
            Error = error;
        }

        public DateTime Date { get; }
        public string Error { get; }
    }

    public class DeviceConnVerifyEventArgs : DeviceConnEventArgs
    {
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int userId, int eventType, DateTime date, int doorNumber, string workCode, string cardNumber, int tnaEvent)
            : base(idDevice, name, ip)
        {
            UserId = userId;
            EventType = eventType;
            Date = date;
            DoorNumber = doorNumber;
            WorkCode = workCode;
            CardNumber = cardNumber;
            TnaEvent = tnaEvent;
        }

        public int UserId { get; }
        public int EventType { get; }
        public DateTime Date { get; }
        public int DoorNumber { get; }
        public string WorkCode { get; }
        /// <summary>
        /// The card number is a string here, while RFIDCardVerifyEventArgs carries it as a uint.
        /// </summary>
        public string CardNumber { get; }
        public int TnaEvent { get; }
    }

    public class RFIDCardVerifyEventArgs : DeviceConnEventArgs
    {
        public RFIDCardVerifyEventArgs(string idDevice, string name, string ip, uint cardNumber, uint cardCustomId)
            : base(idDevice, name, ip)
        {
            CardNumber = cardNumber;
            CardCustomId = cardCustomId;
        }

        public uint CardNumber { get; }
        public uint CardCustomId { get; }
    }

    public class EnrollFingerUSBEventArgs : DeviceConnEventArgs
    {
        /// <summary>
        /// There is no ip parameter: the base is given null, so Ip is always null for this
        /// notification.
        /// </summary>
        public EnrollFingerUSBEventArgs(string idDevice, string name, DateTime date, byte[] templates)
            : base(idDevice, name, null)
        {
            Date = date;
            // The array reference is stored as given, so a handler that keeps it shares it with
            // the code that raised the notification.
            Templates = templates;
        }

        public DateTime Date { get; }
        public byte[] Templates { get; }
    }

    /// <summary>
    /// A block of a day's schedule, from StartHour to StopHour.
    /// </summary>
    public class DayScheduleBlock
    {
        /// <summary>
        /// Only DateTime values are stored; nothing here checks that StopHour comes after
        /// StartHour.
        /// </summary>
        public DateTime StartHour { get; set; }
        public DateTime StopHour { get; set; }
    }

    /// <summary>
    /// The blocks of one day, as the week Hashtable (DayOfWeek -> collection) holds them.
    /// </summary>
    public class DayScheduleBlockCollection : List<DayScheduleBlock>
    {
    }
}
