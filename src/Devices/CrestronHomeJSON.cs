/*
 * Plain data holders that mirror the JSON bodies exchanged with a Crestron Home controller, with
 * one public property per JSON key over a private backing field. The lowercase property names are
 * the JSON keys. SOLNOTECCrestronHome reads the login, logout and error replies from its HTTP
 * client into these types, and checks a set-state reply in zResponse. The two Set list holders
 * start with empty lists, so entries can be added straight after construction. Several replies
 * also carry a version string, which the shown code only logs for the login reply.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
   #region JSON Classes

   /// <summary>
   /// Error body read from the last response by zError. It formats errorSource and errorMessage
   /// into the text passed to onError, and returns an empty string when no body can be read.
   /// </summary>
   public class CrestronHomeJSONError
   {
      private   int              _errorSource;
      public int errorSource
      {
         get     { return   _errorSource; }
         set   { _errorSource = value; }
      }


      private   String           _errorMessage;
      public String errorMessage
      {
         get     { return   _errorMessage; }
         set   { _errorMessage = value; }
      }


      private   String           _version;
      public String version
      {
         get     { return   _version; }
         set   { _version = value; }
      }

   }

   /// <summary>
   /// One light entry. level and roomId are plain ints, so they stay 0 unless a value is assigned.
   /// </summary>
   public class CrestronHomeJSONLight
   {
      private   int              _id;
      public int id
      {
         get     { return   _id; }
         set   { _id = value; }
      }


      private   String           _name;
      public String name
      {
         get     { return   _name; }
         set   { _name = value; }
      }


      private   String           _type;
      public String type
      {
         get     { return   _type; }
         set   { _type = value; }
      }


      private   String           _subType;
      public String subType
      {
         get     { return   _subType; }
         set   { _subType = value; }
      }


      private   int              _level;
      public int level
      {
         get     { return   _level; }
         set   { _level = value; }
      }


      private   String           _connectionStatus;
      public String connectionStatus
      {
         get     { return   _connectionStatus; }
         set   { _connectionStatus = value; }
      }


      /// <summary>
      /// Matches CrestronHomeJSONRoom.id of the room that holds this light, the same way as for
      /// shades.
      /// </summary>
      private   int              _roomId;
      public int roomId
      {
         get     { return   _roomId; }
         set   { _roomId = value; }
      }

   }

   /// <summary>
   /// Light list reply. _lights has no initializer, so lights stays null unless a value is
   /// assigned, and callers must check it before iterating.
   /// </summary>
   public class CrestronHomeJSONLights
   {
      private   List<CrestronHomeJSONLight>
                                 _lights;
      public List<CrestronHomeJSONLight> lights
      {
         get     { return   _lights; }
         set   { _lights = value; }
      }


      private   String           _version;
      public String version
      {
         get     { return   _version; }
         set   { _version = value; }
      }
   }

   /// <summary>
   /// One shade entry from the controller. roomId links it to CrestronHomeJSONRoom.id.
   /// </summary>
   public class CrestronHomeJSONShade
   {
      private   int              _id;
      public int id
      {
         get     { return   _id; }
         set   { _id = value; }
      }


      private   String           _name;
      public String name
      {
         get     { return   _name; }
         set   { _name = value; }
      }


      private   String           _type;
      public String type
      {
         get     { return   _type; }
         set   { _type = value; }
      }


      private   String           _subType;
      public String subType
      {
         get     { return   _subType; }
         set   { _subType = value; }
      }


      /// <summary>
      /// An int like level on the light entry, so it reads as 0 when it is never assigned.
      /// </summary>
      private   int              _position;
      public int position
      {
         get     { return   _position; }
         set   { _position = value; }
      }


      private   String           _connectionStatus;
      public String connectionStatus
      {
         get     { return   _connectionStatus; }
         set   { _connectionStatus = value; }
      }


      private   int              _roomId;
      public int roomId
      {
         get     { return   _roomId; }
         set   { _roomId = value; }
      }

   }

   /// <summary>
   /// Shade list response. shades may be null when the key is missing.
   /// </summary>
   public class CrestronHomeJSONShades
   {
      private   List<CrestronHomeJSONShade>
                                 _shades;
      public List<CrestronHomeJSONShade> shades
      {
         get     { return   _shades; }
         set   { _shades = value; }
      }


      private   String           _version;
      public String version
      {
         get     { return   _version; }
         set   { _version = value; }
      }
   }

   /// <summary>
   /// Login reply. zLoginAuth uses a non-empty authkey as the session key. It treats a null or
   /// empty authkey as Unauthorized even after an OK status, and only logs errorSource and
   /// errorMessage.
   /// </summary>
   public class CrestronHomeJSONLogin
   {
      private   String           _authkey;
      public String authkey
      {
         get     { return   _authkey; }
         set   { _authkey = value; }
      }


      private   String           _version;
      public String version
      {
         get     { return   _version; }
         set   { _version = value; }
      }


      private   int              _errorSource;
      public int errorSource
      {
         get     { return   _errorSource; }
         set   { _errorSource = value; }
      }


      private   String           _errorMessage;
      public String errorMessage
      {
         get     { return   _errorMessage; }
         set   { _errorMessage = value; }
      }

   }

   /// <summary>
   /// Logout reply. UnLink requests it from /cws/logout but does not inspect status.
   /// </summary>
   public class CrestronHomeJSONLogout
   {
      private   bool             _status;
      public bool status
      {
         get     { return   _status; }
         set   { _status = value; }
      }


      private   String           _version;
      public String version
      {
         get     { return   _version; }
         set   { _version = value; }
      }

   }

   /// <summary>
   /// Room entry. zVerify compares id against CrestronHomeRoom.RoomID to tell whether this room is
   /// already loaded.
   /// </summary>
   public class CrestronHomeJSONRoom
   {
      private   int              _id;
      public int id
      {
         get     { return   _id; }
         set   { _id = value; }
      }


      private   String           _name;
      public String name
      {
         get     { return   _name; }
         set   { _name = value; }
      }

   }

   /// <summary>
   /// Room list reply. Like the light list, _rooms has no initializer and starts null.
   /// </summary>
   public class CrestronHomeJSONRooms
   {
      private   List<CrestronHomeJSONRoom>
                                 _rooms;
      public List<CrestronHomeJSONRoom> rooms
      {
         get     { return   _rooms; }
         set   { _rooms = value; }
      }


      private   String           _version;
      public String version
      {
         get     { return   _version; }
         set   { _version = value; }
      }

   }

   /// <summary>
   /// One outgoing light setting: device id, level and time, all ints that are 0 when not assigned.
   /// </summary>
   public class CrestronHomeJSONSetLight
   {
      private   int              _id;
      public int id
      {
         get     { return   _id; }
         set   { _id = value; }
      }


      private   int              _level;
      public int level
      {
         get     { return   _level; }
         set   { _level = value; }
      }


      private   int              _time;
      public int time
      {
         get     { return   _time; }
         set   { _time = value; }
      }

   }

   /// <summary>
   /// _lights starts as an empty list, so entries can be added right after construction. Assigning
   /// null through the setter removes that.
   /// </summary>
   public class CrestronHomeJSONSetLights
   {
      private   List<CrestronHomeJSONSetLight>
                                 _lights = new List<CrestronHomeJSONSetLight>();
      public List<CrestronHomeJSONSetLight> lights
      {
         get     { return   _lights; }
         set   { _lights = value; }
      }

   }

   public class CrestronHomeJSONSetShade
   {
      private   int              _id;
      public int id
      {
         get     { return   _id; }
         set   { _id = value; }
      }


      private   int              _position;
      public int position
      {
         get     { return   _position; }
         set   { _position = value; }
      }

   }

   /// <summary>
   /// Same pattern as the light setting list: _shades starts empty so shade settings can be added
   /// at once.
   /// </summary>
   public class CrestronHomeJSONSetShades
   {
      private   List<CrestronHomeJSONSetShade>
                                 _shades = new List<CrestronHomeJSONSetShade>();
      public List<CrestronHomeJSONSetShade> shades
      {
         get     { return   _shades; }
         set   { _shades = value; }
      }

   }

   /// <summary>
   /// Result of a set request. zResponse stays silent for a null object or a status equal to
   /// SUCCESS in any letter case. Otherwise it reports status, errorMessage and errorDevices joined
   /// with comma and space, so ids 12 and 15 give "12, 15"; a null errorDevices gives an empty
   /// device part.
   /// </summary>
   public class CrestronHomeJSONSetState
   {

      private   String           _status;
      public String status
      {
         get     { return   _status; }
         set   { _status = value; }
      }


      private   String           _errorMessage;
      public String errorMessage
      {
         get     { return   _errorMessage; }
         set   { _errorMessage = value; }
      }


      private   List<int>        _errorDevices;
      public List<int> errorDevices
      {
         get     { return   _errorDevices; }
         set   { _errorDevices = value; }
      }


      private   String           _version;
      public String version
      {
         get     { return   _version; }
         set   { _version = value; }
      }

   }
   #endregion
}
