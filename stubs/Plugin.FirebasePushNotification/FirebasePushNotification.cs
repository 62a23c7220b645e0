// Stand-in for Plugin.FirebasePushNotification: the token is a GUID made once and kept in the device's data
// folder; the device's `push KEY=VALUE...` raises OnNotificationReceived with that data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceBridge;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "") { Data = data; Identifier = identifier; }
        public IDictionary<string, object> Data { get; }
        public string Identifier { get; }
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;
        void RegisterForPushNotifications();
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager Instance = new FirebasePushNotificationManager();
        static bool initialized, tokenPending;

        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }

        static string TokenFile => Path.Combine(Phone.DataFolder, "fcm_token.txt");

        /// <summary>Called once at start by the Android head (Application.OnCreate): makes or reads the token,
        /// listens to the device's pushes, and hands the token once to the app's OnTokenRefresh.</summary>
        public static void Initialize(object context, bool resetToken)
        {
            if (resetToken || !File.Exists(TokenFile)) File.WriteAllText(TokenFile, Guid.NewGuid().ToString("N"));
            if (!initialized) Phone.PushReceived += data => Phone.RunOnAppThread(() =>
                Instance.OnNotificationReceived?.Invoke(Instance, new FirebasePushNotificationDataEventArgs(data.ToDictionary(kv => kv.Key, kv => (object)kv.Value))));
            initialized = tokenPending = true;
            Instance.DeliverToken();
        }

        /// <summary>Called by MainActivity with the launching intent; a stand-in intent carries no notification.</summary>
        public static void ProcessIntent(object activity, object intent) { }

        public string Token => File.Exists(TokenFile) ? File.ReadAllText(TokenFile) : null;

        void DeliverToken()
        {
            var handler = tokenRefresh;
            if (!tokenPending || handler == null) return;
            tokenPending = false;
            var token = Token;
            Phone.RunOnAppThread(() => handler(this, new FirebasePushNotificationTokenEventArgs(token)));
        }

        EventHandler<FirebasePushNotificationTokenEventArgs> tokenRefresh;

        /// <summary>The token is handed out once after Initialize, as soon as the app listens.</summary>
        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh
        {
            add { tokenRefresh += value; DeliverToken(); }
            remove { tokenRefresh -= value; }
        }
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;

        /// <summary>Asks for the token again: the app's OnTokenRefresh gets it.</summary>
        public void RegisterForPushNotifications()
        {
            if (!initialized) return;
            tokenPending = true;
            DeliverToken();
        }
    }
}
