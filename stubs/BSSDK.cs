// Stand-in for Suprema's SDK (BSSDK, a native Windows library) and the reader behind it.
// A plain in-memory reader that the example or a test sets up (ip, port, serial number, a
// person verifying, a card held, a finger placed); each call answers from what it was given.
// Only the members the connector calls, written from how it calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SupremaXpassConnector
{
    public static class BSSDK
    {
        public const int BS_SUCCESS = 0;
        private const int BS_ERROR = -1;
        public const byte BS_LOG_EVENT_NO_RECORD = 0xFF;
        private const int TEMPLATE_SIZE = 384;
        private const int LOG_CACHE_SIZE = 128;
        private const int LOG_READ_SIZE = 8192;

        private static readonly object _sync = new object();
        private static readonly List<Reader> _readers = new List<Reader>();
        private static readonly Dictionary<int, Reader> _handles = new Dictionary<int, Reader>();
        private static int _lastHandle;

        [StructLayout(LayoutKind.Sequential)]
        public struct BSLogRecord
        {
            public byte eventType;
            public ushort tnaEvent;
            public int eventTime;
            public uint userID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BEUserHdr
        {
            public uint userID;
            public ushort numOfFinger;
            public ushort securityLevel;
            public byte adminLevel;
            public byte disabled;
            public byte opMode;
            public byte dualMode;
            public byte cardFlag;
            public byte cardVersion;
            public byte cardCustomID;
            public byte version;
            public uint cardID;
            public uint accessGroupMask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public ushort[] fingerChecksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] isDuress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public byte[] password;
        }

        /// <summary>
        /// The user header the enrol buffer is sized by: a BEUserHdr fits in it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BSUserHdrEx
        {
            public BEUserHdr header;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSSysInfoConfig
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeElemEx
        {
            public ushort startTime;
            public ushort endTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeEx
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public BSTimeCodeElemEx[] codeElement;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeScheduleEx
        {
            public int scheduleID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public byte[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] holiday;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public BSTimeCodeEx[] timeCode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSAccessGroupEx
        {
            public int groupID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 26)]
            public byte[] name;
            public int numOfReader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public uint[] readerID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] scheduleID;
        }

        /// <summary>
        /// A user the reader holds: its header and numOfFinger x 2 scans of templates.
        /// </summary>
        public class User
        {
            public BEUserHdr Header;
            public byte[] Templates;
        }

        /// <summary>
        /// A reader on the network, with what it holds and what a person does at it.
        /// </summary>
        public class Reader
        {
            public readonly string Ip;
            public readonly int Port;
            public readonly uint SerialNumber;
            public readonly SortedDictionary<uint, User> Users = new SortedDictionary<uint, User>();
            public readonly List<BSLogRecord> Log = new List<BSLogRecord>();
            public readonly List<BSLogRecord> LogCache = new List<BSLogRecord>();
            public readonly Dictionary<int, BSTimeScheduleEx> Schedules = new Dictionary<int, BSTimeScheduleEx>();
            public readonly Dictionary<int, BSAccessGroupEx> AccessGroups = new Dictionary<int, BSAccessGroupEx>();
            public readonly Queue<byte[]> FingerScans = new Queue<byte[]>();
            public int ClockOffset;
            public bool? Relay;
            public uint? CardID;
            public int CardCustomID;
            internal int _readPosition;

            public Reader(string ip, int port, uint serialNumber)
            {
                Ip = ip;
                Port = port;
                SerialNumber = serialNumber;
            }

            /// <summary>
            /// The reader's clock, in seconds from 1970.
            /// </summary>
            public int Time
            {
                get { return (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds + ClockOffset; }
            }

            /// <summary>
            /// A person verifies at the reader: the event is logged and cached at the reader's clock.
            /// </summary>
            public void Verify(uint userId, byte eventType, ushort tnaEvent)
            {
                lock (_sync)
                {
                    BSLogRecord record = new BSLogRecord { userID = userId, eventType = eventType, tnaEvent = tnaEvent, eventTime = Time };
                    Log.Add(record);
                    LogCache.Add(record);
                }
            }

            /// <summary>
            /// A card is held to the reader until it is read.
            /// </summary>
            public void HoldCard(uint cardId, int customId)
            {
                lock (_sync)
                {
                    CardID = cardId;
                    CardCustomID = customId;
                }
            }

            /// <summary>
            /// A finger is placed on the scanner for one scan.
            /// </summary>
            public void PlaceFinger(byte[] template)
            {
                lock (_sync)
                {
                    FingerScans.Enqueue(template);
                }
            }
        }

        /// <summary>
        /// Puts a reader on the network at ip:port.
        /// </summary>
        public static Reader AddReader(string ip, int port, uint serialNumber)
        {
            lock (_sync)
            {
                Reader reader = new Reader(ip, port, serialNumber);
                _readers.Add(reader);
                return reader;
            }
        }

        /// <summary>
        /// Every failure, an unknown handle included, gives the single code -1 in this stub, where
        /// the SDK reports distinct negative error codes.
        /// </summary>
        private static int Call(int handle, Func<Reader, bool> action)
        {
            lock (_sync)
            {
                Reader reader;
                return _handles.TryGetValue(handle, out reader) && action(reader) ? BS_SUCCESS : BS_ERROR;
            }
        }

        private static void WriteRecords<T>(IEnumerable<T> records, IntPtr destination)
        {
            int i = 0;
            foreach (T record in records)
            {
                Marshal.StructureToPtr(record, destination + i++ * Marshal.SizeOf(typeof(T)), false);
            }
        }

        /// <summary>
        /// Does nothing in this stub and always succeeds; the SDK's call initialises the library
        /// and must precede the other calls.
        /// </summary>
        public static int BS_InitSDK()
        {
            return BS_SUCCESS;
        }

        /// <summary>
        /// No network traffic in this stub: a reader already added is found by exact ip and port,
        /// and the handle is only a counter; the SDK opens a TCP connection to the device.
        /// </summary>
        public static int BS_OpenSocket(string ipAddr, int port, ref int handle)
        {
            lock (_sync)
            {
                Reader reader = _readers.FirstOrDefault(r => r.Ip == ipAddr && r.Port == port);
                if (reader == null)
                {
                    return BS_ERROR;
                }
                handle = ++_lastHandle;
                _handles[handle] = reader;
                return BS_SUCCESS;
            }
        }

        public static int BS_CloseSocket(int handle)
        {
            lock (_sync)
            {
                return _handles.Remove(handle) ? BS_SUCCESS : BS_ERROR;
            }
        }

        public static int BS_SetDeviceID(int handle, uint deviceID, int deviceType)
        {
            return Call(handle, r => r.SerialNumber == deviceID);
        }

        /// <summary>
        /// In this stub only the handles open on the reader are dropped, while its users, log and
        /// clock stay; the SDK's call restarts the device.
        /// </summary>
        public static int BS_Reset(int handle)
        {
            return Call(handle, r =>
            {
                foreach (int open in _handles.Where(h => h.Value == r).Select(h => h.Key).ToList())
                {
                    _handles.Remove(open);
                }
                return true;
            });
        }

        public static int BS_GetTime(int handle, ref int timeVal)
        {
            int time = 0;
            int result = Call(handle, r => { time = r.Time; return true; });
            timeVal = time;
            return result;
        }

        public static int BS_SetTime(int handle, int timeVal)
        {
            return Call(handle, r => { r.ClockOffset += timeVal - r.Time; return true; });
        }

        public static int BS_ClearLogCache(int handle)
        {
            return Call(handle, r => { r.LogCache.Clear(); return true; });
        }

        public static int BS_ReadLogCache(int handle, ref int numOfLog, IntPtr logRecord)
        {
            int count = 0;
            int result = Call(handle, r =>
            {
                count = Math.Min(LOG_CACHE_SIZE, r.LogCache.Count);
                WriteRecords(r.LogCache.Take(count), logRecord);
                r.LogCache.RemoveRange(0, count);
                return true;
            });
            numOfLog = count;
            return result;
        }

        public static int BS_GetLogCount(int handle, ref int numOfLog)
        {
            int count = 0;
            int result = Call(handle, r => { count = r.Log.Count; return true; });
            numOfLog = count;
            return result;
        }

        public static int BS_ReadLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            Call(handle, r => { r._readPosition = 0; return true; });
            return BS_ReadNextLog(handle, startTime, endTime, ref numOfLog, logRecord);
        }

        public static int BS_ReadNextLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            int count = 0;
            int result = Call(handle, r =>
            {
                count = Math.Max(0, Math.Min(LOG_READ_SIZE, r.Log.Count - r._readPosition));
                WriteRecords(r.Log.Skip(r._readPosition).Take(count), logRecord);
                r._readPosition += count;
                return true;
            });
            numOfLog = count;
            return result;
        }

        public static int BS_DeleteLog(int handle, int numOfLog, ref int numOfDeletedLog)
        {
            int count = 0;
            int result = Call(handle, r =>
            {
                count = numOfLog == 0 ? r.Log.Count : Math.Min(numOfLog, r.Log.Count);
                r.Log.RemoveRange(0, count);
                return true;
            });
            numOfDeletedLog = count;
            return result;
        }

        public static int BS_EnrollUserBEPlus(int handle, IntPtr userHdr, byte[] templateData)
        {
            BEUserHdr header = Marshal.PtrToStructure<BEUserHdr>(userHdr);
            byte[] templates = new byte[header.numOfFinger * 2 * TEMPLATE_SIZE];
            Array.Copy(templateData, templates, Math.Min(templateData.Length, templates.Length));
            return Call(handle, r =>
            {
                r.Users[header.userID] = new User { Header = header, Templates = templates };
                return true;
            });
        }

        public static int BS_GetUserBEPlus(int handle, uint userID, IntPtr userHdr, byte[] templateData)
        {
            return Call(handle, r =>
            {
                User user;
                if (!r.Users.TryGetValue(userID, out user))
                {
                    return false;
                }
                Marshal.StructureToPtr(user.Header, userHdr, false);
                Array.Copy(user.Templates, templateData, Math.Min(user.Templates.Length, templateData.Length));
                return true;
            });
        }

        public static int BS_GetUserDBInfo(int handle, ref int numOfUser, ref int maxID)
        {
            int count = 0;
            int max = 0;
            int result = Call(handle, r =>
            {
                count = r.Users.Count;
                max = (int)r.Users.Keys.DefaultIfEmpty().Max();
                return true;
            });
            numOfUser = count;
            maxID = max;
            return result;
        }

        public static int BS_GetAllUserInfoBEPlus(int handle, IntPtr userHdr, ref int numOfUser)
        {
            int count = numOfUser;
            int result = Call(handle, r =>
            {
                count = Math.Min(count, r.Users.Count);
                WriteRecords(r.Users.Values.Take(count).Select(u => u.Header), userHdr);
                return true;
            });
            numOfUser = count;
            return result;
        }

        public static int BS_DeleteUser(int handle, uint userID)
        {
            return Call(handle, r => r.Users.Remove(userID));
        }

        public static int BS_DeleteAllUser(int handle)
        {
            return Call(handle, r => { r.Users.Clear(); return true; });
        }

        public static int BS_ReadCardIDEx(int handle, out uint cardID, out int customID)
        {
            uint? card = null;
            int custom = 0;
            int result = Call(handle, r =>
            {
                card = r.CardID;
                custom = r.CardCustomID;
                r.CardID = null;
                return card.HasValue;
            });
            cardID = card.GetValueOrDefault();
            customID = custom;
            return result;
        }

        public static int BS_ScanTemplate(int handle, byte[] templateData)
        {
            return Call(handle, r =>
            {
                if (r.FingerScans.Count == 0)
                {
                    return false;
                }
                byte[] scan = r.FingerScans.Dequeue();
                Array.Copy(scan, templateData, Math.Min(scan.Length, templateData.Length));
                return true;
            });
        }

        /// <summary>
        /// deviceIndex and relayIndex are ignored in this stub, which keeps one relay state per
        /// reader, where the SDK switches the relay they address.
        /// </summary>
        public static int BS_RelayControlEx(int handle, int deviceIndex, int relayIndex, bool onoff)
        {
            return Call(handle, r => { r.Relay = onoff; return true; });
        }

        public static int BS_AddTimeScheduleEx(int handle, IntPtr schedule)
        {
            BSTimeScheduleEx timeSchedule = Marshal.PtrToStructure<BSTimeScheduleEx>(schedule);
            return Call(handle, r => { r.Schedules[timeSchedule.scheduleID] = timeSchedule; return true; });
        }

        public static int BS_DeleteTimeScheduleEx(int handle, int scheduleID)
        {
            return Call(handle, r => r.Schedules.Remove(scheduleID));
        }

        public static int BS_AddAccessGroupEx(int handle, IntPtr group)
        {
            BSAccessGroupEx accessGroup = Marshal.PtrToStructure<BSAccessGroupEx>(group);
            return Call(handle, r => { r.AccessGroups[accessGroup.groupID] = accessGroup; return true; });
        }

        public static int BS_DeleteAccessGroupEx(int handle, int groupID)
        {
            return Call(handle, r => r.AccessGroups.Remove(groupID));
        }
    }
}
