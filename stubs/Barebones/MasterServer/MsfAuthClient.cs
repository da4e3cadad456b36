// Stand-in for Barebones.MasterServer.MsfAuthClient (the game's modified Barebones Master Server
// Framework): log-in, registration, e-mail confirmation and password reset. A shell until the
// master stand-in exists: every request throws NotImplementedException.
using System;
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfAuthClient
    {
        public delegate void LoginCallback(AccountInfoPacket accountInfo, string error);

        private readonly IClientSocket connection;

        public MsfAuthClient(IClientSocket connection)
        {
            this.connection = connection;
        }

        public bool IsLoggedIn { get; protected set; }

        public event Action LoggedIn;
        public event Action LoggedOut;

        public void LogIn(string username, string password, LoginCallback callback)
        {
            throw new NotImplementedException();
        }

        public void LogInAsGuest(LoginCallback callback)
        {
            throw new NotImplementedException();
        }

        public void LogOut()
        {
            throw new NotImplementedException();
        }

        public void Register(Dictionary<string, string> data, SuccessCallback callback)
        {
            throw new NotImplementedException();
        }

        public void RequestEmailConfirmationCode(SuccessCallback callback)
        {
            throw new NotImplementedException();
        }

        public void ConfirmEmail(string code, SuccessCallback callback)
        {
            throw new NotImplementedException();
        }

        public void RequestPasswordReset(string email, SuccessCallback callback)
        {
            throw new NotImplementedException();
        }

        public void ChangePassword(PasswordChangeData data, SuccessCallback callback)
        {
            throw new NotImplementedException();
        }
    }
}
