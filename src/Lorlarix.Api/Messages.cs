/*
 * Maps request classes to signed form parameters and JSON replies to a flat string map for
 * signature checks. GetParameters reflects over the public fields, including AccessToken and
 * UserId from the base class, skips nulls, and derives the method name and signature type from the
 * concrete class name. The generic argument ties each request to the response type that Execute
 * creates with new(). ParseFrom must run after Body is set and before Parameters is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Lorlarix.Api {
    public abstract class LorlarixRequest<T> where T : LorlarixResponse, new() {
        protected LorlarixRequest(string accessToken) {
            AccessToken = accessToken;
        }

        /// <summary>
        /// GetFields returns only public fields, so data held in properties would not be sent.
        /// </summary>
        public string AccessToken;
        public string UserId;

        public IDictionary<string, string> GetParameters() {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (FieldInfo field in GetType().GetFields()) {
                object value = field.GetValue(this);
                if (value != null) {
                    // The first letter is lowered, so OrderCreateTime becomes orderCreateTime. A
                    // DateTime? with a value boxes as DateTime and becomes 14 digits, year through
                    // second. The invariant culture keeps decimals like 10m as "10" and 0.01m as
                    // "0.01", with a point rather than a comma.
                    parameters[char.ToLowerInvariant(field.Name[0]) + field.Name.Substring(1)] = string.Format(CultureInfo.InvariantCulture, value is DateTime ? "{0:yyyyMMddHHmmss}" : "{0}", value);
                }
            }
            // For example, OrderOrderPushRequest becomes "OrderOrderPush", then
            // "Order.Order.Push", then "order.order.push". The lookbehind stops a dot being placed
            // before the first capital. Replace removes every "Request" in the name, not just a
            // suffix.
            string method = Regex.Replace(GetType().Name.Replace("Request", ""), "(?<=.)([A-Z])", ".$1").ToLowerInvariant();
            // Written after the fields, so a field named Method would be overwritten here.
            parameters["method"] = method;
            // For example, TradePayCreateRequest gives "trade.pay.create" and is signed with RSA,
            // while order.* and account.* methods use MD5.
            parameters["signType"] = method.StartsWith("trade.") ? "RSA" : "MD5";
            return parameters;
        }
    }

    public class AccountUserProfileRequest : LorlarixRequest<AccountUserProfileResponse> {
        public AccountUserProfileRequest(string accessToken) : base(accessToken) { }
    }

    public class OrderOrderPushRequest : LorlarixRequest<OrderOrderPushResponse> {
        public OrderOrderPushRequest(string accessToken) : base(accessToken) { }
        public string OrderId;
        public string OrderService;
        public string OrderTitle;
        public string OrderShortInfo;
        public string OrderStatus;
        public DateTime? OrderCreateTime;
        public DateTime? OrderFinishTime;
        public string OrderUrl;
        public string TradeStatus;
    }

    public class OrderOrderQueryRequest : LorlarixRequest<OrderOrderQueryResponse> {
        public OrderOrderQueryRequest(string accessToken) : base(accessToken) { }
        public string OrderId;
        public string OrderService;
    }

    public class TradePayCreateRequest : LorlarixRequest<TradePayCreateResponse> {
        public TradePayCreateRequest(string accessToken) : base(accessToken) { }
        public string NotifyUrl;
        public string TradeNo;
        public string TradeService;
        public string TradeName;
        public string TradeDesc;
        public decimal? TotalFee;
        public DateTime? ExpireTime;
        public string Attach;
        public string TradeStr;
    }

    public class TradeRefundApplyRequest : LorlarixRequest<TradeRefundApplyResponse> {
        public TradeRefundApplyRequest(string accessToken) : base(accessToken) { }
        public string NotifyUrl;
        public string TransactionId;
        public string RefundNo;
        public decimal? TotalFee;
        public decimal? CashFee;
        public decimal? RefundFee;
    }

    public class LorlarixResponse {
        public string Body { get; set; }
        public IDictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// Each call replaces Parameters. The root must be a JSON object. Null members are dropped
        /// and strings are unquoted. Numbers, booleans and nested values keep their raw text, so
        /// 0.01 becomes "0.01". If a name repeats, the last value wins.
        /// </summary>
        public void ParseFrom() {
            Parameters = new Dictionary<string, string>();
            using (JsonDocument document = JsonDocument.Parse(Body)) {
                foreach (JsonProperty property in document.RootElement.EnumerateObject()) {
                    if (property.Value.ValueKind != JsonValueKind.Null) {
                        Parameters[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                    }
                }
            }
        }
    }

    public class AccountUserProfileResponse : LorlarixResponse { }
    public class OrderOrderPushResponse : LorlarixResponse { }
    public class OrderOrderQueryResponse : LorlarixResponse { }
    public class TradePayCreateResponse : LorlarixResponse { }
    public class TradeRefundApplyResponse : LorlarixResponse { }
    /// <summary>
    /// Has no request class. The tests fill its Body with a notification and parse it directly.
    /// </summary>
    public class TradePayResultResponse : LorlarixResponse { }
}
