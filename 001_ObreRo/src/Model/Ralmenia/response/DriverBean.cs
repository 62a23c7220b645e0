/*
 * Driver record that serves both as the SQLite table "Driver" and as a Newtonsoft JSON model, with
 * null string properties left out when serialized. Id is the local primary key, kept apart from
 * DriverId, which arrives in the JSON and is indexed for lookups. ToString renders each field on
 * its own line between two dashed rules.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace ObreRo.Model.Ralmenia.response
{
    [Table("Driver")]
    public class DriverBean
    {
        /// <summary>
        /// Because of AutoIncrement, SQLite assigns Id on insert, so a bean built in code has Id 0
        /// until it has been stored.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "PhoneNo", NullValueHandling = NullValueHandling.Ignore)]
        public string PhoneNo { get; set; }

        [JsonProperty(PropertyName = "DriverId", NullValueHandling = NullValueHandling.Ignore), Indexed]
        public int DriverId { get; set; }

        [JsonProperty(PropertyName = "DeviceToken", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceToken { get; set; }

        /// <summary>
        /// DeviceType and DriverId are ints and cannot be null, so NullValueHandling.Ignore has no
        /// effect on them and a 0 is still written.
        /// </summary>
        [JsonProperty(PropertyName = "DeviceType", NullValueHandling = NullValueHandling.Ignore)]
        public int DeviceType { get; set; }

        [JsonProperty(PropertyName = "Pin", NullValueHandling = NullValueHandling.Ignore)]
        public string Pin { get; set; }

        [JsonProperty(PropertyName = "SessionID", NullValueHandling = NullValueHandling.Ignore)]
        public string SessionID { get; set; }



        /// <summary>
        /// Builds the block with interpolated strings, so null fields print as empty text after
        /// their label, for example "Name: ".
        /// </summary>
        public override string ToString()
        {
            return $"----------------------------------------\n" +
                   $"ID: {Id}\n" +
                   $"Name: {Name}\n" +
                   $"Phone: {PhoneNo}\n" +
                   $"Driver Id: {DriverId}\n" +
                   $"Device Token: {DeviceToken}\n" +
                   $"Device Type: {DeviceType}\n" +
                   $"Pin: {Pin}\n" +
                   $"SessionId: {SessionID}\n" +
                   $"----------------------------------------";
        }
    }
}
