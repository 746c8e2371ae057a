// Stand-in for Plugin.FirebasePushNotification (the FirebasePushNotification plugin, not served
// here): the phone's push-notification service. On a phone Firebase raises these events; here a
// test raises them through FirebasePushNotificationManager's Raise methods (the head raises none).
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        /// <summary>
        /// The notification's data payload.
        /// </summary>
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
    }

    public interface IFirebasePushNotification
    {
        /// <summary>
        /// Subscribes this device to a topic's notifications.
        /// </summary>
        void Subscribe(string topic);

        /// <summary>
        /// The device's push token changed.
        /// </summary>
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        /// <summary>
        /// The user opened a notification.
        /// </summary>
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        /// <summary>
        /// The user dismissed a notification.
        /// </summary>
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;
    }

    /// <summary>
    /// The push service of this machine: prints the topics the app subscribes to and raises the
    /// events that a phone's Firebase service would.
    /// </summary>
    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager Instance = new FirebasePushNotificationManager();

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;

        public void Subscribe(string topic)
        {
            Console.WriteLine($"[push] subscribed to {topic}");
        }

        /// <summary>
        /// The push service hands the device a new token.
        /// </summary>
        public static void RaiseTokenRefresh(string token)
        {
            Instance.OnTokenRefresh?.Invoke(Instance, new FirebasePushNotificationTokenEventArgs(token));
        }

        /// <summary>
        /// The user opens a notification carrying <paramref name="data"/>.
        /// </summary>
        public static void RaiseNotificationOpened(IDictionary<string, object> data)
        {
            Instance.OnNotificationOpened?.Invoke(Instance, new FirebasePushNotificationResponseEventArgs(data));
        }
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }
}
