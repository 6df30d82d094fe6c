// Stand-in for the Unity engine, which can't run here: only the members the runtime calls.
// Web requests are really sent through HttpClient; nothing else of Unity is rebuilt.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation
    {
        readonly object gate = new object();
        Action<AsyncOperation> handlers;
        bool isDone;

        /// <summary>
        /// A handler added after the operation has finished is called at once.
        /// </summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                lock (gate)
                {
                    if (!isDone)
                    {
                        handlers += value;
                        return;
                    }
                }
                value(this);
            }
            remove { lock (gate) handlers -= value; }
        }

        internal void Complete()
        {
            Action<AsyncOperation> toCall;
            lock (gate)
            {
                isDone = true;
                toCall = handlers;
                handlers = null;
            }
            toCall?.Invoke(this);
        }
    }

    public static class Application
    {
        // This is a built player, never the editor.
        public static bool isEditor => false;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }
}
