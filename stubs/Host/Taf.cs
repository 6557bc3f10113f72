// Stand-in for the pendant framework's application layer (Taf): the log-on payload of a "UAS" reflector message.
namespace DRAVEVIO.Robotics.Taf
{
    /// <summary>A user name and password, sent as the Data of the reflector message ("UAS", "Logon").</summary>
    public class LogonInfo
    {
        public LogonInfo(string user, string password)
        {
            User = user;
            Password = password;
        }

        public string User { get; }
        public string Password { get; }
    }
}
