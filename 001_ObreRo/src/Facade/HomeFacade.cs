/*
 * Gives the home screen awaitable access to the remote driver API and to a local table cache. Each
 * network method checks connectivity and awaits a DratabexApi call. Its success callback stores
 * the result in a local, and its error callback either broadcasts the login-failure message
 * through MessagingCenter or shows the error. The method then returns that local, so null means
 * offline or failed. Saved routes are one JSON row stamped with the save time and read back only
 * on the same calendar day, organization settings are one row per OrgUnitId, and clearing methods
 * drop and recreate tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ObreRo;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using Plugin.FirebasePushNotification;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using ObreRo.ViewModels;
using Newtonsoft.Json;
using Image = Xamarin.Forms.Image;
using ObreRo.Model;

namespace ObreRo.Facade
{
	public class HomeFacade : BaseFacade, IHomeFacade, IBasePageDelegate
	{
		/// <summary>
		/// Creates the cache tables up front. The driver, monthly duties and attendance tables are
		/// not created here, so methods using them skip that work when those tables are missing.
		/// </summary>
		public HomeFacade() : base()
		{
			if (!DbManager.Instance.TableExists<DTOAllPassengersViewModel>())
				DbManager.Instance.CreateTable<DTOAllPassengersViewModel>();
			if (!DbManager.Instance.TableExists<DTOAssignedPassengersViewModel>())
				DbManager.Instance.CreateTable<DTOAssignedPassengersViewModel>();
			if (!DbManager.Instance.TableExists<DTOHomeViewModel>())
				DbManager.Instance.CreateTable<DTOHomeViewModel>();
			if (!DbManager.Instance.TableExists<DTOTripStatus>())
				DbManager.Instance.CreateTable<DTOTripStatus>();
			if (!DbManager.Instance.TableExists<PTDriverDailyDutiesViewModel>())
				DbManager.Instance.CreateTable<PTDriverDailyDutiesViewModel>();
			if (!DbManager.Instance.TableExists<DTOOrganizationConfiguration>())
				DbManager.Instance.CreateTable<DTOOrganizationConfiguration>();

		}

		public async Task<List<VehicleTrackPoint>?> FindVehicle()
		{
			// Null is returned when offline or when the API reports an error; errors other than
			// the login-failure text are dropped without any dialog.
			List<VehicleTrackPoint>? vehiclePoint = null;
			if (Helper.CheckConnectivity())
			{
				await DratabexApi.FindVehicle(
					vehicleInfo =>
					{
						vehiclePoint = vehicleInfo;
						return Task.CompletedTask;
					},
					(title, message) =>
					{
						// Matched by exact text, so any other wording of a login failure falls
						// through as an ordinary error.
						if (message == "Invalid Login Id or Password.")
						{
							// Only subscribers registered for HomeFacade senders with this same
							// string as the message key receive it.
							MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
						}
						return Task.CompletedTask;
					});
			}
			return vehiclePoint;
		}

		public async Task<List<VehicleInfo>?> GetAssignedVehicle()
		{
			List<VehicleInfo>? vehiclePoint = null;
			if (Helper.CheckConnectivity())
			{
				await DratabexApi.GetAssignedVehicle(
					vehicleInfo =>
					{
						vehiclePoint = vehicleInfo;
						return Task.CompletedTask;
					},
					(title, message) =>
					{
						if (message == "Invalid Login Id or Password.")
						{
							MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
						}
						return Task.CompletedTask;
					});
			}
			return vehiclePoint;
		}

		public async Task<List<VehicleInfo>?> GetAssignedVehicleBySearch(string taxt)
		{
			// The search text is passed on unchanged; no trimming or empty check happens here.
			List<VehicleInfo>? vehiclePoint = null;
			if (Helper.CheckConnectivity())
			{
				await DratabexApi.GetAssignedVehicleBySearch(taxt, 
					vehicleInfo =>
					{
						vehiclePoint = vehicleInfo;
						return Task.CompletedTask;
					},
					(title, message) =>
					{
						if (message == "Invalid Login Id or Password.")
						{
							MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
						}
						return Task.CompletedTask;
					});
			}
			return vehiclePoint;
		}

		public async Task<List<SearchRouteItem>?> GetDriverSearchedRoute(string text)
		{
			// Unlike the vehicle lookups, route lookups show other errors as a titled dialog, so
			// the user sees why the list stayed null.
			List<SearchRouteItem>? driverRoutes = null;
			if (Helper.CheckConnectivity())
			{
				await DratabexApi.GetDriverSearchedRoute(text,
					routes =>
					{
						driverRoutes = routes;
						return Task.CompletedTask;
					},
					(title, message) =>
					{
						if (message == "Invalid Login Id or Password.")
						{
							MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
						}
						else
						{
							ShowError(title, message);
						}
						return Task.CompletedTask;
					});
			}
			return driverRoutes;
		}

		public async Task<List<DriverRoute>?> GetDriverAssignedRoute()
		{
			List<DriverRoute>? driverRoutes = null;
			if (Helper.CheckConnectivity())
			{
				await DratabexApi.GetDriverAssignedRoute(
					routes =>
					{
						driverRoutes = routes;
						return Task.CompletedTask;
					},
					(title, message) =>
					{
						if (message == "Invalid Login Id or Password.")
						{
							MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
						}
						else
						{
							ShowError(title, message);
						}
						return Task.CompletedTask;
					});
			}
			return driverRoutes;
		}

		/// <summary>
		/// The date strings are forwarded as given; their format is not checked here.
		/// </summary>
		public async Task<List<ScheduleItem>?> GetDriverSchedualeRoute(string startDate, string endDate)
		{
			List<ScheduleItem>? driverRoutes = null;
			if (Helper.CheckConnectivity())
			{
				await DratabexApi.GetDriverSchedualeRoute(startDate, endDate,
					routes =>
					{
						driverRoutes = routes;
						return Task.CompletedTask;
					},
					(title, message) =>
					{
						if (message == "Invalid Login Id or Password.")
						{
							MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
						}
						else
						{
							ShowError(title, message);
						}
						return Task.CompletedTask;
					});
			}
			return driverRoutes;
		}

		public ObservableCollection<HomeViewModel>? LoadSavedRoutes()
		{
			if (DbManager.Instance.TableExists<DTOHomeViewModel>())
			{
				var homeViewModel = DbManager.Instance.FirstOrDefault<DTOHomeViewModel>();
				// A null row makes the lifted comparison false rather than throwing, so it reaches
				// the null check below. Example: routes saved at 23:50 and read at 00:10 the next
				// day have yesterday's date, which is less than today's, so null is returned and
				// the caller has to fetch again.
				if (homeViewModel?.syncDate.Date < DateTime.Now.Date)
				{
					return null;
				}
				if (homeViewModel != null)
					return JsonConvert.DeserializeObject<ObservableCollection<HomeViewModel>>(homeViewModel.HomeViewModels);
			}
			return null;
		}

		/// <summary>
		/// Keeps the cache to one row by deleting the first existing row before inserting; only
		/// that first row is removed.
		/// </summary>
		public void SaveRoutes(ObservableCollection<HomeViewModel> homeViewModels)
		{
			if (DbManager.Instance.TableExists<DTOHomeViewModel>())
			{
				// The current time stamped here is what LoadSavedRoutes compares against today's
				// date.
				var data = new DTOHomeViewModel
				{
					syncDate = DateTime.Now,
					HomeViewModels = JsonConvert.SerializeObject(homeViewModels)
				};
				var response = DbManager.Instance.FirstOrDefault<DTOHomeViewModel>();
				if (response != null)
				{
					DbManager.Instance.Delete(response);
				}
				DbManager.Instance.Insert(data);
			}
		}

		/// <summary>
		/// Upserts by OrgUnitId: for each item, the first stored row with the same OrgUnitId is
		/// deleted and the new one inserted. With duplicate OrgUnitIds in the list, the last one
		/// wins, and a null list throws in the foreach.
		/// </summary>
		public void SaveConfiguration(List<OrganizationConfiguration> OrgConfigurations)
		{
			if (DbManager.Instance.TableExists<DTOOrganizationConfiguration>())
			{
				foreach (var OrgConfiguration in OrgConfigurations)
				{
					var data = new DTOOrganizationConfiguration
					{
						Id = OrgConfiguration.Id,
						OrgUnitId = OrgConfiguration.OrgUnitId,
						AllowStopTrainingMode = OrgConfiguration.AllowStopTrainingMode,
						CalculateTripEtas = OrgConfiguration.CalculateTripEtas,
						ShowVehicleTrack = OrgConfiguration.ShowVehicleTrack,
						ShowTripCompleted = OrgConfiguration.ShowTripCompleted,
						ShowTripInProgress = OrgConfiguration.ShowTripInProgress,
						SendPassengerCheckInNotification = OrgConfiguration.SendPassengerCheckInNotification,
						SendPassengerCheckOutNotification = OrgConfiguration.SendPassengerCheckOutNotification,
						ShowArrivalInDistance = OrgConfiguration.ShowArrivalInDistance,
						AutoArrivalInDistance = OrgConfiguration.AutoArrivalInDistance
					};

					// All loads every stored configuration row and filters in memory, once per
					// incoming item.
					var response = DbManager.Instance.All<DTOOrganizationConfiguration>().Where(x => x.OrgUnitId == OrgConfiguration.OrgUnitId).FirstOrDefault();
					if (response != null)
					{
						DbManager.Instance.Delete(response);
					}
					DbManager.Instance.Insert(data);
				}


			}
		}

		public void DeleteRoutes()
		{
			if (DbManager.Instance.TableExists<DTOHomeViewModel>())
			{
				// Dropping and recreating empties the table but keeps it present, so later
				// TableExists checks still pass.
				DbManager.Instance.DropTable<DTOHomeViewModel>();
				DbManager.Instance.CreateTable<DTOHomeViewModel>();
			}
		}

		public void DeleteRouteByID(string routeID)
		{
			if (DbManager.Instance.TableExists<DTOHomeViewModel>())
			{
				var homeViewModel = DbManager.Instance.FirstOrDefault<DTOHomeViewModel>();
				if (homeViewModel != null)
				{
					var viewModels = JsonConvert.DeserializeObject<ObservableCollection<HomeViewModel>>(homeViewModel.HomeViewModels);
					if (viewModels == null) return;
					// Where is lazy, so routeID is converted per element when the collection is
					// built below. A non-numeric routeID throws FormatException there; a null one
					// converts to 0.
					var filtered = viewModels.Where(x => x.DriverRoute.RouteInstanceId != Convert.ToInt32(routeID));
					// When the filter leaves nothing, the cache is rewritten as an empty list.
					if (filtered != null)
					{
						ObservableCollection<HomeViewModel> list = new ObservableCollection<HomeViewModel>(filtered);
						// SaveRoutes stamps the current time, so after a route is removed, a cache
						// older than today becomes loadable again by LoadSavedRoutes.
						SaveRoutes(list);
					}
				}
			}
		}

		public DTOTripStatus LoadTripIfAnyInProgerssStatus()
		{
			if (DbManager.Instance.TableExists<DTOTripStatus>())
			{
				// Returns the first row with HasTripStarted set, or null when none is in progress.
				return DbManager.Instance.FirstOrDefault<DTOTripStatus>(x => x.HasTripStarted == true);
			}
			return null;
		}

		public List<DTOTripStatus> LoadAllTripStatus()
		{
			if (DbManager.Instance.TableExists<DTOTripStatus>())
			{
				// Returns null rather than an empty list when the table is missing, so callers
				// must handle both.
				return DbManager.Instance.All<DTOTripStatus>();
			}
			return null;
		}

		/// <summary>
		/// Reads the push token from application properties; a missing key is treated as an empty
		/// token.
		/// </summary>
		public async Task UpdateNotificationToken()
		{
			string fcmToken = Prism.PrismApplicationBase.Current.Properties.TryGetValue(App.FCM_TOKEN, out var storedToken) ? storedToken?.ToString() : null;

			// With no token there is nothing to send, so no API call is made and no error is
			// shown.
			if (string.IsNullOrEmpty(fcmToken)) return;

			if (Helper.CheckConnectivity())
			{
				await DratabexApi.UpdateNotificationToken(
					fcmToken,
					() =>
					{
						// Success needs no follow-up; completing the awaited call is all the
						// caller learns.
						return Task.CompletedTask;
					},
					(title, message) =>
					{
						if (message == "Invalid Login Id or Password.")
						{
							MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
						}
						else
						{
							ShowError(title, message);
						}
						return Task.CompletedTask;
					});
			}
		}

		public async Task<string> StartEndShift(ShiftRequest shiftRequest)
		{
			// Empty string is the failure result for a null request, a missing driver row, an API
			// error, or any status other than SUCCESS.
			string response = "";
			if (shiftRequest == null)
			{
				return "";
			}
			// When the driver table exists, its first row supplies DriverId; otherwise the request
			// goes out with the caller's DriverId. No connectivity check is made before this call.
			if (DbManager.Instance.TableExists<DratabexDriver>())
			{
				var dratabexDriver = DbManager.Instance.FirstOrDefault<DratabexDriver>();
				if (dratabexDriver == null)
				{
					// Uses the toast overload, not the titled dialog used by the route lookups.
					ShowError("Invalid Login Id or Password.");
					return response;
				}
				shiftRequest.DriverId = dratabexDriver.Id;
			}

			await DratabexApi.ShiftStartEnd(shiftRequest, (status) =>
			{
				if (status == "SUCCESS")
					response = status;
				return Task.CompletedTask;
			},
			(title, message) =>
			{
				if (message == "Invalid Login Id or Password.")
				{
					MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
				}
				else
				{
					// A null message is replaced with generic text so the toast is never empty.
					ShowError(message ?? "Something went wrong.");
				}
				return Task.CompletedTask;
			});

			return response;
		}

		public async Task<List<OrganizationConfiguration>> GetOrganizationConfiguration()
		{
			// Null when offline or on error; as with the vehicle lookups, other errors are not
			// shown.
			List<OrganizationConfiguration>? orgConfiguration = null;
			if (Helper.CheckConnectivity())
			{
				await DratabexApi.GetOrganizationConfiguration(
					vehicleInfo =>
					{
						orgConfiguration = vehicleInfo;
						return Task.CompletedTask;
					},
					(title, message) =>
					{
						if (message == "Invalid Login Id or Password.")
						{
							MessagingCenter.Send<HomeFacade>(this, "Invalid Login Id or Password.");
						}
						return Task.CompletedTask;
					});
			}
			return orgConfiguration;
		}

		public void clearAllAttendenceDate()
		{
			// This class never creates the attendance table, so nothing happens unless other code
			// has created it.
			if (DbManager.Instance.TableExists<DTOAttendance>())
			{
				DbManager.Instance.DropTable<DTOAttendance>();
				DbManager.Instance.CreateTable<DTOAttendance>();
			}
		}

		public void ClearAllLocalStorageData()
		{
			// Resets each cached table that exists; the attendance and driver tables are left
			// untouched, so the stored driver row survives.
			if (DbManager.Instance.TableExists<DTOHomeViewModel>())
			{
				DbManager.Instance.DropTable<DTOHomeViewModel>();
				DbManager.Instance.CreateTable<DTOHomeViewModel>();
			}

			if (DbManager.Instance.TableExists<DTOTripStatus>())
			{
				DbManager.Instance.DropTable<DTOTripStatus>();
				DbManager.Instance.CreateTable<DTOTripStatus>();
			}

			if (DbManager.Instance.TableExists<DTOAssignedPassengersViewModel>())
			{
				DbManager.Instance.DropTable<DTOAssignedPassengersViewModel>();
				DbManager.Instance.CreateTable<DTOAssignedPassengersViewModel>();
			}

			if (DbManager.Instance.TableExists<DTOAllPassengersViewModel>())
			{
				DbManager.Instance.DropTable<DTOAllPassengersViewModel>();
				DbManager.Instance.CreateTable<DTOAllPassengersViewModel>();
			}

			if (DbManager.Instance.TableExists<PTDriverDailyDutiesViewModel>())
			{
				DbManager.Instance.DropTable<PTDriverDailyDutiesViewModel>();
				DbManager.Instance.CreateTable<PTDriverDailyDutiesViewModel>();
			}

			// The monthly duties table is not created by this class, so it is reset only if it
			// already exists.
			if (DbManager.Instance.TableExists<PTDriverMonthlyDutiesViewModel>())
			{
				DbManager.Instance.DropTable<PTDriverMonthlyDutiesViewModel>();
				DbManager.Instance.CreateTable<PTDriverMonthlyDutiesViewModel>();
			}

			if (DbManager.Instance.TableExists<DTOOrganizationConfiguration>())
			{
				DbManager.Instance.DropTable<DTOOrganizationConfiguration>();
				DbManager.Instance.CreateTable<DTOOrganizationConfiguration>();
			}



		}

	}
}
