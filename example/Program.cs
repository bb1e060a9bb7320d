/*
 * Runs one session between an in-memory reader and the connector. It registers the reader and
 * builds the connector with the same address and serial number. It hooks console printers to the
 * connector's notifications, then connects and writes one user. A held card and two finger scans
 * then go into a second user, and it lists the users, makes a verification and waits for its
 * notification. Finally it prints the log and disconnects, and exits with 0 only if connecting,
 * waiting and disconnecting all succeed.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using SupremaXpassConnector;
using Connector = SupremaXpassConnector.SupremaXpassConnector;

namespace SupremaXpassExample
{
    /// <summary>
    /// Plays the host's part for one reader of the BSSDK stand-in, in direct mode, and prints
    /// every event the connector raises.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            BSSDK.Reader reader = BSSDK.AddReader("127.0.0.1", 1470, 541234);
            SupremaServer.SupremaServer server = new SupremaServer.SupremaServer();
            Connector connector = new Connector("1", "Entrance", "Main hall", 541234, "127.0.0.1", 1470, 500, 0, server, true, true, false, false, false, false, 0);

            // These locals are filled only by the card and enrol handlers; if those never fire,
            // user 2 is written with card 0, custom id 0 and no template bytes.
            uint card = 0;
            uint cardCustomId = 0;
            byte[] templates = new byte[0];
            // Set by the UserVerify handler, so Main can wait for the verification notification
            // with a time limit.
            ManualResetEventSlim punched = new ManualResetEventSlim();
            connector.ConnectedDevice += (s, id) => Console.WriteLine("Connected: device " + id);
            connector.DisconnectedDevice += (s, id) => Console.WriteLine("Disconnected: device " + id);
            connector.ErrorConnectingDevice += (s, e) => Console.WriteLine("Error on " + e.Name + " (" + e.Ip + "): " + e.Error);
            connector.RFIDCardVerify += (s, e) =>
            {
                Console.WriteLine("Card read: " + e.CardNumber + ", custom id " + e.CardCustomId);
                card = e.CardNumber;
                cardCustomId = e.CardCustomId;
            };
            connector.EnrollFingerUSB += (s, e) =>
            {
                Console.WriteLine("Fingerprint enrolled: " + e.Templates.Length + " bytes");
                templates = e.Templates;
            };
            connector.UserVerify += (s, e) =>
            {
                Console.WriteLine("User verified: user " + e.UserId + ", event " + e.EventType + ", T&A event " + e.TnaEvent + ", at " + e.Date);
                punched.Set();
            };

            if (!connector.ConnectEthernet())
            {
                return 1;
            }
            connector.SetCompleteUserInfo(1, "Ana", 1234, true, 0, 0, 0, new byte[0], 1, null);

            // Rui holds his card to the reader, then places his finger on it twice.
            reader.HoldCard(987654, 3);
            connector.ReadCard();
            // Two different 384-byte scans are queued, and the stub hands out one per
            // BS_ScanTemplate call, in order; the second wraps i * 7 to a byte, so index 37 gives
            // 259 - 256 = 3.
            reader.PlaceFinger(Enumerable.Range(0, 384).Select(i => (byte)i).ToArray());
            reader.PlaceFinger(Enumerable.Range(0, 384).Select(i => (byte)(i * 7)).ToArray());
            connector.StartEnroll(2, 0);
            // One finger is declared for the two scans; the stub sizes a user's templates as
            // fingers x 2 x 384, here 768 bytes.
            connector.SetCompleteUserInfo(2, "Rui", 0, true, 1, card, 1, templates, (int)cardCustomId, null);

            // Fingers holds a nested DataTable, hence the cast before counting its rows.
            foreach (DataRow user in connector.GetAllUserInfo().Rows)
            {
                Console.WriteLine("User " + user["EnrollNumber"] + ": privilege " + user["Privilege"] + ", PIN " + user["Password"] + ", card " + user["CardNumber"]
                    + ", custom id " + user["CardCustomID"] + ", fingers " + ((DataTable)user["Fingers"]).Rows.Count);
            }

            // Rui verifies at the reader: user 2, event type 1, T&A event 1.
            reader.Verify(2, 1, 1);
            // Gives exit code 1 if no verification notification arrives within 5000 ms.
            if (!punched.Wait(5000))
            {
                return 1;
            }

            foreach (DataRow record in connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows)
            {
                Console.WriteLine("Log: user " + record["EnrollNumber"] + " at " + record["Date"] + ", T&A event " + record["TnaEvent"]);
            }
            return connector.Disconnect() ? 0 : 1;
        }
    }
}
