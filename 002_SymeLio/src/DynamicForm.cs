/*
 * Data shapes for the feedback form description that the JSON deserializer fills from the server
 * reply. A DynamicForm wraps a result code and message around FormData, whose custom fields each
 * carry their own option list. DynamicFormEventArgs hands a loaded form, possibly null, to
 * completion callbacks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace SymeLio
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class DynamicFormEventArgs : EventArgs
    {
        public DynamicFormEventArgs(DynamicForm dynamicForm)
        {
            this.dynamicForm = dynamicForm;
        }

        private DynamicForm dynamicForm;

        public DynamicForm DynamicFormData
        {
            get
            {
                return this.dynamicForm;
            }
        }
    }
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class DynamicForm
    {
        public long code;
        public string msg;
        public FormData data;
    }
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class FormData
    {
        public long ticket_form_id;
        /// <summary>
        /// Starts empty, so a reply that leaves out custom_fields gives an empty list rather than
        /// null.
        /// </summary>
        public List<CustomField> custom_fields = new List<CustomField>();
    }
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CustomField
    {
        public long id;
        public string type;
        public string title;
        public string value;
        public string description;
        public long position;
        public bool required;
        public bool visible;
        public List<Option> options = new List<Option>();
    }
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class Option
    {
        public long id;
        public string name;
        public string value;
        /// <summary>
        /// The JSON key is "default", a C# keyword, so the field uses another name and this
        /// attribute maps it.
        /// </summary>
        [JsonProperty(PropertyName = "default")]
        public bool defaultValue;

        /// <summary>
        /// Anything that shows an option through ToString shows its name.
        /// </summary>
        public override string ToString()
        {
            return this.name;
        }
    }
}
