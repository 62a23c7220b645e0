/*
 * Each network method has one shape: check connectivity, await a DratabexApi call with a success
 * callback that stores the reply in a captured local and an error callback, then return that
 * local. The store methods share DbManager.Instance and keep one row per key by deleting the old
 * row and inserting a new one. The constructor creates the attendance, stop-status and trip-status
 * tables first, so their TableExists guards normally pass. Trip and attendance state are linked:
 * saving a trip as not started clears that route instance's attendance. Stop-status rows are
 * grouped by the vehicle-generated trip id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex;
using ObreRo.Network;
using ObreRo.UIUtils;
using Xamarin.Forms;

namespace ObreRo.Facade
{
    /// <summary>
    /// Wraps the DratabexApi calls and the local SQLite store used for trip, stop and attendance
    /// state. Network methods return their default result when offline and show API errors through
    /// ShowError.
    /// </summary>
    public class StopFacade : BaseFacade, IStopFacade, IBasePageDelegate
    {
        /// <summary>
        /// Creates the three tables this facade writes; DTOOrganizationConfiguration is not created
        /// here, so LoadOrganizationConfiguration returns null while that table is missing.
        /// </summary>
        public StopFacade()
        {
            if (!DbManager.Instance.TableExists<DTOAttendance>())
                DbManager.Instance.CreateTable<DTOAttendance>();
            if (!DbManager.Instance.TableExists<DTOStopStatus>())
                DbManager.Instance.CreateTable<DTOStopStatus>();
            if (!DbManager.Instance.TableExists<DTOTripStatus>())
                DbManager.Instance.CreateTable<DTOTripStatus>();
        }

        /// <summary>
        /// The result is whatever the success callback assigned by the time the awaited call
        /// completes; it stays null when offline or when only the error callback ran. The methods
        /// below up to TripStartEndOnDemand follow the same shape.
        /// </summary>
        public async Task<List<Passenger>> GetPassengerRoute()
        {
            List<Passenger> passengers = null;
            // Without a connection the API is not called at all, so no error is shown either.
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.GetPassengerRoute((List<Passenger> passengerRoutes) =>
                        {
                            passengers = passengerRoutes;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                            ShowError(title, message);
                            return Task.CompletedTask;
                        });
            }
            return passengers;
        }

        /// <summary>
        /// Stops for a route id; GetAllStopsData below asks for a route instance id instead.
        /// </summary>
        public async Task<List<Stop>> GetAllStopsByRouteIdData(int routeId)
        {
            List<Stop> stops = null;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.GetAllStopsByRouteIdData(routeId, (List<Stop> passengerRoutes) =>
                        {
                            stops = passengerRoutes;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                            ShowError(title, message);
                            return Task.CompletedTask;
                        });
            }
            return stops;
        }

        public async Task<List<Stop>> GetAllStopsData(int routeInstanceId)
        {
            List<Stop> stops = null;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.GetAllStopsData(routeInstanceId, (List<Stop> passengerRoutes) =>
                        {
                            stops = passengerRoutes;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                            ShowError(title, message);
                            return Task.CompletedTask;
                        });
            }
            return stops;
        }

        public async Task<List<Passenger>> GetAllPassengerData(int routeInstanceId)
        {
            List<Passenger> passengers = null;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.GetAllPassengerData(routeInstanceId,
                        (List<Passenger> passengerRoutes) =>
                        {
                            passengers = passengerRoutes;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                            ShowError(title, message);
                            return Task.CompletedTask;
                        });
            }
            return passengers;
        }

        /// <summary>
        /// Trip data for a vehicle. An invalid-login reply is not shown as an error: it is sent
        /// through MessagingCenter with this facade as sender and the same text as message key, so
        /// subscribers to that message handle it.
        /// </summary>
        public async Task<TripData> GetStopStatusForVehicleTrip(int vehicleId)
        {
            TripData passengers = null;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.GetStopStatusForVehicleTrip(vehicleId, (TripData passengerRoutes) =>
                        {
                            passengers = passengerRoutes;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                         // The match is exact and case-sensitive; any other wording of the reply
                         // goes to ShowError.
                         if (message == "Invalid Login Id or Password."){
                         MessagingCenter.Send<StopFacade>(this, "Invalid Login Id or Password.");
                         }
                         else{
                            ShowError(title, message);
                            }
                            return Task.CompletedTask;
                        });
            }
            return passengers;
        }

        /// <summary>
        /// Returns the status string from the success callback, or an empty string when offline or
        /// when the call failed.
        /// </summary>
        public async Task<string> PutAttendance(List<AttendanceRequest> attendanceRequest)
        {
            string status = string.Empty;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.PutAttendance(attendanceRequest,
                        (string resStatus) =>
                        {
                            status = resStatus;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                            ShowError(title, message);
                            return Task.CompletedTask;
                        });
            }
            return status;
        }

        public async Task<string> UpdateStopStatus(StopStatusRequest stopStatusRequest)
        {
            string status = string.Empty;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.UpdateStopStatus(stopStatusRequest,
                        (string resStatus) =>
                        {
                            status = resStatus;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                            ShowError(title, message);
                            return Task.CompletedTask;
                        });
            }
            return status;
        }

        /// <summary>
        /// Errors are handled as in GetStopStatusForVehicleTrip: the invalid-login reply goes to
        /// MessagingCenter, others to ShowError.
        /// </summary>
        public async Task<string> TripStartEnd(List<TripRequest> tripRequest)
        {
            string status = string.Empty;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.TripStartEnd(tripRequest, (string resStatus) =>
                        {
                            
                            status = resStatus;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                if (message == "Invalid Login Id or Password."){
                MessagingCenter.Send<StopFacade>(this, "Invalid Login Id or Password.");
                }
                else{
                    ShowError(title, message);
                 }
                            return Task.CompletedTask;
                        });
            }
            return status;
        }

        /// <summary>
        /// Starts with an empty response object rather than null, so offline or failed calls return
        /// that empty object and callers must check its contents, not null.
        /// </summary>
        public async Task<OnDemandTripStartResponse> TripStartEndOnDemand(OnDemandTripRequest tripRequest)
        {
            OnDemandTripStartResponse status = new OnDemandTripStartResponse();
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.TripStartEndOnDemand(tripRequest, (OnDemandTripStartResponse resStatus) =>
                        {
                            status = resStatus;
                            return Task.CompletedTask;
                        },
                        (string title, string message) =>
                        {
                            ShowError(title, message);
                            return Task.CompletedTask;
                        });
            }
            return status;
        }

        /// <summary>
        /// Keeps one attendance row per passenger: the old row is looked up by passenger id alone,
        /// so marking passenger 5 Present at stop 2 and then DropOff at stop 7 leaves only the
        /// DropOff row. Replacement is a delete then an insert, and SyncDate uses local time.
        /// </summary>
        public void SavePassengerAttendance(int passengerID, int stopID, int attendanceAction, int routeInstanceId)
        {
            if (DbManager.Instance.TableExists<DTOAttendance>())
            {
                DTOAttendance newAttendance = new DTOAttendance()
                {
                    PassengerID = passengerID,
                    StopID = stopID,
                    AttendanceAction = attendanceAction,
                    RouteInstanceId = routeInstanceId,
                    SyncDate = DateTime.Now
                };
                DTOAttendance oldAttendance = DbManager.Instance.FirstOrDefault<DTOAttendance>(x => x.PassengerID == passengerID);
                if (oldAttendance != null)
                {
                    DbManager.Instance.Delete(oldAttendance);
                }
                DbManager.Instance.Insert(newAttendance);
            }
        }

        /// <summary>
        /// Removes each row of the route instance one at a time; nothing happens when the table is
        /// missing or holds no rows for it.
        /// </summary>
        public void DeleteAttendanceByRouteInstanceId(int routeInstanceId)
        {
            if (DbManager.Instance.TableExists<DTOAttendance>())
            {
                var allAttendance = DbManager.Instance.All<DTOAttendance>(x => x.RouteInstanceId == routeInstanceId);
                if (allAttendance != null && allAttendance.Any())
                {
                    foreach (var item in allAttendance)
                    {
                        DbManager.Instance.Delete(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the saved AttendanceAction for the passenger, found by passenger id alone as
        /// SavePassengerAttendance stores it, or 0 when the table or row is missing, which
        /// AttendanceAction treats as not marked yet.
        /// </summary>
        public int LoadPassengersAttendance(int passengerID, int stopID)
        {
            if (DbManager.Instance.TableExists<DTOAttendance>())
            {
                var passenger = DbManager.Instance.FirstOrDefault<DTOAttendance>(x => x.PassengerID == passengerID);
                if (passenger == null)
                {
                    return 0;
                }
                return passenger.AttendanceAction;
            }
            return 0;
        }

        /// <summary>
        /// Keeps one row per route instance, replacing any earlier one. Saving with hasStarted
        /// false also deletes that route instance's attendance, so passengers whose rows belonged
        /// to it load as 0 again.
        /// </summary>
        public void SaveTripStatus(int routeInstanceId, bool hasStarted, DateTime tripStartTime, string vehicleGeneratedTripId)
        {
            if (DbManager.Instance.TableExists<DTOTripStatus>())
            {
                DTOTripStatus newTrip = new DTOTripStatus()
                {
                    RouteInstanceId = routeInstanceId,
                    HasTripStarted = hasStarted,
                    TripStartTime = tripStartTime,
                    VehicleGeneratedTripId = vehicleGeneratedTripId,
                    SyncDate = DateTime.Now
                };
                // The lookup uses the route instance id only, so the started flag, start time and
                // trip id all change together with the replacement.
                DTOTripStatus oldTrip = DbManager.Instance.FirstOrDefault<DTOTripStatus>(x => x.RouteInstanceId == routeInstanceId);
                if (oldTrip != null)
                {
                    DbManager.Instance.Delete(oldTrip);
                }
                DbManager.Instance.Insert(newTrip);
                if (!hasStarted)
                {
                    DeleteAttendanceByRouteInstanceId(routeInstanceId);
                }
            }
        }

        /// <summary>
        /// Loads every configuration row and filters in memory; returns null when the table is
        /// missing or no row has that org unit id.
        /// </summary>
        public DTOOrganizationConfiguration LoadOrganizationConfiguration(int orgId)
        {
            if (DbManager.Instance.TableExists<DTOOrganizationConfiguration>())
            {
                return DbManager.Instance.All<DTOOrganizationConfiguration>().Where(x => x.OrgUnitId == orgId).FirstOrDefault();
            }
            return null;
        }

        public DTOTripStatus LoadTripStatus(int routeID)
        {
            if (DbManager.Instance.TableExists<DTOTripStatus>())
            {
                return DbManager.Instance.FirstOrDefault<DTOTripStatus>(x => x.RouteInstanceId == routeID);
            }
            return null;
        }

        /// <summary>
        /// Rows of one trip, highest OrderID first; returns null when the table is missing but an
        /// empty list when the trip has no rows.
        /// </summary>
        public List<DTOStopStatus> LoadStopStatus(string VehicleGeneratedTripId)
        {
            if (DbManager.Instance.TableExists<DTOStopStatus>())
            {
                // Filtering and sorting run in memory after All loads every stop-status row.
                return DbManager.Instance.All<DTOStopStatus>().Where(x => x.VehicleGeneratedTripId == VehicleGeneratedTripId).OrderByDescending(x => x.OrderID).ToList();
            }
            return null;
        }

        /// <summary>
        /// The row with the highest OrderID for the trip, the same row LoadStopStatus would list
        /// first, or null when there is none.
        /// </summary>
        public DTOStopStatus LastMarkedStopOrderID(string VehicleGeneratedTripId)
        {
            if (DbManager.Instance.TableExists<DTOStopStatus>())
            {
                return DbManager.Instance.All<DTOStopStatus>().Where(x => x.VehicleGeneratedTripId == VehicleGeneratedTripId).OrderByDescending(x => x.OrderID).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Looks up the single row for the trip id, stop id and order id key that SaveStopStatus
        /// keeps unique.
        /// </summary>
        public DTOStopStatus LoadStopStatus(string VehicleGeneratedTripId, int stopID, int orderID)
        {
            if (DbManager.Instance.TableExists<DTOStopStatus>())
            {
                return DbManager.Instance.FirstOrDefault<DTOStopStatus>(x => x.VehicleGeneratedTripId == VehicleGeneratedTripId && x.StopId == stopID && x.OrderID == orderID);
            }
            return null;
        }

        /// <summary>
        /// Clears stop status for every trip, not only one.
        /// </summary>
        public void DeleteStopsStatus()
        {
            DbManager.Instance.DeleteAll<DTOStopStatus>();
        }

        /// <summary>
        /// Keeps one row per trip id, stop id and order id. Saving again for the same three values
        /// replaces the earlier row.
        /// </summary>
        public void SaveStopStatus(string VehicleGeneratedTripId, int stopID, bool hasMarked, int orderID, int arrivedStatus, bool isMarkAsSkiped)
        {
            if (DbManager.Instance.TableExists<DTOStopStatus>())
            {
                DTOStopStatus newStop = new DTOStopStatus()
                {
                    StopId = stopID,
                    HasMarked = hasMarked,
                    OrderID = orderID,
                    VehicleGeneratedTripId = VehicleGeneratedTripId,
                    ArrivedStatus = arrivedStatus,
                    IsMarkAsSkiped = isMarkAsSkiped
                };
                // A stop saved under two order ids gets two rows, since the order id is part of
                // the key.
                DTOStopStatus oldStop = DbManager.Instance.FirstOrDefault<DTOStopStatus>(x => x.VehicleGeneratedTripId == VehicleGeneratedTripId && x.StopId == stopID && x.OrderID == orderID);
                if (oldStop != null)
                {
                    DbManager.Instance.Delete(oldStop);
                }
                DbManager.Instance.Insert(newStop);
            }
        }

        /// <summary>
        /// Returns all rows when predicate is null, otherwise filters them in memory; null when the
        /// table is missing.
        /// </summary>
        public List<DTOTripStatus> LoadAllTripStatus(Func<DTOTripStatus, bool> predicate = null)
        {
            if (DbManager.Instance.TableExists<DTOTripStatus>())
            {
                if (predicate == null)
                {
                    return DbManager.Instance.All<DTOTripStatus>();
                }
                else
                {
                    return DbManager.Instance.All<DTOTripStatus>().Where(predicate).ToList();
                }
            }
            return null;

        }

        /// <summary>
        /// Vehicle track points. Its error callback handles only the invalid-login reply through
        /// MessagingCenter; other errors show nothing and leave the result null.
        /// </summary>
        public async Task<List<VehicleTrackPoint>> FindVehicle()
        {
            List<VehicleTrackPoint> vehiclePoint = null;
            if (Helper.CheckConnectivity())
            {
                await DratabexApi.FindVehicle((List<VehicleTrackPoint> vehicleInfo) =>
                {
                    vehiclePoint = vehicleInfo;
                    return Task.CompletedTask;
                },
                (string title, string message) =>
                        {
                            if (message == "Invalid Login Id or Password."){
                                MessagingCenter.Send<StopFacade>(this, "Invalid Login Id or Password.");
                                }
                            return Task.CompletedTask;
                        });
            }
            return vehiclePoint;
        }
    }
}
