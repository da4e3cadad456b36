// Stand-in for Barebones.MasterServer.MsfAuthClient (the game's modified Barebones Master Server
// Framework): log-in, registration, e-mail confirmation and password reset, answered by the
// MasterServerBehaviour at the other end of the connection. A log-in lasts as long as the connection:
// LogOut drops it (ConnectionToMaster makes it again, and Disconnected fires), and so does a lost
// connection.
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
            connection.Disconnected += () => IsLoggedIn = false;
        }

        public bool IsLoggedIn { get; protected set; }

        public event Action LoggedIn;
        public event Action LoggedOut;

        /// <summary>
        /// Sends the username and password as plain values; Barebones first gets an AES key from
        /// the master and sends the credentials encrypted.
        /// </summary>
        public void LogIn(string username, string password, LoginCallback callback)
        {
            SendLogIn(MsfOpCodes.LogIn, new ValuesPacket(username, password), callback);
        }

        public void LogInAsGuest(LoginCallback callback)
        {
            SendLogIn(MsfOpCodes.LogInAsGuest, new ValuesPacket(), callback);
        }

        private void SendLogIn(short opCode, ValuesPacket packet, LoginCallback callback)
        {
            connection.SendMessage(opCode, packet, (status, response) =>
            {
                string error = ErrorOf(status, response);
                if (error != null)
                {
                    callback(null, error);
                    return;
                }
                AccountInfoPacket info = response.Deserialize(new AccountInfoPacket());
                IsLoggedIn = true;
                if (LoggedIn != null)
                {
                    LoggedIn();
                }
                callback(info, null);
            });
        }

        public void LogOut()
        {
            if (IsLoggedIn)
            {
                IsLoggedIn = false;
                connection.Disconnect();
            }
            if (LoggedOut != null)
            {
                LoggedOut();
            }
        }

        public void Register(Dictionary<string, string> data, SuccessCallback callback)
        {
            string username, password, email;
            data.TryGetValue("username", out username);
            data.TryGetValue("password", out password);
            data.TryGetValue("email", out email);
            Send(MsfOpCodes.RegisterAccount, new ValuesPacket(username, password, email), callback);
        }

        public void RequestEmailConfirmationCode(SuccessCallback callback)
        {
            Send(MsfOpCodes.RequestEmailConfirmationCode, new ValuesPacket(), callback);
        }

        public void ConfirmEmail(string code, SuccessCallback callback)
        {
            Send(MsfOpCodes.ConfirmEmail, new ValuesPacket(code), callback);
        }

        public void RequestPasswordReset(string email, SuccessCallback callback)
        {
            Send(MsfOpCodes.RequestPasswordReset, new ValuesPacket(email), callback);
        }

        public void ChangePassword(PasswordChangeData data, SuccessCallback callback)
        {
            Send(MsfOpCodes.ChangePassword, new ValuesPacket(data.Email, data.Code, data.NewPassword), callback);
        }

        private void Send(short opCode, ValuesPacket packet, SuccessCallback callback)
        {
            connection.SendMessage(opCode, packet, (status, response) =>
            {
                string error = ErrorOf(status, response);
                callback(error == null, error);
            });
        }

        internal static string ErrorOf(ResponseStatus status, IIncommingMessage response)
        {
            if (status == ResponseStatus.Success)
            {
                return null;
            }
            string text = response.AsString();
            return string.IsNullOrEmpty(text) ? status.ToString() : text;
        }
    }
}
