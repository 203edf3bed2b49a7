/*
 * Binds a fixed number of relay slots, each with optional sub relays, to the owner's properties,
 * actions and events under keys built from item. Slots are filled through setRelay, setDeviceName
 * and setSubRelays. publish writes Name, IsOn, Level and Available for each slot and sub item, and
 * an empty slot is written as empty, off, 0 and unavailable. The actions look their relays up when
 * they run, so refilling a slot redirects actions already registered. update compares each slot
 * with wasOn, so events fire only on transitions. establishAttributes should come before Link,
 * because Link runs the callback stored there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using static Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController;

namespace SOLNOTEC.SDK.Device {
    /// <summary>
    /// Relays with sub relays as the host shows and drives them: slot i is {item}{i}, its sub item j {item}{i}.Sub{j}.
    /// </summary>
    public class CPLLCSDKDeviceListRelays : IDisposable {
        private readonly ICPLLCOwner owner;
        private readonly SOLNOTECBaseDevice device;
        private readonly string item;
        private readonly int number;
        /// <summary>
        /// These arrays all have length number and share the slot index.
        /// </summary>
        private readonly SOLNOTECRelayDevice[] relays;
        private readonly string[] names;
        private readonly List<SOLNOTECRelayDevice>[] subRelays;
        /// <summary>
        /// Starts all false, so a slot that is already on at the first update raises EventOn.
        /// </summary>
        private readonly bool[] wasOn;
        private Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply;

        public CPLLCSDKExtensionUIListRelays List { get; }
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public string IconNoneOn;
        public Action addAttributes;

        public CPLLCSDKDeviceListRelays(ICPLLCOwner owner, SOLNOTECBaseDevice device, string item, int number) {
            this.owner = owner;
            this.device = device;
            this.item = item;
            this.number = number;
            relays = new SOLNOTECRelayDevice[number];
            names = new string[number];
            subRelays = new List<SOLNOTECRelayDevice>[number];
            wasOn = new bool[number];
            List = new CPLLCSDKExtensionUIListRelays(item, number);
        }

        public void setRelay(int i, SOLNOTECRelayDevice relay) => relays[i] = relay;
        public void setDeviceName(int i, string name) => names[i] = name;
        /// <summary>
        /// Keeps at most SubMax sub relays in a new list, e.g. with SubMax 4 and six relays the
        /// first four; later changes to the passed list are not seen, and null stays null, which
        /// subs reads as empty.
        /// </summary>
        public void setSubRelays(int i, List<SOLNOTECRelayDevice> relays) => subRelays[i] = relays?.Take(List.SubMax).ToList();

        /// <summary>
        /// Host and port when the settings ask for them, a name per slot unless the names come from the device, then addAttributes.
        /// </summary>
        public void establishAttributes(Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply) {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(establishAttributes)} {item}");
            // Stored for Link, which invokes it; if it is never set, Link skips the call.
            this.apply = apply;

            CPLLCSDKDeviceSettings settings = owner.Settings;
            if (settings.isTcp) {
                owner.ATTRIBUTE.addString(CPLLCSDKExtensionUI.KEYHost, $"{device.Name} - Host", "Host name or IP address", settings.defHost, true, false);
                // The port attribute accepts 1 to 65535, with defPort as its default.
                owner.ATTRIBUTE.addNumber(CPLLCSDKExtensionUI.KEYPort, $"{device.Name} - Port", "Port", settings.defPort, 1, 65535, true, false);
            }
            // When names come from the device, no name attributes are registered and setDeviceName
            // supplies the names instead.
            if (!List.fromDevice) {
                for (int i = 0; i < number; i++) {
                    owner.ATTRIBUTE.addString($"{item}{i}", $"{device.Name} - {item} {i}", "Name", string.Empty, false, false);
                }
            }
            addAttributes?.Invoke();
        }

        public void RetrieveAttributes() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(RetrieveAttributes)} {item}");
            if (List.fromDevice) return;

            for (int i = 0; i < number; i++) {
                // Replaces any name set through setDeviceName with the configured attribute value.
                names[i] = owner.ATTRIBUTE.getString($"{item}{i}");
            }
        }

        public void establishProperties() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(establishProperties)} {item}");
            publish(true, true);
        }

        /// <summary>
        /// Publishes the list's definition, then runs the configuration callback once.
        /// </summary>
        public void Link() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(Link)} {item}");
            // Every public property of the list class is published as {item}.{PropertyName}, so
            // adding a property to that class adds a published value.
            foreach (PropertyInfo property in typeof(CPLLCSDKExtensionUIListRelays).GetProperties()) {
                owner.setProperty($"{item}.{property.Name}", property.GetValue(List));
            }
            owner.setProperty($"{item}.{nameof(IconNoneOn)}", IconNoneOn);
            // Name "Link" and an empty dictionary are passed, so the callback receives no values
            // to apply.
            apply?.Invoke(ApplyConfigurationAction.Apply, "Link", new Dictionary<string, DriverEntityValue?>());
        }

        /// <summary>
        /// Switches a slot's relay, all its sub relays or one of them; an empty slot does nothing.
        /// </summary>
        public void establishActions() {
            if (!owner.Settings.hasActions) return;
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(establishActions)} {item}");

            for (int i = 0; i < number; i++) {
                // Copies of the loop variables let each lambda keep its own slot and sub index.
                int slot = i;
                string key = $"{item}{i}";
                // A one-element array filtered for null makes the action a no-op while the slot is
                // empty.
                addSwitch($"{key}.{List.CommandOn}", () => new[] { relays[slot] }.Where(relay => relay != null), true);
                addSwitch($"{key}.{List.CommandOff}", () => new[] { relays[slot] }.Where(relay => relay != null), false);
                if (!List.hasSubItems) continue;

                addSwitch($"{key}.{List.SubAllOn}", () => subs(slot), true);
                addSwitch($"{key}.{List.SubAllOff}", () => subs(slot), false);
                for (int j = 0; j < List.SubMax; j++) {
                    int sub = j;
                    // Skip and Take pick sub relay j or nothing, e.g. Sub5 of a slot with three
                    // sub relays switches none.
                    addSwitch($"{key}.Sub{j}.{List.CommandOn}", () => subs(slot).Skip(sub).Take(1), true);
                    addSwitch($"{key}.Sub{j}.{List.CommandOff}", () => subs(slot).Skip(sub).Take(1), false);
                }
            }
        }

        public void establishEvents() {
            if (!owner.Settings.hasEvents) return;
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(establishEvents)} {item}");

            for (int i = 0; i < number; i++) {
                owner.addEvent($"{item}{i}.{List.EventOn}");
                owner.addEvent($"{item}{i}.{List.EventOff}");
            }
        }

        /// <summary>
        /// Raises EventOn or EventOff with the slot's Level for each slot turned on or off, then has the owner update.
        /// </summary>
        public void update() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(update)} {item}");
            for (int i = 0; i < number; i++) {
                // An empty slot counts as off, so clearing a slot that was on raises EventOff with
                // level 0.
                bool on = relays[i]?.isOn ?? false;
                if (on == wasOn[i]) continue;

                wasOn[i] = on;
                // E.g. with item "ShadesList", slot 2 turning on raises "ShadesList2." plus
                // EventOn, with that relay's Level as the value.
                owner.raiseEvent($"{item}{i}.{(on ? List.EventOn : List.EventOff)}", relays[i]?.Level ?? (ushort)0);
            }
            // The owner is told to update on every call, whether or not any event was raised.
            owner.onUpdate();
        }

        public void handleInitialization() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(handleInitialization)} {item}");
            owner.onInitialize();
        }

        public void refreshNames() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(refreshNames)} {item}");
            publish(true, false);
        }

        public void updateUI() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(updateUI)} {item}");
            publish(false, true);
        }

        public void updateUIInitialize() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(updateUIInitialize)} {item}");
            publish(true, true);
        }

        public void Dispose() {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {nameof(Dispose)} {item}");
            // Empties the slots only; wasOn, List and the callbacks stay as they are.
            Array.Clear(relays);
            Array.Clear(names);
            Array.Clear(subRelays);
        }

        /// <summary>
        /// A slot with no sub list behaves as one with no sub relays.
        /// </summary>
        private IEnumerable<SOLNOTECRelayDevice> subs(int slot) => subRelays[slot] ?? Enumerable.Empty<SOLNOTECRelayDevice>();

        private void addSwitch(string name, Func<IEnumerable<SOLNOTECRelayDevice>> targets, bool on) {
            owner.addAction(name, parameters => {
                onConsole?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {name}");
                try {
                    foreach (SOLNOTECRelayDevice relay in targets()) {
                        // A relay that throws stops the remaining targets of this action; the
                        // exception goes to onException and is dropped when that is null.
                        relay.setRelay(on);
                    }
                }
                catch (Exception e) {
                    onException?.Invoke($"{nameof(CPLLCSDKDeviceListRelays)} - {name}", e);
                }
            });
        }

        /// <summary>
        /// Publishes the names and/or the states (IsOn, Level, Available) of every slot and sub item.
        /// </summary>
        private void publish(bool withNames, bool withStates) {
            for (int i = 0; i < number; i++) {
                publish($"{item}{i}", names[i], relays[i], withNames, withStates);
                if (!List.hasSubItems) continue;

                for (int j = 0; j < List.SubMax; j++) {
                    // Past the end ElementAtOrDefault gives null, so unused sub items are
                    // published as empty, off, 0 and unavailable.
                    SOLNOTECRelayDevice sub = subs(i).ElementAtOrDefault(j);
                    publish($"{item}{i}.Sub{j}", sub?.Name, sub, withNames, withStates);
                }
            }
        }

        private void publish(string key, string name, SOLNOTECRelayDevice relay, bool withNames, bool withStates) {
            // A null name is written as an empty string, which readers such as the example host
            // treat as an unused slot.
            if (withNames) owner.setProperty($"{key}.Name", name ?? string.Empty);
            // Names only, without states, is what refreshNames asks for.
            if (!withStates) return;

            owner.setProperty($"{key}.IsOn", relay?.isOn ?? false);
            owner.setProperty($"{key}.Level", relay?.Level ?? (ushort)0);
            owner.setProperty($"{key}.Available", relay?.isAvailable ?? false);
        }
    }
}
