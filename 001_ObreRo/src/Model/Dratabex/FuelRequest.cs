/*
 * Holds one fuel request as plain settable properties with no logic, so the code that fills it
 * decides which fields are present. Codes such as grade, fuelType and filledBy sit beside string
 * companions, and nothing here keeps each pair in step.
 */
using System;
using System.Collections.Generic;

namespace ObreRo.Model.Dratabex
{
    public class FuelRequest
    {
        public int id { get; set; }
        public int vehicleId { get; set; }
        public string fleetNo { get; set; }
        public string employeeNo { get; set; }
        public string driverName { get; set; }
        public string phoneNo { get; set; }
        public string fuelStationLocation { get; set; }
        /// <summary>
        /// Nullable numbers here and below may stay unset, while plain int fields default to 0
        /// instead.
        /// </summary>
        public int? vehicleDistance { get; set; }
        public int driverId { get; set; }
        public int grade { get; set; }
        public double? volume { get; set; }
        public double? price { get; set; }
        public int? fuelEconomy { get; set; }
        public int beforeFillingFuelIndicator { get; set; }
        public int afterFillingFuelIndicator { get; set; }
        public int stationId { get; set; }
        public string reference { get; set; }
        public int? filledBy { get; set; }
        public string filledByStr { get; set; }
        /// <summary>
        /// Kept as a string, unlike the DateTime modifiedOn, so no parsing happens here.
        /// </summary>
        public string filledTime { get; set; }
        public string filledTimeStr { get; set; }
        public string createdBy { get; set; }
        public DateTime modifiedOn { get; set; }
        public string modifiedBy { get; set; }
        /// <summary>
        /// Not initialised, so this is null until assigned.
        /// </summary>
        public List<FuelIndicatorUpload> fuelIndicatorUploads { get; set; }
        public int orgUnitId { get; set; }
        public int zoneId { get; set; }
        public string fuelTypeStr { get; set; }
        public int fuelType { get; set; }
        public string gradeStr { get; set; }
        public int approved { get; set; }
        public int fuelPriceId { get; set; }

    }
}
