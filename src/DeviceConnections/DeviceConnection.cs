/*
 * Defines the common shape of a reader connection. A constructor stores the settings each
 * connection is created with, and six notification delegates are there for the host to subscribe
 * to. Helpers turn the last recorded error into text and write timestamped messages to standard
 * error, and a long set of abstract operations follows. The base never calls an abstract member,
 * never raises a notification and never assigns _lastError or _connected, so the order of calls
 * and every notification are left to subclasses.
 */
using System;
using System.Collections;
using System.Data;

namespace DeviceConnections
{
    /// <summary>
    /// The base of every reader connection: the host creates one per reader, listens to its
    /// notifications and calls its methods.
    /// </summary>
    public abstract class DeviceConnection
    {
        /// <summary>
        /// Static, so one value is shared by every connection of every subclass in the process,
        /// while all other fields belong to a single instance; the base itself never reads or
        /// writes it.
        /// </summary>
        protected static bool _supremaInitSDK;

        protected string _idDevice;
        protected string _name;
        protected string _location;
        protected uint _serialNumber;
        protected string _ip;
        protected int _port;
        protected int _intervalRealTime;
        protected int _supremaMode;
        protected SupremaServer.SupremaServer _supremaServer;
        protected bool _timeDevice;
        protected bool _accessDevice;
        protected bool _deleteMovimentsAfterImport;
        protected bool _isIntegrated;
        protected bool _needCardConversion;
        protected bool _needSentTwoCards;
        protected int _numberToAddTwoCards;
        /// <summary>
        /// Not set by the constructor, so it starts false, and the base never changes it.
        /// </summary>
        protected bool _connected;
        /// <summary>
        /// Also left unset by the constructor, so it holds the enum's zero value
        /// CONN_CONNECT_DEVICE_ERROR, and GetStringFromLastError gives the connect-error text even
        /// when nothing has failed yet.
        /// </summary>
        protected LastError _lastError;
        /// <summary>
        /// Kept apart from _lastError; nothing here fills it from GetStringFromLastError or keeps
        /// the two in step.
        /// </summary>
        protected string _lastErrorString;
        /// <summary>
        /// Both kind fields start at their enum's zero value, Suprema, which is each enum's only
        /// member.
        /// </summary>
        protected TimeTrackDevicesType _timeTrackDeviceType;
        protected DevicesType _deviceType;

        /// <summary>
        /// Public delegate fields, not events, each starting as an empty delegate so raising one
        /// needs no null check. Being fields, any code can invoke them, and assigning with =
        /// instead of += discards the empty delegate and every earlier handler; assigning null
        /// brings the null check back.
        /// </summary>
        public EventHandler<string> ConnectedDevice = delegate { };
        public EventHandler<string> DisconnectedDevice = delegate { };
        public EventHandler<DeviceConnErrorEventArgs> ErrorConnectingDevice = delegate { };
        public EventHandler<DeviceConnVerifyEventArgs> UserVerify = delegate { };
        public EventHandler<RFIDCardVerifyEventArgs> RFIDCardVerify = delegate { };
        public EventHandler<EnrollFingerUSBEventArgs> EnrollFingerUSB = delegate { };

