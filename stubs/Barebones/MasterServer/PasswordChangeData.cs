// Stand-in for Barebones.MasterServer.PasswordChangeData (Barebones Master Server Framework): what a
// password reset sends.
namespace Barebones.MasterServer
{
    public class PasswordChangeData
    {
        public string Email;
        public string Code;
        public string NewPassword;
    }
}
