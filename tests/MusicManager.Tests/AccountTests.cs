/*
 * Tests AuthorizationHelper's account status rules in two setups: against an account service
 * started in this process on a free loopback port that refuses every call, and against an address
 * where nothing listens. A last test checks the shape of the licence key. The constructor loads
 * the program's files and keeps the five account settings the tests may change. Dispose stops the
 * server, puts those settings back and saves them. Each test checks that nothing logs in, that
 * CustomerId stays 0 and that the trial flag is left as it was set.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using Xunit;
using MM = global::MusicManager.MusicManager;

namespace MusicManager.Tests
{
    /// <summary>
    /// AuthorizationHelper's status rules against the refusing stand-in account service (the stand-in server,
    /// started in this process by the test on a free port and stopped afterwards) and with no server; the licence key's shape.
    /// The account settings the tests change are put back.
    /// </summary>
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// Used both as the login name and as the source of the 128-byte key that encrypts the
        /// password passed to ReLogin.
        /// </summary>
        private const string User = "someone@example.com";

        /// <summary>
        /// Kept so that Dispose can restore them, which keeps a test's service address or trial
        /// flag out of the next test and out of the saved settings.
        /// </summary>
        private readonly string SavedUrl;
        private readonly string SavedUser;
        private readonly string SavedPassword;
        private readonly long SavedCustomerId;
        private readonly bool SavedTrialExpired;

        public AccountTests()
        {
            TestProgram.LoadSysFiles();
            SavedUrl = MM.Settings.pDB.WebServiceUrl;
            SavedUser = MM.Settings.pDB.Username;
            SavedPassword = MM.Settings.pDB.Password;
            SavedCustomerId = MM.Settings.pDB.CustomerId;
            SavedTrialExpired = MM.Settings.pDB.TrialExpired;
        }

        public void Dispose()
        {
            global::StandInServer.Program.Stop();
            MM.Settings.pDB.WebServiceUrl = SavedUrl;
            MM.Settings.pDB.Username = SavedUser;
            MM.Settings.pDB.Password = SavedPassword;
            MM.Settings.pDB.CustomerId = SavedCustomerId;
            MM.Settings.pDB.TrialExpired = SavedTrialExpired;
            MM.Settings.Save();
        }

        [Fact]
        public void StartRunIsRefusedNotLoggedInAndKeepsTheTrialFlag()
        {
            MM.Settings.pDB.WebServiceUrl = StartRefusingService();
            MM.Settings.pDB.TrialExpired = true;
            AuthorizationHelper helper = new AuthorizationHelper(null);

            helper.RunWorkerAsync();
            // Polls every 100 ms, up to 600 times (60 s in all); the IsBusy assertion that follows
            // fails the test if the worker never finished.
            for (int i = 0; i < 600 && helper.IsBusy; i++) { Thread.Sleep(100); }

            Assert.False(helper.IsBusy);
            // A refusal still counts as an answer, so the service is marked active and a server
            // time is recorded.
            Assert.True(helper.pWebServiceActive);
            Assert.NotEqual(DateTime.MinValue, helper.pServerTime);
            Assert.True(AuthorizationHelper.LoginStatus_Error(helper.pInitialResult.S));
            Assert.False(helper.LoggedIn());
            Assert.Equal(0, MM.Settings.pDB.CustomerId);
            Assert.True(MM.Settings.pDB.TrialExpired);
            // The helper's own trial answer is false even though the stored flag stays true; the
            // test pins that difference.
            Assert.False(helper.GetTrialExpired(true));
        }

        [Fact]
        public void LoginFormCallsAreRefused()
        {
            MM.Settings.pDB.WebServiceUrl = StartRefusingService();
            MM.Settings.pDB.TrialExpired = true;
            AuthorizationHelper helper = new AuthorizationHelper(null);

            // Unlike RunWorkerAsync, ReLogin runs on this thread, so the results can be asserted
            // at once.
            helper.ReLogin(User, Cryptography.Cryption.Encrypt("secret", Helper.Get128Bytes(User)));

            Assert.True(helper.pWebServiceActive);
            Assert.True(AuthorizationHelper.LoginStatus_NotRegistered(helper.pInitialResult.S));
            Assert.False(string.IsNullOrEmpty(helper.pInitialResult.EM));
            Assert.False(helper.LoggedIn());
            Assert.Equal(0, MM.Settings.pDB.CustomerId);
            Assert.True(MM.Settings.pDB.TrialExpired);

            Assert.True(AuthorizationHelper.RetrievePasswordStatus_Error(helper.RetrievePassword(User).S));
            Assert.True(AuthorizationHelper.ChangePasswordStatus_Error(helper.ChangePassword("old", "new").S));
            // A null result becomes an empty array, so one assertion covers both null and empty.
            Assert.Empty(helper.GetReleasesHistory(5155) ?? new MMService.RI[0]);
            // Refused password and release calls leave the service still marked active.
            Assert.True(helper.pWebServiceActive);
        }

        [Fact]
        public void UnreachableServiceTakesTheOfflineBranch()
        {
            // FreePort has already released the port, so nothing listens on it and every call
            // fails to connect.
            MM.Settings.pDB.WebServiceUrl = "http://127.0.0.1:" + FreePort() + "/MMService.asmx";
            AuthorizationHelper helper = new AuthorizationHelper(null);

            helper.ReLogin(User, Cryptography.Cryption.Encrypt("secret", Helper.Get128Bytes(User)));

            Assert.False(helper.pWebServiceActive);
            Assert.True(AuthorizationHelper.LoginStatus_Error(helper.pInitialResult.S));
            Assert.Equal(DateTime.MinValue, helper.pServerTime);
            Assert.False(helper.LoggedIn());
            // Unlike the refused case, the failed connection reaches the caller as a WebException.
            Assert.Throws<WebException>(() => helper.GetReleasesHistory(5155));
        }

        [Fact]
        public void LicenseKeyIsTaggedPartsInTheirOrder()
        {
            string key = LicenseKeyGenerator.GenerateLicenseKey();

            Assert.True(key.Length >= 10, key);
            // Each tag letter with its bracketed text, which has no ']', appears at most once and
            // only in the order B W M H P F R N X S; any tag may be left out. For example,
            // "B[abc]M[de]" (11 characters) matches, but "M[de]B[abc]" fails on the order.
            Assert.Matches(@"^(B\[[^\]]*\])?(W\[[^\]]*\])?(M\[[^\]]*\])?(H\[[^\]]*\])?(P\[[^\]]*\])?(F\[[^\]]*\])?(R\[[^\]]*\])?(N\[[^\]]*\])?(X\[[^\]]*\])?(S\[[^\]]*\])?$", key);
        }

        /// <summary>The stand-in server (stubs/Server) in this process, on a free port of 127.0.0.1: its account service's address.</summary>
        private static string StartRefusingService()
        {
            int port = FreePort();
            global::StandInServer.Program.Start(port, 1);
            return "http://127.0.0.1:" + port + "/MMService.asmx";
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; it is read after Start and the listener is
            // stopped so the service can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
