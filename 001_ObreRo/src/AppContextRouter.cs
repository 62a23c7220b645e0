/*
 * Picks which of two app modes, DratabexApp or RalmeniaApp, the program runs as and keeps that
 * choice in the AppContextDb table. The static constructor makes sure the table exists.
 * CreateAppContext replaces the stored row, LoadAppContext rebuilds a context from the first
 * stored row, and RemoveAppContext clears it. The navigation service lives in a static field that
 * CreateAppContextObject reads; LoadAppContext sets that field before building, so the loaded
 * context receives the service just passed in.
 */
using ObreRo.Model;
using ObreRo.Model.Database;

using Prism.Commands;
using Prism.Navigation;

namespace ObreRo
{
    public static class AppContextRouter
    {
        /// <summary>
        /// Shared by all calls; each CreateAppContext or LoadAppContext overwrites it with the
        /// service passed most recently.
        /// </summary>
        private static INavigationService _navigationService;

        /// <summary>
        /// Runs once, before any member is first used, so later Insert, FirstOrDefault and Delete
        /// calls find the table in place.
        /// </summary>
        static AppContextRouter()
        {
            if (!DbManager.Instance.TableExists<AppContextDb>())
            {
                DbManager.Instance.CreateTable<AppContextDb>();
            }
        }

        public static IAppContext CreateAppContext(INavigationService navigationService, string name = null)
        {
            // Clearing the old row first means a later LoadAppContext reads this new choice rather
            // than the previous one.
            RemoveAppContext();

            IAppContext appContext = CreateAppContextObject(name);
            // The stored text is the Name of the object that was built, not the name argument, so
            // a null or unknown argument is saved as the mode actually chosen.
            DbManager.Instance.Insert(new AppContextDb
            {
                Name = appContext.Name
            });

            _navigationService = navigationService;
            return appContext;
        }

        public static IAppContext LoadAppContext(INavigationService navigationService)
        {
            _navigationService = navigationService;

            AppContextDb contextDb = DbManager.Instance.FirstOrDefault<AppContextDb>();
            // With no stored row the name is null and the DratabexApp mode is used.
            return CreateAppContextObject(contextDb?.Name);
        }

        private static IAppContext CreateAppContextObject(string name = null)
        {
            // Null and DratabexApp both give DratabexApp; any other name, Supervisor included, gives
            // RalmeniaApp.
            if(name == null)
            {
                return new DratabexApp(_navigationService);
            }
            else if (name == AppContextName.DratabexApp)
            {
                return new DratabexApp(_navigationService);
            }
            else
            {
                return new RalmeniaApp(_navigationService);
            }
        }

        public static void RemoveAppContext()
        {
            AppContextDb contextDb = DbManager.Instance.FirstOrDefault<AppContextDb>();
            if (contextDb != null)
            {
                DbManager.Instance.Delete<AppContextDb>(contextDb);
            }
        }


        public static class AppContextName
        {
            public const string DratabexApp = "DratabexApp";
            public const string RalmeniaApp = "RalmeniaApp";
            public const string Supervisor = "Supervisor";
        }

    }
}
