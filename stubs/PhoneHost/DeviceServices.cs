// Part of the phone stand-in: the device services that the phone's platform code registers, its
// notifications (printed) and the loader of the plug-in assemblies in the "plugins" folder.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using BarcodeClient;
using Garnovo.BarcodeClient.Views;

namespace PhoneHost
{
    public class Notification : INotification
    {
        private readonly TextWriter output;

        public Notification(TextWriter output) => this.output = output;

        public void Show(string message) => output.WriteLine("notification: " + message);

        public void Show(string message, bool isWarning) => output.WriteLine((isWarning ? "warning notification: " : "notification: ") + message);

        public void PlayWarning() => output.WriteLine("(warning sound)");

        public void VibrateWarning() => output.WriteLine("(vibrate)");

        public void PlayError() => output.WriteLine("(error sound)");

        public void VibrateError() => output.WriteLine("(vibrate)");
    }

    public class PluginLoader : IPluginLoader
    {
        private readonly string folder;

        public PluginLoader(string folder) => this.folder = folder;

        public Task<bool> LoadAsync()
        {
            if (!Directory.Exists(folder))
            {
                return Task.FromResult(false);
            }

            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly.LoadFrom(file);
            }
            return Task.FromResult(true);
        }
    }
}
