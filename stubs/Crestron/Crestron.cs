// Stand-in for the Crestron host SDK that loads the tile: only the members the project calls, doing
// the host's part in memory (properties, actions, events, configuration) so the tile can run here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        /// <summary>
        /// This stub writes to the process's standard output; Crestron's CrestronConsole.PrintLine
        /// writes to the control system's console.
        /// </summary>
        public static void PrintLine(string message) => Console.WriteLine(message);
    }
}

namespace Crestron.DeviceDrivers.EntityModel
{
    public class DriverControllerCreationArgs { }
}

namespace Crestron.DeviceDrivers.SDK
{
    public class DriverImplementationResources { }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public struct DriverEntityValue
    {
        public DriverEntityValue(object value) { Value = value; }

        public object Value { get; }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public class ConfigurationItemErrors
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) { Errors = errors; }

        /// <summary>Configuration key to its error message.</summary>
        public IDictionary<string, string> Errors { get; }
    }

    public abstract class DataDrivenConfigurationController : IDisposable
    {
        public enum ApplyConfigurationAction { Apply }

        private readonly ConcurrentDictionary<string, object> _properties = new ConcurrentDictionary<string, object>();
        private readonly ConcurrentDictionary<string, Action<string[]>> _actions = new ConcurrentDictionary<string, Action<string[]>>();
        private readonly ConcurrentDictionary<string, bool> _events = new ConcurrentDictionary<string, bool>();

        protected DataDrivenConfigurationController(DriverControllerCreationArgs args, DriverImplementationResources resources) { }

        public event EventHandler DefinitionChanged;
        public event Action<string, object> EventRaised;

        /// <summary>What the host shows, by key.</summary>
        public IReadOnlyDictionary<string, object> Properties => _properties;

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) => null;

        public ConfigurationItemErrors ApplyConfiguration(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) => ApplyConfigurationItems(action, stepId, values);

        protected void RaiseDefinitionChangedEvent() => DefinitionChanged?.Invoke(this, EventArgs.Empty);

        protected void SetProperty(string key, object value) => _properties[key] = value;

        protected void AddAction(string name, Action<string[]> action) => _actions[name] = action;

        public bool RunAction(string name, params string[] parameters)
        {
            if (!_actions.TryGetValue(name, out Action<string[]> action))
                return false;

            action(parameters);
            return true;
        }

        protected void AddEvent(string name) => _events[name] = true;

        protected void RaiseEvent(string name, object value)
        {
            if (_events.ContainsKey(name))
                EventRaised?.Invoke(name, value);
        }

        public virtual void Dispose()
        {
            _actions.Clear();
            _events.Clear();
        }
    }
}
