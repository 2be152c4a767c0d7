// Replacement for the SmartFoxServer 2X C# client API (Sfs2X): events, their names and listeners, log levels.
using System.Collections;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public BaseEvent(string type, Hashtable parameters)
        {
            Type = type;
            Params = parameters ?? new Hashtable();
        }

        public string Type { get; private set; }
        public Hashtable Params { get; private set; }
    }

    /// <summary>
    /// Only some of the library's SFSEvent names are defined here; for instance, none of its public
    /// or private message events are.
    /// </summary>
    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string SOCKET_ERROR = "socketError";
        public const string UDP_INIT = "udpInit";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string LOGOUT = "logout";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string EXTENSION_RESPONSE = "extensionResponse";

        public SFSEvent(string type, Hashtable parameters) : base(type, parameters) { }
    }
}

namespace Sfs2X.Logging
{
    public enum LogLevel { DEBUG = 100, INFO = 200, WARN = 300, ERROR = 400 }
}
