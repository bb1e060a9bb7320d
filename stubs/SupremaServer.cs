// Stand-in for SupremaServer, the server that Suprema readers in server mode connect to and
// that commands them. A plain in-memory stand-in: it keeps each connected reader's state by ip
// (users and log in AccessUtils tables, clock, schedules, groups, config, a card or a finger
// waiting), set up by the example or a test, and answers from what it was sent.
// Only the members the connector calls, written from how it calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace SupremaServer
{
    public class DayScheduleBlock
    {
        public DayScheduleBlock(DayOfWeek day, DateTime start, DateTime stop)
        {
            Day = day;
            Start = start;
            Stop = stop;
        }

        public DayOfWeek Day { get; }
        public DateTime Start { get; }
        public DateTime Stop { get; }
    }

    public class DayScheduleBlockCollection : List<DayScheduleBlock>
    {
    }

    public class SupremaServer
    {
        private const int TEMPLATE_BYTES = 768;
        private readonly Dictionary<string, Reader> _readers = new Dictionary<string, Reader>();

        /// <summary>
        /// A reader connected to the server, with what it holds and what a person does at it.
        /// </summary>
        public class Reader
        {
            public uint SerialNumber;
            public string Firmware;
            public string Config = string.Empty;
            public DataTable Users = AccessUtils.AccessUtils.GenerateUserInformationTable();
            public DataTable Log = AccessUtils.AccessUtils.GenerateGeneralLogTable();
            public Hashtable UserGroups = new Hashtable();
            public Hashtable Schedules = new Hashtable();
            public Hashtable AccessGroups = new Hashtable();
            public Hashtable DoorsOpenUntil = new Hashtable();
            public TimeSpan ClockOffset;
            public string Card;
            public byte[] Finger;
            public int Restarts;

            public DateTime Time
            {
                get { return DateTime.Now + ClockOffset; }
            }

            /// <summary>
            /// A person verifies at the reader: the event is logged at the reader's clock.
            /// </summary>
            public void Verify(int userId, int tnaEvent)
            {
                Log.Rows.Add(userId.ToString(), 0, 0, 0, Time, "-1", tnaEvent);
            }
        }

        public bool startServer { get; private set; }

        public void startService()
        {
            startServer = true;
        }

        /// <summary>
        /// A reader at ip connects to the server.
        /// </summary>
        public Reader ConnectReader(string ip, uint serialNumber, string firmware)
        {
            Reader reader = new Reader { SerialNumber = serialNumber, Firmware = firmware };
            _readers[ip] = reader;
            return reader;
        }

        private Reader Find(string ip)
        {
            Reader reader;
            return startServer && _readers.TryGetValue(ip, out reader) ? reader : null;
        }

        private bool Do(string ip, Func<Reader, bool> action)
        {
            Reader reader = Find(ip);
            return reader != null && action(reader);
        }

        public bool checkConnect(string ip)
        {
            return Find(ip) != null;
        }

        public bool ClearLog(string ip)
        {
            return Do(ip, r => { r.Log.Clear(); return true; });
        }

        public bool ClearAllData(string ip)
        {
            return Do(ip, r => { r.Log.Clear(); r.Users.Clear(); return true; });
        }

        public bool SetDeviceTime(string ip, int timeZoneGMT)
        {
            return Do(ip, r =>
            {
                r.ClockOffset = timeZoneGMT > 12 || timeZoneGMT < -12 ? TimeSpan.Zero : DateTime.UtcNow.AddHours(timeZoneGMT) - DateTime.Now;
                return true;
            });
        }

        public bool PerformSetUserInfo(string ip, int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup)
        {
            return Do(ip, r =>
            {
                DataTable fingers = AccessUtils.AccessUtils.GenerateFingerTable();
                for (int i = 0; i < numberOfFingers && (i + 1) * TEMPLATE_BYTES <= templates.Length; i++)
                {
                    byte[] template = new byte[TEMPLATE_BYTES];
                    Buffer.BlockCopy(templates, i * TEMPLATE_BYTES, template, 0, TEMPLATE_BYTES);
                    fingers.Rows.Add(i, string.Empty, TEMPLATE_BYTES, template);
                }
                DeleteUser(r, enrollNumber);
                r.Users.Rows.Add(enrollNumber, name, password.ToString(), privilege, enabled, RFIDCardnumber.ToString(), fingers, true, cardCustomID, new DataTable(), new DataTable());
                r.UserGroups[enrollNumber] = scheduleGroup;
                return true;
            });
        }

        private static bool DeleteUser(Reader reader, int enrollNumber)
        {
            DataRow[] rows = reader.Users.Select("EnrollNumber = " + enrollNumber);
            foreach (DataRow row in rows)
            {
                reader.Users.Rows.Remove(row);
            }
            return rows.Length > 0;
        }

        public DataTable BuildAllUserInfoTable(string ip, bool getFingerPrints)
        {
            Reader reader = Find(ip);
            if (reader == null)
            {
                return null;
            }
            DataTable users = reader.Users.Copy();
            for (int i = 0; i < users.Rows.Count && !getFingerPrints; i++)
            {
                users.Rows[i]["Fingers"] = AccessUtils.AccessUtils.GenerateFingerTable();
            }
            return users;
        }

        public DataTable ReadUser(string ip, uint ID)
        {
            Reader reader = Find(ip);
            if (reader == null)
            {
                return null;
            }
            DataTable user = reader.Users.Clone();
            foreach (DataRow row in reader.Users.Select("EnrollNumber = " + ID))
            {
                user.ImportRow(row);
            }
            return user;
        }

        public string FirmwareVersion(string ip)
        {
            Reader reader = Find(ip);
            return reader == null ? string.Empty : reader.Firmware;
        }

        public DataTable GetGeneralLogData(string ip)
        {
            Reader reader = Find(ip);
            return reader == null ? null : reader.Log.Copy();
        }

        public bool UnlockDoor(string ip, int delay, int doorNumber)
        {
            return Do(ip, r => { r.DoorsOpenUntil[doorNumber] = DateTime.Now.AddMilliseconds(delay); return true; });
        }

        public bool SetTZInfo(string ip, int timeZoneNumber, Hashtable weekTimeZone, uint serialNumber)
        {
            return Do(ip, r =>
            {
                if (r.SerialNumber != serialNumber)
                {
                    return false;
                }
                r.Schedules[timeZoneNumber] = weekTimeZone;
                return true;
            });
        }

        public bool SetGroupTZ(string ip, int groupId, ArrayList timeZoneIds, uint serialNumber)
        {
            return Do(ip, r =>
            {
                if (r.SerialNumber != serialNumber)
                {
                    return false;
                }
                r.AccessGroups[groupId] = new ArrayList(timeZoneIds);
                return true;
            });
        }

        public bool SetUserGroup(string ip, int enrollNumber, string idGroup, int userGroup)
        {
            return Do(ip, r =>
            {
                if (r.Users.Select("EnrollNumber = " + enrollNumber).Length == 0)
                {
                    return false;
                }
                r.UserGroups[enrollNumber] = userGroup;
                return true;
            });
        }

        /// <summary>
        /// The card held to the reader, as "card;customId", or "-1" when none.
        /// </summary>
        public string ReadCard(string ip)
        {
            Reader reader = Find(ip);
            if (reader == null || reader.Card == null)
            {
                return "-1";
            }
            string card = reader.Card;
            reader.Card = null;
            return card;
        }

        public bool DeleteEnrollData(string ip, int dwEnrollnumber, int dwBackupNumber)
        {
            return Do(ip, r => DeleteUser(r, dwEnrollnumber));
        }

        /// <summary>
        /// The template bytes of the finger placed on the reader, or null when none.
        /// </summary>
        public byte[] StartEnroll(string ip, int userId, int fingerID)
        {
            Reader reader = Find(ip);
            if (reader == null)
            {
                return null;
            }
            byte[] finger = reader.Finger;
            reader.Finger = null;
            return finger;
        }

        public bool Restart(string ip)
        {
            return Do(ip, r => { r.Restarts++; return true; });
        }

        public string ReadSystemInfo(string ip)
        {
            Reader reader = Find(ip);
            return reader == null ? string.Empty : "SerialNumber=" + reader.SerialNumber + ";Firmware=" + reader.Firmware + ";Users=" + reader.Users.Rows.Count + ";Logs=" + reader.Log.Rows.Count;
        }

        public string ReadConfig(string ip)
        {
            Reader reader = Find(ip);
            return reader == null ? string.Empty : reader.Config;
        }

        public bool SetConfigurations(string ip, bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            return Do(ip, r =>
            {
                r.Config = "DHCP=" + dhcp + ";UseServer=" + useServer + ";SyncTime=" + syncTime + ";IP=" + ipAddress + ";Gateway=" + gateway + ";SubnetMask=" + subnetMask + ";ServerIP=" + serverIP + ";Port=" + port;
                return true;
            });
        }
    }
}
