// Does the host's part for the tile: creates it, configures it from Key=Value arguments, prints its
// events, then runs each line of standard input: "show" or an action name.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.UITile.Shades;

// The tile is built with default creation arguments and resources, then driven entirely through
// its configuration, actions and Properties.
Extension tile = new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());
tile.EventRaised += (name, value) => Console.WriteLine($"event {name} = {value}");

Dictionary<string, DriverEntityValue?> values = new Dictionary<string, DriverEntityValue?>();
foreach (string arg in args)
{
    // The key is the text before the first '=' and the value is everything after it, e.g. "A=b=c"
    // gives key "A" and value "b=c"; each argument must contain '='.
    string key = arg.Split('=')[0];
    string text = arg.Substring(key.Length + 1);
    // "true" and "false" become bools, non-empty all-digit text becomes a long, and anything else
    // stays a string, e.g. "8080" gives 8080 while "-5" stays text.
    object value = text == "true" || text == "false" ? text == "true" : text != "" && text.All(char.IsDigit) ? long.Parse(text) : text;
    values[key] = new DriverEntityValue(value);
}
// A null result means the configuration was accepted.
ConfigurationItemErrors errors = tile.ApplyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, "Main", values);
Console.WriteLine(errors == null ? "configured" : string.Join(Environment.NewLine, errors.Errors.Select(error => $"{error.Key}: {error.Value}")));

string line;
// ReadLine returns null at the end of input, which ends the loop; surrounding spaces are trimmed
// first.
while ((line = Console.ReadLine()?.Trim()) != null)
{
    if (line == "show")
    {
        // Walks 50 slots with 50 sub items each, printing only the entries that have a name.
        for (int i = 0; i < 50; i++)
        {
            show($"ShadesList{i}", "");
            for (int j = 0; j < 50; j++)
                show($"ShadesList{i}.Sub{j}", "   ");
        }
    }
    else if (line != "" && !tile.RunAction(line))
    {
        Console.WriteLine("unknown action");
    }
}
tile.Dispose();

void show(string key, string indent)
{
    // Slots and sub items without a name are published with an empty Name and are skipped here.
    if ((string)tile.Properties[$"{key}.Name"] != "")
        Console.WriteLine($"{indent}{key}: {tile.Properties[$"{key}.Name"]} IsOn={tile.Properties[$"{key}.IsOn"]} Level={tile.Properties[$"{key}.Level"]} Available={tile.Properties[$"{key}.Available"]}");
}
