/*
 * Bridges JSON requests into the application: WSClientFunction parses a request, raises DoneJsCall
 * with it, builds a reply and raises ResponseJsCall with that reply as JSON. Request and Response
 * are the wire shapes, serialized with Json.NET, and subscribers of both events receive
 * ActionEventArgs whose Json holds the serialized text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FeedbackOnline
{
    public delegate void StepChanged(object sender, BaseEventArgs e);
    /// <summary>
    /// COM visibility exposes the public members, including WSClientFunction and WSClientLabel, to
    /// COM callers.
    /// </summary>
    [System.Reflection.Obfuscation]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class JsCallManager
    {
        public bool WSClientLabel { get { return true; } }
        [System.Reflection.Obfuscation]
        public void WSClientFunction(string json)
        {
            var req = JsonConvert.DeserializeObject<Request>(json);
            // The request is re-serialized for the event, so subscribers get the parsed fields,
            // with params under its JSON name, rather than the raw input text.
            OnJsCallChanged(this, new ActionEventArgs(req.action, req.ToString()));
            Response rep;
            // Only the version query returns data; every other action is answered with status 200,
            // an empty message and an empty result, echoing action, session and operation.
            if (req.action.Equals("WS_APP_GET_VERSION"))
            {
                rep = new Response(200, req.action, req.session_id, req.operationName, "", new Dictionary<string, string>() { { "platform", "win" }, { "version", Application.ProductVersion }, { "client_sign", FeedbackForm.clientSign } });
            }
            else
            {
                rep = new Response(200, req.action, req.session_id, req.operationName, "", new Dictionary<string, string>() { });
            }
            
            // The reply is not returned to the caller; it reaches only ResponseJsCall subscribers.
            ResponseJsCallChanged(this, new ActionEventArgs(rep.action, rep.ToString()));

        }

        private void OnJsCallChanged(object sender, BaseEventArgs e)
        {
            DoneJsCall?.Invoke(this, e);
        }
        private void ResponseJsCallChanged(object sender, BaseEventArgs e)
        {
            ResponseJsCall?.Invoke(this, e);
        }
        public event StepChanged DoneJsCall;
        public event StepChanged ResponseJsCall;
    }

    [System.Reflection.Obfuscation]
    public class Request
    {
        public string action;
        public string mode;
        public string session_id;
        public string version;
        public string operationName;
        /// <summary>
        /// Maps the JSON key params, which is a C# keyword, onto this field.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public Dictionary<string, string> param;
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
    [System.Reflection.Obfuscation]
    public class Response
    {
        public int status;
        public string action;
        public string session_id;
        public string msg;
        public string operationName;
        public Dictionary<string, string> result;
        public Response(int status, string action, string session_id, string operationName, string msg, Dictionary<string, string> result)
        {
            this.status = status;
            this.action = action;
            this.session_id = session_id;
            this.msg = msg;
            this.result = result;
            this.operationName = operationName;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }
    }
}
