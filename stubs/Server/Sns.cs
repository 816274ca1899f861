// Part of the backend stand-in (stubs/Server): AWS SNS as the real AWSSDK.SimpleNotificationService client reaches it
// through AWS_ENDPOINT_URL — the Query protocol (form POST to / with Action=…&Version=2010-03-31, no X-Amz-Target)
// answered with the XML documents that client parses. Platform endpoints and topic subscriptions live in the store;
// nothing is delivered to a device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Cydarex.Server
{
    /// <summary>
    /// Answers AWS Query form posts under the store's Sync lock, switching on Action to read or
    /// change the store's endpoint and subscription maps, and wraps every result or error in the
    /// XML envelope built by Ok or Error.
    /// </summary>
    public static class SnsApi
    {
        private const string Ns = "http://sns.amazonaws.com/doc/2010-03-31/";

        public static async Task<IResult> HandleAsync(HttpContext ctx, Store store)
        {
            if (!ctx.Request.HasFormContentType) return Error(400, "Sender", "InvalidAction", "Expected an AWS Query request (form body with Action).");
            var form = await ctx.Request.ReadFormAsync();
            string action = form["Action"];
            lock (store.Sync)
            {
                switch (action)
                {
                    case "CreatePlatformEndpoint":
                    {
                        string application = form["PlatformApplicationArn"], token = form["Token"];
                        if (string.IsNullOrEmpty(application) || !application.Contains(":app/")) return Error(400, "Sender", "InvalidParameter", "Invalid parameter: PlatformApplicationArn");
                        if (string.IsNullOrEmpty(token)) return Error(400, "Sender", "InvalidParameter", "Invalid parameter: Token");
                        var endpoint = store.SnsEndpoints.Values.FirstOrDefault(e => e.Application == application && e.Attributes.GetValueOrDefault("Token") == token);
                        if (endpoint == null)
                        {
                            endpoint = new SnsEndpoint { Arn = application.Replace(":app/", ":endpoint/") + "/" + Guid.NewGuid(), Application = application };
                            endpoint.Attributes["Token"] = token;
                            endpoint.Attributes["Enabled"] = "true";
                            store.SnsEndpoints[endpoint.Arn] = endpoint;
                        }
                        // When the token already has an endpoint, new CustomUserData overwrites
                        // the old value, whereas SNS rejects a repeat call with different
                        // attributes as InvalidParameter.
                        if (!string.IsNullOrEmpty(form["CustomUserData"])) endpoint.Attributes["CustomUserData"] = form["CustomUserData"];
                        store.Print($"SNS: platform endpoint {endpoint.Arn} for token {token}");
                        return Ok(action, $"<EndpointArn>{X(endpoint.Arn)}</EndpointArn>");
                    }
                    case "Subscribe":
                    {
                        string topic = form["TopicArn"], protocol = form["Protocol"], endpointArn = form["Endpoint"];
                        // Only the prefix is checked, so a topic that does not exist is accepted,
                        // unlike SNS, which answers NotFound.
                        if (string.IsNullOrEmpty(topic) || !topic.StartsWith("arn:aws:sns:", StringComparison.Ordinal)) return Error(400, "Sender", "InvalidParameter", "Invalid parameter: TopicArn");
                        if (protocol == "application" && !store.SnsEndpoints.ContainsKey(endpointArn ?? "")) return Error(404, "Sender", "NotFound", "Endpoint does not exist");
                        var subscription = store.SnsSubscriptions.Values.FirstOrDefault(s => s.TopicArn == topic && s.Endpoint == endpointArn && s.Protocol == protocol);
                        if (subscription == null)
                        {
                            subscription = new SnsSubscription { Arn = topic + ":" + Guid.NewGuid(), TopicArn = topic, Protocol = protocol, Endpoint = endpointArn };
                            store.SnsSubscriptions[subscription.Arn] = subscription;
                        }
                        store.Print($"SNS: {endpointArn} subscribed to {topic}");
                        return Ok(action, $"<SubscriptionArn>{X(subscription.Arn)}</SubscriptionArn>");
                    }
                    case "GetSubscriptionAttributes":
                    {
                        if (!store.SnsSubscriptions.TryGetValue(form["SubscriptionArn"].ToString(), out var s)) return Error(404, "Sender", "NotFound", "Subscription does not exist");
                        // Every subscription reads as confirmed with a fixed zero owner, whereas
                        // SNS gives the caller's account and leaves protocols such as http or
                        // email pending until confirmed.
                        return Ok(action, Attributes(new Dictionary<string, string>
                        {
                            ["SubscriptionArn"] = s.Arn, ["TopicArn"] = s.TopicArn, ["Protocol"] = s.Protocol, ["Endpoint"] = s.Endpoint, ["Owner"] = "000000000000",
                            ["ConfirmationWasAuthenticated"] = "true", ["PendingConfirmation"] = "false", ["RawMessageDelivery"] = "false"
                        }));
                    }
                    case "GetEndpointAttributes":
                    {
                        if (!store.SnsEndpoints.TryGetValue(form["EndpointArn"].ToString(), out var e)) return Error(404, "Sender", "NotFound", "Endpoint does not exist");
                        return Ok(action, Attributes(e.Attributes));
                    }
                    case "SetEndpointAttributes":
                    {
                        if (!store.SnsEndpoints.TryGetValue(form["EndpointArn"].ToString(), out var e)) return Error(404, "Sender", "NotFound", "Endpoint does not exist");
                        foreach (var (key, value) in Entries(form, "Attributes")) e.Attributes[key] = value;
                        return Ok(action, null);
                    }
                    case "Unsubscribe":
                    {
                        if (store.SnsSubscriptions.Remove(form["SubscriptionArn"].ToString(), out var s)) store.Print($"SNS: {s.Endpoint} unsubscribed from {s.TopicArn}");
                        return Ok(action, null);
                    }
                    default:
                        return Error(400, "Sender", "InvalidAction", $"The action {action} is not valid for this web service.");
                }
            }
        }

        /// <summary>The map a Query request sends as Name.entry.N.key / Name.entry.N.value.</summary>
        private static IEnumerable<(string Key, string Value)> Entries(IFormCollection form, string name)
        {
            var prefix = name + ".entry.";
            foreach (var key in form.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal) && k.EndsWith(".key", StringComparison.Ordinal)))
            {
                var n = key.Substring(prefix.Length, key.Length - prefix.Length - 4);
                yield return (form[key], form[prefix + n + ".value"]);
            }
        }

        private static string Attributes(IDictionary<string, string> attributes) =>
            "<Attributes>" + string.Concat(attributes.Select(a => $"<entry><key>{X(a.Key)}</key><value>{X(a.Value)}</value></entry>")) + "</Attributes>";

        private static IResult Ok(string action, string result)
        {
            var xml = new StringBuilder($"<{action}Response xmlns=\"{Ns}\">");
            if (result != null) xml.Append($"<{action}Result>{result}</{action}Result>");
            xml.Append($"<ResponseMetadata><RequestId>{Guid.NewGuid()}</RequestId></ResponseMetadata></{action}Response>");
            return Results.Text(xml.ToString(), "text/xml", Encoding.UTF8, 200);
        }

        private static IResult Error(int status, string type, string code, string message) =>
            Results.Text($"<ErrorResponse xmlns=\"{Ns}\"><Error><Type>{type}</Type><Code>{code}</Code><Message>{X(message)}</Message></Error><RequestId>{Guid.NewGuid()}</RequestId></ErrorResponse>",
                "text/xml", Encoding.UTF8, status);

        private static string X(string text) => SecurityElement.Escape(text ?? "");
    }
}
