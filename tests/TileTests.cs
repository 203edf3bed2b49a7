using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.UITile.Shades;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class TileTests : IDisposable
    {
        /// <summary>
        /// The original writer is kept so Dispose can restore it. xUnit creates a new instance for
        /// each test, so each test gets its own output buffer.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();

        public TileTests()
        {
            // Environment variables are process-wide, so this stays set for later tests as well.
            Environment.SetEnvironmentVariable("SOLNOTEC_DEVELOPMENT", "1");
            // The synchronized wrapper keeps writes from other threads from clashing while
            // assertions read output.
            Console.SetOut(TextWriter.Synchronized(output));
        }

        public void Dispose() => Console.SetOut(console);

        private static Extension newTile() => new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());

        /// <summary>
        /// Returns null when the configuration is accepted. Otherwise the result's Errors maps each
        /// field name to its message. For example, a rate of 10 is rejected while the default 30 is
        /// accepted.
        /// </summary>
        private static ConfigurationItemErrors configure(Extension tile, Home home, string userName = "admin", string token = "secret", long rate = 30, bool debug = false)
        {
            Dictionary<string, DriverEntityValue?> values = new Dictionary<string, DriverEntityValue?>
            {
                ["Host"] = new DriverEntityValue("127.0.0.1"),
                ["Port"] = new DriverEntityValue((long)home.Port),
                ["UserName"] = new DriverEntityValue(userName),
                ["UserPassword"] = new DriverEntityValue(token),
                ["TileRefreshRate"] = new DriverEntityValue(rate),
                ["IsDebug"] = new DriverEntityValue(debug),
            };
            return tile.ApplyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, "Main", values);
        }

        /// <summary>
        /// Blocks until the second room's second shade entry reports Available, so the list has
        /// been filled.
        /// </summary>
        private static void waitForList(Extension tile) => Home.WaitFor(() => Equals(tile.Properties["ShadesList1.Sub1.Available"], true));

        /// <summary>
        /// In debug mode each name gains a numeric suffix, such as "Window Left - 22". The login
        /// trace appears in output only when debug is on.
        /// </summary>
        [Theory]
        [InlineData(false, "Bedroom", "Living Room", "Window Left")]
        [InlineData(true, "Bedroom - 2", "Living Room - 1", "Window Left - 22")]
        public void TileListsRoomsWithShades(bool debug, string first, string second, string shade)
        {
            using Home home = new Home();
            using Extension tile = newTile();

            Assert.Null(configure(tile, home, debug: debug));
            waitForList(tile);

            Assert.Equal(first, tile.Properties["ShadesList0.Name"]);
            Assert.Equal(second, tile.Properties["ShadesList1.Name"]);
            // An unused slot reads as an empty name rather than being absent.
            Assert.Equal("", tile.Properties["ShadesList2.Name"]);
            Assert.Equal(shade, tile.Properties["ShadesList1.Sub0.Name"]);
            Assert.Equal((ushort)50, tile.Properties["ShadesList1.Level"]);
            Assert.Equal(debug, output.ToString().Contains("SOLNOTEC::CrestronHome::zLogin"));
        }

        [Fact]
        public void TileReportsConfigurationMistakes()
        {
            using Home home = new Home();
            using Extension tile = newTile();

            // Two invalid fields are reported together in one call. The pause followed by a zero
            // session count shows that rejected settings never open a session.
            IDictionary<string, string> errors = configure(tile, home, userName: "", rate: 10).Errors;
            Assert.Equal("Failed to Process Username\nLeave Blank if there is no Username", errors["UserName"]);
            Assert.Equal("UITile - Shades - Refresh (seconds) is not valid", errors["TileRefreshRate"]);
            Thread.Sleep(500);
            Assert.Equal(0, home.Server.Sessions);

            // A wrong token passes validation, so the result is null. The failure only shows up
            // later as a log line.
            Assert.Null(configure(tile, home, token: "wrong"));
            Home.WaitFor(() => output.ToString().Contains("SOLNOTEC.SDK.UITile.Shades - Invalid Token"));
        }

        [Fact]
        public void TileOperatesShades()
        {
            using Home home = new Home();
            // Not in a using block, so the test can call Dispose explicitly and then check that
            // the session is closed.
            Extension tile = newTile();
            configure(tile, home);
            waitForList(tile);

            Assert.True(tile.RunAction("ShadesList1.Off"));
            // Room 1 holds shades 21 and 22, so Off drives both to 0. Sub0 is shade 22, so Sub0.On
            // raises only that shade to 65535.
            Assert.Equal((0, 0), (home.Position(21), home.Position(22)));
            tile.RunAction("ShadesList1.Sub0.On");
            Assert.Equal((0, 65535), (home.Position(21), home.Position(22)));
            tile.RunAction("ShadesList1.AllOn");
            Assert.Equal((65535, 65535), (home.Position(21), home.Position(22)));
            Assert.Equal(32900, home.Position(23));

            // One session stays open while the tile is live, and disposing the tile closes it.
            Assert.Equal(1, home.Server.Sessions);
            tile.Dispose();
            Assert.Equal(0, home.Server.Sessions);
        }

        [Fact]
        public void InterlockSelectsOnlyThePressedButton()
        {
            using Extension tile = newTile();
            SOLNOTECListButtonsDevice device = new SOLNOTECListButtonsDevice { Name = "Modes", Buttons = { "Open", "Half", "Closed" } };
            string pressed = null;
            device.onButton = name => pressed = name;
            CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock(tile, device, "Modes", 3);
            // Must run before RunAction, because the Press actions are invoked right after.
            list.establishActions();

            // Index 1 is "Half", so only Modes1 is marked Selected.
            Assert.True(tile.RunAction("Modes1.Press"));
            Assert.Equal("Half", pressed);
            Assert.Equal(new object[] { false, true, false }, Enumerable.Range(0, 3).Select(i => tile.Properties[$"Modes{i}.Selected"]));

            // setMode updates Current and the selection without calling onButton, so pressed stays
            // "Half".
            list.setMode("Closed");
            Assert.Equal(("Closed", "Half"), (list.Current, pressed));
            Assert.Equal(new object[] { false, false, true }, Enumerable.Range(0, 3).Select(i => tile.Properties[$"Modes{i}.Selected"]));
        }
    }
}
