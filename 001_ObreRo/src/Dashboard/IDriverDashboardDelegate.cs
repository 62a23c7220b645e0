/*
 * Lets a view model push taxi dashboard state into its page: on/off flags for the loader, the
 * card, the empty label and scan-and-go, plus text values to display.
 */
namespace ObreRo.Dashboard
{
    /// <summary>
    /// What DriverDashboarPagedViewModel tells the taxi dashboard page to show.
    /// </summary>
    public interface IDriverDashboardDelegate
    {
        void SetActivityLoaderVisibility(bool isVisible);
        void SetCardVisibility(bool isVisible);
        void SetEmptyLabelVisibility(bool isVisible);
        /// <summary>
        /// Rating is the only numeric value; every other value arrives as text the caller has
        /// already formatted.
        /// </summary>
        void SetRating(float rating);
        void SetComplaints(string complaintsVal);
        void SetTrips(string tripsVal);
        void SetTotalRevenue(string revenue);
        void SetCustomerName(string name);
        void SetAddress(string address);
        void SetEta(string eta);
        void SetDistance(string distance);
        void SetEstimatedFare(string fare);
        void SetCustomerPhoneNo(string phoneNo);
        void setPickDropTitle(string pickDropTitle);
        void SetScanAndGoVisibility(bool isVisible);
    }
}
