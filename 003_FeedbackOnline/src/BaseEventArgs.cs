/*
 * Event argument types that carry an action name, and in the derived type also a JSON text, from
 * the script bridge to its event subscribers.
 */
using System;

namespace FeedbackOnline
{
    public class BaseEventArgs : EventArgs
    {
        private string action;
        public BaseEventArgs(string action)
        { 
            this.action = action;
        }

        public string Action
        { 
            get { return action; }   
        }
    }

    public class ActionEventArgs : BaseEventArgs
    {
        private string json;
        public ActionEventArgs(string action, string json) : base(action)
        { this.json = json;}

        public string Json
        {
            get { return json; }         
        }
       
    }
}
