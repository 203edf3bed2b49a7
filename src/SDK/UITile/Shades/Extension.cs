/*
 * Provides a Crestron Home extension tile that lists rooms with shades, one list row per room and
 * that room's shades as sub-items. The constructor wires the home client's callbacks and
 * configures the relay list. Once an applied configuration leaves eDict empty, the list is
 * initialized and requestData reads the connection attributes. If a username is present and the
 * settings changed, it queues a background shade fetch. When the client reports data, the bool
 * overload of crestronUpdated rebuilds all 50 rows. lastConfig, guarded by LOCK_CONFIG, is the
 * shared state that stops the same settings from fetching twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.SimplSharp;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.Support;

namespace SOLNOTEC.SDK.UITile.Shades
{
    public class Extension : CPLLCSDKExtension
    {
        /// <summary>
        /// Assigned inside the constructor's try, so it stays null if an earlier statement throws;
        /// Dispose and the device-level crestronUpdated test for that.
        /// </summary>
        private readonly CPLLCSDKDeviceListRelays list;
        private readonly SOLNOTECCrestronHome crestron = new SOLNOTECCrestronHome();
        private readonly object LOCK_APPLY = new object();
        private readonly object LOCK_CONFIG = new object();

        /// <summary>
        /// Connection summary used for the last queued fetch; null until the first fetch, so the
        /// first non-empty username always passes the comparison.
        /// </summary>
        private string lastConfig;

        /// <summary>
        /// The base constructor receives the parent device and settings from static helpers,
        /// because no instance exists yet while base arguments are evaluated.
        /// </summary>
        public Extension(Crestron.DeviceDrivers.EntityModel.DriverControllerCreationArgs args, Crestron.DeviceDrivers.SDK.DriverImplementationResources resources) : base(args, resources, GetParentDevice(), GetSettings(), "SOLNOTEC.SDK.UITile.Shades")
        {
            try
            {
                onConsole?.Invoke($"{nameof(Extension)} - {nameof(isTesting)}: {isTesting}");

                // Both onUpdate and onShades are bound to a crestronUpdated overload; the compiler
                // picks the overload matching each delegate's type.
                crestron.onException = onException;
                crestron.onInvalidIP = invalidIPAddress;
                crestron.onInvalidLogin = invalidToken;
                crestron.onError = errorUICrestron;
                crestron.onUpdate = crestronUpdated;
                crestron.onShades = crestronUpdated;

                // Applies the current testing flag at once, so the client's console output follows
                // isTesting before any configuration arrives.
                debuggingChanged(isTesting);

                // The 50 rows here match the Take(50) and the fixed 50-slot loop in
                // crestronUpdated.
                list = new CPLLCSDKDeviceListRelays(this, Device, "ShadesList", 50);
                list.onConsole = toConsole;
                list.onException = onException;
                list.IconNoneOn = CPLLCSDKExtensionUI.ICONEmpty;
                // The list calls back into setupAttributes to add this tile's own attributes to
                // its standard set.
                list.addAttributes = setupAttributes;

                CPLLCSDKExtensionUIListRelays ui = list.List;
                ui.fromDevice           = true;
                ui.hasCycle             = false;
                ui.hasSubItems          = true;
                // SubMax of 50 matches the Take(50) applied to each room's shades.
                ui.SubMax               = 50;
                ui.CommandOn            = CPLLCSDKExtensionUI.COMMANDOn;
                ui.CommandOff           = CPLLCSDKExtensionUI.COMMANDOff;
                ui.StateOn              = CPLLCSDKExtensionUI.STATELevelFraction;
                ui.StateOff             = CPLLCSDKExtensionUI.STATELevel;
                ui.EventOn              = CPLLCSDKExtensionUI.EVENTLevel;
                ui.EventOff             = CPLLCSDKExtensionUI.EVENTFB;
                ui.TileOn               = CPLLCSDKExtensionUI.COMMANDOn;
                ui.SubAllOn             = CPLLCSDKExtensionUI.COMMANDON;
                ui.SubAllOff            = CPLLCSDKExtensionUI.COMMANDOFF;
                ui.SubIconOn            = CPLLCSDKExtensionUI.ICONShade;
                ui.SubIconOff           = CPLLCSDKExtensionUI.ICONEmpty;

                // Order matters: attributes are registered with ApplyConfigurationItems as their
                // apply handler, then properties, and only then is the list linked.
                list.establishAttributes(ApplyConfigurationItems);
                list.establishProperties();

                list.Link();
            }
            catch (Exception e)
            {
                onException($"{nameof(Extension)} - {nameof(Extension)}", e);
            }
        }
        public override void Dispose()
        {
            onConsole?.Invoke($"{nameof(Extension)} - {nameof(Dispose)}");

            // The home client is disposed before the list, then the base.
            crestron?.Dispose();
            list?.Dispose();
            base.Dispose();
        }
        public override void debuggingChanged(bool on)
        {
            onConsole?.Invoke($"{nameof(Extension)} - {nameof(debuggingChanged)} {nameof(on)}: {on}");

            if (crestron == null) return;
            // Passing null instead of toConsole turns the client's console output off.
            crestron.setConsole(on ? toConsole : null);
        }

        private static BaseClass.SOLNOTECBaseDevice GetParentDevice()
        {
            return new BaseClass.SOLNOTECBaseDevice()
            {
                Name = $"UITile - Shades",
                URL = "espta://UITile/Shades"
            };
        }
        /// <summary>
        /// isTcp follows the development licence check. When it is false, requestData uses defHost
        /// and defPort instead of the host and port attributes.
        /// </summary>
        private static CPLLCSDKDeviceSettings GetSettings()
        {
            return new CPLLCSDKDeviceSettings()
            {
                //Basic
                isExtension  = true,
                licenseKey   = "<LICENSE_KEY>",
                licenseBundle= "<LICENSE_BUNDLE>",
                isDevice     = true,
                hasActions   = true,
                hasEvents    = true,
                isTcp        = License.SOLNOTECLicenseFiles.isDevelopment(),
                defHost      = "203.0.113.66",
                defPort      = 443,

                //UITile
                ui              = CPLLCSDKExtensionUI.ICONShadeLiftSetting,
                coverType       = CPLLCSDKExtensionUI.COVERTileFull,
                uiTitle         = $"UITile - Shades",
                iconClose       = CPLLCSDKExtensionUI.ICONShade,
                promptScreen    = true,
                promptPin       = true,
                promptTileOnly  = true,
                promptClick     = false,
                promptFields    = false,
                promptAuto      = false,
                promptFeedback  = false,
                promptPolling   = false,
                promptIcons     = false,
                defClick        = false,
                defFeedback     = false,
                defHome         = false,
                defRoom         = true,
                defTileOnly     = false,                
            };
        }
        private void setupAttributes()
        {
            onConsole?.Invoke($"{nameof(Extension)} - {nameof(setupAttributes)}");

            ATTRIBUTE.addString(CPLLCSDKExtensionUI.KEYUSERName, "UITile - Shades - Crestron Home", "Crestron Home Username", string.Empty, true, false);
            ATTRIBUTE.errorsOn("Failed to Process Username\nLeave Blank if there is no Username", CPLLCSDKExtensionUI.KEYUSERName);

            ATTRIBUTE.addString(CPLLCSDKExtensionUI.KEYUSERPassword, "UITile - Shades - Crestron Home Token", "Crestron Home Token", string.Empty, false, false);

            ATTRIBUTE.addNumber(CPLLCSDKExtensionUI.KEYTileRefreshRate, "UITile - Shades - Refresh (seconds)", "Seconds between refreshes", 60, 30, 300, false, false);

            ATTRIBUTE.addBoolean(CPLLCSDKExtensionUI.KEYISdebug, "UITile - Shades - Redirect", "Redirect requests", false, false, false);
        }
        /// <summary>
        /// Example: host "hub" with port 8080 gives "hub:8080", while ports 443, 80 or any value of
        /// zero or less give just "hub".
        /// </summary>
        private void requestData()
        {
            onConsole?.Invoke($"{nameof(Extension)} - {nameof(requestData)}");

            try
            {
                string host;
                if (Settings.isTcp == false)
                {
                    host = Settings.defHost;
                }
                else
                {
                    host = ATTRIBUTE.getString(CPLLCSDKExtensionUI.KEYHost)?.Trim() ?? string.Empty;
                }
                string hostFull;
                int port = Settings.isTcp ? (int)ATTRIBUTE.getLong(CPLLCSDKExtensionUI.KEYPort) : Settings.defPort;
                string username = ATTRIBUTE.getString(CPLLCSDKExtensionUI.KEYUSERName)?.Trim() ?? string.Empty;
                string token = ATTRIBUTE.getString(CPLLCSDKExtensionUI.KEYUSERPassword) ?? string.Empty; 
                int refreshRate = (int)ATTRIBUTE.getLong(CPLLCSDKExtensionUI.KEYTileRefreshRate); 
                bool redirect = ATTRIBUTE.getBool(CPLLCSDKExtensionUI.KEYISdebug);

                if (port <= 0 || port == 443 || port == 80)
                {
                    hostFull = host;
                }
                else
                {
                    hostFull = $"{host}:{port}";
                }

                // The token and rate are part of the comparison string, so changing either one,
                // not only the host, causes a new fetch.
                string config = $"host:{hostFull} username:{username} token:{token} rate:{refreshRate} redirect:{redirect}";

                // Returning here, before lastConfig is written, means the same settings still
                // fetch once a username is entered.
                if(username == string.Empty)
                    return;

                // The compare and store happen under one lock, so two concurrent applies with
                // identical settings queue only one fetch.
                lock (LOCK_CONFIG)
                {
                    if (config == lastConfig)
                        return; 
                    
                    lastConfig = config;
                }
                // The fetch runs on a thread-pool thread, so it does not run on the configuration
                // caller's thread.
                ThreadPool.QueueUserWorkItem(delegate (object obj)
                {
                    crestron.requestShades(hostFull, username, token, refreshRate, redirect);
                });
            }
            catch (Exception e)
            {
                onException($"{nameof(Extension)} - {nameof(requestData)}", e);
            }
        }
        /// <summary>
        /// showIDs is logged as "Has Error". When true, each shade name has its ShadeID appended
        /// and each room name its RoomID, e.g. room "Kitchen" with ID 12 becomes "Kitchen - 12".
        /// </summary>
        private void crestronUpdated(bool showIDs)
        {
            onConsole?.Invoke($"{nameof(Extension)} - {nameof(crestronUpdated)} Has Error: {showIDs}");

            List<CrestronHomeRoom> rooms = crestron.RoomsWithShades.Take(50).ToList();

            // All 50 slots are visited, not just the rooms found. Slots past the last room get a
            // null room and an empty shade list, which clears rows left from an earlier, larger
            // result.
            for (int i = 0; i < 50; i++)
            {
                CrestronHomeRoom rm = i < rooms.Count ? rooms[i] : null;
                List<CrestronHomeShade> shades = rm?.SortedShades.Take(50).ToList();

                if (shades == null)
                    shades = new List<CrestronHomeShade>();

                if (showIDs)
                {
                    foreach (CrestronHomeShade shd in shades)
                    {
                        // This rewrites Name on the shade objects themselves rather than on copies
                        // made for display.
                        shd.Name = $"{shd.Name} - {shd.ShadeID}";
                    }
                } 

                list.setRelay(i, rm);
                list.setDeviceName(i, rm == null ? null : showIDs ? $"{rm.Name} - {rm.RoomID}" : rm.Name);
                // Cast throws InvalidCastException if any shade is not a SOLNOTECRelayDevice.
                list.setSubRelays(i, shades.Cast<BaseClass.SOLNOTECRelayDevice>().ToList());
            }
            // Names are refreshed only after every row is set. The definition change is raised
            // before the list pushes its update.
            list.refreshNames();
            RaiseDefinitionChangedEvent();
            list.update();
        }

        /// <summary>
        /// The "UserAssertions" step returns null without base processing. Otherwise the result
        /// always comes from handleApplyConfigurationItemsReturn, even after an exception.
        /// </summary>
        protected override Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors ApplyConfigurationItems(Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            try
            {
                onConsole?.Invoke($"{nameof(Extension)} - {nameof(ApplyConfigurationItems)} - {nameof(action)}: {action} {nameof(stepId)}: {stepId}");

                if (stepId == "UserAssertions")
                    return null;

                base.ApplyConfigurationItems(action, stepId, values);

                // The list is built and data requested only when eDict is empty after the base
                // call.
                if (eDict.Count == 0)
                {
                    list.RetrieveAttributes();
                    list.establishActions();
                    list.establishEvents();

                    list.handleInitialization();
                    
                    RaiseDefinitionChangedEvent();

                    // requestData runs after handleInitialization, so rows exist before any fetch
                    // result arrives.
                    requestData();

                    onEnd();

                    onConsole?.Invoke($"{nameof(Extension)} - {nameof(ApplyConfigurationItems)} {nameof(eDict)}: empty");
                }
            }
            catch (Exception e)
            {
                onException($"{nameof(Extension)} - {nameof(ApplyConfigurationItems)}", e);
            }
            return handleApplyConfigurationItemsReturn();
        }
        public override void onInitialize()
        {
            onConsole?.Invoke($"{nameof(Extension)} - {nameof(onInitialize)}");

            list.updateUIInitialize();
        }
        public override void onUpdate()
        {
            onConsole?.Invoke($"{nameof(Extension)} - {nameof(onUpdate)}");

            list.updateUI();
        }
        /// <summary>
        /// Client error text is only written to the console; the tile state is unchanged.
        /// </summary>
        private void errorUICrestron(string error)
        {
            onConsole?.Invoke($"{nameof(Extension)} - {nameof(errorUICrestron)} --> " + error);

        }
        /// <summary>
        /// The device argument is ignored; any update from the client simply refreshes the list.
        /// </summary>
        private void crestronUpdated(BaseClass.SOLNOTECBaseDevice hardware)
        {
            list?.update();
        }
    }
}