        /// <summary>
        /// Stores every argument as given, with no checks; null strings, a zero port or a null
        /// server are kept as they are.
        /// </summary>
        protected DeviceConnection(string idDevice, string name, string location, uint serialNumber, string ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer,
            bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
        {
            _idDevice = idDevice;
            _name = name;
            _location = location;
            _serialNumber = serialNumber;
            _ip = ip;
            _port = port;
            _intervalRealTime = intervalRealTime;
            _supremaMode = supremaMode;
            _supremaServer = supremaServer;
            _timeDevice = timeDevice;
            _accessDevice = accessDevice;
            _deleteMovimentsAfterImport = deleteMovimentsAfterImport;
            _isIntegrated = isIntegrated;
            _needCardConversion = needCardConversion;
            _needSentTwoCards = needSentTwoCards;
            _numberToAddTwoCards = numberToAddTwoCards;
        }

        /// <summary>
        /// This method is to get the text of the last error.
        /// </summary>
        protected string GetStringFromLastError()
        {
            // Maps each of the 17 LastError members to a fixed sentence; the default branch is
            // reached only by a value outside the enum, such as (LastError)42, whose ToString
            // gives the digits "42".
            switch (_lastError)
            {
                case LastError.CONN_CONNECT_DEVICE_ERROR: return "Could not connect to the device";
                case LastError.CONN_DISCONNECT_DEVICE_ERROR: return "Could not disconnect from the device";
                case LastError.CONN_NO_PARAMETERS_COM: return "The device does not support this operation";
                case LastError.CONN_ENABLEDEVICE: return "Could not enable the device";
                case LastError.CONN_CLEAR_LOG: return "Could not clear the log";
                case LastError.CONN_CLEAR_ALL_DATA: return "Could not clear all data";
                case LastError.CONN_SET_DEVICE_TIME: return "Could not set the device time";
                case LastError.CONN_SET_USERINFO: return "Could not write the user";
                case LastError.CONN_READ_USER: return "Could not read the user";
                case LastError.CONN_READ_ALL_USERS: return "Could not read the users";
                case LastError.CONN_GETFIRMWARE_VERSION: return "Could not read the firmware version";
                case LastError.CONN_GET_GENERALLOG_DATA: return "Could not read the log";
                case LastError.CONN_MANUALDOOR_OPENING: return "Could not open the door";
                case LastError.CONN_SET_TZ_INFO: return "Could not write the time zone";
                case LastError.CONN_READ_CARD: return "Could not read a card";
                case LastError.CONN_ENROLL_FINGERPRINT: return "Could not enroll the fingerprint";
                case LastError.CONN_CANCEL_OPERATION: return "Could not cancel the operation";
                default: return _lastError.ToString();
            }
        }

        /// <summary>
        /// This method is to write a message where the person running the host sees it.
        /// </summary>
        protected void LogMessage(string message)
        {
            // Prefixes the local time (four-digit year, month, day, 24-hour clock) and the
            // connection's name; a null _name concatenates as nothing, leaving just the colon.
            // Standard error keeps these lines apart from what the host prints to standard output.
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + _name + ": " + message);
        }

        protected void LogMessage(string message, Exception ex)
        {
            // The exception is appended through its ToString, which carries its type, message and
            // stack trace; a null exception adds nothing after the space.
            LogMessage(message + " " + ex);
        }

        /// <summary>
        /// Every operation from here on is abstract, so a concrete connection must implement all of
        /// them, including ones its reader cannot perform; the base supplies no default body and no
        /// shared error handling.
        /// </summary>
        public abstract bool InitSDK();
        public abstract bool ConnectEthernet();
        public abstract bool CheckConnection();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        /// <summary>
        /// The two overloads differ only by scheduleGroup before faceTemplates, so a ten-argument
        /// call binds here. cardCustomID is an int while the card notification carries a uint, so
        /// callers cast, as the example does.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        /// <summary>
        /// The parameterless overload leaves the choice of fingerprints, faces and palms to the
        /// implementation; this one asks for each explicitly.
        /// </summary>
        public abstract DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm);
        public abstract string FirmwareVersion();
        public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool UnlockDoor(int delay, int doorNumber);
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool ReadCard();
        public abstract string ReadCardWithReturn();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(string idDevice, int doorNumber, bool activate);
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract string ProductCode();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        /// <summary>
        /// These overloads take password and card number as strings, unlike SetCompleteUserInfo's
        /// int and uint.
        /// </summary>
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        public abstract bool Restart();
        /// <summary>
        /// Returns nothing, so a failure here can only show through a side effect such as
        /// _lastError or an exception.
        /// </summary>
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool CancelOperation();
        public abstract bool ClearAdministrators();
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract DataTable GetNewRecords();
        /// <summary>
        /// These overloads take the target device's id as a string, besides the id the connection
        /// was created with.
        /// </summary>
        public abstract bool Restart(string idDevice);
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        public abstract bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime, int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor, string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock, bool door2Lock, bool door3Lock, bool door4Lock);
        public abstract string getDoorName();
        public abstract DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio);
        /// <summary>
        /// Third SetEnrollData overload: versionFingerPrint follows templateBytes, so only a call
        /// passing all seven arguments reaches it.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract string getWorkCode(string workCodeId);
        public abstract string setWorkCode(string workCodeId, string workCodeName);
        public abstract string deleteWorkCode(string workCodeId);
        public abstract bool setInbioParameters(string value);
        public abstract bool setInbioEvents(string value);
        public abstract bool deleteInbioEvents(string value);
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// strResult is an out parameter, so every implementation must assign it on every return
        /// path, including those returning false.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
    }
}
