/*
 * Parses a JSON reply from the payment service into public fields, used for authorization,
 * rebilling and capture replies alike; absent keys leave fields at their defaults.
 */
using System.Json;

namespace GarlaDor.Payment.Yourpay
{
    public class YourpayResponse
    {
        public bool   Success;
        public int    TransId;
        public int    TransId2;
        public int    Time;
        public int    TimeId;
        public string CCRG;
        public string CardNo;
        public string PaymentId;
        public string ChainedPaymentId;
        /// <summary>
        /// Success is false and all fields are empty, which is what the payment methods return
        /// after a network error.
        /// </summary>
        public YourpayResponse()
        {
        }

        public YourpayResponse(string resp)
        {
            JsonValue json = JsonValue.Parse(resp);
            // Succeeds if status is "ACK" or result is 1; && binds tighter than ||, so each key
            // check guards its own cast.
            if (json.ContainsKey("status") && (string)json["status"] == "ACK" || json.ContainsKey("result") && (int)json["result"]==1)
                Success = true;
            else
                Success = false;
            if (json.ContainsKey("tid"))
                TransId = (int)json["tid"];
            if (json.ContainsKey("tid2"))
                TransId2 = (int)json["tid2"];
            // time fills both Time and TimeId, and a timeid key, read afterwards, overrides
            // TimeId.
            if (json.ContainsKey("time"))
            {
                Time = (int)json["time"];
                TimeId = (int)json["time"];
            }
            if (json.ContainsKey("timeid"))
                TimeId = (int)json["timeid"];
            if (json.ContainsKey("ccrg"))
                CCRG = (string)json["ccrg"];
            if (json.ContainsKey("cardno"))
                CardNo = (string)json["cardno"];
            if (json.ContainsKey("PaymentID"))
                PaymentId = (string)json["PaymentID"];
            // The chained id arrives as a number and is kept as its decimal string.
            if (json.ContainsKey("chained"))
                ChainedPaymentId = ((int)json["chained"]).ToString();
        }
    }
}
