/*
 * Loads the controller's rooms, lights and shades from its /cws endpoints and posts SetState
 * requests for lights and shades. zRooms has to fill Rooms before zLights or zShades run with
 * initial set, since those attach each device to a room found by getRoom and add nothing when it
 * returns null. Later calls without initial update the devices already loaded, collect the rooms
 * whose devices changed and pass them to zChanged. zChanged refreshes their availability and
 * raises onUpdate for the rooms marked for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.Devices
{
   public partial class SOLNOTECCrestronHome
   {
      #region Fields
      /// <summary>
      /// Raised by requestShades once the link has ended, with its redirect flag.
      /// </summary>
      public Action<bool> onShades;
      #endregion

      #region Functions
      /// <summary>
      /// Links for shades alone, then raises onShades whether the link worked or not.
      /// </summary>
      public void requestShades(String host, String username, String token, int pollingSeconds, bool redirect)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::requestShades - {nameof(host)}=>{host} {nameof(username)}=>{username} {nameof(pollingSeconds)}=>{pollingSeconds} {nameof(redirect)}=>{redirect}");

         // The username argument appears only in the log line above; Link is given String.Empty in
         // that position.
         Link(host, token, String.Empty, pollingSeconds, false, true);
         onShades?.Invoke(redirect);
      }

      bool zRooms()
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::zRooms");

         CrestronHomeJSONRooms json = zRequest(http => http.getJSON<CrestronHomeJSONRooms>("/cws/rooms", 1), "rooms");
         // A null result from zRequest returns false and leaves Rooms untouched.
         if (json == null) return false;

         // A missing rooms array counts as empty and only records passing zVerify are kept; Rooms
         // is appended to, not cleared, so each call adds its rooms again.
         foreach (CrestronHomeJSONRoom room in (json.rooms ?? new List<CrestronHomeJSONRoom>()).Where(zVerify))
         {
            Rooms.Add(new CrestronHomeRoom(room, this));
         }
         return true;
      }

      /// <summary>
      /// initial adds each light to its loaded room; otherwise the loaded lights are updated.
      /// </summary>
      bool zLights(bool initial)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::zLights - {nameof(initial)} => {initial}");

         CrestronHomeJSONLights json = zRequest(http => http.getJSON<CrestronHomeJSONLights>("/cws/lights", 1), "lights");
         if (json == null) return false;

         // May hold the same room several times; zChanged removes the repeats.
         List<CrestronHomeRoom> changed = new List<CrestronHomeRoom>();
         foreach (CrestronHomeJSONLight light in json.lights ?? new List<CrestronHomeJSONLight>())
         {
            if (initial)
            {
               // Creating the light also reads its level and status, so no change is reported on
               // this pass.
               getRoom(light.roomId)?.Lights.Add(new CrestronHomeLight(light, this));
               continue;
            }

            CrestronHomeLight loaded = getLight(light.id);
            // update returns true only when level or availability moved, and the owning room is
            // found by looking for the loaded instance in each room's Lights.
            if (loaded != null && loaded.update(light)) changed.Add(Rooms.Find(room => room.Lights.Contains(loaded)));
         }
         // Runs even on the initial pass, where the list stays empty and nothing is announced.
         zChanged(changed);
         return true;
      }

      /// <summary>
      /// initial adds each shade to its loaded room; otherwise the loaded shades are updated.
      /// </summary>
      bool zShades(bool initial)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::zShades - {nameof(initial)} => {initial}");

         CrestronHomeJSONShades json = zRequest(http => http.getJSON<CrestronHomeJSONShades>("/cws/shades", 1), "shades");
         if (json == null) return false;

         List<CrestronHomeRoom> changed = new List<CrestronHomeRoom>();
         // A missing shades array counts as empty, as for lights.
         foreach (CrestronHomeJSONShade shade in json.shades ?? new List<CrestronHomeJSONShade>())
         {
            if (initial)
            {
               getRoom(shade.roomId)?.Shades.Add(new CrestronHomeShade(shade, this));
               continue;
            }

            CrestronHomeShade loaded = getShade(shade.id);
            // The owning room is found by searching each room's Shades for this instance.
            if (loaded != null && loaded.update(shade)) changed.Add(Rooms.Find(room => room.Shades.Contains(loaded)));
         }
         zChanged(changed);
         return true;
      }

      /// <summary>
      /// Each room with a changed device takes its availability anew; displayed ones are announced.
      /// </summary>
      void zChanged(List<CrestronHomeRoom> changed)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::zChanged - {changed.Count}");

         // Distinct keeps a room whose light and shade both changed from being refreshed and
         // announced twice.
         foreach (CrestronHomeRoom room in changed.Distinct())
         {
            // Availability is recomputed before the Display check, so rooms that are not displayed
            // are still kept current.
            room.adrOverrideDisplay();
            if (room.Display) onUpdate?.Invoke(room);
         }
      }

      public bool setLights(CrestronHomeJSONSetLights lights)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::setLights - {lights.lights.Count}");

         CrestronHomeJSONSetState state = zRequest(http => http.postJSON<CrestronHomeJSONSetState>("/cws/lights/SetState", lights, 1), "setLights");
         zResponse(state, "setLights");
         // True only for a status of "SUCCESS" in any case; a null response gives false.
         return String.Equals(state?.status, "SUCCESS", StringComparison.OrdinalIgnoreCase);
      }

      public bool setShades(CrestronHomeJSONSetShades shades)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::setShades - {shades.shades.Count}");

         CrestronHomeJSONSetState state = zRequest(http => http.postJSON<CrestronHomeJSONSetState>("/cws/shades/SetState", shades, 1), "setShades");
         zResponse(state, "setShades");
         // As for setLights, a null response or any other status gives false.
         return String.Equals(state?.status, "SUCCESS", StringComparison.OrdinalIgnoreCase);
      }
      #endregion
   }
}
