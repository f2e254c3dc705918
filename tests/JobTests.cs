/*
 * Runs jobs of the testJson program against the stub server and matches their printed output, and
 * also checks signing directly. The static constructor sets LORLARIX_SERVER_URL and starts the
 * server once, before any test in the class runs. Run redirects Console output to a StringWriter
 * and invokes a non-public static method by name through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using Lorlarix.Api;
using Lorlarix.Stubs;
using Xunit;

namespace Lorlarix.Tests {
    public class JobTests {
        private const string ServerUrl = "http://127.0.0.1:30012";

        static JobTests() {
            Environment.SetEnvironmentVariable("LORLARIX_SERVER_URL", ServerUrl);
            LorlarixServer.Start(ServerUrl, "YOUR_APP_SECRET");
        }

        private static string Run(string job) {
            StringWriter output = new StringWriter();
            // SetOut is process-wide and is not restored. Under xUnit's defaults, tests in one
            // class run one at a time.
            Console.SetOut(output);
            Type.GetType("testJson.Program, testJson").GetMethod(job, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            return output.ToString();
        }

        /// <summary>
        /// The 14 digits come from the DateTime format and "10" from invariant decimal formatting.
        /// The refund always fails because the stub marks trade.refund.apply as FAIL.
        /// </summary>
        [Theory]
        [InlineData("TestAccountUserProfileRequest", "YOUR_ACCESS_TOKEN.*SUCCESS")]
        [InlineData("TestOrderOrderPushRequest", "orderCreateTime\":\"\\d{14}\".*SUCCESS")]
        [InlineData("TestOrderOrderQueryRequest", "FAIL")]
        [InlineData("TestTradePayCreateRequest", "totalFee\":\"10\".*WAIT_BUYER_PAY.*SUCCESS")]
        [InlineData("TestTradeRefundApplyRequest", "FAIL")]
        public void JobPrintsTheSignedAnswer(string job, string pattern) {
            Assert.Matches(pattern, Run(job));
        }

        [Fact]
        public void NotificationVerifiesOnlyWithItsOwnSign() {
            Assert.DoesNotContain("done?", Run("TestPayResultResponse") + Run("TestTradeRefundResultResponse"));
            TradePayResultResponse response = new TradePayResultResponse();
            // The number 0.01 stays "0.01", attach is dropped as null, and signType RSA selects
            // the PEM keys that the stub's Start creates.
            response.Body = "{\"totalFee\":0.01,\"attach\":null,\"signType\":\"RSA\"}";
            response.ParseFrom();
            response.Parameters["sign"] = SecurityUtils.Sign(response.Parameters, "", "lorlarix_rsa_private_key.pem");
            Assert.True(SecurityUtils.VerifySign(response.Parameters, "", "lorlarix_rsa_public_key.pem"));
            // Altering any signed value after signing must break verification.
            response.Parameters["totalFee"] = "0.02";
            Assert.False(SecurityUtils.VerifySign(response.Parameters, "", "lorlarix_rsa_public_key.pem"));
        }

        [Fact]
        public void ClientGivesNullForAWrongSecretOrNoServer() {
            // The stub signs its MD5 reply with a different secret, so the client's check fails
            // and it returns null.
            Assert.Null(new DefaultLorlarixClient(ServerUrl, "", "wrong", "", "", "").Execute(new AccountUserProfileRequest("")));
            // Nothing listens on port 1, so the refused connection surfaces as an
            // AggregateException and the client returns null.
            Assert.Null(new DefaultLorlarixClient("http://127.0.0.1:1", "", "", "", "", "").Execute(new AccountUserProfileRequest("")));
        }
    }
}
