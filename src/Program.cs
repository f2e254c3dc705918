/*
 * A console harness that runs one private static test method, picked by name from the first
 * command-line argument or defaulting to TestTradePayCreateRequest. Most tests build a
 * DefaultLorlarixClient from the static configuration fields, fill a request, call Execute, and
 * print either the response body or "response null". The last two tests never contact a server:
 * they load a fixed JSON body into a response object, call ParseFrom, and pass the resulting
 * Parameters to SecurityUtils.VerifySign. The static fields are the only shared state, and every
 * test reads them without changing them.
 */
using System;
using System.Reflection;
using Lorlarix.Api;

namespace testJson {
    class Program {
      /// <summary>
      /// The environment variable LORLARIX_SERVER_URL takes precedence, and the built-in default is
      /// used only when that variable is unset.
      /// </summary>
      private static string serverUrl   = Environment.GetEnvironmentVariable("LORLARIX_SERVER_URL") ?? "http://203.0.113.10:30011";
      private static string appKey      = "YOUR_APP_KEY";
      private static string appSecret   = "YOUR_APP_SECRET";

      private static string sellerID    = "YOUR_SELLER_ID";  
      private static string prvKey      = "YOUR_PRIVATE_KEY";
      private static string pubKey      = "YOUR_SERVICE_PUBLIC_KEY";
      private static string accessToken = "YOUR_ACCESS_TOKEN";

