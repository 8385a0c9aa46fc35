// Replacement for the Twilio 4.x REST client that the code calls (NuGet serves only Twilio 8.x,
// whose client has another shape): SendMessage posts the message to Twilio's REST messages
// endpoint and reads back the answer. The endpoint's base address comes from the environment
// variable TWILIO_API_URL, Twilio's own (https://api.twilio.com) when it is not set.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Twilio
{
    public class TwilioRestClient
    {
        private readonly string _accountSid;
        private readonly string _authToken;

        public TwilioRestClient(string iAccountSid, string iAuthToken)
        {
            _accountSid = iAccountSid;
            _authToken = iAuthToken;
        }

        /// <summary>
        /// Sends a text message. An answer that Twilio gives as an error comes back in the
        /// message's RestException; a failure to reach Twilio is thrown.
        /// </summary>
        public Message SendMessage(string iFrom, string iTo, string iBody)
        {
            string baseUrl = (Environment.GetEnvironmentVariable("TWILIO_API_URL") ?? "https://api.twilio.com").TrimEnd('/');
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_accountSid + ":" + _authToken));
                NameValueCollection form = new NameValueCollection { { "From", iFrom }, { "To", iTo }, { "Body", iBody } };
                string answer;
                try
                {
                    answer = Encoding.UTF8.GetString(client.UploadValues(baseUrl + "/2010-04-01/Accounts/" + _accountSid + "/Messages.json", "POST", form));
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        answer = reader.ReadToEnd();
                    }
                }
                JObject json = JObject.Parse(answer);
                Message message = new Message { Sid = (string)json["sid"], Status = (string)json["status"], Body = (string)json["body"] };
                if (json["code"] != null && json["code"].Type != JTokenType.Null)
                {
                    message.RestException = new RestException { Code = (string)json["code"], Message = (string)json["message"], Status = (string)json["status"] };
                }
                return message;
            }
        }
    }

    public class Message
    {
        public string Sid { get; set; }

        public string Status { get; set; }

        public string Body { get; set; }

        public RestException RestException { get; set; }
    }

    public class RestException
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public string Status { get; set; }
    }
}
