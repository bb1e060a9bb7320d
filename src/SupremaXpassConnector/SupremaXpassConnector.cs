/*
 * Connects one fingerprint and card reader to the program's device layer, in one of two modes
 * chosen by _supremaMode. In mode 1 nearly every operation makes sure the shared SupremaServer
 * service is running and hands the call to it, keyed by the device IP. In direct mode, mode 0,
 * ConnectEthernet opens a BSSDK socket and stores _handle, which every later SDK call reuses, so
 * it has to run first. A System.Timers timer polls the device's log cache and raises UserVerify
 * for each record. Direct-mode operations that talk to the device stop that timer and restart it
 * on both the success and the catch path. Failures are reported through _lastError,
 * GetStringFromLastError and the ErrorConnectingDevice event, and the method returns false, null
 * or an empty string.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using AccessUtils;
using DeviceConnections;
using SupremaServer;
using Timer = System.Timers.Timer;

namespace SupremaXpassConnector
{
    public class SupremaXpassConnector : DeviceConnection
    {
        /// <summary>
        /// Device-type value passed to BS_SetDeviceID along with the serial number when
        /// ConnectEthernet opens a direct socket.
        /// </summary>
        private const int _deviceTypeSuprema = 3;

        /// <summary>
        /// Socket handle written by BS_OpenSocket in ConnectEthernet. It stays 0 until then, and
        /// every direct-mode BSSDK call passes it, so calls made before a successful connect use
        /// handle 0.
        /// </summary>
        private int _handle;
        /// <summary>
        /// Polling timer for the device log cache. It is created in LoadInitialData, and
        /// StartRealTimeReads/StopRealTimeReads only touch it when _supremaMode is 0.
        /// </summary>
        private Timer _realTimeLog;
        /// <summary>
        /// Poll period in milliseconds, taken from the constructor argument after non-positive
        /// values are replaced.
        /// </summary>
        private int _intervalTimerRealTime;
        /// <summary>
        /// Bytes in one scanned template. A finger slot in every template buffer here is two scans,
        /// 2 * 384 = 768 bytes, so finger 1 starts at offset 768 and finger 2 at 1536.
        /// </summary>
        const int TEMPLATE_SIZE = 384;
        /// <summary>
        /// Scans taken per enrollment in StartEnroll and StartEnrollWithReturn. Two scans of 384
        /// bytes fill exactly one 768-byte finger slot.
        /// </summary>
        const int NUMBER_OF_SCANS = 2;
        /// <summary>
        /// Prefix for access group names built in SetGroupTZ, for example group 5 becomes
        /// "AccessGroup_5".
        /// </summary>
        private const string ACCESS_GROUP_NAME = "AccessGroup";
        /// <summary>
        /// Prefix for time schedule names built in SetTZInfo, for example schedule 3 becomes
        /// "AccessTZ_3".
        /// </summary>
        private const string ACCESS_TZ_NAME = "AccessTZ";

        #region Constructor

        /// <summary>
        /// Hands every argument to the base connection, then prepares the local state: handle
        /// reset, poll interval, timer, device type tags and a one-time SDK initialisation.
        /// </summary>
        public SupremaXpassConnector(string idDevice, string name, string location, uint serialNumber, string ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer,
            bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
            : base(idDevice, name, location, serialNumber, ip, port, intervalRealTime, supremaMode, supremaServer, timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards)
        {
            _handle = 0;
            // Replaces a zero or negative interval with 1500 ms, for example 0 becomes 1500. The
            // base constructor has already received the original value, so only the local timer
            // uses the replaced one.
            if (intervalRealTime <= 0)            
                intervalRealTime = 1500;
            
            _intervalTimerRealTime = intervalRealTime;
            // Has to run after _intervalTimerRealTime is set, because LoadInitialData copies that
            // field into the timer's Interval.
            LoadInitialData();
            _timeTrackDeviceType = TimeTrackDevicesType.Suprema;
            _deviceType = DevicesType.Suprema;
            // _supremaInitSDK is kept by the base class, so once any instance has initialised the
            // SDK, later instances skip the call.
            if (!_supremaInitSDK)
            {
                InitSDK();
            }
        }

        /// <summary>
        /// Builds the poll timer without starting it; only StartRealTimeReads starts it. AutoReset
        /// keeps its default of true, so once started Elapsed fires every interval until stopped.
        /// </summary>
        private void LoadInitialData()
        {
            _realTimeLog = new Timer();
            _realTimeLog.Interval = _intervalTimerRealTime;
            _realTimeLog.Elapsed += _realTimeLog_Elapsed;
        }

        /// <summary>
        /// Poll tick. It reads up to the device's cached log records into unmanaged memory, copies
        /// each into a managed BSLogRecord and raises UserVerify for every record that names a
        /// user. It runs on a timer thread, not the caller's thread.
        /// </summary>
        private void _realTimeLog_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Unmanaged buffer sized for 128 log records, filled by BS_ReadLogCache below.
                IntPtr ptrRecords = Marshal.AllocHGlobal(128 * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));

                //read from device
                Int32 numberOfLogsRead = 0;
                // numberOfLogsRead receives how many records the device wrote into the buffer, and
                // only that many are read back below.
                int res = BSSDK.BS_ReadLogCache(_handle, ref numberOfLogsRead, ptrRecords);

                for (int z = 0; z < numberOfLogsRead; z++)
                {
                    // Record z sits at z * sizeof(BSLogRecord) bytes past the buffer start. For
                    // example, with a 16-byte record, record 3 is read from offset 48.
                    BSSDK.BSLogRecord tempRecord =
                       (BSSDK.BSLogRecord)Marshal.PtrToStructure(
                       new IntPtr(ptrRecords.ToInt64() + (z * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)))), typeof(BSSDK.BSLogRecord));
                    
                    // Skips entries with user ID 0 and entries whose event type equals
                    // BS_LOG_EVENT_NO_RECORD. Every other entry becomes one UserVerify event.
                    if (!(tempRecord.userID == 0 || tempRecord.eventType == BSSDK.BS_LOG_EVENT_NO_RECORD))
                    {
                        // eventTime counts seconds from 1970-01-01 and no time zone is applied.
                        // For example, 86400 gives 1970-01-02 00:00:00.
                        DateTime movDate = new DateTime(1970, 01, 01).AddSeconds(tempRecord.eventTime);
                        // Passes the device identity, the user ID and event type converted to int,
                        // the event time, a fixed 1, two "-1" strings and the record's tnaEvent.
                        // Convert.ToInt32 throws for a user ID above Int32.MaxValue, which lands
                        // in the catch below.
                        UserVerify(this,new DeviceConnVerifyEventArgs(_idDevice, _name,_ip,Convert.ToInt32( tempRecord.userID),Convert.ToInt32( tempRecord.eventType), movDate,1, "-1", "-1", tempRecord.tnaEvent));
                    }
                }
                // Releases the record buffer once every record has been copied into managed
                // structs.
                Marshal.FreeHGlobal(ptrRecords);
            }
            catch (Exception ex)
            {                
                // Exceptions are only logged, so the timer keeps firing and the next tick tries
                // again.
                LogMessage("Error _realTimeLog_Elapsed on device" + _name,ex);
            }
        }

        // Initialize the SDK (Software Development Kit)
        public override bool InitSDK()
        {
            // Returns at once once the shared flag is set, so repeated calls from the constructor
            // and from ConnectEthernet reach BS_InitSDK at most once after a success.
            if (_supremaInitSDK) return true;
            
            // The flag is set only on BS_SUCCESS, so a failed initialisation is attempted again on
            // the next call.
            int res = BSSDK.BS_InitSDK();
            if (res != BSSDK.BS_SUCCESS)
            {
                return false;
            }
            _supremaInitSDK = true;

            return true;
        }

        /// <summary>
        /// This method is to connect a Ethernet device using ip real time.
        /// </summary>
        /// <returns>returns true or false value of the connection.</returns>
        public override bool ConnectEthernet()
        {
            // Brings the device online. Mode 1 only needs the shared server running; direct mode
            // opens the socket, binds the serial number, empties the log cache and then starts
            // polling.
            try
            {
                int result = 0;
                // Initialises the SDK here as well, in case the constructor's attempt did not
                // succeed.
                if (!_supremaInitSDK)
                {
                    LogMessage("ConnectEthernet: InitSDK();  ");
                    InitSDK();
                }

                // Server mode opens no socket and starts no poll timer. It marks the device
                // connected, raises ConnectedDevice and reports success once the service is
                // running.
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                    _connected = true;
                    ConnectedDevice(this, _idDevice);
                    return true;
                }

                // Opens a TCP socket to _ip:_port, and the SDK writes the new handle into _handle
                // through the ref argument.
                result = BSSDK.BS_OpenSocket(_ip, _port, ref _handle);
                // Logs the handle before the result is checked, so a failed open still logs
                // whatever value _handle holds.
                LogMessage("device: " + _name + ", handle: " + _handle);
                if (result != BSSDK.BS_SUCCESS)
                {
                    // Each failing step throws a bare Exception, so every failure goes to the
                    // single catch that records CONN_CONNECT_DEVICE_ERROR.
                    throw new Exception();
                }
                
                // Associates the open handle with this device's serial number and the fixed
                // device-type value.
                result = BSSDK.BS_SetDeviceID(_handle, _serialNumber, _deviceTypeSuprema);
                   
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }

                // Empties the device's log cache, which the poll timer reads, so polling begins
                // from an empty cache.
                result = BSSDK.BS_ClearLogCache(_handle);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                
                // The order is connected flag, then ConnectedDevice event, then polling, so
                // listeners see the connection before the first UserVerify can arrive.
                _connected = true;
                ConnectedDevice(this, _idDevice);
                StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure during connection lands here: the error code and its text are
                // stored, ErrorConnectingDevice is raised, the exception is logged and the method
                // returns false.
                _lastError = LastError.CONN_CONNECT_DEVICE_ERROR;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                LogMessage("", ex);
                return false;
            }
        }

        /// <summary>
        /// Liveness probe. Mode 1 asks the server whether the IP is connected; direct mode issues
        /// BS_GetTime and only looks at the result code.
        /// </summary>
        public override bool CheckConnection()
        {
            if (_supremaMode == 1)
            {
               if (!_supremaServer.startServer)
                    _supremaServer.startService();
                return _supremaServer.checkConnect(_ip);
            }

            // Receives the device time from BS_GetTime. The value is discarded; only success or
            // failure matters here.
            Int32 _year = 0;
            Int32 result = BSSDK.BS_GetTime(_handle, ref  _year);
            if (result == BSSDK.BS_SUCCESS)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serial connection is not offered by this connector. Every call records
        /// CONN_NO_PARAMETERS_COM, raises ErrorConnectingDevice and returns false.
        /// </summary>
        public override bool ConnectCOM()
        {
            try
            {
                throw new Exception();
            }
            catch 
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This method is to disconnect a device.
        /// </summary>
        /// <returns>returns true or false value of the disconnection.</returns>
        public override bool Disconnect()
        {
            // Mode 1 returns true at once and leaves _connected and the server untouched. Direct
            // mode closes the socket and, only on success, clears the flag, raises
            // DisconnectedDevice and stops polling.
            try
            {
                if (_supremaMode == 1)
                {
                    return true;
                }

                Int32 result = BSSDK.BS_CloseSocket(_handle);
                if (result == BSSDK.BS_SUCCESS)
                {
                    _connected = false;
                    DisconnectedDevice(this, _idDevice);
                    StopRealTimeReads();
                    return true;
                }
                // A close failure is turned into an exception so the catch reports
                // CONN_DISCONNECT_DEVICE_ERROR and returns false.
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.CONN_DISCONNECT_DEVICE_ERROR;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This method is to enable a device.
        /// </summary>
        /// <param name="enable">true or false value.</param>
        /// <returns>returns true or false value of the enable.</returns>
        public override bool EnableDevice(bool enable)
        {
            // Returns true without any device call in either mode; the enable argument is ignored.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_ENABLEDEVICE;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This method is to clear the log and logCache.
        /// </summary>
        /// <returns>returns true or false value.</returns>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            // Deletes the device log. byPeriod, startDate and endDate are ignored in both modes,
            // and unlike most direct operations the poll timer is not stopped here.
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.ClearLog(_ip);    
                }

                // Receives the count the device reports through the ref argument; the value is not
                // used after the call.
                Int32 numberOfDeletedLogs = 0;

                Int32 result = BSSDK.BS_DeleteLog(_handle, 0, ref numberOfDeletedLogs);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_CLEAR_LOG;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This method is to clear all data in SupremaXPass.
        /// </summary>
        /// <returns> returns true or false value.</returns>
        public override bool ClearAllData()
        {
            // Wipes the device. Mode 1 delegates to the server; direct mode deletes the log and
            // then every user, and stops at the first failure.
            try
            {

                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.ClearAllData(_ip);    
                }

                Int32 numberOfDeletedLogs = 0;

                // The log is deleted first. If this fails the users are untouched; if the user
                // deletion below fails, the log is already gone.
                Int32 result = BSSDK.BS_DeleteLog(_handle, 0, ref numberOfDeletedLogs);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                // Removes every enrolled user. A failure reports CONN_CLEAR_ALL_DATA through the
                // catch.
                result = BSSDK.BS_DeleteAllUser(_handle);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }

                return true;
            }
            catch
            {
                _lastError = LastError.CONN_CLEAR_ALL_DATA;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This method is to set the device time.
        /// </summary>
        /// <returns>returns true or false value.</returns>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            // Sets the device clock. Direct mode pauses polling, works out seconds since 1970 for
            // the requested GMT offset and writes them with BS_SetTime. Polling restarts on both
            // success and failure.
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return  _supremaServer.SetDeviceTime(_ip, timeZoneGMT);
                }

                StopRealTimeReads();
                // StopRealTimeReads does not wait for a poll tick already running; this 200 ms
                // pause gives such a tick time to end before the next SDK call. The same pause
                // appears in the other write operations.
                Thread.Sleep(200);
                // 1 tick is 100 ns, so dividing by 10,000,000 gives whole seconds since 1970. Both
                // branches below reassign sysTime.
                int sysTime = (int)(((DateTime.Now.Ticks) - new DateTime(1970, 1, 1).Ticks) / 10000000);
                // Offsets outside -12..+12 fall back to the machine's local wall-clock time, sent
                // as seconds with no zone shift.
                if (timeZoneGMT > 12 || timeZoneGMT < -12)
                {                    
                    sysTime = (int)(((DateTime.Now.Ticks) - new DateTime(1970, 1, 1).Ticks) / 10000000);
                }
                else
                {
                    // BaseUtcOffset excludes daylight saving and only its whole Hours part is used
                    // below, so a +05:30 zone counts as 5.
                    var localZone = TimeZoneInfo.Local;
                    var baseUtcOffset = localZone.BaseUtcOffset;
                    // Rebuilding the date from its fields drops milliseconds, so the seconds value
                    // below is whole.
                    var newDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    // Shifts local time to the requested zone. For example, with a machine base
                    // offset of +1 and timeZoneGMT 0, local 10:00:00 is sent as 09:00:00; with
                    // timeZoneGMT 3 it is sent as 12:00:00.
                    newDate = newDate.AddHours(timeZoneGMT - baseUtcOffset.Hours);
                    sysTime = (int)(((newDate.Ticks) - new DateTime(1970, 1, 1).Ticks) / 10000000);
                }
                
                // sysTime is seconds since 1970 as an int, so dates past 2038-01-19 would not fit
                // the cast.
                int result = BSSDK.BS_SetTime(_handle, sysTime);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                StartRealTimeReads();
                return true;
            }
            catch
            {
                // Polling restarts before the error is reported, so a failed time set never leaves
                // the timer stopped.
                StartRealTimeReads();
                _lastError = LastError.CONN_SET_DEVICE_TIME;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Overload without a schedule group. It passes 255 as the group, which makes the access
        /// mask 0xffffff00 + 255 = 0xffffffff in PerformSetUserInfo. faceTemplates is ignored.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates)
        {
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, 255);
        }

        /// <summary>
        /// This method is to set the complete user information with a schedule group.
        /// </summary>
        /// <returns>returns true or false value.</returns>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            // Overload with an explicit schedule group. It forwards everything except
            // faceTemplates, which is not used.
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, scheduleGroup);
        }

        /// <summary>
        /// This method is to perform the user changes into the device.
        /// </summary>
        /// <returns> returns true or false value.</returns>
        private bool PerformSetUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup)
        {
            // Writes one user with up to two fingers. Mode 1 forwards all fields to the server;
            // direct mode builds a BEUserHdr, computes per-finger checksums and enrolls header and
            // templates with BS_EnrollUserBEPlus.
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.PerformSetUserInfo(_ip, enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, scheduleGroup);    
                }


                StopRealTimeReads();
                Thread.Sleep(200);
                // An empty template array is replaced by 768 zero bytes, one finger slot, so the
                // SDK always receives a buffer. A null array throws here and is reported through
                // the catch.
                if (templates.Length == 0)
                {
                    templates = new byte[2 * TEMPLATE_SIZE];
                }


                int sum = 0;
                // The header carries exactly two checksum entries, so more fingers are capped, for
                // example 3 becomes 2.
                if (numberOfFingers > 2)
                    numberOfFingers = 2;

                // Most header fields are fixed constants written on every enroll. cardFlag and
                // cardCustomID are assigned twice, and only their later values stay.
                BSSDK.BEUserHdr info = new BSSDK.BEUserHdr();
                info.fingerChecksum = new UInt16[2];
                info.isDuress = new byte[2];
                info.cardFlag = 0;
                info.cardVersion = 0x13;
                info.dualMode = 0;
                info.numOfFinger = (UInt16)numberOfFingers;
                info.userID = (UInt32)enrollNumber;
                info.securityLevel = 260;
                info.opMode = 0;
                info.cardCustomID = (byte)0;
                info.version = 0x13; //19
                // The low byte of the mask carries the schedule group: group 3 gives 0xffffff03.
                // The uint sum is unchecked, so group 256 wraps the mask to 0.
                info.accessGroupMask = 0xffffff00;
                info.accessGroupMask = info.accessGroupMask + (uint)scheduleGroup; 
                info.cardFlag = 1;
                try
                {
                    // Convert.ToByte throws OverflowException outside 0..255, so for example 300
                    // falls back to 1 after logging.
                    info.cardCustomID = Convert.ToByte(cardCustomID);
                }
                catch (Exception ex)
                {
                    LogMessage("Error converting cardCustomID!", ex);
                    info.cardCustomID = 1;
                }

                try
                {
                    // The password integer is written as its decimal text in Encoding.Default into
                    // a zero-filled 17-byte field. 1234 becomes the bytes of "1234" followed by 13
                    // zeros, and the longest int text, 11 characters with a minus sign, still
                    // fits.
                    info.password = new byte[17];
                    byte[] aux = Encoding.Default.GetBytes(password.ToString());
                    Buffer.BlockCopy(aux, 0, info.password, 0, aux.Length);
                }
                catch (Exception ex)
                {
                    LogMessage("Error converting password!", ex);
                    info.password = new byte[0];
                }

                // The header stores a disabled flag, the inverse of enabled: enabled true gives 0
                // and false gives 1.
                if (enabled)
                    info.disabled = 0;
                else
                    info.disabled = 1;

                // Each finger's checksum is the byte sum of its 768-byte slot, finger 0 over bytes
                // 0..767 and finger 1 over 768..1535, stopping early if the array is shorter.
                for (int i = 0; i < numberOfFingers; i++)
                {
                    sum = 0;
                    for (int x = (i * TEMPLATE_SIZE) * 2; x < (((i * TEMPLATE_SIZE) * 2) + (TEMPLATE_SIZE * 2)) && x < templates.Length; x++)
                    {
                        sum += templates[x];
                    }
                    // The cast keeps the low 16 bits of the sum, for example 70000 becomes 4464.
                    info.fingerChecksum[i] = (UInt16)sum;
                }


                // Privilege 0 maps to adminLevel 241 and 1 to 240. Any other value leaves the
                // field at its struct default. BuildAllUserInfoTable maps these two values back.
                if (privilege == 0)
                    info.adminLevel = 241;
                else if (privilege == 1)
                    info.adminLevel = 240;

                // The card number is stored unchanged in the header.
                info.cardID = RFIDCardnumber;

                // The header is marshalled into unmanaged memory for the enroll call and released
                // right after it, before the result is checked.
                IntPtr ptrInfoStructure = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));
                Marshal.StructureToPtr(info, ptrInfoStructure, true);

                // The templates array goes straight to the SDK, so its layout of 768 bytes per
                // finger has to match numOfFinger.
                int res = BSSDK.BS_EnrollUserBEPlus(_handle, ptrInfoStructure, templates);
                Marshal.FreeHGlobal(ptrInfoStructure);

                if (res != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including exceptions from conversions above, restarts polling and
                // reports CONN_SET_USERINFO before returning false.
                StartRealTimeReads();
                _lastError = LastError.CONN_SET_USERINFO;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                LogMessage("", ex);
                return false;
            }
        }

        /// <summary>
        /// This method is to get the info of the user.
        /// </summary>
        /// <returns>returns true or false.</returns>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            // Wraps ReadUser with a polling pause. In mode 1 the stop and start calls do nothing,
            // because they only act when the mode is 0.
            try
            {
                StopRealTimeReads();
                DataTable userInfoTable = ReadUser((uint)dwEnrollNumber);
                StartRealTimeReads();
                return userInfoTable;
            }
            catch (Exception)
            {
                // ReadUser throws when the device read fails, so a missing user ends here with
                // CONN_READ_USER and a null table.
                StartRealTimeReads();
                _lastError = LastError.CONN_READ_USER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// This method is to build the user table for all users.
        /// </summary>
        /// <returns>returns true or false.</returns>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints)
        {
            // Builds the full user table. Mode 1 delegates with getFingerPrints. Direct mode
            // ignores that flag and always reads every user's templates.
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.BuildAllUserInfoTable(_ip, getFingerPrints);    
                }

                StopRealTimeReads();
                DataTable alluserData = AccessUtils.AccessUtils.GenerateUserInformationTable();

                DataTable fingers;
                Int32 numOfUsers = 0;
                Int32 maxID = 0;
                // Asks the device for its user count, which sizes both the managed array and the
                // unmanaged header buffer below. maxID is not used.
                Int32 result = BSSDK.BS_GetUserDBInfo(_handle, ref numOfUsers, ref maxID);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }

                BSSDK.BEUserHdr[] userData = new BSSDK.BEUserHdr[numOfUsers];

                //read users
                IntPtr ptrUserInfoStructures = Marshal.AllocHGlobal(numOfUsers * Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                // numOfUsers is passed by ref, so the loop below uses the count the SDK reports. A
                // result of -306 is accepted alongside BS_SUCCESS and rows are still built.
                result = BSSDK.BS_GetAllUserInfoBEPlus(_handle, ptrUserInfoStructures, ref numOfUsers);
                if (result != BSSDK.BS_SUCCESS && result != -306)
                {
                    Marshal.FreeHGlobal(ptrUserInfoStructures);
                    throw new Exception();
                }

                // With zero users the loop does not run and an empty table is returned.
                for (int x = 0; x < numOfUsers; x++)
                {
                    userData[x] = (BSSDK.BEUserHdr)Marshal.PtrToStructure(new IntPtr(ptrUserInfoStructures.ToInt64() + (x * Marshal.SizeOf(typeof(BSSDK.BEUserHdr)))), typeof(BSSDK.BEUserHdr));
                    // One extra device read per user. If a read fails, GetUserTemplates returns
                    // null, fingers.Copy() below throws, and the whole call ends in the catch with
                    // a null result.
                    fingers = GetUserTemplates(userData[x].userID, userData[x].numOfFinger);

                    int privilege = 0;
                    // Reverses PerformSetUserInfo's mapping: 241 gives 0 and 240 gives 1. Any
                    // other admin level is reported as 0.
                    if (userData[x].adminLevel == 241)
                    {
                        privilege = 0;
                    }
                    else if (userData[x].adminLevel == 240)
                    {
                        privilege = 1;
                    }
                    
                    int cardCustomID = 1;
                    try
                    {
                    cardCustomID = Convert.ToInt32(userData[x].cardCustomID);
                    } catch {
                        cardCustomID = 1;
                    }

                    // The password field is decoded as UTF-8 with its zero padding removed, so
                    // bytes of "1234" followed by zeros come back as "1234".
                    string password = System.Text.Encoding.UTF8.GetString(userData[x].password);
                    password = password.Replace("\0", string.Empty);

                    // Row order follows GenerateUserInformationTable: ID, empty name, password,
                    // privilege, enabled (the inverse of disabled), card number as text, a copy of
                    // the finger table, true, cardCustomID and two empty tables.
                    alluserData.Rows.Add(userData[x].userID, "", password, privilege,
                        !Convert.ToBoolean(userData[x].disabled), userData[x].cardID.ToString(), fingers.Copy(), true, cardCustomID, new DataTable(), new DataTable());
                }

                Marshal.FreeHGlobal(ptrUserInfoStructures);
                StartRealTimeReads();
                return alluserData;
            }
            catch (Exception)
            {
                // Polling restarts and CONN_READ_ALL_USERS is reported. Callers receive null
                // rather than a partial table.
                StartRealTimeReads();
                _lastError = LastError.CONN_READ_ALL_USERS;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

       
        /// <summary>
        /// This method is to get all user info.
        /// </summary>
        /// <returns>returns true or false.</returns>
        public override DataTable GetAllUserInfo()
        {
            // Always asks for fingerprints.
            return BuildAllUserInfoTable(true);
        }

        /// <summary>
        /// This method is to get the user templates.
        /// </summary>
        /// <returns>returns the user templates as a data table object.</returns>
        private DataTable GetUserTemplates(uint ID, UInt16 numberOfFingers)
        {
            // Reads one user's templates and splits them into finger rows of 768 bytes. The header
            // the SDK returns is read into unmanaged memory and not used.
            DataTable fingers = AccessUtils.AccessUtils.GenerateFingerTable();

            // Sized for exactly the stored finger count, for example 2 fingers give 1536 bytes. A
            // count of 0 gives an empty buffer and an empty table.
            byte[] templatesBytes = new byte[TEMPLATE_SIZE * 2 * numberOfFingers];
            byte[] templateData = new byte[TEMPLATE_SIZE * 2];

            IntPtr ptrInfoStructure = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));

            int result = BSSDK.BS_GetUserBEPlus(_handle, ID, ptrInfoStructure, templatesBytes);
            if (result != BSSDK.BS_SUCCESS)
            {
                Marshal.FreeHGlobal(ptrInfoStructure);
                // Returns null instead of throwing, so callers have to handle a null table.
                return null;
            }

            for (int x = 0; x < numberOfFingers; x++)
            {
                Buffer.BlockCopy(templatesBytes, (x * TEMPLATE_SIZE) * 2, templateData, 0, TEMPLATE_SIZE * 2);
                // Each row holds the finger index, an empty string, the size 768 and a clone of
                // the slot. The clone matters because templateData is reused: without it every row
                // would point at one array holding the last finger.
                fingers.Rows.Add(x, string.Empty, TEMPLATE_SIZE * 2, templateData.Clone());
            }

            Marshal.FreeHGlobal(ptrInfoStructure);

            return fingers;
        }
        
        /// <summary>
        /// This method is to read a single user with the user templates.
        /// </summary>
        /// <returns>returns the user information as a data table object.</returns>
        private DataTable ReadUser(uint ID)
        {
            // Reads one user with templates. In direct mode the finger count comes from the header
            // the device returns, not from a caller value.
            if (_supremaMode == 1)
            {
               if (!_supremaServer.startServer)
                    _supremaServer.startService();
               return _supremaServer.ReadUser(_ip, ID);    
            }

            DataTable userInfoTable = AccessUtils.AccessUtils.GenerateUserInformationTable();
            DataTable userFingers = AccessUtils.AccessUtils.GenerateFingerTable();
            
            // 3840 bytes is five 768-byte finger slots, the room this read provides for templates.
            byte[] templates = new byte[3840];

            //read users
            IntPtr ptrUserInfoStructure = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));

            int result = BSSDK.BS_GetUserBEPlus(_handle, ID, ptrUserInfoStructure, templates);
            if (result != BSSDK.BS_SUCCESS)
            {
                Marshal.FreeHGlobal(ptrUserInfoStructure);
                // Throws after freeing the header buffer, so GetUserInfo's catch reports
                // CONN_READ_USER.
                throw new Exception();
            }

            // Copies the header out of unmanaged memory before that memory is released on the next
            // line.
            BSSDK.BEUserHdr userData = (BSSDK.BEUserHdr)Marshal.PtrToStructure(ptrUserInfoStructure, typeof(BSSDK.BEUserHdr));
            Marshal.FreeHGlobal(ptrUserInfoStructure);

            byte[] templateData = new byte[TEMPLATE_SIZE * 2];
            for (int x = 0; x < userData.numOfFinger; x++)
            {
                Buffer.BlockCopy(templates, (x * TEMPLATE_SIZE) * 2, templateData, 0, TEMPLATE_SIZE * 2);
                // Same slot copy as GetUserTemplates: finger x starts at x * 768 and each row gets
                // its own cloned array.
                userFingers.Rows.Add(x, string.Empty, TEMPLATE_SIZE * 2, templateData.Clone());
            }

            int cardCustomID = 1;
            try
            {
                cardCustomID = Convert.ToInt32(userData.cardCustomID);
            }
            catch
            {
                cardCustomID = 1;
            }

            // Same row layout as BuildAllUserInfoTable. Privilege is 1 only for admin level 240,
            // otherwise 0.
            userInfoTable.Rows.Add(userData.userID, "", System.Text.Encoding.UTF8.GetString(userData.password).Replace("\0", string.Empty), userData.adminLevel == 240 ? 1 : 0,
                !Convert.ToBoolean(userData.disabled), userData.cardID.ToString(), userFingers.Copy(), true, cardCustomID, new DataTable(), new DataTable());


            return userInfoTable;
        }

        /// <summary>
        /// This method is to get all user info with finger and palm.
        /// </summary>
        public override DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm)
        {
            // All three flags are ignored and fingerprints are always read.
            return BuildAllUserInfoTable(true);
        }

        /// <summary>
        /// This method is to get the firmware version.
        /// </summary>
        public override string FirmwareVersion()
        {
            // Mode 1 returns the server's version string. In direct mode the method returns an
            // empty string and makes no SDK call.
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.FirmwareVersion(_ip);    
                }

                string version = string.Empty;
                IntPtr ptrInfoStructures = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSSysInfoConfig)));
                BSSDK.BSSysInfoConfig sysInfo = (BSSDK.BSSysInfoConfig)Marshal.PtrToStructure(ptrInfoStructures, typeof(BSSDK.BSSysInfoConfig));
                Marshal.FreeHGlobal(ptrInfoStructures);
                return version;
            }
            catch
            {
                _lastError = LastError.CONN_GETFIRMWARE_VERSION;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// This method is to get the log data.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            // Downloads the whole device log as a table. Date and period arguments are ignored in
            // both modes. Direct mode reads the log in pages into one unmanaged buffer, then keeps
            // records with a plausible user ID.
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.GetGeneralLogData(_ip);    
                }

                StopRealTimeReads();
                int logCount = 0;
                int recordFetched = 0;
                int totalRecordFetched = 0;
                DataTable table = AccessUtils.AccessUtils.GenerateGeneralLogTable();


                // The log count sizes the unmanaged buffer, logCount records in one block.
                int result = BSSDK.BS_GetLogCount(_handle, ref logCount);
                if (result != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Error BS_GetLogCount: " + result);
                    throw new Exception();
                }


                IntPtr ptrLogRecords = Marshal.AllocHGlobal(logCount * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));
                // Each call writes into the buffer right after the records already fetched. The
                // first call uses BS_ReadLog and later ones BS_ReadNextLog.
                do
                {
                    IntPtr ptrarrLogRecord =
                        new IntPtr(ptrLogRecords.ToInt64() + (totalRecordFetched * Marshal.SizeOf(typeof(BSSDK.BSLogRecord))));

                    if (totalRecordFetched == 0)
                    {
                        result = BSSDK.BS_ReadLog(_handle, 0, 0, ref recordFetched, ptrarrLogRecord);
                    }
                    else
                        result = BSSDK.BS_ReadNextLog(_handle, 0, 0, ref recordFetched, ptrarrLogRecord);
                    
                    if (result != BSSDK.BS_SUCCESS)
                    {
                        LogMessage("Error BS_ReadNextLog: " + result);
                        Marshal.FreeHGlobal(ptrLogRecords);
                        throw new Exception();
                    }

                    totalRecordFetched += recordFetched;
                } while (recordFetched == 8192);
                for (int z = 0; z < totalRecordFetched; z++)
                {
                    BSSDK.BSLogRecord tempRecord = (BSSDK.BSLogRecord)Marshal.PtrToStructure(new IntPtr(ptrLogRecords.ToInt64() + (z * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)))), typeof(BSSDK.BSLogRecord));

                    // Keeps only user IDs from 1 to Int32.MaxValue - 1. Zero and larger values are
                    // skipped.
                    if (tempRecord.userID > 0 && tempRecord.userID < Int32.MaxValue)
                    {
                        DateTime movDate = new DateTime(1970, 01, 01).AddSeconds(tempRecord.eventTime);
                        // Row layout follows GenerateGeneralLogTable: user ID as text, three
                        // zeros, the event time (seconds since 1970, no zone), "-1" and the
                        // tnaEvent code as int.
                        table.Rows.Add(tempRecord.userID.ToString(), 0, 0, 0, movDate, "-1",
                            Convert.ToInt32(tempRecord.tnaEvent));
                    }
                }

                Marshal.FreeHGlobal(ptrLogRecords);
                StartRealTimeReads();
                return table;
            }

            catch (Exception ex)
            {
                // On failure the error is logged, CONN_GET_GENERALLOG_DATA is reported and null is
                // returned, so no partial table reaches callers.
                StartRealTimeReads();
                LogMessage("Error Getting all movs from dev : " + _name, ex);
                _lastError = LastError.CONN_GET_GENERALLOG_DATA;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// This method is to start a real time read.
        /// </summary>
        /// <returns>returns true or false.</returns>
        public override bool StartRealTimeReads()
        {
            // Starts polling only in direct mode. In mode 1 it does nothing and returns true, so
            // every paired Stop/Start call elsewhere is harmless there.
            try
            {
                if (_supremaMode == 0)
                     _realTimeLog.Start();
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This method is to stop a real time read.
        /// </summary>
        /// <returns>returns true or false.</returns>
        public override bool StopRealTimeReads()
        {
            // Stops polling only in direct mode. Timer.Stop does not wait for a tick already
            // running, which is why several callers pause 200 ms afterwards.
            try
            {
                if (_supremaMode == 0)
                    _realTimeLog.Stop();
                
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This method is to open and close  a door with delay.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            // Mode 1 delegates with the door number. Direct mode ignores doorNumber and acts only
            // when delay is positive; a delay of 0 or less returns true with no device call.
            if (_supremaMode == 1)
            {
               if (!_supremaServer.startServer)
                    _supremaServer.startService();
               return _supremaServer.UnlockDoor(_ip, delay, doorNumber);    
            }

            if (delay > 0)
            {
                // One-shot timer of delay milliseconds. Its handler stops it on the first tick and
                // calls the relay again with true.
                Timer delayTime = new Timer(delay);
                delayTime.Elapsed += delayTime_Elapsed;
                try
                {
                    // Calls the relay with false now; the timer's later call passes true. The
                    // result code is not checked, so only exceptions reach the catch.
                    int res = BSSDK.BS_RelayControlEx(_handle, 0, 0, false);
                    delayTime.Start();
                    return true;
                }
                catch
                {
                    _lastError = LastError.CONN_MANUALDOOR_OPENING;
                    _lastErrorString = GetStringFromLastError();
                    ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                    return false;
                }
            }

            return true;
            
        }

        /// <summary>
        /// Stops the sender timer first, because AutoReset is true by default and it would
        /// otherwise repeat the relay call every delay milliseconds.
        /// </summary>
        void delayTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            ((Timer)sender).Stop();
            int res = BSSDK.BS_RelayControlEx(_handle, 0,0,true);
        }

        /// <summary>
        /// Writes a weekly schedule. Direct mode deletes any schedule with the same ID, builds one
        /// BSTimeScheduleEx from the DayOfWeek-keyed blocks, adds it, and then creates an access
        /// group with the same ID that points at it.
        /// </summary>
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                    // The server expects its own block types, so the table is converted before
                    // delegating.
                    Hashtable supremaTable = ConvertHashtable(weekTimeZone);
                   return _supremaServer.SetTZInfo(_ip, timeZoneNumber, supremaTable, _serialNumber);    
                }

                StopRealTimeReads();
                Thread.Sleep(200);
                // The delete result is overwritten before it is read, so a schedule that does not
                // exist yet does not stop the call.
                int result = BSSDK.BS_DeleteTimeScheduleEx(_handle, timeZoneNumber);
                
                int[] holidays = new int[2];

                BSSDK.BSTimeScheduleEx timeSchedule = new BSSDK.BSTimeScheduleEx();
                timeSchedule.holiday = holidays;
                timeSchedule.name = new byte[30];
                // Nine day codes. DayOfWeek values index 0 to 6 (Sunday is 0, Saturday is 6), and
                // entries 7 and 8 stay at their defaults.
                timeSchedule.timeCode = new BSSDK.BSTimeCodeEx[9];

                
                // Name such as "AccessTZ_4" in Encoding.Default, copied into the 30-byte
                // zero-filled field.
                byte[] name = Encoding.Default.GetBytes(ACCESS_TZ_NAME + "_" + timeZoneNumber.ToString());
                Buffer.BlockCopy(name, 0, timeSchedule.name, 0, name.Length);

                timeSchedule.scheduleID = timeZoneNumber;
                DeviceConnections.DayScheduleBlock dsb;

                int i = -1;



                foreach (DayOfWeek dow in weekTimeZone.Keys)
                {

                    // The key's enum value is the array index, so Monday (1) fills timeCode[1].
                    // Days missing from the table keep a null codeElement.
                    i = (int)dow;

                    DeviceConnections.DayScheduleBlockCollection dayBlocks = (DeviceConnections.DayScheduleBlockCollection)weekTimeZone[dow];

                    // A day may hold at most five blocks; a sixth aborts the call through the
                    // catch with CONN_SET_TZ_INFO.
                    if (dayBlocks.Count > 5)
                        throw new Exception();

                       
                        timeSchedule.timeCode[i].codeElement = new BSSDK.BSTimeCodeElemEx[5];
                    for (int z = 0; z < dayBlocks.Count; z++)
                    {
                        dsb = dayBlocks[z];
                        // Times are stored as minutes since midnight: 08:30 gives 510 and 17:45
                        // gives 1065. Seconds are dropped.
                        timeSchedule.timeCode[i].codeElement[z].startTime = (UInt16)(dsb.StartHour.Hour * 60 + dsb.StartHour.Minute);
                        timeSchedule.timeCode[i].codeElement[z].endTime = (UInt16)(dsb.StopHour.Hour * 60 + dsb.StopHour.Minute);
                    }
                    
                }
                IntPtr ptrInfoStructures = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSTimeScheduleEx)));

                Marshal.StructureToPtr(timeSchedule, ptrInfoStructures, true);
                result = BSSDK.BS_AddTimeScheduleEx(_handle, ptrInfoStructures);
                Marshal.FreeHGlobal(ptrInfoStructures);

                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                ArrayList timeZoneIds = new ArrayList();
                timeZoneIds.Add(timeZoneNumber);
                // Creates the access group with the same ID as the schedule. SetGroupTZ pauses and
                // restarts polling on its own, and its return value is not checked here.
                SetGroupTZ(timeZoneNumber, timeZoneIds);
                StartRealTimeReads();
                return true;
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.CONN_SET_TZ_INFO;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Copies each day's blocks into the server's DayScheduleBlock type, keeping day, start and
        /// stop. The source keys are unique, so every day is added once.
        /// </summary>
        private Hashtable ConvertHashtable(Hashtable weekTimeZone)
        {
            Hashtable converted = new Hashtable();
            foreach (DayOfWeek dayweek in weekTimeZone.Keys)
            {
                DeviceConnections.DayScheduleBlockCollection col = (DeviceConnections.DayScheduleBlockCollection)weekTimeZone[dayweek];
                SupremaServer.DayScheduleBlockCollection supremaCol = new SupremaServer.DayScheduleBlockCollection();
                for (int i = 0; i < col.Count; i++)
                {
                    supremaCol.Add(new SupremaServer.DayScheduleBlock(dayweek, col[i].StartHour, col[i].StopHour));
                }
                if (!converted.ContainsKey(dayweek))
                    converted.Add(dayweek, supremaCol);
            }

            return converted;
        }

        /// <summary>
        /// This method is to set group time zone - schedule.
        /// </summary>
        /// <returns>returns true or false.</returns>
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            // Writes an access group. Direct mode deletes any group with this ID, then adds one
            // reader (this device's serial) and up to 32 schedule IDs.
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.SetGroupTZ(_ip, groupId, timeZoneIds, _serialNumber);    
                }

                StopRealTimeReads();
                Thread.Sleep(200);
                // The delete runs before the size check, so when more than 32 IDs are passed the
                // old group is already gone and the call then fails.
                int result = BSSDK.BS_DeleteAccessGroupEx(_handle, groupId);
                if (timeZoneIds.Count > 32)
                {
                    throw new Exception();
                }
                BSSDK.BSAccessGroupEx accessGroup = new BSSDK.BSAccessGroupEx();
                accessGroup.groupID = groupId;
                // The group name is UTF-16, so "AccessGroup_5" becomes 26 bytes. The schedule name
                // in SetTZInfo uses Encoding.Default instead.
                accessGroup.name = Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME + "_" + groupId);
                accessGroup.numOfReader = 1;
                accessGroup.readerID = new UInt32[32];
                accessGroup.scheduleID = new int[32];
                accessGroup.readerID[0] = _serialNumber;

                // Slots beyond the passed IDs keep 0. Entries have to be boxed ints, or the cast
                // throws and the call fails.
                for (int i = 0; i < timeZoneIds.Count; i++)
                    accessGroup.scheduleID[i] = (int)timeZoneIds[i];

                IntPtr ptrInfoStructures = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx)));

                Marshal.StructureToPtr(accessGroup, ptrInfoStructures, true);
                result = BSSDK.BS_AddAccessGroupEx(_handle, ptrInfoStructures);
                Marshal.FreeHGlobal(ptrInfoStructures);

                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                
                StartRealTimeReads();
                return true;
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.CONN_SET_TZ_INFO;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This method is to set user group.
        /// </summary>
        /// <returns>returns true or false.</returns>
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            // Changes a user's schedule group by reading the user and writing it back. Direct mode
            // keeps the stored header and templates and only replaces the access mask.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.SetUserGroup(_ip, enrollNumber, idGroup, userGroup);    
                }

           
            // Room for five 768-byte finger slots. The same buffer receives the templates and is
            // then sent back unchanged on enroll.
            byte[] templatesBytes = new byte[3840];
            StopRealTimeReads();
            Thread.Sleep(200);

            IntPtr ptrInfoStructure = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));

                int result = BSSDK.BS_GetUserBEPlus(_handle, (uint)enrollNumber, ptrInfoStructure, templatesBytes);
            if (result != BSSDK.BS_SUCCESS)
            {
                Marshal.FreeHGlobal(ptrInfoStructure);
                throw new Exception();
            }
            BSSDK.BEUserHdr userData = (BSSDK.BEUserHdr)Marshal.PtrToStructure(ptrInfoStructure, typeof(BSSDK.BEUserHdr));
            // Same mask rule as PerformSetUserInfo: group 2 gives 0xffffff02.
            userData.accessGroupMask = 0xffffff00 + (uint)userGroup;
            Marshal.FreeHGlobal(ptrInfoStructure);

            IntPtr ptrUserStructure = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));
            Marshal.StructureToPtr(userData, ptrUserStructure, true);

            result = BSSDK.BS_EnrollUserBEPlus(_handle, ptrUserStructure, templatesBytes);
            Marshal.FreeHGlobal(ptrUserStructure);

            if (result != BSSDK.BS_SUCCESS)
            {
                throw new Exception();
            }

            StartRealTimeReads();
            return true;
            }
            catch
            {
                StartRealTimeReads();
                // Failures here are reported with CONN_NO_PARAMETERS_COM, not a user-specific
                // code.
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reads the card on the reader and raises RFIDCardVerify with the card number and custom
        /// ID. In mode 1 the result comes from the server as "card;customId".
        /// </summary>
        public override bool ReadCard()
        {
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                        _supremaServer.startService();
                    string temp = _supremaServer.ReadCard(_ip);
                    //read will request the original read card event, the same event of the supremaServer.
                    if (temp != "-1"){
                        // For example "12345;1" gives card 12345 and custom ID 1. A reply with no
                        // ';' returns false without raising an error event, and non-numeric parts
                        // throw into the catch.
                        string[] parsedTemp = temp.Split(';');
                        if (parsedTemp.Length > 1)
                        {
                            uint cardNumber = Convert.ToUInt32(parsedTemp[0]);
                            int cardCustomId = Convert.ToInt32(parsedTemp[1]);
                            RFIDCardVerify(this, new RFIDCardVerifyEventArgs(_idDevice, _name, _ip, cardNumber, Convert.ToUInt32(cardCustomId)));
                            return true;
                        }
                    }
                    return false;
                }

                StopRealTimeReads();
                uint cardId = 0;
                int cardCuid = 0;

                
                // Direct read fills the card ID and custom ID through out arguments. A negative
                // custom ID makes Convert.ToUInt32 throw, which is reported through the catch.
                int result = BSSDK.BS_ReadCardIDEx(_handle, out cardId, out cardCuid);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception("Error BSSDK.BS_ReadCardIDEx : " + result);
                }
                // The event is raised before polling restarts, so handlers run while the poll
                // timer is still stopped.
                RFIDCardVerify(this, new RFIDCardVerifyEventArgs(_idDevice, _name, _ip, cardId, Convert.ToUInt32(cardCuid)));
                StartRealTimeReads();
                return true;
            }

            catch (Exception ex)
            {
                StartRealTimeReads();
                LogMessage("Read card error!!", ex);
                _lastError = LastError.CONN_READ_CARD;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns the card as "id;customId", for example "12345;1". Direct failures return an
        /// empty string. In mode 1 the server's reply is returned as it is, including "-1".
        /// </summary>
        public override string ReadCardWithReturn()
        {
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.ReadCard(_ip);    
                }

                StopRealTimeReads();
                uint cardId = 0;
                int cardCuid = 0;

                int result = BSSDK.BS_ReadCardIDEx(_handle, out cardId, out cardCuid);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception("Error BSSDK.BS_ReadCardIDEx : " + result);
                }
                StartRealTimeReads();
                return cardId.ToString() + ";" + cardCuid.ToString();
            }

            catch (Exception ex)
            {
                StartRealTimeReads();
                LogMessage("Read card error!!", ex);
                _lastError = LastError.CONN_READ_CARD;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
            
        }

        /// <summary>
        /// Fingerprint reading is not offered here. Every call reports CONN_CONNECT_DEVICE_ERROR
        /// and returns an empty string.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_CONNECT_DEVICE_ERROR;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Every call reports CONN_CONNECT_DEVICE_ERROR and returns a new empty DataTable rather
        /// than null.
        /// </summary>
        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_CONNECT_DEVICE_ERROR;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns true without touching any relay; all arguments are ignored.
        /// </summary>
        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call ends in the catch, reporting CONN_NO_PARAMETERS_COM and returning false.
        /// </summary>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw new Exception();
               
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns false; delayMS is ignored.
        /// </summary>
        public override bool Beep(int delayMS)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without any device call; index is ignored.
        /// </summary>
        public override bool PlaySound(int index)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without any device call.
        /// </summary>
        public override bool ClearLCD()
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without writing anything; row, col and text are ignored.
        /// </summary>
        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns null.
        /// </summary>
        public override string ProductCode()
        {
            try
            {
                throw new Exception();
                
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Deletes one user. There is no try block here, so a negative number makes
        /// Convert.ToUInt32 throw OverflowException straight to the caller. An SDK failure raises
        /// ErrorConnectingDevice with a message holding the number but leaves _lastError unchanged.
        /// </summary>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            if (_supremaMode == 1)
            {
               if (!_supremaServer.startServer)
                    _supremaServer.startService();
               return _supremaServer.DeleteEnrollData(_ip, dwEnrollnumber, dwBackupNumber);    
            }

            if (BSSDK.BS_DeleteUser(_handle, Convert.ToUInt32(dwEnrollnumber)) == BSSDK.BS_SUCCESS)
                return true;
            ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, "Nao foi possivel apagar o utilizador " + dwEnrollnumber));
            return false;
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns -1.
        /// </summary>
        public override int GetDeviceStatus(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns null.
        /// </summary>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Returns true without writing to the device; all arguments are ignored.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            try
            {
                return true;          
            }
            catch 
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without writing to the device; all arguments are ignored.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns false.
        /// </summary>
        public override bool StartIdentifyMode()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Captures one finger with two scans in direct mode, whatever the mode, and raises
        /// EnrollFingerUSB with the combined 768-byte slot. userId and fingerID are ignored and
        /// polling is not paused.
        /// </summary>
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                byte[] tmpTemplate2 = new byte[TEMPLATE_SIZE];
                byte[] templatesBytes = new byte[TEMPLATE_SIZE * 2];
                int result = 0;

                for (int i = 0; i < NUMBER_OF_SCANS; i++)
                {
                    // Each scan fills the same 384-byte buffer, which is copied out before the
                    // next scan overwrites it.
                    result = BSSDK.BS_ScanTemplate(_handle, tmpTemplate2);
                    if (result != BSSDK.BS_SUCCESS)
                    {
                        // A scan failure is logged and returns false without raising
                        // ErrorConnectingDevice.
                        LogMessage("Suprema XPass, read fingerprint error, result: " + result);
                        return false;
                    }

                    // Scan 0 goes to bytes 0..383 and scan 1 to 384..767, the same layout as one
                    // finger slot used in PerformSetUserInfo.
                    Buffer.BlockCopy(tmpTemplate2, 0, templatesBytes, (i * TEMPLATE_SIZE), TEMPLATE_SIZE);
                }

                EnrollFingerUSB(this,new EnrollFingerUSBEventArgs(_idDevice, _name, DateTime.Now, templatesBytes));

                return true;

            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                // 768 bytes, one finger slot of two 384-byte scans.
                byte[] templateBytes = new byte[768];
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   // In mode 1 the server's array is returned as it is, replacing the local
                   // buffer.
                   templateBytes = _supremaServer.StartEnroll(_ip, userId, fingerID);
                    return templateBytes;    
                }


            byte[] tmpTemplate2 = new byte[TEMPLATE_SIZE];
            int result = 0;

            for (int i = 0; i < NUMBER_OF_SCANS; i++)
            {
                // Direct capture, the same as StartEnroll. A failed scan returns null after
                // logging, without an error event.
                result = BSSDK.BS_ScanTemplate(_handle, tmpTemplate2);
                if (result != BSSDK.BS_SUCCESS)
                {
                    LogMessage("Suprema BioEntry, read fingerprint error, result: " + result);
                    return null;
                }

                // Scan i lands at offset i * 384, so the two scans fill the 768-byte buffer
                // exactly.
                Buffer.BlockCopy(tmpTemplate2, 0, templateBytes, (i * TEMPLATE_SIZE), TEMPLATE_SIZE);
            }
                return templateBytes;

            }
            catch(Exception ex)
            {
                LogMessage("Suprema BionEntry:  StartEnroll  ", ex);
                _lastError = LastError.CONN_ENROLL_FINGERPRINT;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Returns false without any device call or error event.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns false without any device call or error event; templateBytes is ignored.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns false.
        /// </summary>
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw new Exception();                
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Resets the device. The mode 1 call sits outside the try, so server exceptions reach the
        /// caller. Direct failures are reported with CONN_CLEAR_LOG.
        /// </summary>
        public override bool Restart()
        {
            if (_supremaMode == 1)
            {
                if (!_supremaServer.startServer)
                    _supremaServer.startService();
                return _supremaServer.Restart(_ip);
            }

            try
            {
                int result = BSSDK.BS_Reset(_handle);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_CLEAR_LOG;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM. There is no return value, so callers learn of
        /// the failure only through the event.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
        }

        /// <summary>
        /// Returns false without any device call or error event.
        /// </summary>
        public override bool RefreshData()
        {
            try
            {
                return false;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns false.
        /// </summary>
        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {

                
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns false; key is ignored.
        /// </summary>
        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {

                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_CANCEL_OPERATION and returns false.
        /// </summary>
        public override bool CancelOperation()
        {

            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_CANCEL_OPERATION;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns false.
        /// </summary>
        public override bool ClearAdministrators()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns -1.
        /// </summary>
        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
               
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Reports CONN_NO_PARAMETERS_COM through the event yet returns true, so callers that only
        /// check the return value see success.
        /// </summary>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            try
            {
                
                throw new Exception();
                
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports CONN_NO_PARAMETERS_COM yet returns true, in the same way as SetUserTZ.
        /// </summary>
        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
               
                throw new Exception();
                
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports CONN_NO_PARAMETERS_COM, then returns the full device log from GetGeneralLogData.
        /// The dates passed there are ignored, so every call downloads the whole log.
        /// </summary>
        public override DataTable GetNewRecords()
        {
            try
            {
                
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// Same reset as Restart(), but with the mode 1 call inside the try. idDevice is ignored
        /// and failures are reported with CONN_CLEAR_LOG.
        /// </summary>
        public override bool Restart(string idDevice)
        {
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.Restart(_ip);    
                }


                int result = BSSDK.BS_Reset(_handle);
                if (result != BSSDK.BS_SUCCESS)
                {
                    throw new Exception();
                }
                return true;
            }
            catch
            {
                _lastError = LastError.CONN_CLEAR_LOG;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports CONN_NO_PARAMETERS_COM and returns true. The two-argument UnlockDoor is the
        /// overload that drives the relay.
        /// </summary>
        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports CONN_NO_PARAMETERS_COM and returns true. Weekly schedules are written through
        /// SetTZInfo instead.
        /// </summary>
        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports CONN_NO_PARAMETERS_COM and returns true.
        /// </summary>
        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Throws NotSupportedException straight to the caller, without using the error event.
        /// </summary>
        public override bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime, int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor, string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock, bool door2Lock, bool door3Lock, bool door4Lock)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException to the caller.
        /// </summary>
        public override string getDoorName()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException to the caller. The other GetAllUserInfo overloads return
        /// the user table.
        /// </summary>
        public override DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Every call reports CONN_CONNECT_DEVICE_ERROR and returns false.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch 
            {
                _lastError = LastError.CONN_CONNECT_DEVICE_ERROR;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Throws NotSupportedException to the caller, like the other work code and event members
        /// that follow.
        /// </summary>
        public override string getWorkCode(string workCodeId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException to the caller.
        /// </summary>
        public override string setWorkCode(string workCodeId, string workCodeName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException to the caller.
        /// </summary>
        public override string deleteWorkCode(string workCodeId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException to the caller.
        /// </summary>
        public override bool setInbioParameters(string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException to the caller.
        /// </summary>
        public override bool setInbioEvents(string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException to the caller.
        /// </summary>
        public override bool deleteInbioEvents(string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns an empty string.
        /// </summary>
        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns false.
        /// </summary>
        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Only mode 1 gives a result, the server's system info text. Direct mode returns an empty
        /// string with no device call.
        /// </summary>
        public override string ReadSystemInfo()
        {
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.ReadSystemInfo(_ip);    
                }

                return "";
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Only mode 1 reads configuration, through the server. Direct mode returns an empty
        /// string.
        /// </summary>
        public override string ReadConfig()
        {
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.ReadConfig(_ip);    
                }

                return "";
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Only mode 1 applies the network settings, through the server. Direct mode returns true
        /// without any device call, and the catch also returns true after reporting the error.
        /// </summary>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                if (_supremaMode == 1)
                {
                   if (!_supremaServer.startServer)
                        _supremaServer.startService();
                   return _supremaServer.SetConfigurations(_ip, dhcp, useServer, syncTime, ipAddress, gateway, subnetMask, serverIP, port);    
                }

                return true;
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports CONN_NO_PARAMETERS_COM and returns true.
        /// </summary>
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports CONN_NO_PARAMETERS_COM and returns true.
        /// </summary>
        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Every call reports CONN_NO_PARAMETERS_COM and returns false.
        /// </summary>
        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            // The out parameter is set before the try, so callers always receive an empty string
            // alongside the false result.
            strResult = "";
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CONN_NO_PARAMETERS_COM;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        #endregion
    }
}
