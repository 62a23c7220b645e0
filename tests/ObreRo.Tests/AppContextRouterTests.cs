using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using ObreRo;
using Xunit;

namespace ObreRo.Tests
{
    public class AppContextRouterTests
    {
        // A second load of the app (and of sqlite-net, which caches table mappings) in its own load context is
        // a new start: fresh statics, same data folder.
        class Restart : AssemblyLoadContext
        {
            public Restart() : base("restart", isCollectible: true) { }
            /// <summary>
            /// Only SQLite-net is loaded again, so its table-mapping cache starts empty. Returning
            /// null lets every other dependency resolve from the default context.
            /// </summary>
            protected override Assembly Load(AssemblyName name) => name.Name == "SQLite-net"
                ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }

        static string NameAfterRestart()
        {
            var restart = new Restart();
            try
            {
                var app = restart.LoadFromAssemblyPath(typeof(AppContextRouter).Assembly.Location);
                var router = app.GetType("ObreRo.AppContextRouter");
                // The null argument matches the LoadAppContext(null) calls the test makes
                // directly.
                var context = router.GetMethod("LoadAppContext").Invoke(null, new object[] { null });
                return (string)context.GetType().GetProperty("Name").GetValue(context);
            }
            finally { restart.Unload(); }
        }

        [Fact]
        public void StoredModeSurvivesARestartAndNothingStoredPicksTheBusContext()
        {
            var home = Path.Combine(Path.GetTempPath(), "obrero-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents")); // MyDocuments, where the app keeps its SQLite file
            // HOME is process-wide, so other tests in the run see this data folder too.
            Environment.SetEnvironmentVariable("HOME", home);

            // This must run before any CreateAppContext: a fresh folder has no stored mode, and
            // the default is the Dratabex context.
            Assert.Equal(AppContextRouter.AppContextName.DratabexApp, AppContextRouter.LoadAppContext(null).Name);

            var created = AppContextRouter.CreateAppContext(null, AppContextRouter.AppContextName.RalmeniaApp);
            Assert.Equal(AppContextRouter.AppContextName.RalmeniaApp, created.Name);
            // Only a fresh load proves the mode came from storage and not from statics.
            Assert.Equal(AppContextRouter.AppContextName.RalmeniaApp, NameAfterRestart());

            AppContextRouter.CreateAppContext(null, AppContextRouter.AppContextName.DratabexApp);
            Assert.Equal(AppContextRouter.AppContextName.DratabexApp, NameAfterRestart());
        }
    }
}