        public static void Main(string[] args) {
            // Lookup is by exact, case-sensitive name and finds only non-public static methods.
            // For example, passing TestOrderOrderQueryRequest runs that method, and any arguments
            // after the first are ignored. An unknown name makes GetMethod return null, so Invoke
            // throws. Both Invoke arguments are null because the targets are static and take no
            // parameters.
            typeof(Program).GetMethod(args.Length > 0 ? args[0] : "TestTradePayCreateRequest", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            // This pause runs only after the chosen test returns without throwing. ReadKey(true)
            // waits for a key without echoing it.
            Console.Write("Press any key to continue . . . ");
            Console.ReadKey(true);
        }

        private static void TestAccountUserProfileRequest() {

            // Each test builds its own client from the six configuration values, so no client
            // state carries from one test to another.
            DefaultLorlarixClient client = new DefaultLorlarixClient(serverUrl, appKey, appSecret,sellerID,prvKey,pubKey);
            AccountUserProfileRequest request = new AccountUserProfileRequest(accessToken);

            AccountUserProfileResponse response = client.Execute(request);

            if (response == null)
            {
                Console.WriteLine("response null");
                return;
            }

            Console.WriteLine(response.Body);
        }

        private static void TestOrderOrderPushRequest()
        {

            DefaultLorlarixClient client = new DefaultLorlarixClient(serverUrl, appKey, appSecret, sellerID, prvKey, pubKey);
            OrderOrderPushRequest request = new OrderOrderPushRequest(accessToken);
            request.UserId = "1000000000000000001";
            // Tick counts from UtcNow change on every run, which gives each push a new numeric
            // order id.
            request.OrderId = DateTime.UtcNow.Ticks.ToString();
            request.OrderService = "OrderService";
            request.OrderTitle = "OrderTitle";
            request.OrderShortInfo = "OrderShortInfo";
            request.OrderStatus = "OrderStatus";
            // Both timestamps use local time, while the order id above comes from UTC.
            request.OrderCreateTime = DateTime.Now;
            request.OrderFinishTime = DateTime.Now;
            request.OrderUrl = "OrderUrl";
            request.TradeStatus = "tradeStatus";
            OrderOrderPushResponse response = client.Execute(request);

            if (response == null) {
                Console.WriteLine("response null");
                return;
            }

            Console.WriteLine(response.Body);
        }

        private static void TestOrderOrderQueryRequest() {

            DefaultLorlarixClient client = new DefaultLorlarixClient(serverUrl, appKey, appSecret, sellerID, prvKey, pubKey);
            OrderOrderQueryRequest request = new OrderOrderQueryRequest(accessToken);
            request.UserId = "1000000000000000001";
            // This id is also a fresh tick count, so it never equals the id produced by an earlier
            // push run.
            request.OrderId = DateTime.UtcNow.Ticks.ToString();
            request.OrderService = "OrderService";

            OrderOrderQueryResponse response = client.Execute(request);

            if (response == null) {
                Console.WriteLine("response null");
                return;
            }

            Console.WriteLine(response.Body);
        }

        private static void TestTradePayCreateRequest() {

            // Unlike the earlier request tests, this one passes two PEM file names in place of the
            // prvKey and pubKey fields.
            DefaultLorlarixClient client = new DefaultLorlarixClient(serverUrl, appKey, appSecret, sellerID, "demo_rsa_private_key.pem", "lorlarix_rsa_public_key.pem");
            TradePayCreateRequest request = new TradePayCreateRequest(accessToken);
            request.UserId = "1000000000000000001";
            request.NotifyUrl = "NotifyUrl";
            request.TradeNo = DateTime.UtcNow.Ticks.ToString();
            request.TradeService = "TradeService";
            request.TradeName = "TradeName";
            request.TradeDesc = "TradeDesc";
            request.TotalFee = 10;
            request.ExpireTime = DateTime.Now;
            request.Attach = "Attach";
            // The encoded literal is assigned as it stands, with no decoding or building in this
            // code.
            request.TradeStr = "eyJwYXltZW50VHlwZSI6ICJ3ZWlwYXkifQ==";
            TradePayCreateResponse response = client.Execute(request);

            if (response == null)
            {
                Console.WriteLine("response null");
                return;
            }

            Console.WriteLine(response.Body);
        }


        private static void TestTradeRefundApplyRequest()
        {

            DefaultLorlarixClient client = new DefaultLorlarixClient(serverUrl, appKey, appSecret, sellerID, "demo_rsa_private_key.pem", "lorlarix_rsa_public_key.pem");
            TradeRefundApplyRequest request = new TradeRefundApplyRequest(accessToken);
            request.UserId = "1000000000000000001";
            request.NotifyUrl = "NotifyUrl";
            // The transaction id is fixed, so every run refers to the same transaction, while
            // RefundNo below is a new tick value each time.
            request.TransactionId = "bc545790-fef0-49fb-bf8d-df05decfbc31";
            request.RefundNo = DateTime.UtcNow.Ticks.ToString();
            request.TotalFee = 10;
            request.CashFee = 10;
            // All three amounts are 10, so RefundFee equals both TotalFee and CashFee here.
            request.RefundFee = 10;

            TradeRefundApplyResponse response = client.Execute(request);

            if (response == null)
            {
                Console.WriteLine("response null");
                return;
            }

            Console.WriteLine(response.Body);
        }

        private static void TestPayResultResponse()
        {
            // The response is built locally with a canned body, so this test makes no network
            // call.
            TradePayResultResponse response = new TradePayResultResponse();
            response.Body = "{\"userId\": \"1000000000000000001\", \"sign\": \"\", \"result\": \"SUCCESS\", \"tradeNo\": \"No_1434041804\", \"notifyTime\": \"20150612005659\", \"tradeService\": \"sampleService\", \"tradeCreateTime\": \"20150612005644\", \"charset\": \"UTF-8\", \"attach\": null, \"tradeName\": \"sampleTradeName\", \"sellerId\": \"YOUR_SELLER_ID\", \"tradeStatus\": \"TRADE_SUCCESS\", \"tradeDesc\": \"desc\", \"totalFee\": 0.01, \"appKey\": \"31415926\", \"timestamp\": 1434041819, \"tradeSuccessTime\": \"20150612005800\", \"paymentType\": \"alipay\", \"cashFee\": 0.01, \"settleFee\": 0.01, \"signType\": \"RSA\", \"apiVersion\": \"1.0\", \"notifyId\": \"782f07d3-f8c4-4af2-9eb7-3fd022a39d4e\"}";
            // VerifySign reads response.Parameters, so ParseFrom must run first.
            response.ParseFrom();
            // The app secret and a public key file name are passed in. Output appears only when
            // verification returns true, and a false result prints nothing.
            bool success = SecurityUtils.VerifySign(response.Parameters, appSecret, "lorlarix_rsa_public_key.pem");
            if (success)
            {
                Console.WriteLine("done?");
            }
        }

        private static void TestTradeRefundResultResponse() {
            // This test uses the refund response type but the same body as the pay result test, so
            // the two differ only in which type parses it.
            TradeRefundApplyResponse response = new TradeRefundApplyResponse();
            response.Body = "{\"userId\": \"1000000000000000001\", \"sign\": \"\", \"result\": \"SUCCESS\", \"tradeNo\": \"No_1434041804\", \"notifyTime\": \"20150612005659\", \"tradeService\": \"sampleService\", \"tradeCreateTime\": \"20150612005644\", \"charset\": \"UTF-8\", \"attach\": null, \"tradeName\": \"sampleTradeName\", \"sellerId\": \"YOUR_SELLER_ID\", \"tradeStatus\": \"TRADE_SUCCESS\", \"tradeDesc\": \"desc\", \"totalFee\": 0.01, \"appKey\": \"31415926\", \"timestamp\": 1434041819, \"tradeSuccessTime\": \"20150612005800\", \"paymentType\": \"alipay\", \"cashFee\": 0.01, \"settleFee\": 0.01, \"signType\": \"RSA\", \"apiVersion\": \"1.0\", \"notifyId\": \"782f07d3-f8c4-4af2-9eb7-3fd022a39d4e\"}";
            response.ParseFrom();
            bool success = SecurityUtils.VerifySign(response.Parameters, appSecret, "lorlarix_rsa_public_key.pem");
            if (success)
            {
                Console.WriteLine("done?");
            }
        }
    }
}
