// Stand-in for the phone itself (not an outside package): the side channel between the package stand-ins
// and the console device (stubs/Device). The stand-ins put what they show on the screen here (toasts, dialogs,
// launched apps, notifications) and read the device's state (data folder, GPS, denied permissions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DeviceBridge
{
    /// <summary>Something shown on top of the app: a dialog, a sheet, a toast, a started activity...</summary>
    public class Overlay
    {
        public string Kind { get; set; }
        public string Text { get; set; }
        public string[] Options { get; set; } = new string[0];
        /// <summary>Set for overlays that wait for the device's `answer`; null for ones that only show.</summary>
        public TaskCompletionSource<string> Answer { get; set; }
        /// <summary>Shown once, then gone (toasts).</summary>
        public bool Transient { get; set; }
        public override string ToString() =>
            "[" + Kind + "] " + Text + (Options.Length > 0 ? " {" + string.Join(" | ", Options) + "}" : "");
    }

    public static class Phone
    {
        static readonly object gate = new object();
        static readonly List<Overlay> overlays = new List<Overlay>();

        /// <summary>The app's data folder (OBRERO_DATA), created on first use.</summary>
        public static string DataFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("OBRERO_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "obrero-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>The device's GPS position, set by its `location` command; null until then.</summary>
        public static double? Latitude { get; set; }
        public static double? Longitude { get; set; }

        /// <summary>Permissions the device's user refuses (`deny NAME`); every other one is allowed.</summary>
        public static readonly HashSet<string> DeniedPermissions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static bool IsAllowed(string permission)
        {
            var name = permission ?? "";
            return !DeniedPermissions.Contains(name) && !DeniedPermissions.Any(d => name.IndexOf(d, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>Runs an action on the app's thread; the device installs it, until then it runs inline.</summary>
        public static Action<Action> RunOnAppThread { get; set; } = a => a();

        /// <summary>Raised by the device's `push KEY=VALUE...` command.</summary>
        public static event Action<IDictionary<string, string>> PushReceived;
        public static void RaisePush(IDictionary<string, string> data) => PushReceived?.Invoke(data);

        /// <summary>Shows something that needs no answer (toast: transient).</summary>
        public static Overlay Show(string kind, string text, bool transient = false)
        {
            var o = new Overlay { Kind = kind, Text = text, Transient = transient };
            lock (gate) overlays.Add(o);
            return o;
        }

        /// <summary>Shows a dialog or sheet and waits for the device's `answer`.</summary>
        public static Task<string> Ask(string kind, string text, params string[] options)
        {
            var o = new Overlay { Kind = kind, Text = text, Options = options ?? new string[0], Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously) };
            lock (gate) overlays.Add(o);
            return o.Answer.Task;
        }

        public static void Close(Overlay o) { lock (gate) overlays.Remove(o); }

        public static void Close(string kind) { lock (gate) overlays.RemoveAll(o => o.Kind == kind); }

        /// <summary>What is open now, oldest first; transient ones are dropped once they have been read.</summary>
        public static List<Overlay> TakeOverlays()
        {
            lock (gate)
            {
                var list = overlays.ToList();
                overlays.RemoveAll(o => o.Transient);
                return list;
            }
        }

        /// <summary>The newest overlay that waits for an answer; the device's `answer TEXT` resolves it.</summary>
        public static bool Answer(string text)
        {
            Overlay o;
            lock (gate)
            {
                o = overlays.LastOrDefault(x => x.Answer != null);
                if (o == null) return false;
                overlays.Remove(o);
            }
            o.Answer.TrySetResult(text);
            return true;
        }
    }
}
