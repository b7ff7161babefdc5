using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Host;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;
using TodoXaml;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TodoXaml.Tests
{
    /// <summary>
    /// Each test gets its own service folder (the sample data), its own personal folder (the
    /// app's database) and the app's statics as a new process has them; Start launches the app
    /// as Android does, on the stand-in device.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        public const string Centro = "19.4326,-99.1332";
        public const string Lejos = "40.4168,-3.7038";

        protected readonly string Root = Path.Combine(Path.GetTempPath(), "todoxaml-tests", Guid.NewGuid().ToString("N"));
        protected readonly StringWriter Log = new StringWriter();
        protected readonly AndroidDevice Phone;

        protected AppTest()
        {
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            foreach (var name in new[] { "TODOXAML_NETWORK", "TODOXAML_LOCATION", "TODOXAML_AUTH0_PROFILE", "TODOXAML_FACEBOOK_PROFILE", "TODOXAML_SCREEN" })
                Environment.SetEnvironmentVariable(name, null);
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("TODOXAML_SERVICE", Service);
            MobileServiceSample.CopyTo(Service);
            Phone = new AndroidDevice { Output = Log, BeforeLaunch = ResetApp };
        }

        protected string Service => Path.Combine(Root, "service");

        protected static void Set(string name, string value) => Environment.SetEnvironmentVariable(name, value);

        /// <summary>
        /// Starts the app: with a saved login for the sample user when signedIn, at a location.
        /// </summary>
        protected void Start(bool signedIn = false, string location = Centro)
        {
            Set("TODOXAML_LOCATION", location);
            if (signedIn)
                SaveLogin("user-ana", "ana@tienda.example");
            Phone.Start();
        }

        /// <summary>
        /// A login saved by an earlier run: the AuthInfo row in the app's database file.
        /// </summary>
        protected void SaveLogin(string userId, string userName)
        {
            Directory.CreateDirectory(Path.Combine(Root, "home", "Documents"));
            var db = new SQLite.Net.SQLiteConnection(Path.Combine(Root, "home", "Documents", "TodoXaml.db3"));
            db.CreateTable<AuthInfo>();
            db.Insert(new AuthInfo { UserId = userId, UserName = userName });
        }

        /// <summary>
        /// The rows of a service table as stored in its JSON file.
        /// </summary>
        protected JArray Table(string name)
        {
            var file = Path.Combine(Service, name + ".json");
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        protected void WriteTable(string name, JArray rows) => File.WriteAllText(Path.Combine(Service, name + ".json"), rows.ToString());

        /// <summary>A table the service fails to read.</summary>
        protected void BreakTable(string name) => File.WriteAllText(Path.Combine(Service, name + ".json"), "[{");

        /// <summary>A table the service reads but fails to store (it saves through NAME.json.tmp).</summary>
        protected void BlockSaving(string name) => Directory.CreateDirectory(Path.Combine(Service, name + ".json.tmp"));

        protected string Alerts => string.Join("\n", Phone.Alerts);

        /// <summary>
        /// App's static fields as the type started them in this process (new empty lists in place
        /// of its lists), and a geolocator with no listeners left from earlier runs. Runs on the
        /// UI thread, where App's type first starts: it captures that synchronization context.
        /// </summary>
        static void ResetApp()
        {
            var fields = typeof(App).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral).ToList();
            if (initial == null)
            {
                RuntimeHelpers.RunClassConstructor(typeof(App).TypeHandle);
                initial = fields.ToDictionary(f => f, f => f.GetValue(null));
                return;
            }
            foreach (var field in fields)
            {
                var value = initial[field];
                field.SetValue(null, value is ICollection ? Activator.CreateInstance(value.GetType()) : value);
            }
            foreach (var field in typeof(Geolocator).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                field.SetValue(DependencyService.Get<IGeolocator>(), null);
        }

        static Dictionary<FieldInfo, object> initial;

        public void Dispose()
        {
            Phone.Stop();
            Directory.Delete(Root, true);
        }
    }
}
