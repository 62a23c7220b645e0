/*
 * Wraps each server call in the shared WebClient helper and reports the outcome through two
 * caller-supplied async callbacks: one that receives the response payload, and one that receives a
 * title and a message. Each public method builds a URI, an optional JSON body and, for every call
 * except login, a Session-ID header holding the caller's session id. Responses that arrive are
 * routed to OnRalmeniaApiSuccess, which checks the server's own status field. Request failures go
 * to OnRalmeniaApiFailure, which logs the details and gives the caller a generic message.
 * Exceptions that escape a request are logged and reported with the title "Error" and the
 * exception message; the class holds no state between calls.
 */
using ObreRo.Model.Ralmenia.response;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ObreRo.Network
{
  public static class RalmeniaApi
  {
    #region Login

    /// <summary>
    /// Credentials travel only in the JSON body and no headers are sent, because no session exists
    /// yet. On a SUCCESS status the deserialized DriverBean is passed to onSuccess.
    /// </summary>
    public static async Task LoginAsync(string driverId, string password,
        Func<DriverBean, Task> onSuccess, Func<string, string, Task> onFailure)
    {
      // Newtonsoft serializes this anonymous object with its property names, DriverId and
      // Password, as the JSON keys.
      var request = new
      {
        DriverId = driverId,
        Password = password
      };

      try
      {
        await WebClient.Post<CoreApiResponse<DriverBean>>(new Uri(EnvironmentConfig.SelectedServerUrl + Config.LOGIN),
            async (requestUri, loginResponse) =>
            {
              await OnRalmeniaApiSuccess(loginResponse, onSuccess, onFailure);
            },
            async (uri, statusCode, errorMessage) =>
            {
              await OnRalmeniaApiFailure(uri, statusCode, errorMessage, onFailure);
            }, JsonConvert.SerializeObject(request), null);
      }
      catch (Exception e)
      {
        // Only the stack trace is logged, while the exception message is what reaches the caller
        // through onFailure.
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }

    #endregion

    #region Logout

    public static async Task LogoutAsync(string sessionId, Func<Task> onSuccess, Func<string, string, Task> onFailure)
    {
      try
      {
        // Logout has no payload, so its response type is the non-generic CoreApiResponse. It
        // cannot go through OnRalmeniaApiSuccess, which needs Data, so the status is checked
        // inline. The request body is null, and the session is identified only by the Session-ID
        // header.
        await WebClient.Post<CoreApiResponse>(new Uri(EnvironmentConfig.SelectedServerUrl + Config.LOGOUT),
            async (requestUri, logoutResponse) =>
            {
              // The server's status field decides the outcome here; it is separate from the HTTP
              // status, which is handled by the failure lambda below.
              if (logoutResponse.Status == ErrorCodes.SUCCESS)
              {
                await onSuccess.Invoke();
              }
              else
              {
                await onFailure.Invoke(logoutResponse.Error.Title, logoutResponse.Error.Message);
              }
            },
            async (uri, httpStatus, errorMessage) =>
            {
              await OnRalmeniaApiFailure(uri, httpStatus, errorMessage, onFailure);
            },
            null, new Dictionary<string, string>
            {
              {"Session-ID", sessionId}
            });
      }
      catch (Exception e)
      {
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }

    #endregion

    #region Dashboard Data

    /// <summary>
    /// A plain GET with no body; the session header alone tells the server whose dashboard to
    /// return.
    /// </summary>
    public static async Task GetDashboardDataAsync(string sessionId, Func<DashboardData, Task> onSuccess, Func<string, string, Task> onFailure)
    {
      try
      {
        await WebClient.Get<CoreApiResponse<DashboardData>>(new Uri(EnvironmentConfig.SelectedServerUrl + Config.SYNC_DATA),
            async (requestUri, dashboardResponse) =>
            {
              await OnRalmeniaApiSuccess(dashboardResponse, onSuccess, onFailure);
            },
            async (uri, statusCode, errorMessage) =>
            {
              await OnRalmeniaApiFailure(uri, statusCode, errorMessage, onFailure);
            }, new Dictionary<string, string>
            {
              {"Session-ID", sessionId}
            });
      }
      catch (Exception e)
      {
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }

    #endregion

    #region Driver Analytic

    public static async Task GetDriverAnalyticDataAsync(string sessionId, string startDate, string endDate,
    Func<List<DriverAnalyticResponse>, Task> onSuccess, Func<string, string, Task> onFailure)
    {
      try
      {
        // The whole URI comes from the DRIVER_ANALYTIC_API format template rather than from
        // SelectedServerUrl plus a path. startDate fills {0} and endDate fills {1}, and both are
        // inserted verbatim with no encoding or validation.
        await WebClient.Get<CoreApiResponse<List<DriverAnalyticResponse>>>(new Uri(string.Format(Constants.DRIVER_ANALYTIC_API,
          startDate, endDate)),
           async (requestUri, driverAnalyticResponse) =>
           {
             await OnRalmeniaApiSuccess(driverAnalyticResponse, onSuccess, onFailure);
           },
           async (uri, statusCode, errorMessage) =>
           {
             await OnRalmeniaApiFailure(uri, statusCode, errorMessage, onFailure);
           }, new Dictionary<string, string>
           {
              {"Session-ID", sessionId}
           });
      }
      catch (Exception e)
      {
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }

    #endregion

    #region Driver Shift

    public static async Task GetDriverShiftDataAsync(string sessionId, string startDate, string endDate,
    Func<List<Shift>, Task> onSuccess, Func<string, string, Task> onFailure)
    {
      try
      {
        // Built the same way as the analytic call: startDate and endDate fill the {0} and {1}
        // placeholders of DRIVER_SHIFT_API as given.
        await WebClient.Get<CoreApiResponse<List<Shift>>>(new Uri(string.Format(Constants.DRIVER_SHIFT_API, startDate, endDate)),
           async (requestUri, driverShiftResponse) =>
           {
             await OnRalmeniaApiSuccess(driverShiftResponse, onSuccess, onFailure);
           },
           async (uri, statusCode, errorMessage) =>
           {
             await OnRalmeniaApiFailure(uri, statusCode, errorMessage, onFailure);
           }, new Dictionary<string, string>
           {
              {"Session-ID", sessionId}
           });
      }
      catch (Exception e)
      {
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }

    #endregion

    #region Rank

    public static async Task GetRankDataAsync(string sessionId, string entryDateTime,
    Func<List<Rank>, Task> onSuccess, Func<string, string, Task> onFailure)
    {
      try
      {
        // entryDateTime is the only URI argument and fills {0} of RANK_API unchanged, so the
        // caller controls its format.
        await WebClient.Get<CoreApiResponse<List<Rank>>>(new Uri(string.Format(Constants.RANK_API, entryDateTime)),
           async (requestUri, rankResponse) =>
           {
             await OnRalmeniaApiSuccess(rankResponse, onSuccess, onFailure);
           },
           async (uri, statusCode, errorMessage) =>
           {
             await OnRalmeniaApiFailure(uri, statusCode, errorMessage, onFailure);
           }, new Dictionary<string, string>
           {
              {"Session-ID", sessionId}
           });
      }
      catch (Exception e)
      {
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }

    #endregion

    #region Marked And Unmark Trip

    /// <summary>
    /// Posts a JSON body of the trip id, the amount type and the cancel flag. The marked result
    /// comes back as a MasrkedAsUberBean through onSuccess.
    /// </summary>
    public static async Task MarkTripAsUber(string sessionId, string tripId, bool isCanceledMarked, int amountType,
        Func<MasrkedAsUberBean, Task> onSuccess, Func<string, string, Task> onFailure)
    {
      // Worked cases: isCanceledMarked false with amountType 1 sends AmountType 1;
      // isCanceledMarked true sends 2 whatever amountType was passed, and IsCancelledRelatedReason
      // is true in the same request.
      var request = new
      {
        TripId = tripId,
        AmountType = isCanceledMarked ? 2 : amountType, //because amountType - 1 is for income and 2 is for cancel
        IsCancelledRelatedReason = isCanceledMarked,
      };

      try
      {
        await WebClient.Post<CoreApiResponse<MasrkedAsUberBean>>(new Uri(EnvironmentConfig.SelectedServerUrl + Config.MarkAsUberTrip),
            async (requestUri, loginResponse) =>
            {
              await OnRalmeniaApiSuccess(loginResponse, onSuccess, onFailure);
            },
            async (uri, statusCode, errorMessage) =>
            {
              await OnRalmeniaApiFailure(uri, statusCode, errorMessage, onFailure);
            }, JsonConvert.SerializeObject(request), new Dictionary<string, string>
            {
              {"Session-ID", sessionId}
            });
      }
      catch (Exception e)
      {
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }

    /// <summary>
    /// Sends only the trip id. The expected payload type is EmptyBean, so onSuccess mainly signals
    /// that the server reported SUCCESS.
    /// </summary>
    public static async Task UnMarkTripAsUber(string sessionId, string tripId,
        Func<EmptyBean, Task> onSuccess, Func<string, string, Task> onFailure)
    {
      var request = new
      {
        TripId = tripId
      };

      try
      {
        await WebClient.Post<CoreApiResponse<EmptyBean>>(new Uri(EnvironmentConfig.SelectedServerUrl + Config.UnMarkAsUberTrip),
            async (requestUri, loginResponse) =>
            {
              await OnRalmeniaApiSuccess(loginResponse, onSuccess, onFailure);
            },
            async (uri, statusCode, errorMessage) =>
            {
              await OnRalmeniaApiFailure(uri, statusCode, errorMessage, onFailure);
            }, JsonConvert.SerializeObject(request), new Dictionary<string, string>
            {
              {"Session-ID", sessionId}
            });
      }
      catch (Exception e)
      {
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }

    #endregion

    public static async Task GetDriverTripDataAsync(string sessionId, int shiftId,
    Func<List<Trip>, Task> onSuccess, Func<string, string, Task> onFailure)
    {
      try
      {
        // shiftId is formatted into {0} of DRIVER_TRIP_API, so a shiftId of 42 becomes the text 42
        // in the URI.
        await WebClient.Get<CoreApiResponse<List<Trip>>>(new Uri(string.Format(Constants.DRIVER_TRIP_API, shiftId)),
           async (requestUri, driverTripResponse) =>
           {
             await OnRalmeniaApiSuccess(driverTripResponse, onSuccess, onFailure);
           },
           async (uri, statusCode, errorMessage) =>
           {
             await OnRalmeniaApiFailure(uri, statusCode, errorMessage, onFailure);
           }, new Dictionary<string, string>
           {
              {"Session-ID", sessionId}
           });
      }
      catch (Exception e)
      {
        Log.Print(e.StackTrace);
        await onFailure.Invoke("Error", e.Message);
      }
    }


    #region Generic Methods

    /// <summary>
    /// Used by every call that expects a payload. A SUCCESS status forwards response.Data. Any
    /// other status forwards the server's own Error.Title and Error.Message unchanged, so those
    /// texts can reach the user as-is.
    /// </summary>
    private static async Task OnRalmeniaApiSuccess<T>(CoreApiResponse<T> response, Func<T, Task> onSuccess,
        Func<string, string, Task> onFailure)
    {
      // A response can arrive at the HTTP level and still carry a non-success status here, which
      // is why this check exists on top of the transport result.
      if (response.Status == ErrorCodes.SUCCESS)
      {
        await onSuccess.Invoke(response.Data);
      }
      else
      {
        await onFailure.Invoke(response.Error.Title, response.Error.Message);
      }
    }

    /// <summary>
    /// Covers failures reported by WebClient rather than by the server's status field. The URI,
    /// HTTP status and message go only to the log, and the caller always receives the fixed pair
    /// "Oops" and "Something went wrong.".
    /// </summary>
    private static async Task OnRalmeniaApiFailure(Uri requestUri, HttpStatusCode statusCode, string errorMessage,
        Func<string, string, Task> onFailure)
    {
      LogRequestFailure(requestUri, statusCode, errorMessage);
      await onFailure.Invoke("Oops", "Something went wrong.");
    }

    private static void LogRequestFailure(Uri requestUri, HttpStatusCode statusCode, string errorMessage)
    {
      // The status code is an enum, so it prints as its name; a 404, for example, appears as
      // "Status: NotFound.".
      var logMsg = $"Request failed: {requestUri}. Status: {statusCode}.";
      // The detail is appended only when there is real text, so a null or whitespace message
      // leaves the log line ending at the status, for example "Request failed: <uri>. Status:
      // NotFound." without a trailing "Error message:" part.
      if (!string.IsNullOrWhiteSpace(errorMessage))
      {
        logMsg += $" Error message: {errorMessage}.";
      }
      Log.Print(logMsg);
    }
    #endregion
  }
}
