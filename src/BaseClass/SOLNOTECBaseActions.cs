/*
 * Holds the callbacks a controller client raises and its link and online flags, which only
 * subclasses can set. Dispose drops every callback, so none fires afterwards or keeps its target
 * reachable. The two flags keep their values.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Callbacks and link state shared by the controller clients.
    /// </summary>
    public class SOLNOTECBaseActions : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onError;
        public Action onInvalidIP;
        public Action onInvalidLogin;
        public Action onBegin;
        public Action onEnd;
        public Action<SOLNOTECBaseDevice> onAdd;
        public Action<SOLNOTECBaseDevice> onUpdate;

        public bool isLinked { get; protected set; }
        public bool isOnline { get; protected set; }

        public virtual void Dispose()
        {
            onConsole = null;
            onException = null;
            onError = null;
            onInvalidIP = null;
            onInvalidLogin = null;
            onBegin = null;
            onEnd = null;
            onAdd = null;
            onUpdate = null;
        }
    }
}
