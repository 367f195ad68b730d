using System.Collections.Generic;
using Awaiter;

namespace Nsb.Classes {
    /// <summary>
    /// The host's mail service.
    /// </summary>
    public static class CloudMail {
        /// <summary>
        /// A new, empty part on every read.
        /// </summary>
        public static SendMailPart NewSendMailPart {
            get { return new SendMailPart(); }
        }

        /// <summary>
        /// Sends the mail; Result is the service's answer ({sent: n}).
        /// </summary>
        public static void SendMailAw(Await awp, SendMailData data) {
            HostCall.PostAw(awp, "SendMail.php", data, "json");
        }
    }

    public class SendMailData {
        public string to;
        public string from;
        public string subject;
        public string content;
        /// <summary>
        /// Send one message to each address of the recipients file instead of to "to".
        /// </summary>
        public bool toAll;
        public string recipients;
        public List<SendMailPart> parts;
    }

    /// <summary>
    /// An inline part of a mail, referred to from the content as "cid:" + cid.
    /// </summary>
    public class SendMailPart {
        public string url;
        public string fileName;
        public string cid;
        public string type;
        public string base64;
    }
}
