// A plain stand-in for the Lorlarix platform's server, which can't be had here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Lorlarix.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace Lorlarix.Stubs {
    public static class LorlarixServer {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> orders = new ConcurrentDictionary<string, Dictionary<string, string>>();

        public static void Main() {
            Start("http://127.0.0.1:30011", "YOUR_APP_SECRET").WaitForShutdown();
        }

        public static WebApplication Start(string url, string appSecret) {
            foreach (string owner in new[] { "demo", "lorlarix" }) {
                if (!File.Exists(owner + "_rsa_private_key.pem")) {
                    RSA rsa = RSA.Create();
                    File.WriteAllText(owner + "_rsa_private_key.pem", rsa.ExportRSAPrivateKeyPem());
                    File.WriteAllText(owner + "_rsa_public_key.pem", rsa.ExportSubjectPublicKeyInfoPem());
                }
            }
            WebApplication app = WebApplication.Create();
            app.Urls.Add(url);
            app.MapPost("/", (HttpRequest request) => Answer(request.Form.ToDictionary(p => p.Key, p => p.Value.ToString()), appSecret));
            app.StartAsync().Wait();
            return app;
        }

        private static Dictionary<string, string> Answer(Dictionary<string, string> request, string appSecret) {
            string method = request["method"];
            Dictionary<string, string> order = request;
            bool valid = SecurityUtils.VerifySign(request, appSecret, "demo_rsa_public_key.pem");
            if (valid && method == "order.order.push") {
                orders[request["orderId"]] = request;
            } else if (valid && method == "order.order.query") {
                valid = orders.TryGetValue(request["orderId"], out order);
            }
            Dictionary<string, string> answer = new Dictionary<string, string>(order ?? request);
            if (method == "trade.pay.create") {
                answer["transactionId"] = Guid.NewGuid().ToString();
                answer["tradeStatus"] = "WAIT_BUYER_PAY";
            }
            answer["result"] = valid && method != "trade.refund.apply" ? "SUCCESS" : "FAIL";
            answer["sign"] = SecurityUtils.Sign(answer, appSecret, "lorlarix_rsa_private_key.pem");
            return answer;
        }
    }
}
