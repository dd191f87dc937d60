/*
 * Carries the product, relate id, credentials and attachment path for one log upload.
 */
using Newtonsoft.Json;

namespace SymeLio
{
    public class FeedbackLogUploaderParams
    {
        public string pver;

        public int pid;

        public string relate_id;

        public string access_key_id;

        public string access_token;

        public string attachmentPath;
    }
}
