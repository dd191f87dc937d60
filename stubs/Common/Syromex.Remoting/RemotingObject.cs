// Stand-in for the Syromex remoting library (Syromex.Remoting): the "remote" object is created in this process.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Syromex.Remoting
{
    public class RemotingObject : MarshalByRefObject
    {
        public static bool RegisterClassFactory(Type type, RegistrationConnectionType connectionType)
        {
            Trace.WriteLine("Remoting factory registered: " + type.FullName);
            return true;
        }
    }

    public static class RemotingHelper
    {
        /// <summary>Makes the object here instead of in the host program exeName.</summary>
        public static object CreateRemotingInstance(string exeName, Type type, RegistrationConnectionType connectionType)
        {
            Trace.WriteLine(string.Format("Remoting instance of {0} (host {1}) made in process", type.FullName, exeName));
            return Activator.CreateInstance(type);
        }
    }
}
