/*
 * Tests the connector's host-facing calls against in-memory readers. Each test instance adds a
 * fresh direct-mode BSSDK reader on a port that no earlier instance took, then connects a new
 * connector to it. The connector's error messages and real-time punches are gathered into two
 * lists, so a test can check both the return value of a call and whether it reported an error.
 * Helpers build template bytes, one-day week schedules and a sample user, and Dispose stops the
 * connector's real-time reads. The last test instead drives a server-mode connector, whose calls
 * land on the server's reader for the ip.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using DeviceConnections;
using Xunit;
using BSSDK = SupremaXpassConnector.BSSDK;
using Connector = SupremaXpassConnector.SupremaXpassConnector;

namespace SupremaXpassConnector.Tests
{
    /// <summary>
    /// The jobs of ../shared/JOBS.md, through the connector as the host creates and calls it,
    /// on a reader of the BSSDK stand-in of its own (or, in server mode, the SupremaServer stand-in).
    /// </summary>
    public class SupremaXpassConnectorTests : IDisposable
    {
        /// <summary>
        /// The serial number that the readers added here are given and that the connector is told
        /// to expect. A connector given SERIAL + 1 for the same reader fails to connect, and
        /// SetTZInfo writes this number as the reader id of the access group it creates.
        /// </summary>
        private const uint SERIAL = 541234;
        /// <summary>
        /// Shared by all instances. Interlocked.Increment hands each added reader the next port,
        /// starting at 51201, so no two readers in a run share one, even when instances are created
        /// concurrently.
        /// </summary>
        private static int _lastPort = 51200;
        private readonly BSSDK.Reader _reader;
        private readonly Connector _connector;
        /// <summary>
        /// Text of each ErrorConnectingDevice event, in order. Tests compare its count or contents
        /// before and after calls to tell which calls reported a failure. Connectors that a test
        /// makes through NewConnector add to this list too.
        /// </summary>
        private readonly List<string> _errors = new List<string>();
        /// <summary>
        /// The connector's real-time punches arrive apart from the test's own calls, so they go
        /// into a blocking collection that NextPunch can wait on.
        /// </summary>
        private readonly BlockingCollection<DeviceConnVerifyEventArgs> _punches = new BlockingCollection<DeviceConnVerifyEventArgs>();

        /// <summary>
        /// Connects in direct mode (mode 0, no server). If this fails, every test of this class
        /// fails at setup rather than in its own asserts.
        /// </summary>
        public SupremaXpassConnectorTests()
        {
            _reader = BSSDK.AddReader("127.0.0.1", Interlocked.Increment(ref _lastPort), SERIAL);
            _connector = NewConnector(_reader.Port, SERIAL, 0, null);
            Assert.True(_connector.ConnectEthernet());
        }

        /// <summary>
        /// Connecting starts real-time reads without a separate call: punches reach the host in
        /// RealTimePunchesReachTheHostUntilStopped before any start call. They are therefore
        /// stopped here.
        /// </summary>
        public void Dispose()
        {
            _connector.StopRealTimeReads();
        }

        /// <summary>
        /// Mode 0 talks to the reader at the ip and port directly; mode 1 goes through the given
        /// server, and the tests pass port 0 there. "7" is the id that ConnectedDevice and
        /// DisconnectedDevice report, and the other fixed arguments are the same in every test.
        /// Both handlers write to this instance's lists, whichever connector raises them.
        /// </summary>
        private Connector NewConnector(int port, uint serialNumber, int supremaMode, SupremaServer.SupremaServer server)
        {
            Connector connector = new Connector("7", "Entrance", "Hall", serialNumber, "127.0.0.1", port, 50, supremaMode, server, true, true, false, false, false, false, 0);
            connector.ErrorConnectingDevice += (s, e) => _errors.Add(e.Error);
            connector.UserVerify += (s, e) => _punches.Add(e);
            return connector;
        }

        /// <summary>
        /// Gives 768 bytes per finger. Byte i is i % 251 + 1, which is never zero. Because 251 does
        /// not divide 768, the values shift from finger to finger: the first template starts 1, 2,
        /// 3 and the second starts at 768 % 251 + 1 = 16. A mixed-up or zero-filled template
        /// therefore fails the compares.
        /// </summary>
        private static byte[] Templates(int fingers)
        {
            return Enumerable.Range(0, fingers * 768).Select(i => (byte)(i % 251 + 1)).ToArray();
        }

        /// <summary>
        /// Fills Monday only, with one-hour blocks that start two hours apart. Week(2) gives
        /// 8:00–9:00 and 10:00–11:00, which the reader holds as minutes 480, 540, 600 and 660.
        /// Week(6) reaches 18:00–19:00, one block over the five a day takes.
        /// </summary>
        private static Hashtable Week(int blocks)
        {
            DayScheduleBlockCollection monday = new DayScheduleBlockCollection();
            for (int i = 0; i < blocks; i++)
            {
                monday.Add(new DayScheduleBlock { StartHour = DateTime.Today.AddHours(8 + 2 * i), StopHour = DateTime.Today.AddHours(9 + 2 * i) });
            }
            Hashtable week = new Hashtable();
            week[DayOfWeek.Monday] = monday;
            return week;
        }

        /// <summary>
        /// Enrols user 42 with two fingers, card 987654 with custom id 3, privilege 1 and enabled
        /// false. This overload passes no schedule group, which leaves the user's access group mask
        /// as all ones.
        /// </summary>
        private byte[] EnrolAna()
        {
            byte[] templates = Templates(2);
            Assert.True(_connector.SetCompleteUserInfo(42, "Ana", 1234, false, 1, 987654, 2, templates, 3, null));
            return templates;
        }

        /// <summary>
        /// The BSSDK reader keeps its clock as seconds since 1970-01-01 without a zone. Adding
        /// those seconds to an unspecified DateTime lets the result be compared directly with
        /// DateTime.Now, or with UTC plus an offset.
        /// </summary>
        private DateTime ReaderClock()
        {
            return new DateTime(1970, 1, 1).AddSeconds(_reader.Time);
        }

        /// <summary>
        /// Waits up to five seconds, so a punch that the connector never forwards fails the test
        /// with this message instead of hanging.
        /// </summary>
        private DeviceConnVerifyEventArgs NextPunch()
        {
            DeviceConnVerifyEventArgs punch;
            Assert.True(_punches.TryTake(out punch, 5000), "no punch reached the host");
            return punch;
        }

        /// <summary>
        /// The record verified before connecting sits in the reader's log cache. Connecting must
        /// report id "7" through ConnectedDevice and leave that cache empty. This connector is
        /// stopped here because Dispose only stops the fixture's one.
        /// </summary>
        [Fact]
        public void ConnectChecksTheReaderAndClearsItsLogCache()
        {
            BSSDK.Reader reader = BSSDK.AddReader("127.0.0.1", Interlocked.Increment(ref _lastPort), SERIAL);
            reader.Verify(5, 1, 0);
            string connected = null;
            Connector connector = NewConnector(reader.Port, SERIAL, 0, null);
            connector.ConnectedDevice += (s, id) => connected = id;
            Assert.True(connector.ConnectEthernet());
            Assert.Equal("7", connected);
            Assert.Empty(reader.LogCache);
            Assert.True(connector.CheckConnection());
            connector.StopRealTimeReads();
        }

        /// <summary>
        /// Port plus 10000 has no reader, and the right port with SERIAL + 1 reaches a reader of
        /// another serial. Each attempt adds the same error to the fixture's list, since
        /// NewConnector wires these connectors to it.
        /// </summary>
        [Fact]
        public void ConnectFailsForAReaderNotThereOrWithAnotherSerialNumber()
        {
            Assert.False(NewConnector(_reader.Port + 10000, SERIAL, 0, null).ConnectEthernet());
            Assert.False(NewConnector(_reader.Port, SERIAL + 1, 0, null).ConnectEthernet());
            Assert.Equal(new[] { "Could not connect to the device", "Could not connect to the device" }, _errors);
        }

        [Fact]
        public void DisconnectClosesTheSocket()
        {
            string disconnected = null;
            _connector.DisconnectedDevice += (s, id) => disconnected = id;
            Assert.True(_connector.Disconnect());
            Assert.Equal("7", disconnected);
            Assert.False(_connector.CheckConnection());
        }

        /// <summary>
        /// The reader clock is set a day back, and the punch's Date must equal the reader's own
        /// event time, so punches carry the reader's time, not the host's. Of the three records,
        /// only user 42's reaches the host: the one for user 0 and the one with event
        /// BS_LOG_EVENT_NO_RECORD are dropped. Nothing else is queued after it.
        /// </summary>
        [Fact]
        public void RealTimePunchesReachTheHostUntilStopped()
        {
            _reader.ClockOffset = -86400;
            _reader.Verify(0, 1, 0);
            _reader.Verify(9, BSSDK.BS_LOG_EVENT_NO_RECORD, 0);
            _reader.Verify(42, 1, 3);
            DeviceConnVerifyEventArgs punch = NextPunch();
            Assert.Equal(new object[] { 42, 1, 3, new DateTime(1970, 1, 1).AddSeconds(_reader.Log[2].eventTime) }, new object[] { punch.UserId, punch.EventType, punch.TnaEvent, punch.Date });
            Assert.Empty(_punches);

            // After stopping, the first pause lets the reads end before user 43 verifies. The
            // second pause then shows that the record still waits in the reader's cache, and
            // restarting the reads delivers it.
            _connector.StopRealTimeReads();
            Thread.Sleep(200);
            _reader.Verify(43, 1, 0);
            Thread.Sleep(300);
            Assert.Single(_reader.LogCache);
            _connector.StartRealTimeReads();
            Assert.Equal(43, NextPunch().UserId);
        }

        /// <summary>
        /// User 0's record is left out, and user 42's comes back with the reader's event time and
        /// TnaEvent 3, with no error. GetNewRecords then returns the same row, yet adds exactly one
        /// error.
        /// </summary>
        [Fact]
        public void GetGeneralLogDataReturnsTheRecordsOfUsers()
        {
            _reader.Verify(0, 1, 0);
            _reader.Verify(42, 1, 3);
            DataTable log = _connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            DataRow row = Assert.Single(log.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "42", new DateTime(1970, 1, 1).AddSeconds(_reader.Log[1].eventTime), 3 }, new[] { row["EnrollNumber"], row["Date"], row["TnaEvent"] });
            Assert.Empty(_errors);
            Assert.Equal(row.ItemArray, _connector.GetNewRecords().Rows[0].ItemArray);
            Assert.Single(_errors);
        }

        /// <summary>
        /// Real-time reads are stopped so that nothing else reads the reader while 8200 records
        /// pile up. Getting all 8200 back shows the read goes on past the first 8192.
        /// </summary>
        [Fact]
        public void GetGeneralLogDataReadsPast8192Records()
        {
            _connector.StopRealTimeReads();
            for (uint i = 1; i <= 8200; i++)
            {
                _reader.Verify(i, 1, 0);
            }
            Assert.Equal(8200, _connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Count);
        }

        [Fact]
        public void ClearLogDeletesTheLog()
        {
            _reader.Verify(42, 1, 0);
            Assert.True(_connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(_reader.Log);
        }

        [Fact]
        public void ClearAllDataDeletesTheLogAndTheUsers()
        {
            EnrolAna();
            _reader.Verify(42, 1, 0);
            Assert.True(_connector.ClearAllData());
            Assert.Empty(_reader.Log);
            Assert.Empty(_reader.Users);
        }

        /// <summary>
        /// Zone 3 puts the reader clock at UTC+3, to within five seconds. Zone 13 is out of range
        /// and gives host local time instead.
        /// </summary>
        [Fact]
        public void SetDeviceTimeSetsTheZonesTimeOrLocalTime()
        {
            Assert.True(_connector.SetDeviceTime(3));
            Assert.InRange(ReaderClock(), DateTime.UtcNow.AddHours(3).AddSeconds(-5), DateTime.UtcNow.AddHours(3).AddSeconds(5));
            Assert.True(_connector.SetDeviceTime(13));
            Assert.InRange(ReaderClock(), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        }

        /// <summary>
        /// Checks how values map onto the reader's header. Password "1234" is stored as NUL-padded
        /// UTF-8, and enabled false is stored as disabled 1. Privilege 1 becomes admin level 240
        /// and privilege 0 becomes 241. No group gives mask 0xFFFFFFFF, and group 4 gives
        /// 0xFFFFFF04. The second finger's checksum is the sum of bytes 768–1535, cut to 16 bits.
        /// </summary>
        [Fact]
        public void SetCompleteUserInfoEnrolsTheUserWithItsFingers()
        {
            byte[] templates = EnrolAna();
            BSSDK.BEUserHdr ana = _reader.Users[42].Header;
            Assert.Equal(new object[] { 987654u, (byte)3, "1234", (byte)1, (byte)240, (ushort)2, 0xFFFFFFFFu }, new object[] { ana.cardID, ana.cardCustomID, Encoding.UTF8.GetString(ana.password).TrimEnd('\0'), ana.disabled, ana.adminLevel, ana.numOfFinger, ana.accessGroupMask });
            Assert.Equal((ushort)templates.Skip(768).Sum(b => b), ana.fingerChecksum[1]);
            Assert.Equal(templates, _reader.Users[42].Templates);

            // Rui claims one finger but sends no bytes, and the reader ends up with a single
            // all-zero template of 768 bytes.
            Assert.True(_connector.SetCompleteUserInfo(43, "Rui", 0, true, 0, 0, 1, new byte[0], 1, 4, null));
            BSSDK.BEUserHdr rui = _reader.Users[43].Header;
            Assert.Equal(new object[] { (byte)0, (byte)241, 0xFFFFFF04u }, new object[] { rui.disabled, rui.adminLevel, rui.accessGroupMask });
            Assert.Equal(new byte[768], _reader.Users[43].Templates);
        }

        /// <summary>
        /// The reader's header comes back as table values, with password and card number as
        /// strings. The Fingers table holds one row per template, and the second row has bytes
        /// 768–1535.
        /// </summary>
        [Fact]
        public void GetUserInfoReadsOneUserWithItsFingers()
        {
            byte[] templates = EnrolAna();
            DataRow ana = Assert.Single(_connector.GetUserInfo(42).Rows.Cast<DataRow>());
            Assert.Equal(new object[] { 42, "1234", 1, false, "987654", 3 }, new[] { ana["EnrollNumber"], ana["Password"], ana["Privilege"], ana["Enabled"], ana["CardNumber"], ana["CardCustomID"] });
            DataTable fingers = (DataTable)ana["Fingers"];
            Assert.Equal(2, fingers.Rows.Count);
            Assert.Equal(templates.Skip(768), (byte[])fingers.Rows[1]["TemplateBytes"]);
        }

        /// <summary>
        /// Both GetAllUserInfo overloads must give the same two users in enrol order: Ana first,
        /// with her first template, then Rui, with password "77".
        /// </summary>
        [Fact]
        public void GetAllUserInfoReadsEveryUserWithItsFingers()
        {
            byte[] templates = EnrolAna();
            Assert.True(_connector.SetCompleteUserInfo(43, "Rui", 77, true, 0, 0, 0, new byte[0], 1, null));
            foreach (DataTable users in new[] { _connector.GetAllUserInfo(), _connector.GetAllUserInfo(true, false, false) })
            {
                Assert.Equal(2, users.Rows.Count);
                DataRow ana = users.Rows[0];
                Assert.Equal(new object[] { 42, "1234", 1, false, "987654", 3 }, new[] { ana["EnrollNumber"], ana["Password"], ana["Privilege"], ana["Enabled"], ana["CardNumber"], ana["CardCustomID"] });
                Assert.Equal(templates.Take(768), (byte[])((DataTable)ana["Fingers"]).Rows[0]["TemplateBytes"]);
                DataRow rui = users.Rows[1];
                Assert.Equal(new object[] { 43, "77", 0, true }, new[] { rui["EnrollNumber"], rui["Password"], rui["Privilege"], rui["Enabled"] });
            }
        }

        [Fact]
        public void DeleteEnrollDataDeletesTheUser()
        {
            EnrolAna();
            Assert.True(_connector.DeleteEnrollData(42, 0));
            Assert.Empty(_reader.Users);
        }

        /// <summary>
        /// Each of the three calls on user 99 fails and reports one error.
        /// </summary>
        [Fact]
        public void AUserTheReaderDoesNotHoldIsAnError()
        {
            Assert.Null(_connector.GetUserInfo(99));
            Assert.False(_connector.DeleteEnrollData(99, 0));
            Assert.False(_connector.SetUserGroup(99, "1", 1));
            Assert.Equal(3, _errors.Count);
        }

        /// <summary>
        /// Right after the call the relay reads false. It must read true again within five seconds,
        /// after the 1000 ms delay.
        /// </summary>
        [Fact]
        public void UnlockDoorSwitchesTheRelayAndBackAfterTheDelay()
        {
            Assert.True(_connector.UnlockDoor(1000, 1));
            Assert.False(_reader.Relay);
            Assert.True(SpinWait.SpinUntil(() => _reader.Relay == true, 5000));
        }

        /// <summary>
        /// The reader's schedule holds minutes from midnight. Besides the schedule, SetTZInfo(3,
        /// ...) leaves access group 3, whose first schedule is 3 on reader SERIAL. SetGroupTZ fills
        /// the group's schedule ids in the order given, and the entry after the last one is 0.
        /// </summary>
        [Fact]
        public void SetTZInfoAndSetGroupTZWriteSchedulesAndGroups()
        {
            Assert.True(_connector.SetTZInfo(2, Week(1)));
            Assert.True(_connector.SetTZInfo(3, Week(2)));
            Assert.Equal(new[] { 2, 3 }, _reader.Schedules.Keys.OrderBy(k => k));
            BSSDK.BSTimeCodeElemEx[] monday = _reader.Schedules[3].timeCode[(int)DayOfWeek.Monday].codeElement;
            Assert.Equal(new[] { 480, 540, 600, 660 }, new[] { monday[0].startTime, monday[0].endTime, monday[1].startTime, monday[1].endTime }.Select(m => (int)m));
            Assert.Equal(new object[] { 3, SERIAL }, new object[] { _reader.AccessGroups[3].scheduleID[0], _reader.AccessGroups[3].readerID[0] });

            Assert.True(_connector.SetGroupTZ(5, new ArrayList { 2, 3 }));
            Assert.Equal(new[] { 2, 3, 0 }, _reader.AccessGroups[5].scheduleID.Take(3));
        }

        /// <summary>
        /// Six blocks in a day, or 33 zones, are refused before anything is written, each with the
        /// same error text.
        /// </summary>
        [Fact]
        public void MoreThanFiveBlocksADayOrThirtyTwoZonesIsAnError()
        {
            Assert.False(_connector.SetTZInfo(2, Week(6)));
            Assert.False(_connector.SetGroupTZ(5, new ArrayList(Enumerable.Range(1, 33).ToArray())));
            Assert.Empty(_reader.Schedules);
            Assert.Empty(_reader.AccessGroups);
            Assert.Equal(new[] { "Could not write the time zone", "Could not write the time zone" }, _errors);
        }

        /// <summary>
        /// Only the low byte of the access group mask changes to the group, and the user's existing
        /// templates stay.
        /// </summary>
        [Fact]
        public void SetUserGroupPutsTheUserInTheGroupAndKeepsItsFingers()
        {
            byte[] templates = EnrolAna();
            Assert.True(_connector.SetUserGroup(42, "1", 4));
            Assert.Equal(0xFFFFFF04u, _reader.Users[42].Header.accessGroupMask);
            Assert.Equal(templates, _reader.Users[42].Templates);
        }

        /// <summary>
        /// ReadCard takes a held card and raises it as RFIDCardVerify, with its number and custom
        /// id. ReadCardWithReturn gives the next card as "number;customId".
        /// </summary>
        [Fact]
        public void ReadCardTakesTheCardHeldToTheReader()
        {
            RFIDCardVerifyEventArgs card = null;
            _connector.RFIDCardVerify += (s, e) => card = e;
            _reader.HoldCard(987654, 3);
            Assert.True(_connector.ReadCard());
            Assert.Equal(new[] { 987654u, 3u }, new[] { card.CardNumber, card.CardCustomId });
            _reader.HoldCard(55, 1);
            Assert.Equal("55;1", _connector.ReadCardWithReturn());
        }

        /// <summary>
        /// scan % 2 * 384 picks offsets 0, 384, 0 and 384, so the reader holds the first half, then
        /// the second half, then both again. StartEnroll takes two scans and hands the joined 768
        /// bytes through EnrollFingerUSB. StartEnrollWithReturn takes the remaining two scans and
        /// returns the same bytes.
        /// </summary>
        [Fact]
        public void StartEnrollScansTheFingerTwice()
        {
            byte[] templates = Templates(1);
            EnrollFingerUSBEventArgs enrolled = null;
            _connector.EnrollFingerUSB += (s, e) => enrolled = e;
            for (int scan = 0; scan < 4; scan++)
            {
                _reader.PlaceFinger(templates.Skip(scan % 2 * 384).Take(384).ToArray());
            }
            Assert.True(_connector.StartEnroll(42, 0));
            Assert.Equal(templates, enrolled.Templates);
            Assert.Equal(templates, _connector.StartEnrollWithReturn(42, 0));
        }

        /// <summary>
        /// With nothing held or placed, each card read fails with one error, and ReadCardWithReturn
        /// gives an empty string. Enrolment returns false from StartEnroll and null from
        /// StartEnrollWithReturn.
        /// </summary>
        [Fact]
        public void NoCardHeldOrNoFingerPlacedFails()
        {
            Assert.False(_connector.ReadCard());
            Assert.Equal("", _connector.ReadCardWithReturn());
            Assert.Equal(new[] { "Could not read a card", "Could not read a card" }, _errors);
            Assert.False(_connector.StartEnroll(42, 0));
            Assert.Null(_connector.StartEnrollWithReturn(42, 0));
        }

        /// <summary>
        /// A restart drops the connection, so the connector reconnects before the form that takes
        /// the id "7".
        /// </summary>
        [Fact]
        public void RestartResetsTheReader()
        {
            Assert.True(_connector.Restart());
            Assert.False(_connector.CheckConnection());
            Assert.True(_connector.ConnectEthernet());
            Assert.True(_connector.Restart("7"));
            Assert.False(_connector.CheckConnection());
        }

        /// <summary>
        /// In direct mode, firmware, system info and configuration read back empty.
        /// SetConfigurations returns true without reporting an error.
        /// </summary>
        [Fact]
        public void FirmwareSystemInfoAndConfigurationInDirectMode()
        {
            Assert.Equal(new[] { "", "", "" }, new[] { _connector.FirmwareVersion(), _connector.ReadSystemInfo(), _connector.ReadConfig() });
            Assert.True(_connector.SetConfigurations(false, false, true, "127.0.0.1", "", "255.0.0.0", "", "1470"));
            Assert.Empty(_errors);
        }

        /// <summary>
        /// Seven calls fail and report one error each. The two throwing calls and the six that
        /// return true add none, since the count is still seven afterwards.
        /// </summary>
        [Fact]
        public void WhatThisReaderDoesNotDoFailsThrowsOrDoesNothing()
        {
            Assert.False(_connector.ConnectCOM());
            Assert.False(_connector.Beep(100));
            Assert.Equal("", _connector.ReadFingerPrint());
            Assert.Null(_connector.ProductCode());
            Assert.False(_connector.SetFace(1, 42, 0, "", 0));
            Assert.False(_connector.SetPalm(1, 42, 0, ""));
            Assert.Equal("", _connector.ReadTag());
            Assert.Equal(7, _errors.Count);
            Assert.Throws<NotSupportedException>(() => _connector.getDoorName());
            Assert.Throws<NotSupportedException>(() => _connector.setWorkCode("1", "Lunch"));
            Assert.True(_connector.EnableDevice(false) && _connector.SwitchRelay("7", 1, true) && _connector.PlaySound(1) && _connector.ClearLCD()
                && _connector.WriteToLCD(0, 0, "Hello") && _connector.SetUserInfo(42, "Ana", "1234", 0, true, "987654", "", ""));
            Assert.Equal(7, _errors.Count);
        }

        [Fact]
        public void ServerModeHandsEachCallToTheServerWithTheReadersIp()
        {
            SupremaServer.SupremaServer server = new SupremaServer.SupremaServer();
            SupremaServer.SupremaServer.Reader reader = server.ConnectReader("127.0.0.1", 99, "1.4.2");
            Connector connector = NewConnector(0, 99, 1, server);
            Assert.True(connector.ConnectEthernet() && server.startServer && connector.CheckConnection());

            byte[] templates = Templates(1);
            Assert.True(connector.SetCompleteUserInfo(42, "Ana", 1234, true, 1, 987654, 1, templates, 3, 4, null));
            DataRow ana = reader.Users.Rows[0];
            Assert.Equal(new object[] { "Ana", "1234", 1, "987654", 3 }, new[] { ana["Name"], ana["Password"], ana["Privilege"], ana["CardNumber"], ana["CardCustomID"] });
            Assert.Equal(templates, (byte[])((DataTable)connector.GetUserInfo(42).Rows[0]["Fingers"]).Rows[0]["TemplateBytes"]);
            Assert.Equal(42, connector.GetAllUserInfo().Rows[0]["EnrollNumber"]);
            Assert.True(connector.SetUserGroup(42, "1", 5));
            Assert.Equal(5, reader.UserGroups[42]);
            reader.Finger = templates;
            Assert.Equal(templates, connector.StartEnrollWithReturn(42, 0));
            Assert.True(connector.DeleteEnrollData(42, 0));
            Assert.Empty(reader.Users.Rows);

            reader.Verify(42, 2);
            Assert.Equal("42", connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows[0]["EnrollNumber"]);
            Assert.True(connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(reader.Log.Rows);
            Assert.True(connector.ClearAllData());
            Assert.True(connector.SetDeviceTime(-3));
            Assert.InRange(reader.Time, DateTime.UtcNow.AddHours(-3).AddSeconds(-5), DateTime.UtcNow.AddHours(-3).AddSeconds(5));
            Assert.True(connector.UnlockDoor(500, 2));
            Assert.True(reader.DoorsOpenUntil.ContainsKey(2));

            // Week blocks reach the server as its own block type, each with the day it was listed
            // under; the second block keeps its 10:00 start.
            Assert.True(connector.SetTZInfo(3, Week(2)));
            SupremaServer.DayScheduleBlockCollection monday = (SupremaServer.DayScheduleBlockCollection)((Hashtable)reader.Schedules[3])[DayOfWeek.Monday];
            Assert.Equal(new object[] { 2, DayOfWeek.Monday, DateTime.Today.AddHours(10) }, new object[] { monday.Count, monday[1].Day, monday[1].Start });
            Assert.True(connector.SetGroupTZ(4, new ArrayList { 3 }));
            Assert.Equal(new ArrayList { 3 }, reader.AccessGroups[4]);

            RFIDCardVerifyEventArgs card = null;
            connector.RFIDCardVerify += (s, e) => card = e;
            // The server hands over cards as "number;customId", and ReadCard raises the number
            // part, 56.
            reader.Card = "56;2";
            Assert.True(connector.ReadCard());
            Assert.Equal(56u, card.CardNumber);
            reader.Card = "57;1";
            Assert.Equal("57;1", connector.ReadCardWithReturn());

            // Restart with id "8", not the connector's "7", still reaches this reader, so both
            // restarts count.
            Assert.True(connector.Restart() && connector.Restart("8"));
            Assert.Equal(2, reader.Restarts);
            Assert.True(connector.SetConfigurations(false, true, true, "127.0.0.1", "", "255.0.0.0", "127.0.0.1", "1480"));
            Assert.Contains("ServerIP=127.0.0.1;Port=1480", connector.ReadConfig());
            Assert.Equal("1.4.2", connector.FirmwareVersion());
            Assert.Contains("SerialNumber=99", connector.ReadSystemInfo());
            Assert.Empty(_errors);
        }
    }
}
