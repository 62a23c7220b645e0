/*
 * EmptyBean has no members. MasrkedAsUberBean carries a trip id, amount and external payment type
 * under matching JSON names, where a null TripID is omitted but the value-type fields are always
 * written.
 */
using Newtonsoft.Json;

namespace ObreRo.Model.Ralmenia.response
{
    public class EmptyBean
    {
    }
    public class MasrkedAsUberBean
    {
        [JsonProperty(PropertyName = "TripID", NullValueHandling = NullValueHandling.Ignore)]
        public string TripID { get; set; }

        [JsonProperty(PropertyName = "Amount", NullValueHandling = NullValueHandling.Ignore)]
        public double Amount { get; set; }

        [JsonProperty(PropertyName = "ExternalPaymentType", NullValueHandling = NullValueHandling.Ignore)]
        public int ExternalPaymentType { get; set; }
    }
}
