// Billing stand-ins of the PayLike and PayPal APIs as PayLikePayment.cs and PayPalPayments.cs call them,
// plus PayLike's card form and PayPal's checkout page for the WebView stand-in.
// Each declines or cancels (unpaid) unless a test's own call sets its Approves flag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static GarlaDor.Backend.BackendServer;

namespace GarlaDor.Backend
{
    public static class Billing
    {
        public static bool PayLikeApproves;
        public static bool PayPalApproves;

        static int _lastId = 1000;
        static int NextId() => System.Threading.Interlocked.Increment(ref _lastId);

        internal static void Map(WebApplication app, BackendState state)
        {
            var payLikeTrans = new Dictionary<string, JsonObject>();
            var payLikeCards = new Dictionary<string, JsonObject>();
            var payPalOrders = new Dictionary<string, JsonObject>();
            var equipments = state.Data["equipments"].AsObject().Select(e => e.Value);

            // PayLike: the api key (Basic ":" + PayLikeAppKey) names the merchant.
            string PayLikeMerchant(HttpRequest r)
            {
                string auth = r.Headers.Authorization.ToString();
                if (!auth.StartsWith("Basic "))
                    return null;
                string key = Encoding.Latin1.GetString(Convert.FromBase64String(auth.Substring(6))).TrimStart(':');
                return (string)equipments.FirstOrDefault(e => (string)e["PayLikeAppKey"] == key)?["PayLikeMerchantId"];
            }
            JsonObject NewPayLikeTrans(string merchant, JsonObject card, JsonObject req)
            {
                var t = new JsonObject
                {
                    ["id"] = Guid.NewGuid().ToString("N"), ["merchantId"] = merchant, ["test"] = false,
                    ["amount"] = (int)req["amount"], ["currency"] = (string)req["currency"], ["capturedAmount"] = 0,
                    ["custom"] = req["custom"]?.DeepClone(), ["card"] = card.DeepClone()
                };
                lock (payLikeTrans) payLikeTrans[(string)t["id"]] = t;
                return t;
            }
            JsonObject OwnTrans(HttpRequest r, string id)
            {
                lock (payLikeTrans)
                    return payLikeTrans.TryGetValue(id, out var t) && (string)t["merchantId"] == PayLikeMerchant(r) ? t : null;
            }
            var declined = new JsonObject { ["error"] = "declined" };

            // The card form: creates the authorisation the way the web form would, and answers what getres() returns.
            app.MapPost("/paylike/payments", async (HttpRequest r) =>
            {
                var req = await Body(r);
                var eq = equipments.FirstOrDefault(e => (string)e["PayLikeMerchantKey"] == (string)req["key"]);
                if (eq == null)
                    return Results.Unauthorized();
                if (!PayLikeApproves)
                    return Json(new JsonObject { ["error"] = "declined", ["result"] = null });
                string number = (string)req["card"]["number"];
                var card = new JsonObject { ["id"] = Guid.NewGuid().ToString("N"), ["bin"] = number.Substring(0, 6), ["last4"] = number.Substring(number.Length - 4) };
                lock (payLikeCards) payLikeCards[(string)card["id"]] = card;
                var t = NewPayLikeTrans((string)eq["PayLikeMerchantId"], card, req);
                return Json(new JsonObject { ["error"] = null, ["result"] = new JsonObject { ["transaction"] = new JsonObject { ["id"] = (string)t["id"] } } });
            });
            app.MapGet("/paylike/transactions/{id}", (HttpRequest r, string id) =>
            {
                var t = OwnTrans(r, id);
                return t == null ? Results.NotFound() : Json(new JsonObject { ["transaction"] = t.DeepClone() });
            });
            app.MapPost("/paylike/transactions/{id}/captures", async (HttpRequest r, string id) =>
            {
                int amount = (int)(await Body(r))["amount"];
                var t = OwnTrans(r, id);
                if (t == null)
                    return Results.NotFound();
                lock (payLikeTrans)
                {
                    if (!PayLikeApproves || (int)t["capturedAmount"] + amount > (int)t["amount"])
                        return Json(declined.DeepClone(), 400);
                    t["capturedAmount"] = (int)t["capturedAmount"] + amount;
                    return Json(new JsonObject { ["transaction"] = t.DeepClone() });
                }
            });
            // A saved card (cardId) or an earlier transaction's card (transactionId) is charged again.
            app.MapPost("/paylike/merchants/{merchantId}/transactions", async (HttpRequest r, string merchantId) =>
            {
                var req = await Body(r);
                if (PayLikeMerchant(r) != merchantId)
                    return Results.Unauthorized();
                JsonObject card = null;
                lock (payLikeTrans)
                {
                    if (req["cardId"] != null)
                        payLikeCards.TryGetValue((string)req["cardId"], out card);
                    else if (payLikeTrans.TryGetValue((string)req["transactionId"] ?? "", out var prev) && (string)prev["merchantId"] == merchantId)
                        card = prev["card"].AsObject();
                }
                if (card == null)
                    return Results.NotFound();
                if (!PayLikeApproves)
                    return Json(declined.DeepClone(), 400);
                return Json(new JsonObject { ["transaction"] = NewPayLikeTrans(merchantId, card, req).DeepClone() });
            });

            // PayPal: bearer tokens are those the backend's /getpaypaltoken.php issued.
            app.MapPost("/paypal/v2/checkout/orders", async (HttpRequest r) =>
            {
                if (!state.PayPalTokenValid(r.Headers.Authorization.ToString().Replace("Bearer ", "")))
                    return Results.Unauthorized();
                var order = await Body(r);
                string id = Guid.NewGuid().ToString("N").Substring(0, 17).ToUpperInvariant();
                order["id"] = id;
                order["status"] = "CREATED";
                lock (payPalOrders) payPalOrders[id] = order;
                return Json(new JsonObject { ["id"] = id, ["status"] = "CREATED" }, 201);
            });
            JsonObject Order(HttpRequest r, string id)
            {
                lock (payPalOrders)
                    return state.PayPalTokenValid(r.Headers.Authorization.ToString().Replace("Bearer ", "")) && payPalOrders.TryGetValue(id, out var o) ? o : null;
            }
            // The checkout page: the buyer approves (when a test allows it) or cancels, and is sent back.
            app.MapGet("/paypal/checkoutnow", (string token) =>
            {
                JsonObject order;
                lock (payPalOrders)
                    if (!payPalOrders.TryGetValue(token ?? "", out order))
                        return Results.NotFound();
                var ctx = order["application_context"];
                string back = PayPalApproves ? (string)ctx["return_url"] : (string)ctx["cancel_url"];
                if (PayPalApproves)
                    lock (payPalOrders) order["status"] = "APPROVED";
                back += (back.Contains('?') ? "&" : "?") + "token=" + token + (PayPalApproves ? "&PayerID=" + NextId() : "");
                return Results.Redirect(back);
            });
            app.MapGet("/paypal/v2/checkout/orders/{id}", (HttpRequest r, string id) =>
            {
                var o = Order(r, id);
                return o == null ? Results.NotFound() : Json(new JsonObject { ["id"] = id, ["status"] = (string)o["status"] });
            });
            app.MapPost("/paypal/v2/checkout/orders/{id}/capture", (HttpRequest r, string id) =>
            {
                var o = Order(r, id);
                if (o == null)
                    return Results.NotFound();
                lock (payPalOrders)
                {
                    if ((string)o["status"] != "APPROVED" || !PayPalApproves)
                        return Json(new JsonObject { ["name"] = "ORDER_NOT_APPROVED" }, 422);
                    o["status"] = "COMPLETED";
                }
                return Json(new JsonObject { ["id"] = id, ["status"] = "COMPLETED" }, 201);
            });
        }
    }
}
