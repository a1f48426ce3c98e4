/*
 * Reads a PayLike reply into flat fields. Success comes from the HTTP status, and it is cleared if
 * the JSON cannot be parsed or read as expected. Fields missing from the JSON keep their defaults,
 * and every unsuccessful reply is logged to the backend together with the equipment id.
 */
using System;
using System.Json;
using System.Net;
using GarlaDor.Equipment;

namespace GarlaDor.Payment
{
    /// <summary>
    /// An answer of PayLike: of its REST API ({"transaction":{...}}) or of its card form's getres()
    /// (the result object, or the error with a failing status).
    /// </summary>
    public class PayLikeResponse
    {
        public bool   Success;
        /// <summary>
        /// String fields start empty, so a missing JSON key leaves an empty string rather than
        /// null.
        /// </summary>
        public string TransId = "";
        public bool   TestTransaction;
        public string CardId = "";
        public string CardEnding = "";
        public string CardStart = "";

        public PayLikeResponse()
        {
        }

        public PayLikeResponse(HttpStatusCode status, string resp, Equipment.Equipment eq)
        {
            // Any 2xx status counts as success: 200 and 299 succeed, while 199 and 300 fail.
            Success = (int)status >= 200 && (int)status < 300;
            // A parse error, or a value of the wrong JSON type in a cast, lands in the catch and
            // marks the reply as failed even when the status was 2xx.
            try
            {
                JsonValue json = JsonValue.Parse(resp);
                if (json is JsonObject && json.ContainsKey("transaction") && json["transaction"] != null)
                {
                    JsonValue trans = json["transaction"];
                    if (trans.ContainsKey("id"))
                        TransId = (string)trans["id"];
                    if (trans.ContainsKey("test") && trans["test"] != null)
                        TestTransaction = (bool)trans["test"];
                    if (trans.ContainsKey("card") && trans["card"] != null)
                    {
                        JsonValue card = trans["card"];
                        if (card.ContainsKey("id") && card["id"] != null)
                            CardId = (string)card["id"];
                        if (card.ContainsKey("last4"))
                            CardEnding = (string)card["last4"];
                        if (card.ContainsKey("bin"))
                            CardStart = (string)card["bin"];
                    }
                }
            }
            catch (Exception)
            {
                Success = false;
            }
            // The log uses equipment id 0 when no equipment is given.
            if (!Success)
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayLikeResponse: " + (int)status + " " + resp, "", eq != null ? eq.Id : 0));
        }
    }
}
