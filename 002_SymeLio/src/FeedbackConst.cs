/*
 * Endpoint addresses for the feedback and support services, held in static fields. Every field
 * here except apiGetLoginCodeUrl and pay_appID goes through GetEffectiveFeedbackUrl once, when its
 * class is initialized, so later reads see the adjusted value.
 */
namespace SymeLio
{
    class WSIDConst
    {
        public static string pay_appID = "YOUR_PAY_APP_ID";
        public static string apiGetAccessTokenURL = CommonFunction.CommonFunction.GetEffectiveFeedbackUrl("https://api.feedback-portal.example/v3/user/client/token");
        /// <summary>
        /// This address carries {0}, and ApiDynamicBaseUrl carries {0} and {1}, so the stored
        /// string needs string.Format before use.
        /// </summary>
        public static string apiGetAliCredentialURL = CommonFunction.CommonFunction.GetEffectiveFeedbackUrl("https://api.feedback-portal.example/v1/support/oss/credential?op={0}");
        public static string ApiTicketBaseUrl = CommonFunction.CommonFunction.GetEffectiveFeedbackUrl("https://api.feedback-portal.example/v1/support/tickets");
        public static string ApiDynamicBaseUrl = CommonFunction.CommonFunction.GetEffectiveFeedbackUrl("https://api.feedback-portal.example/v1/support/forms/dynamic?channel=3&product_id={0}&lang={1}");
        /// <summary>
        /// Unlike the addresses above, this one is stored exactly as written, without
        /// GetEffectiveFeedbackUrl.
        /// </summary>
        public static string apiGetLoginCodeUrl = "https://api.feedback-portal.example/v3/user/once-login-code";
    }

    class FeedBackConst
    {
        public static string apiGetFeedbackAliCredentialURL = CommonFunction.CommonFunction.GetEffectiveFeedbackUrl("https://prod-web.feedback-portal.example/api/v1/prodweb/feedback/sts");
        public static string apiGetFeedbackLogRelateURL = CommonFunction.CommonFunction.GetEffectiveFeedbackUrl("https://prod-web.feedback-portal.example/api/v1/prodweb/feedback/log/relate");
        public static string apiFeedbackHtml5URL = CommonFunction.CommonFunction.GetEffectiveFeedbackUrl("https://wgp.feedback-portal.example/feedback/");
    }
}
