// Stand-in for Plugin.Firebase.CloudMessaging (not served here): this phone's pushes, polled from FirebaseBackend while a handler listens.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Core;

namespace Plugin.Firebase.CloudMessaging
{
    public static class CrossFirebaseCloudMessaging
    {
        public static FirebaseCloudMessaging Current { get; } = new FirebaseCloudMessaging();
    }

    public class FCMNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public IDictionary<string, string> Data { get; set; }
    }

    public class FCMNotificationReceivedEventArgs : EventArgs
    {
        public FCMNotification Notification { get; set; }
    }

    public class FirebaseCloudMessaging
    {
        EventHandler<FCMNotificationReceivedEventArgs> Received;
        bool Polling;

        public event EventHandler<FCMNotificationReceivedEventArgs> NotificationReceived
        {
            add
            {
                lock (this)
                {
                    Received += value;
                    if (!Polling)
                    {
                        Polling = true;
                        Task.Run(PollAsync);
                    }
                }
            }
            remove
            {
                lock (this)
                {
                    Received -= value;
                }
            }
        }

        /// <summary>
        /// Firebase pushes messages to the device, but this stub polls the backend about once a
        /// second while a handler is attached. It stops once none is left, and a failed poll is
        /// dropped without notice.
        /// </summary>
        async Task PollAsync()
        {
            while (true)
            {
                lock (this)
                {
                    if (Received == null)
                    {
                        Polling = false;
                        return;
                    }
                }
                try
                {
                    JToken messages = await Backend.SendAsync(HttpMethod.Get, "messages?token=" + Uri.EscapeDataString(Backend.Token()));
                    foreach (JToken message in messages)
                    {
                        Received?.Invoke(this, new FCMNotificationReceivedEventArgs { Notification = message.ToObject<FCMNotification>() });
                    }
                }
                catch (Exception)
                {
                }
                await Task.Delay(1000);
            }
        }
    }
}
