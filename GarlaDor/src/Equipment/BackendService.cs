/*
 * Wraps the app's calls to its backend over HTTP. Each method builds a one-shot HttpWebRequest to
 * a path under BackendHost and adds the app id and api key header lines that Init prepares. It
 * then either reads a JSON or raw reply or posts a JSON body. Init must run before any request
 * method, because the shared static header strings are filled only there. Most failures are caught
 * and written to the console, and the caller gets a fallback value such as false, an empty string,
 * an empty list, zero or null. Payment and credit methods send the device id from CrossDeviceInfo
 * as the payer and the demo flag from EquipmentManager.Inst.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.DeviceInfo;

namespace GarlaDor.Equipment
{
    /// <summary>
    /// All members are static, so the host and the two header lines are shared by every call in the
    /// process.
    /// </summary>
    class BackendService
    {
        /// <summary>
        /// Read once when the class is initialised. The GARLADOR_BACKEND environment variable wins,
        /// and the built-in host is used only when that variable is unset. Each endpoint path is
        /// appended with plain string concatenation, so a value ending in a slash would produce a
        /// double slash before the path.
        /// </summary>
        static readonly string BackendHost = Environment.GetEnvironmentVariable("GARLADOR_BACKEND") ?? "https://www.backend.example";
        /// <summary>
        /// Holds a complete header line, name and value, rather than just the key, because
        /// WebHeaderCollection.Add(string) splits such a line at the colon. It stays null until
        /// Init runs.
        /// </summary>
        static string APIKey;
        /// <summary>
        /// Same form as APIKey: a full X-AppId header line, set by Init.
        /// </summary>
        static string AppId;
        /// <summary>
        /// Builds both header lines once, putting the value from BLE.DataSecurity.GetAPIKey into a
        /// Cookie header. Requests read the stored strings rather than fetching the key themselves,
        /// so a changed key takes effect only after Init runs again.
        /// </summary>
        public static void Init()
        {
            APIKey = "Cookie: api_key=" + BLE.DataSecurity.GetAPIKey();
            AppId= "X-AppId: YOUR_APP_ID";
        }
        /// <summary>
        /// Asks the backend for the properties of one piece of equipment, keyed by its RealMAC, and
        /// passes the raw body to eq.ParseProperties, whose result is returned. Any exception,
        /// whether from the network or from parsing, is logged and yields false. So false means
        /// either no data or data that ParseProperties did not accept.
        /// </summary>
        public static  async Task<bool> FetchBackendData(Equipment eq)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/equipment.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            // RealMAC is turned into text with ToString, so the server receives whatever format
            // that type prints.
            httpWebRequest.Headers.Add($"EQPADDRESS: {eq.RealMAC.ToString()}");
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;
            try
            {
                // A WebException here covers connection, name resolution and timeout errors, and
                // also HTTP error statuses, which GetResponseAsync throws instead of returning.
                using (WebResponse response =  await httpWebRequest.GetResponseAsync())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        return eq.ParseProperties(sr.ReadToEnd());
                    }
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("Get Backend data error: {0}", ex.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Parsing backend data error: {0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// Returns the transaction records for the user id sent in the USERID header. The list is
        /// created first and filled as entries are read, so the caller gets it back even on
        /// failure. It is empty on a network error or when the reply has no "transactions" key.
        /// </summary>
        public static async Task<List<TransactionRecord>> FetchTransHistory(string deviceId)
        {
            List<TransactionRecord> res = new List<TransactionRecord>();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/thistory.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Headers.Add($"USERID: {deviceId}");
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;

            try
            {
                using (WebResponse response = await httpWebRequest.GetResponseAsync())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        // The inner catch keeps the records already added. If the third of five
                        // entries has a bad datetime, the first two are returned and the last
                        // three are dropped, because the exception ends the loop.
                        try
                        {
                            JsonValue jsonDoc = JsonValue.Parse(sr.ReadToEnd());
                            if (jsonDoc.ContainsKey("transactions"))
                            {
                                for (int i = 0; i < jsonDoc["transactions"].Count; i++)
                                {
                                    TransactionRecord transRec = new TransactionRecord();
                                    // The format is exact, so "2023-01-05 14:30:00" parses but
                                    // "2023-01-05T14:30:00" throws. It is read the same under any
                                    // culture.
                                    var dateTime = DateTime.ParseExact(jsonDoc["transactions"][i]["datetime"], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                    // Stored as text in the device's current culture format, so
                                    // the same server time can read differently on two phones with
                                    // different regional settings.
                                    transRec.TDateTime = dateTime.ToString();
                                    // The id is cast to int and formatted back to text, so a JSON
                                    // number 42 becomes "42".
                                    transRec.TransactionId = ((int)jsonDoc["transactions"][i]["id"]).ToString();
                                    transRec.EquipmentName = jsonDoc["transactions"][i]["eqname"];
                                    transRec.Amount = (decimal)jsonDoc["transactions"][i]["amount"];
                                    transRec.Currency = jsonDoc["transactions"][i]["currency"];
                                    transRec.PaymentId = jsonDoc["transactions"][i]["paymentid"];
                                    res.Add(transRec);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(string.Format("Parsing backend data error: {0}", e.Message));
                        }

                    }
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("Get Backend data error: {0}", ex.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Unknown error: {0}", e.Message));
            }
            return res;
        }
        /// <summary>
        /// Returns the raw payment options body for one piece of equipment without parsing it. On
        /// any caught failure it returns an empty string, so callers must check for an empty result
        /// before parsing.
        /// </summary>
        public static async Task<string> FetchPaymentOptions(Equipment eq)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/paymentoptions.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Headers.Add($"EQPADDRESS: {eq.RealMAC.ToString()}");
            // bool.ToString gives "True" or "False", and ToUpper turns these into "TRUE" or
            // "FALSE" for the header.
            httpWebRequest.Headers.Add($"ISDEMO: {EquipmentManager.Inst.IsInDemoMode.ToString().ToUpper()}");
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;
            try
            {
                using (WebResponse response = await httpWebRequest.GetResponseAsync())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("Get Backend data error: {0}", ex.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Parsing backend data error: {0}", e.Message));
            }
            return "";
        }
        /// <summary>
        /// Fetches the app version record, which the caller receives even when the request fails;
        /// in that case it keeps its default values. Fields are filled in order. A key that is
        /// absent from the reply throws, leaving that field and every field after it at their
        /// defaults, while the fields before it keep the server's values.
        /// </summary>
        public static async Task<Version.ApplicationRecord> FetchApplicationInfo()
        {
            Version.ApplicationRecord res = new Version.ApplicationRecord();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/application.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;
            try
            {
                using (WebResponse response = await httpWebRequest.GetResponseAsync())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {

                        try
                        {
                            JsonValue jsonDoc = JsonValue.Parse(sr.ReadToEnd());
                            res.CheckVersion = jsonDoc["CheckVersion"];
                            res.VerMajor = jsonDoc["VerMajor"];
                            res.VerMinor = jsonDoc["VerMinor"];
                            res.VerBugfix = jsonDoc["VerBugfix"];
                            res.MsgTitle = jsonDoc["MsgTitle"];
                            res.MsgText = jsonDoc["MsgText"];
                            res.UpdateLinkText = jsonDoc["UpdateLinkText"];
                            res.UpdateLinkUrl = jsonDoc["UpdateLinkUrl"];
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(string.Format("Parsing backend data error: {0}", e.Message));
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("Get Backend data error: {0}", ex.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Unknown error: {0}", e.Message));
            }
            return res;
        }
        /// <summary>
        /// Synchronously checks whether the backend host answers at all, blocking the calling
        /// thread for up to the 5 second timeout. No app headers are sent and the body is ignored,
        /// so any successful response means true. An HTTP error status is raised as a WebException
        /// and reports false. Other exception types are not caught here.
        /// </summary>
        public static bool CheckInternetConnection()
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(BackendHost);
                httpWebRequest.Timeout = 5000;
                httpWebRequest.KeepAlive = false;
                var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // Closing releases the connection, since only the fact of a response matters.
                httpWebResponse.Close();
                return true;
            }
            catch (WebException ex)
            {
                Console.WriteLine(".....no connection..." + ex);
                return false;
            }
        }
        /// <summary>
        /// Posts a SystemEvent, serialised by Json.NET, to the event endpoint and discards the
        /// reply. Nothing is returned, so a caller learns of no failure. Network errors are only
        /// printed, and other exception types end up in the returned task.
        /// </summary>
        public static async Task LogEvent(SystemEvent e)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/event.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;

            try
            {
                // The body must be written and the stream closed before the response is requested,
                // because the request is not complete until then.
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(JsonConvert.SerializeObject(e));
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var response = await httpWebRequest.GetResponseAsync())
                using (StreamReader read = new StreamReader(response.GetResponseStream()))
                {
                    // Reads the reply only to drain it before disposal; its content is not used.
                    read.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(".....no connection..." + ex);
            }
        }
        /// <summary>
        /// Registers equipment by posting its address and description together with this device's
        /// id as UserId. The reply is read and dropped, and only network errors are caught.
        /// </summary>
        public static async Task RegisterEquipment(string addr, string desc)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/registereq.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;

            JsonObject jsonDoc = new JsonObject {
                { "Addr", addr },
                { "Desc", desc },
                { "UserId", CrossDeviceInfo.Current.Id }
            };


            try
            {
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonDoc.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var response = await httpWebRequest.GetResponseAsync())
                using (StreamReader read = new StreamReader(response.GetResponseStream()))
                {
                    read.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(".....no connection..." + ex);
            }
        }
        /// <summary>
        /// Records a completed payment for eq, making up to three attempts. It returns true only
        /// when an attempt gets status 200. A reply with another success status such as 204 moves
        /// on to the next attempt, and so does a WebException; false follows the third failed
        /// attempt. The body is built once before the loop, so every attempt sends the same order
        /// and transaction ids.
        /// </summary>
        public static async Task<bool> RegisterTransaction(Equipment eq, string orderId, string transId, decimal fee, string msg)
        {
            JsonObject jsonDoc = new JsonObject {
                { "IsDemo", EquipmentManager.Inst.IsInDemoMode },
                { "EqpId", eq.Id },
                { "EqpName", eq.Name },
                { "Price", eq.Price },
                { "Fee", fee },
                { "Msg", msg },
                { "Currency", eq.Currency },
                { "Payer", CrossDeviceInfo.Current.Id },
                { "MerchantId", eq.MerchantId },
                { "OrderId", orderId},
                { "TransactionId", transId }
            };
            // Attempts run back to back, with no delay between them.
            for (int i = 0; i < 3; i++)
            {
                // A new request object is created for each attempt because an HttpWebRequest can
                // be sent only once.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/transaction.php"));
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                httpWebRequest.Headers.Add(AppId);
                httpWebRequest.Headers.Add(APIKey);
                httpWebRequest.Timeout = 10000;
                httpWebRequest.KeepAlive = false;
                try
                {
                    using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        streamWriter.Write(jsonDoc.ToString());
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    using (HttpWebResponse httpResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync())
                    {
                        // continue leaves the using block first, so the response is disposed
                        // before the next attempt starts.
                        if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                            continue;
                        using (StreamReader read = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            read.ReadToEnd();
                            return true;
                        }
                    }
                }
                catch (WebException ex)
                {
                    // The task returned by LogEvent is not awaited, so the debug event is posted
                    // while the next attempt is already running.
                    LogEvent(SystemEvent.Debug(SystemEvent.TransactionRegister, $"RegisterTransaction: {ex.Message}", "", eq.Id));
                    Console.WriteLine(".....no connection..." + ex);
                }
            }
            return false;
        }
        /// <summary>
        /// Reports a failure text for eq together with its id, price and merchant, and with this
        /// device as payer. The reply is ignored and only network errors are caught, so the caller
        /// cannot tell whether the report was stored.
        /// </summary>
        public static async Task RegisterFailure(Equipment eq, string failure)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/failure.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;

            JsonObject jsonDoc = new JsonObject {
                { "EqpId", eq.Id },
                { "Price", eq.Price },
                { "Payer", CrossDeviceInfo.Current.Id },
                { "MerchantId", eq.MerchantId },
                { "Failure", failure}
            };

            try
            {
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonDoc.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var response = await httpWebRequest.GetResponseAsync())
                using (StreamReader read = new StreamReader(response.GetResponseStream()))
                {
                    read.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(".....no connection..." + ex);
            }
        }

        /////CREDIT////////////////////////////////////////////////////
        public static async Task<bool> RegisterCreditTransaction(Equipment eq, string orderId, string transId, decimal fee, string msg)
        {
            // Posts a PayIn credit entry for the equipment's cluster to the same endpoint that
            // PerformCreditPayment uses. The two requests differ in Type, in the sign of Price,
            // and in the Fee and Msg fields sent only here. The server's "Result" boolean decides
            // the outcome.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/credittransaction.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;
            JsonObject jsonDoc = new JsonObject {
                { "IsDemo", EquipmentManager.Inst.IsInDemoMode },
                { "Type", "PayIn" },
                { "ClusterId", eq.ClusterId },
                { "EquipmentId", eq.Id },
                { "Price", eq.Price },
                { "Fee", fee },
                { "Msg", msg },
                { "Payer", CrossDeviceInfo.Current.Id },
                { "MerchantId", eq.MerchantId },
                { "OrderId", orderId},
                { "TransactionId", transId }
                };
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonDoc.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var response = await httpWebRequest.GetResponseAsync())
                using (StreamReader read = new StreamReader(response.GetResponseStream()))
                {
                    try
                    {
                        // JsonValue.Load reads straight from the stream. A reply without "Result"
                        // falls out of the using block and reaches the final false. A parse error
                        // is logged as a debug event and also returns false.
                        var doc = JsonValue.Load(read);
                        if (doc.ContainsKey("Result"))
                            return (bool)doc["Result"];
                    }
                    catch (Exception ex)
                    {
                        LogEvent(SystemEvent.Debug(SystemEvent.TransactionRegister, $"RegisterCreditTransaction: {ex.Message}", "", eq.Id));
                        Console.WriteLine("Exception..." + ex);
                        return false;
                    }
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(".....no connection..." + ex);
            }
            return false;
        }
        /// <summary>
        /// Returns this device's credit in one cluster, sending the device and cluster as USERID
        /// and CLUSTERID headers. Zero is returned for a missing "Credit" key, an unreadable reply
        /// and a network error alike, so a zero result does not by itself mean the balance is
        /// empty.
        /// </summary>
        public static async Task<decimal> GetCredit(int clusterId)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/getcredit.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Headers.Add($"USERID: {CrossDeviceInfo.Current.Id}");
            httpWebRequest.Headers.Add($"CLUSTERID: {clusterId}");
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;
            try
            {
                using (WebResponse response = await httpWebRequest.GetResponseAsync())
                {
                    using (StreamReader read = new StreamReader(response.GetResponseStream()))
                    {
                        try
                        {
                            var doc = JsonValue.Load(read);
                            if (doc.ContainsKey("Credit"))
                                return (decimal)doc["Credit"];
                        }
                        catch (Exception)
                        {
                            return 0.0M;
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("Get Backend data error: {0}", ex.Message));
            }
            return 0.0M;
        }
        /// <summary>
        /// Spends credit on eq by posting a PayOut entry whose Price is the negated equipment
        /// price, so a price of 2.50 is sent as -2.50. It returns the server's "Result" boolean, or
        /// false when that key is absent or anything fails. Here the debug event is logged for
        /// network errors, while RegisterCreditTransaction logs it for parse errors.
        /// </summary>
        public static async Task<bool> PerformCreditPayment(Equipment eq, string orderId, string transId)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/credittransaction.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = false;

            JsonObject jsonDoc = new JsonObject {
                { "IsDemo", EquipmentManager.Inst.IsInDemoMode },
                { "Type", "PayOut" },
                { "ClusterId", eq.ClusterId },
                { "EquipmentId", eq.Id },
                { "Price", -eq.Price },
                { "Payer", CrossDeviceInfo.Current.Id },
                { "OrderId", orderId},
                { "TransactionId", transId }
                };
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonDoc.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var response = await httpWebRequest.GetResponseAsync())
                using (StreamReader read = new StreamReader(response.GetResponseStream()))
                {
                    try
                    {
                        var doc = JsonValue.Parse(read.ReadToEnd());
                        if (doc.ContainsKey("Result"))
                            return (bool)doc["Result"];
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception..." + ex);
                        return false;
                    }
                }
            }
            catch (WebException ex)
            {
                LogEvent(SystemEvent.Debug(SystemEvent.TransactionRegister, $"PerformCreditPayment: {ex.Message}", "", eq.Id));
                Console.WriteLine(".....no connection..." + ex);
            }
            return false;
        }
        /// <summary>
        /// Requests a payment token for the equipment identified by its RealMAC. It returns the
        /// "token" string, or an empty string when the key is absent or any caught step fails.
        /// </summary>
        public static async Task<string> GetPayPalAuthToken(Equipment eq)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/getpaypaltoken.php"));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Headers.Add($"EQPADDRESS: {eq.RealMAC}");
            // 100000 ms, ten times the 10 second limit set on the other data requests.
            httpWebRequest.Timeout = 100000;
            httpWebRequest.KeepAlive = false;
            try
            {
                using (WebResponse response = await httpWebRequest.GetResponseAsync())
                {
                    using (StreamReader read = new StreamReader(response.GetResponseStream()))
                    {
                        try
                        {
                            var doc = JsonValue.Parse(read.ReadToEnd());
                            if (doc.ContainsKey("token"))
                                return (string)doc["token"];
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(string.Format("Parsing backend data error: {0}", e.Message));
                        }

                    }
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("Get Backend data error: {0}", ex.Message));
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Unknown error: {0}", e.Message));
            }
            return "";
        }
        /// <summary>
        /// Fetches the firmware image for OADImage.Download: image A (bootloader) or B (application). Returns null
        /// when the request fails.
        /// </summary>
        public static async Task<byte[]> FetchFirmwareImage(bool imgA)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BackendHost + "/firmware.php"));
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add(AppId);
            httpWebRequest.Headers.Add(APIKey);
            httpWebRequest.Headers.Add($"IMAGE: {(imgA ? "A" : "B")}");
            httpWebRequest.Timeout = 100000;
            httpWebRequest.KeepAlive = false;
            try
            {
                using (WebResponse response = await httpWebRequest.GetResponseAsync())
                using (MemoryStream ms = new MemoryStream())
                {
                    // The whole body is buffered in memory and then copied into a new array by
                    // ToArray, so the image is held twice for a moment. Only WebException is
                    // caught, so other errors, such as a failed stream read, pass to the caller.
                    await response.GetResponseStream().CopyToAsync(ms);
                    return ms.ToArray();
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(string.Format("Get Backend data error: {0}", ex.Message));
            }
            // Failure is marked by null rather than an empty array; an empty body still returns a
            // zero-length array.
            return null;
        }
    }


}
