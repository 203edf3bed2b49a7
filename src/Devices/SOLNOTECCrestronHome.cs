/*
 * Connects to a Crestron Home controller over its HTTP API, holds a session key, builds the room
 * list and refreshes device state on a timer. Link first tears down any prior session through
 * UnLink. It then runs zLogin, which tries http and then https and uses zLoginAuth to exchange the
 * configured token for a session key. Next it loads rooms and, if asked, lights and shades,
 * applies the room filter, and reports shown rooms through onAdd before zPolling starts the timer.
 * Each timed pollingUpdate rereads devices, and failures lead to checkOffline. HTTP requests and
 * changes to _http and _authKey run under _syncHttp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
   public partial class SOLNOTECCrestronHome: SOLNOTECBaseActions
   {
      #region Constants

      /// <summary>
      /// Room id that zRooms always hides, whatever the filter says.
      /// </summary>
      public const int cWholeHouse = 1001;
      #endregion

      #region Fields
      private          String                     _host                 = null;
      /// <summary>
      /// _authKey holds the session key from /cws/login and is null whenever no session is held;
      /// _token keeps the configured credential used to get one.
      /// </summary>
      private          String                     _authKey              = null;
      private          String                     _token                = null;
      /// <summary>
      /// These two flags decide which device types Link loads and pollingUpdate refreshes.
      /// </summary>
      private          bool                       _readLights           = false;
      private          bool                       _readShades           = false;

      private          SOLNOTECHttp                  _http                 = null;
      private          SOLNOTECPolling               _polling              = null;
      /// <summary>
      /// Serializes requests, re-logins and teardown on the shared client, so the client is never
      /// swapped or disposed in the middle of a request.
      /// </summary>
      private readonly object                     _syncHttp             = new object();

      private readonly List<CrestronHomeRoom>     _rooms                = new List<CrestronHomeRoom>();
      private          String                     _baseURL              = String.Empty;

      #endregion

      #region Properties
      public List<CrestronHomeRoom> Rooms
      {
         get { return _rooms; }
      }

      public String BaseURL
      {
         get { return _baseURL; }
      }
      #endregion

      #region Functions
      void setBaseURL(String url)
      {
         _baseURL  = url;
      }

      public override void Dispose()
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::Dispose");
         UnLink();
         base.Dispose();
      }

      /// <summary>
      /// Stops polling before touching the client, so no timed update runs during teardown. It logs
      /// out only when a session key exists, then disposes the client and clears the key and
      /// isLinked. Exceptions go to onException instead of being thrown, which lets Link call it
      /// first.
      /// </summary>
      public void UnLink()
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::UnLink - {nameof(isLinked)}=>{isLinked}");

         try
         {
            _polling?.Dispose();
            _polling = null;

            lock (_syncHttp)
            {
               if (_http != null && !String.IsNullOrEmpty(_authKey))
               {
                  _http.getJSON<CrestronHomeJSONLogout>("/cws/logout", 1);
               }

               _http?.Dispose();
               _http = null;

               _authKey = null;

               isLinked = false;
            }
         }
         catch (Exception ex)
         {
            onException?.Invoke($"SOLNOTEC::CrestronHome::UnLink exception: ", ex);
         }
      }

      /// <summary>
      /// Returns true only when login, rooms and the requested device lists all load. A repeat call
      /// tears down the old session and clears Rooms first. A blank host becomes 127.0.0.1. A blank
      /// token raises onInvalidLogin and returns false before any request is made.
      /// </summary>
      public bool Link(String host, String token, String filter = "", int pollingSeconds = 30, bool lights = true, bool shades = false)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::Link - {nameof(host)}=>{host} {nameof(filter)}=>{filter} {nameof(pollingSeconds)}=>{pollingSeconds} {nameof(lights)}=>{lights} {nameof(shades)}=>{shades}");
         try
         {
            UnLink();

            Rooms.Clear();

            _host        = String.IsNullOrWhiteSpace(host) ? "127.0.0.1" : host.Trim();
            _token       = token?.Trim() ?? String.Empty;

            _readLights  = lights;
            _readShades  = shades;

            if (_token == String.Empty)
            {
               onInvalidLogin?.Invoke();
               return false;
            }

            onBegin?.Invoke();
            if (!zLogin()) return false;
            if (!zRooms()) return false;

            if (_readLights && !zLights(true)) return false;
            if (_readShades && !zShades(true)) return false;

            // Display flags are set only here, and the onAdd loop below depends on them.
            zRooms(filter);

            isLinked = true;

            foreach (CrestronHomeRoom room in Rooms.Where(x => x.Display).OrderBy(x => x.Name))
            {
               onAdd?.Invoke(room);
            }

            onEnd?.Invoke();

            zPolling(pollingSeconds);

            return true;
         }
         catch (Exception ex)
         {
            base.onException?.Invoke($"SOLNOTEC::CrestronHome::Link - Exception: ", ex);
         }

         return false;
      }

      /// <summary>
      /// Pushes the console sink to the current client, the poller and every room, light and shade
      /// already built. A client or poller built later by zLogin or zPolling takes it from
      /// onConsole.
      /// </summary>
      public void setConsole(Action<String> console)
      {
         console?.Invoke($"SOLNOTEC::CrestronHome::setConsole");
         onConsole = console;

         if (_http    != null) _http.onConsole    = console;
         if (_polling != null) _polling.onConsole = console;

         foreach (CrestronHomeRoom room in Rooms)
         {
            room.onConsole = console;
            foreach (CrestronHomeLight light in room.Lights)
            {
               light.onConsole = console;
            }

            foreach (CrestronHomeShade shade in room.Shades)
            {
               shade.onConsole = console;
            }
         }
      }


      /// <summary>
      /// Tries http first, then https, with a fresh client on each pass. A failed client link moves
      /// on to the next scheme, as does any status not listed below, such as BadGateway from
      /// zLoginAuth. A listed status raises onInvalidLogin and stops without trying the other
      /// scheme. When both schemes fall through, onInvalidIP fires.
      /// </summary>
      bool    zLogin()
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::zLogin => {_host}");

         String[]    prefix =
         {
            "http://",
            "https://",
         };

         for (int i = 0; i < prefix.Length; i++)
         {
            lock (_syncHttp)
            {
               _http?.Dispose();
               _http = new SOLNOTECHttp(false, true)
               {
                  onConsole    = onConsole,
                  onException  = onException,
                  RemoveCRLF   = true,
               };

               setBaseURL(prefix[i] + _host + "/");

               if (!_http.Link(BaseURL, 10, $"Crestron Home v2 HTTP API"))  continue;
            }

            switch (zLoginAuth())
            {
               case HttpStatusCode.OK:    return true;

               case HttpStatusCode.BadRequest:
               case HttpStatusCode.Unauthorized:
               case HttpStatusCode.Forbidden:
               case HttpStatusCode.InternalServerError:
               case HttpStatusCode.NetworkAuthenticationRequired:
                                    onInvalidLogin?.Invoke();
                                    return false;
            }
         }

         onInvalidIP?.Invoke();
         return false;
      }


      /// <summary>
      /// Two-step authentication. The configured token goes out in the auth header to "/cws/login",
      /// and the returned authkey then replaces it in the same header for all later requests.
      /// _authKey is cleared first, so it is non-null only while a session key is valid.
      /// </summary>
      HttpStatusCode    zLoginAuth()
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::zLoginAuth => {BaseURL}");

         try
         {
            lock (_syncHttp)
            {
               if (_http == null)   return HttpStatusCode.BadGateway;

               _authKey = null;

               _http.ClearDefaultHeaders();
               _http.AddDefaultHeader("Crestron-RestAPI-AuthToken", _token);

               CrestronHomeJSONLogin jsonLogin  = _http.getJSON<CrestronHomeJSONLogin>("/cws/login", 1);
               // A missing response counts as BadGateway, which zLogin treats as a reason to try
               // the next scheme.
               HttpStatusCode statusCode        = _http.Response?.StatusCode ?? HttpStatusCode.BadGateway;

               onConsole?.Invoke($"SOLNOTEC::CrestronHome::zLoginAuth => {nameof(statusCode)} => {(int)statusCode}, {nameof(jsonLogin.version)} => {jsonLogin?.version}, {nameof(jsonLogin.errorSource)} => {jsonLogin?.errorSource}, {nameof(jsonLogin.errorMessage)} => {jsonLogin?.errorMessage}");

               if (statusCode               != HttpStatusCode.OK)         return statusCode;
               if (String.IsNullOrEmpty(jsonLogin?.authkey))              return HttpStatusCode.Unauthorized;

               _authKey    = jsonLogin.authkey;

               // From here every request carries the session key instead of the token. Running
               // this method again resets the header to the token first.
               _http.ClearDefaultHeaders();
               _http.AddDefaultHeader("Crestron-RestAPI-AuthToken", _authKey);

               return HttpStatusCode.OK;
            }
         }
         catch(Exception ex)
         {
            onException?.Invoke($"SOLNOTEC::CrestronHome::zLoginAuth  => Exception: ", ex);
         }
         return           HttpStatusCode.BadGateway;
      }


      /// <summary>
      /// Runs request on the shared client under the lock, at most twice. OK marks the device
      /// online and returns the result. Unauthorized or NetworkAuthenticationRequired on the first
      /// pass runs zLoginAuth and retries; on the second pass, or when re-login fails,
      /// onInvalidLogin fires and null is returned. Any other status sends the error body to
      /// onError and returns null. Example: an expired key gives 401, re-login succeeds, and the
      /// retry's 200 result is returned.
      /// </summary>
      T zRequest<T>(Func<SOLNOTECHttp, T> request, String text) where T: class
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::zRequest => {text}");

         for (int i = 0; i < 2; i++)
         {
            HttpStatusCode statusCode;
            T result;

            lock (_syncHttp)
            {
               if (_http == null) return null;
               result       = request(_http);
               statusCode   = _http.Response?.StatusCode ?? HttpStatusCode.BadGateway;
            }

            onConsole?.Invoke
            (
               $"SOLNOTEC::CrestronHome::zRequest => " +
               $"{nameof(statusCode)} => {(int)statusCode} " +
               $"{nameof(text)} => {text}"
            );

            switch (statusCode)
            {
               case HttpStatusCode.OK:    isOnline = true; return result;

               case HttpStatusCode.Unauthorized:
               case HttpStatusCode.NetworkAuthenticationRequired: if (i > 0 || zLoginAuth() != HttpStatusCode.OK)
                              {
                                 onInvalidLogin?.Invoke();
                                 return null;
                              }
                              break;

               default:       String error = zError();
                              onError?.Invoke($"zBridgeRequest: { text} - status: {(int)statusCode} - { error}");
                              return null;
            }
         }
         return null;
      }

      String zError()
      {
         try
         {
            CrestronHomeJSONError json = null;

            lock (_syncHttp)
            {
               json = _http?.getContentJSON<CrestronHomeJSONError>();
            }

            return json == null ? String.Empty : $" - source: { json.errorSource} - message: { json.errorMessage}";
         }
         catch
         {
            return String.Empty;
         }
      }

      /// <summary>
      /// Splits filter on commas, then trims and drops empty terms. A room is shown only if its id
      /// is not cWholeHouse, its name is not "exclude" in any case, and its name contains every
      /// term, ignoring case. Example: "Main, Kitchen" shows "Main Kitchen" but hides "Kitchen". A
      /// null or empty filter gives no terms, so every other room is shown.
      /// </summary>
      void zRooms(String filter)
      {
         onConsole?.Invoke($"SOLNOTECCrestronHome::zRooms - {filter}");
         var show = (filter ?? String.Empty).Split(',').Select(x => x.Trim()).Where(x => !String.IsNullOrEmpty(x)).ToList();

         foreach (CrestronHomeRoom room in Rooms)
         {
            room.adrOverrideDisplay(room.RoomID != cWholeHouse && !String.Equals(room.Name, "exclude", StringComparison.OrdinalIgnoreCase) && !show.Any(name => room.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) == -1));
         }
      }

      /// <summary>
      /// getRoom, getLight and getShade return null when no item has the id. The list properties
      /// below build a new sorted list on each read.
      /// </summary>
      public CrestronHomeRoom getRoom(int id) => Rooms.Find(room => room.RoomID == id);

      public List<CrestronHomeRoom> RoomsWithLights => Rooms.Where(x => x.Lights.Count > 0).OrderBy(x => x.Name).ToList();

      public List<CrestronHomeRoom> RoomsWithShades => Rooms.Where(x => x.Shades.Count > 0).OrderBy(x => x.Name).ToList();

      public List<CrestronHomeRoom> RoomsShown => Rooms.Where(x => x.Display).OrderBy(x => x.Name).ToList();

      public CrestronHomeLight getLight(int id) => Rooms.SelectMany(x => x.Lights).FirstOrDefault(x => x.ID == id);
      public CrestronHomeShade getShade(int id) => Rooms.SelectMany(x => x.Shades).FirstOrDefault(x => x.ShadeID == id);

      /// <summary>
      /// Replaces any running poller. The interval is never below 30 seconds, so 10 gives 30 while
      /// 45 stays 45.
      /// </summary>
      void zPolling(int seconds)
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::zPolling => {nameof(seconds)}: {seconds}");

         _polling?.Dispose();
         _polling = new SOLNOTECPolling
         {
            onConsole         = onConsole,
            onException       = onException,
            onTimedout        = pollingUpdate,
            backoffMaximum    = 60,
         };

         _polling.Start(Math.Max(30, seconds));
      }

      /// <summary>
      /// Does nothing until Link has set isLinked. The non-short-circuit &amp;= still reads shades
      /// after lights fail. Full success reports Succeeded to the poller; any failure reports
      /// Failed and runs checkOffline.
      /// </summary>
      public void pollingUpdate()
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::pollingUpdate - {nameof(isLinked)} => {isLinked}");
         if (!isLinked) return;

         bool    success  = true;

         if (_readLights)  success &= zLights(false);
         if (_readShades)  success &= zShades(false);

         if (success)
         {
            _polling?.Succeeded();
         }
         else
         {
            _polling?.Failed();
            checkOffline();
         }
      }

      /// <summary>
      /// Acts once per change from online to offline: isOnline is cleared here and set again only
      /// by a successful zRequest, so later failed polls return early. Room availability is saved
      /// before every light and shade is marked unavailable and each room's display is recomputed.
      /// onUpdate then fires only for shown rooms whose isAvailable changed.
      /// </summary>
      void checkOffline()
      {
         onConsole?.Invoke($"SOLNOTEC::CrestronHome::checkOffline - {nameof(isOnline)} => {isOnline}");
         if (!isOnline)    return;

         try
         {
            isOnline = false;

            var isAvailable = Rooms
               .ToDictionary(r => r, r => r.isAvailable);

            foreach (CrestronHomeRoom room in Rooms)
            {
               foreach (CrestronHomeLight light in room.Lights)
               {
                  light.isAvailable = false;
               }

               foreach (CrestronHomeShade shade in room.Shades)
               {
                  shade.isAvailable = false;
               }

               room.adrOverrideDisplay();
            }

            foreach (var room in Rooms.Where(r => r.Display && isAvailable[r] != r.isAvailable))
            {
               onUpdate?.Invoke(room);
            }
         }
         catch (Exception ex)
         {
            onException?.Invoke($"SOLNOTECCrestronHome::checkOffline => Exception", ex);
         }
      }

      void zResponse(CrestronHomeJSONSetState state, String text)
      {
         onConsole?.Invoke($"SOLNOTECCrestronHome::zResponse - {text} => {state?.status}=>{state?.errorMessage}]");

         if (state == null || String.Equals(state.status, "SUCCESS", StringComparison.OrdinalIgnoreCase)) return;

         String devices = state.errorDevices == null ? String.Empty : String.Join(", ", state.errorDevices );
         onError?.Invoke($"{text} => {state.status}, {state.errorMessage} => {devices}");
      }

      /// <summary>
      /// True when no loaded room has this id; with Rooms empty it is true.
      /// </summary>
      bool zVerify(CrestronHomeJSONRoom room) => Rooms.All(x => x.RoomID != room.id);
      #endregion
   }
}
