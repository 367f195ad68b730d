using System;
using System.Runtime.CompilerServices;
using System.Serialization;
using Awaiter;

namespace Nsb.Classes {
    /// <summary>
    /// Blob storage on the host, addressed by partition and row key: JSON values or plain text.
    /// The calls are static so that both subclasses and other classes can use them as method groups.
    /// </summary>
    public class FileBlobBase {
        public static string Password;

        /// <summary>
        /// Result: the stored JSON value.
        /// </summary>
        public static void RetrieveBlobAw(Await awp, string partitionKey, string rowKey) {
            HostCall.PostAw(awp, "FileBlob.php", Request("retrieve", partitionKey, rowKey, "json", null), "json");
        }

        public static void StoreBlobAw(Await awp, string partitionKey, string rowKey, object data) {
            HostCall.PostAw(awp, "FileBlob.php", Request("store", partitionKey, rowKey, "json", Json.Stringify(data)), "json");
        }

        /// <summary>
        /// Result: the stored text.
        /// </summary>
        public static void RetrieveBlobStringAw(Await awp, string partitionKey, string rowKey) {
            HostCall.PostAw(awp, "FileBlob.php", Request("retrieve", partitionKey, rowKey, "text", null), "text");
        }

        [AlternateSignature]
        public static extern void StoreBlobStringAw(Await awp, StoreParams sp);

        public static void StoreBlobStringAw(Await awp, string partitionKey, string rowKey, string content) {
            if ((bool)Script.Literal("typeof {0} !== 'string'", partitionKey)) {
                StoreParams sp = (StoreParams)(object)partitionKey;
                partitionKey = sp.partitionKey;
                rowKey = sp.rowKey;
                content = sp.content;
            }
            HostCall.PostAw(awp, "FileBlob.php", Request("store", partitionKey, rowKey, "text", content), "json");
        }

        /// <summary>
        /// RetrieveBlobAw with the keys that cfg sets on a BlobTransfer.
        /// </summary>
        public static void GetBlobAw(Await awp, Action<BlobTransfer> cfg) {
            BlobTransfer bt = new BlobTransfer();
            cfg(bt);
            RetrieveBlobAw(awp, bt.partitionKey, bt.rowKey);
        }

        /// <summary>
        /// StoreBlobAw of data with the keys that cfg sets on a BlobTransfer.
        /// </summary>
        public static void PutBlobAw(Await awp, object data, Action<BlobTransfer> cfg) {
            BlobTransfer bt = new BlobTransfer();
            cfg(bt);
            StoreBlobAw(awp, bt.partitionKey, bt.rowKey, data);
        }

        static Dictionary Request(string op, string partitionKey, string rowKey, string type, string content) {
            Dictionary rq = new Dictionary("op", op, "partitionKey", partitionKey, "rowKey", rowKey, "type", type,
                "password", Password);
            if (content != null)
                rq["content"] = content;
            return rq;
        }
    }

    public class StoreParams {
        public string partitionKey;
        public string rowKey;
        public string content;
    }

    public class BlobTransfer {
        public string partitionKey;
        public string rowKey;
    }
}
