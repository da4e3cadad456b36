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
        public const short FillServerProfile = 20012;
        public const short ServerProfileUpdate = 20013;
        public const short FindGames = 20020;
        public const short RequestSpawn = 20021;
        public const short SpawnStatusChange = 20022;
        public const short GetFinalizationData = 20023;
        public const short FinalizeSpawn = 20024;
        public const short RegisterRoom = 20025;
        public const short GetRoomAccess = 20026;
    }
}
