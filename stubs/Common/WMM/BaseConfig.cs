// Stand-in for the WMM configuration library (WMM.Configuration.BaseConfig): holds the connection settings in memory.
namespace WMM.Configuration
{
    public class BaseConfig
    {
        public static BaseConfig Instance { get; } = new BaseConfig();

        public ConnectConfig Connect { get; } = new ConnectConfig();
    }

    public class ConnectConfig
    {
        public string ProductName { get; set; }

        public string LogFilePath { get; set; }
    }
}
