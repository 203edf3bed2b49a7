/*
 * Wraps the controller's lights, shades and rooms as relay devices. A light or shade keeps the raw
 * value from its JSON record, hands it to SOLNOTECAnalog.FromCrestron for Level, and switches by
 * posting ToCrestron(100) or ToCrestron(0) through the owning SOLNOTECCrestronHome. update takes a
 * fresh record and reports whether anything changed, so the caller refreshes only the rooms
 * affected. A room's Lights and Shades lists are filled by its owner. Its state and commands are
 * built from its shades alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
   #region Devices

   /// <summary>
   /// A light of the controller; its level runs from 0 to 65535.
   /// </summary>
   public class CrestronHomeLight: SOLNOTECRelayDevice
   {
      private readonly SOLNOTECCrestronHome  _home;
      /// <summary>
      /// Raw value as received, not converted, so isOn and change detection compare raw numbers.
      /// </summary>
      private          int                   _level;

      public int ID { get; }

      public CrestronHomeLight(CrestronHomeJSONLight json, SOLNOTECCrestronHome home)
      {
         _home       = home;
         // The delegate is copied once here, so a handler assigned to home.onConsole later is not
         // seen by this light.
         onConsole   = home.onConsole;
         ID          = json.id;
         Name        = json.name;
         // Runs after Name is set because update logs it; it also sets the starting level and
         // availability.
         update(json);
      }

      /// <summary>
      /// Any nonzero raw level counts as on, so a raw 1 is on even if its percent rounds to 0.
      /// </summary>
      public override bool   isOn  => _level > 0;
      public override ushort Level => SOLNOTECAnalog.FromCrestron((ushort)_level);

      public override void setRelay(bool on)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::Light::setRelay - {Name} => {on}");

         CrestronHomeJSONSetLights lights = new CrestronHomeJSONSetLights();
         // Always full on or full off; the bool that setLights returns is not passed back to the
         // caller.
         lights.lights.Add(new CrestronHomeJSONSetLight { id = ID, level = SOLNOTECAnalog.ToCrestron(on ? 100 : 0) });
         _home.setLights(lights);
      }

      /// <summary>
      /// Takes level and availability; true when either changed.
      /// </summary>
      public bool update(CrestronHomeJSONLight json)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::Light::update - {Name} => {json.level} {json.connectionStatus}");

         // Only a connectionStatus equal to "online", in any case, counts as available; null or
         // any other text makes the light unavailable.
         bool available = String.Equals(json.connectionStatus, "online", StringComparison.OrdinalIgnoreCase);
         // Computed before the fields are overwritten because it compares against the old values,
         // e.g. old 0 and new 32768 gives true.
         bool changed   = _level != json.level || isAvailable != available;

         _level         = json.level;
         isAvailable    = available;
         return changed;
      }
   }

   /// <summary>
   /// A shade of the controller; its position runs from 0 to 65535.
   /// </summary>
   public class CrestronHomeShade: SOLNOTECRelayDevice
   {
      private readonly SOLNOTECCrestronHome  _home;
      private          int                   _position;

      public int ShadeID { get; }

      public CrestronHomeShade(CrestronHomeJSONShade json, SOLNOTECCrestronHome home)
      {
         _home       = home;
         // The copied delegate, as for lights, is fixed at construction.
         onConsole   = home.onConsole;
         ShadeID     = json.id;
         Name        = json.name;
         update(json);
      }

      public override bool   isOn  => _position > 0;
      public override ushort Level => SOLNOTECAnalog.FromCrestron((ushort)_position);

      public override void setRelay(bool on)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::Shade::setRelay - {Name} => {on}");

         CrestronHomeJSONSetShades shades = new CrestronHomeJSONSetShades();
         shades.shades.Add(new CrestronHomeJSONSetShade { id = ShadeID, position = SOLNOTECAnalog.ToCrestron(on ? 100 : 0) });
         _home.setShades(shades);
      }

      /// <summary>
      /// Takes position and availability; true when either changed.
      /// </summary>
      public bool update(CrestronHomeJSONShade json)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::Shade::update - {Name} => {json.position} {json.connectionStatus}");

         bool available = String.Equals(json.connectionStatus, "online", StringComparison.OrdinalIgnoreCase);
         // Compares with the stored position and availability before they are replaced below.
         bool changed   = _position != json.position || isAvailable != available;

         _position      = json.position;
         isAvailable    = available;
         return changed;
      }
   }

   /// <summary>
   /// A room of the controller with its lights and shades. As a relay it stands for its shades.
   /// </summary>
   public class CrestronHomeRoom: SOLNOTECRelayDevice
   {
      private readonly SOLNOTECCrestronHome  _home;

      public int                       RoomID   { get; }
      public List<CrestronHomeLight>   Lights   { get; } = new List<CrestronHomeLight>();
      public List<CrestronHomeShade>   Shades   { get; } = new List<CrestronHomeShade>();
      public bool                      Display  { get; private set; }

      /// <summary>
      /// Builds a new list ordered by Name on every read; Shades itself keeps the order in which
      /// shades were added.
      /// </summary>
      public List<CrestronHomeShade>   SortedShades => Shades.OrderBy(x => x.Name).ToList();

      public CrestronHomeRoom(CrestronHomeJSONRoom json, SOLNOTECCrestronHome home)
      {
         _home       = home;
         onConsole   = home.onConsole;
         RoomID      = json.id;
         Name        = json.name;
      }

      /// <summary>
      /// Lights play no part: a room with lights on and every shade at 0 is off.
      /// </summary>
      public override bool   isOn  => Shades.Any(x => x.isOn);
      /// <summary>
      /// Averages the shades' percent levels and rounds to even, e.g. 40 and 45 average to 42.5,
      /// which becomes 42; a room without shades reports 0.
      /// </summary>
      public override ushort Level => Shades.Count == 0 ? (ushort)0 : (ushort)Math.Round(Shades.Average(x => x.Level));

      /// <summary>
      /// Sends one request for all shades of the room.
      /// </summary>
      public override void setRelay(bool on)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::Room::setRelay - {Name} => {on}");

         CrestronHomeJSONSetShades shades = new CrestronHomeJSONSetShades();
         // One request carries every shade of the room; a room without shades still sends a
         // request with an empty list.
         shades.shades.AddRange(Shades.Select(x => new CrestronHomeJSONSetShade { id = x.ShadeID, position = SOLNOTECAnalog.ToCrestron(on ? 100 : 0) }));
         _home.setShades(shades);
      }

      /// <summary>
      /// Stores Display; the room is available when any of its lights or shades is.
      /// </summary>
      public void adrOverrideDisplay(bool display)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::Room::adrOverrideDisplay - {Name} => {display}");

         Display     = display;
         // Availability is recomputed from the members, so a room with no lights or shades becomes
         // unavailable.
         isAvailable = Lights.Any(x => x.isAvailable) || Shades.Any(x => x.isAvailable);
      }

      /// <summary>
      /// Re-applies the stored Display value so that only availability is refreshed.
      /// </summary>
      public void adrOverrideDisplay() => adrOverrideDisplay(Display);
   }
   #endregion
}
