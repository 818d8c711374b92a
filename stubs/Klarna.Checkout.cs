// Stand-in for the Klarna Checkout service and its client library (payment service): orders are
// kept in memory by id, and an order's gui.snippet is made from that order's own data.
// Complete() is the shopper's part, finishing the checkout in Klarna's window.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Klarna.Checkout
{
    public interface IConnector
    {
        string SharedSecret { get; }
        Uri BaseUri { get; }
    }

    public class Connector : IConnector
    {
        private Connector(string sharedSecret, Uri baseUri)
        {
            SharedSecret = sharedSecret;
            BaseUri = baseUri;
        }

        public string SharedSecret { get; private set; }
        public Uri BaseUri { get; private set; }

        public static IConnector Create(string sharedSecret, Uri baseUri)
        {
            return new Connector(sharedSecret, baseUri);
        }
    }

    public class Order
    {
        private static readonly ConcurrentDictionary<string, JObject> Orders = new ConcurrentDictionary<string, JObject>();
        private readonly IConnector _connector;
        private JObject _data = new JObject();

        public Order(IConnector connector)
        {
            _connector = connector;
        }

        public Order(IConnector connector, string id) : this(connector)
        {
            Id = id;
        }

        public string Id { get; private set; }
        public string ContentType { get; set; }

        public void Create(Dictionary<string, object> data)
        {
            Authorize();
            var order = JObject.FromObject(data);
            Id = Guid.NewGuid().ToString("N");
            order["id"] = Id;
            order["status"] = "checkout_incomplete";
            order["reference"] = "KCO-" + Id.Substring(0, 8);
            Orders[Id] = order;
            Render(order);
        }

        public void Fetch()
        {
            Authorize();
            _data = (JObject)Stored().DeepClone();
        }

        public void Update(Dictionary<string, object> data)
        {
            Authorize();
            var order = Stored();
            lock (order)
            {
                foreach (var item in data) order[item.Key] = JToken.FromObject(item.Value);
                Render(order);
                _data = (JObject)order.DeepClone();
            }
        }

        /// <summary>A JSON object comes back as a JObject, a string as string, any other value as it is.</summary>
        public object GetValue(string key)
        {
            var token = _data[key];
            var value = token as JValue;
            return value != null ? value.Value : token;
        }

        /// <summary>The shopper completes the checkout with a shipping address.</summary>
        public static void Complete(string id, JObject shippingAddress)
        {
            var order = Orders[id];
            lock (order)
            {
                order["status"] = "checkout_complete";
                order["shipping_address"] = shippingAddress;
                order["billing_address"] = shippingAddress;
                Render(order);
            }
        }

        private JObject Stored()
        {
            JObject order;
            if (Id == null || !Orders.TryGetValue(Id, out order))
                throw new WebException("404 Not Found: no checkout order " + Id);
            return order;
        }

        private void Authorize()
        {
            // Only an empty or missing shared secret is refused here. The Klarna service checks a
            // digest signed with the secret, so a wrong but non-empty secret passes in this stub
            // and fails against Klarna.
            if (string.IsNullOrEmpty(_connector.SharedSecret))
                throw new WebException("401 Unauthorized: no shared secret");
        }

        /// <summary>The checkout window for an open order, the confirmation for a completed one.</summary>
        private static void Render(JObject order)
        {
            var items = order.SelectTokens("cart.items[*]").Select(x => string.Format("<li>{0} x {1}: {2}</li>",
                x["quantity"], WebUtility.HtmlEncode((string)x["name"]), x["unit_price"]));
            var complete = (string)order["status"] == "checkout_complete";
            // Klarna returns a snippet that loads its checkout in an iframe. This one is static
            // HTML listing the cart, and the checkout cannot be finished from it.
            order["gui"] = new JObject
            {
                ["layout"] = "desktop",
                ["snippet"] = string.Format("<div id=\"klarna-checkout-container\" data-order=\"{0}\" data-status=\"{1}\"><p>{2} {3}</p><ul>{4}</ul></div>",
                    order["id"], order["status"], complete ? "Thank you for your order" : "Pay in", order["purchase_currency"], string.Concat(items))
            };
        }
    }
}
