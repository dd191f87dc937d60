/*
 * Describes a support ticket as JSON for the ticket API. Ticket gathers the user's text, product
 * fields and attachment list, and ToString serialises the whole object with Json.NET.
 * TicketAttachment describes one file already in object storage. SubmitTicketEventArgs tells a
 * submit callback whether the ticket went up.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace SymeLio
{
    /// <summary>
    /// A support ticket as the ticket API takes it: the user's text, the product, and the
    /// attachments already uploaded to object storage.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class Ticket
    {
        /// <summary>
        /// Json.NET writes these public fields under exactly these names, such as product_id, so
        /// renaming one changes the JSON the API receives.
        /// </summary>
        public string title;
        public string content;
        public string email;
        public string name;
        public int product_id;
        public string product_version;
        /// <summary>
        /// Starts empty, so the JSON always has an attachments array; with nothing added its count
        /// is 0, which the tests check.
        /// </summary>
        public List<TicketAttachment> attachments = new List<TicketAttachment>();

        public Ticket(string title, string content, string email, string name, int productId, string productVersion)
        {
            this.title = title;
            this.content = content;
            this.email = email;
            this.name = name;
            this.product_id = productId;
            this.product_version = productVersion;
        }

        /// <summary>
        /// fileName is stored in the attachment's name field.
        /// </summary>
        public void AddAttachment(string key, string fileName, long size, string type, string url, string region, string bucket)
        {
            attachments.Add(new TicketAttachment { key = key, name = fileName, size = size, type = type, url = url, region = region, bucket = bucket });
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class TicketAttachment
    {
        public string key;
        public string name;
        public long size;
        public string type;
        public string url;
        public string region;
        public string bucket;
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class SubmitTicketEventArgs : EventArgs
    {
        public SubmitTicketEventArgs(bool success)
        {
            this.Success = success;
        }

        public bool Success { get; }
    }
}
