/*
 * Unity networking helpers: they make an AsyncOperation awaitable, build a fresh set of JSON
 * headers, join error strings and read a device identifier that differs between the editor and
 * builds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace ElsaZo
{
    public static class NetworkTools
    {
        public static Task WrapAsAwaitable(AsyncOperation operation)
        {
            var taskCompletionSource = new TaskCompletionSource<object>();
            System.Action<AsyncOperation> onCompleted = null;
            // The handler detaches itself before completing the task, so it runs once, and the
            // task's result is the operation itself.
            onCompleted = (op) =>
            {
                operation.completed -= onCompleted;
                taskCompletionSource.SetResult(operation);
            };
            operation.completed += onCompleted;

            return taskCompletionSource.Task;
        }
        public static Dictionary<string, string> GetJsonHeaders()
        {
            // Each call returns a new dictionary, so callers can add a token without affecting
            // other requests.
            var header = new Dictionary<string, string>();
            header[NetworkProtocol.RequestField.ACCEPT] = NetworkProtocol.ReqFormatFlag.JSON;
            header[NetworkProtocol.RequestField.CONTENT_TYPE] = NetworkProtocol.ReqFormatFlag.JSON;
            return header;
        }

        public static string AggregateError(params string[] errors)
        {
            var builder = new StringBuilder();
            // Null and empty entries are skipped and each kept one ends with a line break, so
            // ("timeout", null) gives "timeout" plus a newline, and all-empty input gives an empty
            // string.
            foreach (var error in errors)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    builder.AppendLine(error);
                }
            }
            return builder.ToString();
        }
        public static string DeviceId
        {
            get
            {
                if (Application.isEditor)
                {
                    // In the editor this is the MAC address of the first interface that is up;
                    // First throws when none is up.
                    return NetworkInterface.GetAllNetworkInterfaces().First(n => n.OperationalStatus == OperationalStatus.Up).GetPhysicalAddress().ToString();
                }
                else
                {
                    return SystemInfo.deviceUniqueIdentifier;
                }
            }
        }
    }
}
