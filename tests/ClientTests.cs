using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.Devices;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class ClientTests
    {
        [Fact]
        public void LinkShowsRoomsThatMatchTheFilter()
        {
            using Home home = new Home();
            using SOLNOTECCrestronHome client = new SOLNOTECCrestronHome();
            List<string> added = new List<string>();
            client.onAdd = room => added.Add(room.Name);

            // Filter "e": the test expects only Bedroom and Kitchen, whose names contain "e", and
            // not Living Room, which has none.
            Assert.True(client.Link(home.Host, "secret", "e", 30, true, true));

            Assert.Equal(new[] { "Bedroom", "Kitchen" }, added);
            Assert.Equal(new[] { "Bedroom", "Kitchen" }, client.RoomsShown.Select(room => room.Name));
            // RoomsWithShades is expected to ignore the filter, so Living Room appears here though
            // not in RoomsShown.
            Assert.Equal(new[] { "Bedroom", "Living Room" }, client.RoomsWithShades.Select(room => room.Name));
            Assert.True(client.getLight(11).isOn);
            Assert.Equal(50, client.getShade(23).Level);
            // One login leaves exactly one authkey on the server, and UnLink is expected to log it
            // out, bringing the count to 0.
            Assert.Equal(1, home.Server.Sessions);

            client.UnLink();
            Assert.Equal(0, home.Server.Sessions);
        }

        [Fact]
        public void LinkReportsWrongTokenAndNothingListening()
        {
            using Home home = new Home();
            using SOLNOTECCrestronHome client = new SOLNOTECCrestronHome();
            int invalidLogin = 0, invalidIP = 0;
            client.onInvalidLogin = () => invalidLogin++;
            client.onInvalidIP = () => invalidIP++;

            // The server answers 401 on cws/login for a wrong token; the test expects
            // onInvalidLogin only.
            Assert.False(client.Link(home.Host, "wrong"));
            Assert.Equal((1, 0), (invalidLogin, invalidIP));

            home.Server.Stop();
            // After Stop nothing listens on the port, so the test expects onInvalidIP, and
            // onInvalidLogin stays at 1.
            Assert.False(client.Link(home.Host, "secret"));
            Assert.Equal((1, 1), (invalidLogin, invalidIP));
        }

        [Fact]
        public void SetStateSetsKnownDevicesAndReportsUnknownOnes()
        {
            using Home home = new Home();
            using SOLNOTECCrestronHome client = new SOLNOTECCrestronHome();
            string error = null;
            client.onError = text => error = text;
            Assert.True(client.Link(home.Host, "secret", "", 30, true, true));

            client.getLight(31).setRelay(true);
            Assert.Equal(65535, (int)home.Server.Device("lights", 31)["level"]);
            Assert.Null(error);

            CrestronHomeJSONSetShades shades = new CrestronHomeJSONSetShades();
            shades.shades.Add(new CrestronHomeJSONSetShade { id = 23, position = 0 });
            shades.shades.Add(new CrestronHomeJSONSetShade { id = 99, position = 0 });
            Assert.False(client.setShades(shades));
            Assert.Equal(0, home.Position(23));
            Assert.Contains("FAILURE", error);
            Assert.EndsWith("99", error);
        }

        [Fact]
        public void PollingFollowsTheControllerOfflineAndBack()
        {
            using Home home = new Home();
            using SOLNOTECCrestronHome client = new SOLNOTECCrestronHome();
            Assert.True(client.Link(home.Host, "secret", "Bedroom", 30, false, true));
            int updates = 0;
            client.onUpdate = room => updates++;

            home.Server.Stop();
            client.pollingUpdate();
            client.pollingUpdate();
            // Two failed polls but one update: the test expects only the first failure to report
            // the room going unavailable.
            Assert.Equal((false, false, 1), (client.isOnline, client.getRoom(2).isAvailable, updates));

            // Start forgets every earlier authkey, so the client has to log in again; Sessions of
            // 1 shows exactly one new login.
            home.Server.Start();
            client.pollingUpdate();
            Assert.Equal((true, true, 2), (client.isOnline, client.getRoom(2).isAvailable, updates));
            Assert.Equal(1, home.Server.Sessions);
        }
    }
}
