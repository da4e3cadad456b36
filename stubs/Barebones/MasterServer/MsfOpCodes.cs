// Part of the Barebones.MasterServer stand-in (Barebones Master Server Framework): the opcodes of the
// requests and messages between the stand-in's clients and MasterServerBehaviour. They travel on the
// master's own port, apart from the game's gateway opcodes.
namespace Barebones.MasterServer
{
    internal static class MsfOpCodes
    {
        public const short RegisterAccount = 20001;
        public const short LogIn = 20002;
        public const short LogInAsGuest = 20003;
        public const short RequestEmailConfirmationCode = 20004;
        public const short ConfirmEmail = 20005;
        public const short RequestPasswordReset = 20006;
        public const short ChangePassword = 20007;
        public const short GetProfileValues = 20010;
        public const short ProfileUpdate = 20011;
    }
}
