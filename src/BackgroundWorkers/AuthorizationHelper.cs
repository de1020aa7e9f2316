/*
 * Runs client login, registration and trial-expiry tracking against the MMService web service on a
 * BackgroundWorker thread, then polls the session status until the session ends or the worker
 * exits. OnDoWork fixes the order: internet check, SetServerTime, Login, AutoRegister if
 * Service.LN reported LS.NR, then MonitorLoginStatus. InitialResult, SubsequentResult, ServerTime
 * and WebServiceActive are the shared state that every web call updates and that LoggedIn and
 * GetTrialExpired read. Each service call is preceded by SetHeader, whose key string is built from
 * that call's own arguments. Static helpers turn status enums into booleans and read localized
 * labels from SettingsDatabase.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Threading;

using Microsoft.Win32;

using MusicManager.MMService;

using MusicManager.Classes;

namespace MusicManager.BackgroundWorkers
{
  partial class AuthorizationHelper : BackgroundWorker
  {
    internal DateTime pServerTime
    {
      get
      {
        return ServerTime;
      }
      set
      {
        ServerTime = value;
      }
    }

    /// <summary>
    /// Concatenates CustomerId and Username, e.g. 42 and "bob" give "42bob". It returns an empty
    /// string unless the username is non-empty and the id is positive, and also when reading
    /// settings throws.
    /// </summary>
    internal string pEncryptionKey
    {
      get
      {
        try
        {
          if (!string.IsNullOrEmpty(MusicManager.Settings.pDB.Username)
            && (MusicManager.Settings.pDB.CustomerId > 0))
          {
            return MusicManager.Settings.pDB.CustomerId.ToString() + MusicManager.Settings.pDB.Username;
          }
        }
        catch (Exception e)
        {
          Logger.LogException("5dc22a07-5380-4dbf-8dd0-f767945080b3", e);
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// True while ReLogin or Register are replacing stored credentials.
    /// </summary>
    internal bool pReloginInProgress
    {
      get
      {
        return ReloginInProgress;
      }
    }

    /// <summary>
    /// Set true after any successful web call and false after any WebException, so it reflects only
    /// the most recent call.
    /// </summary>
    internal bool pWebServiceActive
    {
      get
      {
        return WebServiceActive;
      }
    }

    internal string pProductVersion
    {
      get
      {
        return ProductVersion.ToString();
      }
      set
      {
        try
        {
          ProductVersion = Convert.ToInt32(value.Replace(".", string.Empty));
        }
        catch (Exception e)
        {
          Logger.LogException("cf007ef1-b407-45a5-ad56-82898a93aa22", e);
        }
      }
    }

    internal LRN pInitialResult
    {
      get
      {
        return InitialResult;
      }
    }

    internal ILR pSubsequentResult
    {
      get
      {
        return SubsequentResult;
      }
    }
    #region Main

    /// <summary>
    /// Points the proxy at the stored URL and seeds pessimistic statuses (LS.E and ILS.NR), so
    /// LoggedIn stays false until a login succeeds. Exceptions are only logged, so the object can
    /// be left partly set up.
    /// </summary>
    internal AuthorizationHelper(MusicManager mm)
    {
      try
      {
        MM = mm;
        Service.Url = MusicManager.Settings.pDB.WebServiceUrl;
        WorkerSupportsCancellation = true;
        WorkerReportsProgress = true;

        InitialResult.S = LoginStatus_Error();
        SubsequentResult.S = IsLoggedInStatus_NotRegistered();
      }
      catch (Exception e)
      {
        Logger.LogException("f73d3ba8-22e1-4128-8e22-6fee62c89ed5", e);
      }
    }

    /// <summary>
    /// Any early return or break in MonitorLoginStatus ends the work; with no internet connection
    /// the worker exits without touching the service.
    /// </summary>
    protected override void OnDoWork(DoWorkEventArgs e)
    {
      try
      {
        if (!Helper.ConnectedToInternet(false))
        {
          return;
        }

        SetServerTime();

        // An earlier run already holds a valid session, so only polling resumes and no new Login
        // is sent.
        if (LoggedIn())
        {
          MonitorLoginStatus();
          return;
        }

        InitialResult = Login();

        // LS.NR comes either from the server or from Login itself when no credentials are stored;
        // AutoRegister may replace InitialResult with a second Login.
        if (LoginStatus_NotRegistered(InitialResult.S))
        {
          AutoRegister();
        }

        if (LoginSucceded(InitialResult.S))
        {
          // Passing true makes the flag follow the web result only, so a successful login can also
          // clear a previously stored expiry.
          SetTrialExpired(GetTrialExpired(true));

          // The progress value is unused here; the event only signals that a login completed.
          ReportProgress(0);

          MonitorLoginStatus();
        }
      }
      catch (Exception e1)
      {
        Logger.LogException("2b8bbc57-6668-4344-b224-4efe3a46cf47", e1);
      }
    }

    /// <summary>
    /// With webServiceOnly the answer comes only from InitialResult (LS.TE or LS.TEUA). Otherwise
    /// it is ORed with the settings flag and the registry value, and any true answer is written
    /// back through SetTrialExpired, so once any source is true the result stays true. Any
    /// exception returns true.
    /// </summary>
    internal bool GetTrialExpired(bool webServiceOnly)
    {
      try
      {
        bool result = (InitialResult != null)
          && (LoginStatus_TrialExpired(InitialResult.S)
          || LoginStatus_TrialExpiredUpdateAvailable(InitialResult.S));

        if (webServiceOnly)
        {
          return result;
        }

        // Opening read-only and creating the key when it is absent means even a read can create
        // the application key under HKCU.
        RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\IxlaNex\\MusicManager", false);

        if (rk == null)
        {
          rk = Registry.CurrentUser.CreateSubKey("Software\\IxlaNex\\MusicManager");
        }

        // A missing value defaults to false; a value that Convert.ToBoolean cannot parse throws
        // and makes the method return true.
        bool rkValue = Convert.ToBoolean(rk.GetValue(GetLabel(143), false));

        if (result || MusicManager.Settings.pDB.TrialExpired || rkValue)
        {
          SetTrialExpired(true);
        }

        return (result || MusicManager.Settings.pDB.TrialExpired) ? true : rkValue;
      }
      catch (Exception e)
      {
        Logger.LogException("a8533b8e-0730-483d-bdde-ae21ab76fbd1", e);
      }
      return true;
    }

    /// <summary>
    /// Keeps the settings flag and the registry value in step: true writes the value if it is not
    /// already true, false deletes it. When the key is missing and value is false, nothing needs
    /// deleting, so the key is not created.
    /// </summary>
    internal void SetTrialExpired(bool value)
    {
      try
      {
        MusicManager.Settings.pDB.TrialExpired = value;

        RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\IxlaNex\\MusicManager", true);

        if (rk == null)
        {
          if (!value)
          {
            return;
          }

          rk = Registry.CurrentUser.CreateSubKey("Software\\IxlaNex\\MusicManager");
        }

        if (value)
        {
          if (!Convert.ToBoolean(rk.GetValue(GetLabel(143), false)))
          {
            rk.SetValue(GetLabel(143), value);
          }
        }
        else
        {
          rk.DeleteValue(GetLabel(143), false);
        }
      }
      catch (Exception e)
      {
        Logger.LogException("ef5f1c73-0efd-4388-b941-6ef68878f86a", e);
      }
    }

    /// <summary>
    /// Swaps in the given credentials, with CustomerId reset to 0, and tries Login. If the login
    /// does not succeed and credentials were stored before, the earlier id, username and password
    /// are restored; if none were stored, the new ones stay. ReloginInProgress is cleared at the
    /// end because both blocks catch their exceptions.
    /// </summary>
    internal void ReLogin(string userName, string password)
    {
      ReloginInProgress = true;

      bool relogin = false;
      bool oldCredentials = MusicManager.Settings.HasCredentials();
      long oldCustomerId = 0;
      string oldUserName = string.Empty;
      string oldPassword = string.Empty;

      try
      {
        oldCustomerId = MusicManager.Settings.pDB.CustomerId;
        oldUserName = MusicManager.Settings.pDB.Username;
        // Captured before anything is overwritten so the second block can put the old credentials
        // back.
        oldPassword = MusicManager.Settings.GetPassword(false);

        MusicManager.Settings.pDB.CustomerId = 0;
        MusicManager.Settings.pDB.Username = userName;
        MusicManager.Settings.SetPassword(password, true);

        InitialResult = Login();
        if (LoginSucceded(InitialResult.S))
        {
          SetTrialExpired(GetTrialExpired(true));
          relogin = true;
        }
      }
      catch (Exception e)
      {
        Logger.LogException("f8159ddb-42a4-49bb-b38f-0708f109abed", e);
      }

      try
      {
        if (!relogin)
        {
          if (oldCredentials)
          {
            MusicManager.Settings.pDB.CustomerId = oldCustomerId;
            MusicManager.Settings.pDB.Username = oldUserName;
            MusicManager.Settings.SetPassword(oldPassword, false);
          }
        }
      }
      catch (Exception e)
      {
        Logger.LogException("bc5404bf-800f-4d84-94b6-510cc7552dbc", e);
      }

      ReloginInProgress = false;
    }

    /// <summary>
    /// Reads the registry value named by label 137 and decrypts it with bytes derived from
    /// MusicManager.ClassName, the same key SetRegisteredUserName uses. A missing value, or any
    /// failure, gives an empty string.
    /// </summary>
    internal string GetRegisteredUserName()
    {
      try
      {
        RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\IxlaNex\\MusicManager", false);

        if (rk == null)
        {
          rk = Registry.CurrentUser.CreateSubKey("Software\\IxlaNex\\MusicManager");
        }

        string encryptedUserName = (string)rk.GetValue(GetLabel(137), string.Empty);

        if (encryptedUserName != string.Empty)
        {
          return Cryptography.Cryption.Decrypt(encryptedUserName, Helper.Get128Bytes(MusicManager.ClassName));
        }
      }
      catch (Exception e)
      {
        Logger.LogException("99b85022-2e27-45a2-a13a-e8fd43d62639", e);
      }
      return string.Empty;
    }

    /// <summary>
    /// Null or empty names are ignored, so an existing stored name is never cleared here.
    /// </summary>
    internal void SetRegisteredUserName(string userName)
    {
      try
      {
        if (string.IsNullOrEmpty(userName))
        {
          return;
        }

        RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\IxlaNex\\MusicManager", true);

        if (rk == null)
        {
          rk = Registry.CurrentUser.CreateSubKey("Software\\IxlaNex\\MusicManager");
        }

        rk.SetValue(GetLabel(137), Cryptography.Cryption.Encrypt(userName, Helper.Get128Bytes(MusicManager.ClassName)));
      }
      catch (Exception e)
      {
        Logger.LogException("24e02972-733f-4815-b39b-ee3dbbbd2d96", e);
      }
    }

    /// <summary>
    /// Needs every condition at once: a connection, an active service on the last call, stored
    /// credentials, an initial status other than LS.E, LS.NA, LS.NR or LS.VNS, and a latest poll of
    /// ILS.LI or ILS.LIUL. Note that LoginSucceded accepts LS.VNS but this method rejects it.
    /// </summary>
    internal bool LoggedIn()
    {
      try
      {
        return Helper.ConnectedToInternet(false)
          && WebServiceActive
          && MusicManager.Settings.HasCredentials()
          && !LoginStatus_Error(InitialResult.S)
          && !LoginStatus_NotAuthorized(InitialResult.S)
          && !LoginStatus_NotRegistered(InitialResult.S)
          && !LoginStatus_VersionNotSupported(InitialResult.S)
          && (IsLoggedInStatus_LoggedIn(SubsequentResult.S)
          || (IsLoggedInStatus_LoggedInUploadLogs(SubsequentResult.S)));
      }
      catch (Exception e)
      {
        Logger.LogException("d62545bf-77d2-496a-a8f4-bc69f7fa05a8", e);
      }
      return false;
    }

    /// <summary>
    /// When the user answers Yes, it opens the purchase page with the string
    /// "1@#%#@&lt;CustomerId&gt;@#%#@&lt;WebServiceUrl&gt;", encrypted with the ClassName-derived
    /// bytes, then shows a follow-up notice.
    /// </summary>
    internal void TrialExpiredNotify()
    {
      try
      {
        if (CustomMessageBox.Show(GetLabel(1), GetLabel(0),
          MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
        {
          Helper.OpenPurchasePage(Cryptography.Cryption.Encrypt(1 + "@#%#@" + MusicManager.Settings.pDB.CustomerId
            + "@#%#@" + MusicManager.Settings.pDB.WebServiceUrl,
            Helper.Get128Bytes(MusicManager.ClassName)));

          CustomMessageBox.Show(GetLabel(100), GetLabel(141),
            MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
      catch (Exception e)
      {
        Logger.LogException("172bdd5f-362a-407c-988d-3b87651bf4af", e);
      }
    }

    /// <summary>
    /// On WebException the result stays a fresh RPR with only the service flag cleared; any other
    /// exception sets the error status and copies the exception message into EM.
    /// </summary>
    internal RPR RetrievePassword(string userName)
    {
      RPR result = new RPR();
      try
      {
        try
        {
          SetHeader(userName);
          result = Service.RP(userName);
          WebServiceActive = true;
        }
        catch (WebException)
        {
          WebServiceActive = false;
        }
      }
      catch (Exception e)
      {
        result.S = RetrievePasswordStatus_Error();
        result.EM = e.Message;
        Logger.LogException("06e2df92-c477-4f5e-8ac0-05c7fe43cffb", e);
      }
      return result;
    }

    /// <summary>
    /// The header key joins CustomerId, the old password and the new password in the same order as
    /// the Service.CP arguments.
    /// </summary>
    internal CPR ChangePassword(string oldPassword, string newPassword)
    {
      CPR result = new CPR();
      try
      {
        try
        {
          SetHeader(MusicManager.Settings.pDB.CustomerId + oldPassword + newPassword);
          result = Service.CP(MusicManager.Settings.pDB.CustomerId, oldPassword, newPassword);
          WebServiceActive = true;
        }
        catch (WebException)
        {
          WebServiceActive = false;
        }
      }
      catch (Exception e)
      {
        result.S = CPS.E;
        result.EM = e.Message;
        Logger.LogException("3dd7132f-4bf8-4796-942f-09b94f4fa01e", e);
      }
      return result;
    }

    /// <summary>
    /// Unlike the other calls, a WebException is passed on to the caller after the flag is cleared,
    /// and other exceptions are not caught, so callers must handle failures.
    /// </summary>
    internal RI[] GetReleasesHistory(int startFromVersion)
    {
      RI[] result = new RI[0];
      try
      {
        SetHeader(startFromVersion.ToString());
        result = Service.GRH(startFromVersion);
        WebServiceActive = true;
      }
      catch (WebException e)
      {
        WebServiceActive = false;
        throw e;
      }
      return result;
    }

    /// <summary>
    /// Repeats the lower-cased input until it is at least as long as the result array, UTF-32
    /// encodes it (four bytes per character, little-endian) and keeps the first result.Length
    /// bytes. With input "ab" and a length of 8 the bytes are 'a',0,0,0,'b',0,0,0. An empty input
    /// falls back to Paths.ProgramFilesBin.
    /// </summary>
    internal static byte[] GetFake128Bytes(string input)
    {
      byte[] result = new byte[Helper.CryptionZero];

      if (string.IsNullOrEmpty(input))
      {
        input = Paths.ProgramFilesBin;
      }

      try
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder(result.Length);
        while (sb.Length < result.Length)
        {
          sb.Append(input.ToLower());
        }
        byte[] bytes = System.Text.Encoding.UTF32.GetBytes(sb.ToString());

        for (int i = 0; i < result.Length; ++i)
        {
          result[i] = bytes[i];
        }
      }
      catch (Exception e)
      {
        Logger.LogException("786248bc-9553-41e8-b345-d33e0b4e46ac", e);
      }
      return result;
    }

    /// <summary>
    /// Runs UploadLogs on a pool thread so callers such as RegisterImpl's finally block do not wait
    /// for the upload.
    /// </summary>
    internal void LaunchUploadLogsThread()
    {
      try
      {
        ThreadPool.QueueUserWorkItem(UploadLogs);
      }
      catch (Exception e)
      {
        Logger.LogException("ab27b8e7-509f-4571-8898-f798de4823b0", e);
      }
    }

    /// <summary>
    /// Five statuses count as a completed login, including the two expired-trial statuses and
    /// LS.VNS; only a success triggers the credential update in Login and the polling setup in
    /// OnDoWork.
    /// </summary>
    static bool LoginSucceded(LS status)
    {
      return LoginStatus_Authorized(status)
        || LoginStatus_TrialExpired(status)
        || LoginStatus_AuthorizedUpdateAvailable(status)
        || LoginStatus_TrialExpiredUpdateAvailable(status)
        || LoginStatus_VersionNotSupported(status);
    }

    /// <summary>
    /// A failed call sets ServerTime to DateTime.MinValue; MonitorLoginStatus later adds minutes to
    /// whatever value is stored.
    /// </summary>
    void SetServerTime()
    {
      try
      {
        SetHeader(MusicManager.ClassName);
        try
        {
          ServerTime = Service.GST(MusicManager.ClassName);
          WebServiceActive = true;
        }
        catch (WebException)
        {
          WebServiceActive = false;
          ServerTime = DateTime.MinValue;
        }
      }
      catch (Exception e)
      {
        Logger.LogException("5f04431e-ad91-4db1-8d46-70ea34ce8195", e);
      }
    }

    /// <summary>
    /// Stops when the service was unreachable or answered RS.E. It logs in again only after RS.S
    /// with a positive CI or after RS.IAR, and both cases replace InitialResult.
    /// </summary>
    void AutoRegister()
    {
      try
      {
        RRN registerResult = Register();
        if (!WebServiceActive
          || RegisterStatus_Error(registerResult.S))
        {
          return;
        }

        if ((RegisterStatus_Success(registerResult.S) && (registerResult.CI > 0))
          || RegisterStatus_IpAlreadyRegistered(registerResult.S))
        {
          InitialResult = Login();
        }
      }
      catch (Exception e)
      {
        Logger.LogException("c9e68e72-5515-4152-b125-00c6449fbf45", e);
      }
    }

    /// <summary>
    /// Wraps RegisterImpl so ReloginInProgress is raised for its duration and cleared even when
    /// RegisterImpl throws.
    /// </summary>
    RRN Register()
    {
      ReloginInProgress = true;

      RRN result = new RRN();

      try
      {
        result = RegisterImpl();
      }
      catch (Exception e)
      {
        result.EM = e.Message;
        Logger.LogException("c143b030-301a-4aae-b128-758f80689800", e);
      }

      ReloginInProgress = false;
      return result;
    }

    /// <summary>
    /// The first request sends an empty username and password. While the server answers RS.T, the
    /// stored credentials and the new URL from WSU are used for the next request, and the URL is
    /// also saved to settings. Any positive CI replaces the stored id, username and password. The
    /// finally block runs even after the return inside the try, and it decides whether to record
    /// the registered name or mark InitialResult as failed.
    /// </summary>
    RRN RegisterImpl()
    {
      RRN result = new RRN();
      result.CI = 0;
      string licenseKey = string.Empty;
      try
      {
        try
        {
          string hostName = System.Net.Dns.GetHostName();
          string hostIP = Helper.GetHostIP();
          string osInfo = Helper.GetOSInfo();

          string userNameTransfer = string.Empty;
          string passwordTransfer = string.Empty;

          try
          {
            // If generation throws, licenseKey stays empty, the outer catch records the message,
            // and the finally block then flushes and uploads the logs.
            licenseKey = LicenseKeyGenerator.GenerateLicenseKey();

            SetHeader(userNameTransfer + passwordTransfer + hostName
              + hostIP.ToString() + ProductVersion.ToString()
              + licenseKey + osInfo);
            result = Service.RBL(userNameTransfer, passwordTransfer, hostName,
              hostIP, ProductVersion, licenseKey, osInfo);

            WebServiceActive = true;

            if (result.CI > 0)
            {
              MusicManager.Settings.pDB.CustomerId = result.CI;
              MusicManager.Settings.pDB.Username = result.UN;
              MusicManager.Settings.SetPassword(result.PD, true);
            }

            // Each pass sends credentials stored by the previous reply, so a transfer reply
            // without a positive CI resends the credentials that were already stored.
            while (RegisterStatus_Transfer(result.S))
            {
              userNameTransfer = MusicManager.Settings.pDB.Username;
              passwordTransfer = MusicManager.Settings.GetPassword(true);

              SetHeader(userNameTransfer + passwordTransfer + hostName +
                hostIP.ToString() + ProductVersion.ToString()
                + licenseKey + osInfo);
              Service.Url = result.WSU;
              MusicManager.Settings.pDB.WebServiceUrl = result.WSU;
              result = Service.RBL(userNameTransfer, passwordTransfer, hostName,
                hostIP, ProductVersion, licenseKey, osInfo);

              if (result.CI > 0)
              {
                MusicManager.Settings.pDB.CustomerId = result.CI;
                MusicManager.Settings.pDB.Username = result.UN;
                MusicManager.Settings.SetPassword(result.PD, true);
              }
            }

            // Settings are saved only after the transfer loop ends normally; a WebException skips
            // the save.
            MusicManager.Settings.Save();
          }
          catch (WebException)
          {
            WebServiceActive = false;
          }
          return result;
        }
        catch (Exception e)
        {
          result.EM = e.Message;
          Logger.LogException("c2cd53a7-13c0-418e-98e1-2ad1905f33fb", e);
        }
      }
      finally
      {
        try
        {
          // An empty key also results when host, IP or OS lookup throws, because licenseKey is
          // assigned only after those lookups.
          if (string.IsNullOrEmpty(licenseKey))
          {
            Logger.Flush();
            LaunchUploadLogsThread();
          }

          if (WebServiceActive && !RegisterStatus_Error(result.S))
          {
            if (RegisterStatus_IpAlreadyRegistered(result.S)
              || (RegisterStatus_Success(result.S) && (result.CI > 0)))
            {
              SetRegisteredUserName(result.UN);
            }
          }
          else
          {
            // Both an unreachable service and an RS.E reply mark the login as failed, so LoggedIn
            // returns false afterwards.
            InitialResult.S = LoginStatus_Error();
          }
        }
        catch (Exception e)
        {
          Logger.LogException("c01d7672-7ab2-4467-a266-8358ab943696", e);
        }
      }
      return result;
    }

    /// <summary>
    /// Starts from LS.E with CI 0 and ST MinValue, so any failure before a reply returns an error
    /// status. With no stored credentials it returns LS.NR without calling the service, which leads
    /// OnDoWork to AutoRegister.
    /// </summary>
    LRN Login()
    {
      LRN result = new LRN(); 
      result.ST = DateTime.MinValue;
      result.CI = 0;
      result.S = LoginStatus_Error();
      try
      {
        if (!MusicManager.Settings.HasCredentials())
        {
          result.S = LoginStatus_NotRegistered();
          return result;
        }

        try
        {
          string hostName = System.Net.Dns.GetHostName();
          string hostIPAddress = Helper.GetHostIP();

          string userNameTransfer = MusicManager.Settings.pDB.Username;
          if (userNameTransfer == null)
          {
            userNameTransfer = string.Empty;
          }

          string passwordTransfer = MusicManager.Settings.GetPassword(true);
          if (passwordTransfer == null)
          {
            passwordTransfer = string.Empty;
          }

          // The header key must match the argument order of Service.LN: CustomerId, username,
          // password, LoginGuid, ProductVersion, then host name.
          SetHeader(MusicManager.Settings.pDB.CustomerId +
            userNameTransfer + passwordTransfer +
            MusicManager.Settings.pDB.LoginGuid +
            ProductVersion.ToString() + hostName);
          result = Service.LN(MusicManager.Settings.pDB.CustomerId, userNameTransfer,
            passwordTransfer, MusicManager.Settings.pDB.LoginGuid, ProductVersion, hostName
            , hostIPAddress);
          WebServiceActive = true;
          ServerTime = result.ST;

          // On LS.T the client moves to result.WSU, registers again there through RegisterImpl,
          // and repeats the login with the id that RegisterImpl may have replaced. The username
          // and password sent are still the ones read before the loop.
          while (LoginStatus_Transfer(result.S))
          {
            MusicManager.Settings.pDB.WebServiceUrl = result.WSU;
            Service.Url = result.WSU;
            RegisterImpl();
            SetHeader(MusicManager.Settings.pDB.CustomerId + userNameTransfer + passwordTransfer +
              MusicManager.Settings.pDB.LoginGuid +
              ProductVersion.ToString() + Dns.GetHostName());
            result = Service.LN(MusicManager.Settings.pDB.CustomerId, userNameTransfer,
              passwordTransfer, MusicManager.Settings.pDB.LoginGuid, ProductVersion,
              Dns.GetHostName(), hostIPAddress);
            MusicManager.Settings.Save();
          }
        }
        catch (WebException)
        {
          WebServiceActive = false;
          ServerTime = DateTime.MinValue;
        }
        finally
        {
          // Runs after a WebException too, so it acts only on a successful status. The registered
          // name is recorded only when no username was stored before, which is why this check
          // comes before the three assignments that overwrite it. SubsequentResult is set to
          // ILS.LI so LoggedIn can pass before the first poll.
          if (LoginSucceded(result.S))
          {
            if (string.IsNullOrEmpty(MusicManager.Settings.pDB.Username)
              && !string.IsNullOrEmpty(result.UN)
              && !string.IsNullOrEmpty(result.PD))
            {
              SetRegisteredUserName(result.UN);
            }
            SubsequentResult.S = IsLoggedInStatus_LoggedIn();
            MusicManager.Settings.pDB.CustomerId = result.CI;
            MusicManager.Settings.pDB.Username = result.UN;
            MusicManager.Settings.SetPassword(result.PD, true);
          }
        }
      }
      catch (Exception e)
      {
        result.S = LoginStatus_Error();
        result.EM = e.Message;
        Logger.LogException("a5a176aa-23f6-46a2-b60d-59822c9f1db4", e);
      }
      return result;
    }

    /// <summary>
    /// Polls only for LS.A or LS.AUA. LSCF is in minutes (0 or less becomes 15), so 15 gives 900000
    /// ms, and with 100 ms waits a poll happens after about 9000 waits. The loop ends when the
    /// worker exits, the service is unreachable, the reply carries an EM message, or the status is
    /// no longer ILS.LI or ILS.LIUL.
    /// </summary>
    void MonitorLoginStatus()
    {
      try
      {
        if (!LoginStatus_Authorized(InitialResult.S)
          && !LoginStatus_AuthorizedUpdateAvailable(InitialResult.S))
        {
          return;
        }

        if (InitialResult.LSCF <= 0)
        {
          InitialResult.LSCF = 15;
        }
        LoginStatusCheckFrequency = InitialResult.LSCF * 60 * 1000;

        long sleptMiliseconds = 0;
        int sleepIncrement = 100;
        while (true)
        {
          if (Helper.BackgroundWorkerExited(this))
          {
            break;
          }

          // Joining the current thread with a timeout blocks for about that many milliseconds,
          // acting as a short sleep between cancellation checks.
          Thread.CurrentThread.Join(sleepIncrement);

          // The counter is 0 on the first pass and after every poll, so a minute is added then as
          // well as at each 60000 ms mark.
          if ((sleptMiliseconds % 60000) == 0)
          {
            ServerTime = ServerTime.AddMinutes(1);
          }

          if (sleptMiliseconds < LoginStatusCheckFrequency)
          {
            sleptMiliseconds += sleepIncrement;
            continue;
          }

          sleptMiliseconds = 0;

          try
          {
            SetHeader(MusicManager.Settings.pDB.CustomerId + MusicManager.Settings.pDB.LoginGuid.ToString());
            SubsequentResult = Service.ILI(MusicManager.Settings.pDB.CustomerId, MusicManager.Settings.pDB.LoginGuid);
            WebServiceActive = true;
          }
          catch (WebException)
          {
            WebServiceActive = false;
            break;
          }

          if (SubsequentResult.EM != null)
          {
            Logger.LogMessage(SubsequentResult.EM, "2166157e-7efb-4353-ac4d-a7d5652bff1b");
            break;
          }

          if (IsLoggedInStatus_LoggedInUploadLogs(SubsequentResult.S))
          {
            // Runs synchronously, so the next poll waits until the upload finishes.
            UploadLogs(null);
          }

          if (!IsLoggedInStatus_LoggedIn(SubsequentResult.S) && !IsLoggedInStatus_LoggedInUploadLogs(SubsequentResult.S))
          {
            break;
          }
        }
      }
      catch (Exception e)
      {
        Logger.LogException("90f7dd6a-aa32-4bfa-a157-0d388cebcb24", e);
      }
    }

    /// <summary>
    /// Copies up to five log files into a new GUID-named temp folder, compresses them into a file
    /// named by label 309 in that same folder, and sends the bytes with CustomerId and password. If
    /// no log was copied, nothing is sent. The finally block deletes the temp folder on every path.
    /// The object parameter matches the WaitCallback used by LaunchUploadLogsThread.
    /// </summary>
    void UploadLogs(object arg)
    {
      string tempLogDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      try
      {
        Directory.CreateDirectory(tempLogDir);

        bool logStored = CopyLog(Path.Combine(Paths.AppDataLogs, "MM.log"), tempLogDir);
        logStored |= CopyLog(Path.Combine(Paths.AppDataLogs, "MMPrev.log"), tempLogDir);
        logStored |= CopyLog(Path.Combine(Paths.AppDataLogs, "Update.log"), tempLogDir);
        logStored |= CopyLog(Path.Combine(Paths.AppDataLogs, "MMHelper.log"), tempLogDir);
        logStored |= CopyLog(Path.Combine(Paths.AppDataLogs, "MMHelperPrev.log"), tempLogDir);

        if (!logStored)
        {
          return;
        }

        ZipUtility.GZip.Compress(tempLogDir, tempLogDir, GetLabel(309));

        string zippedLog = Path.Combine(tempLogDir, GetLabel(309));

        long zippedSize = new FileInfo(zippedLog).Length;

        using (FileStream fs = new FileStream(zippedLog, FileMode.Open, FileAccess.Read))
        {
          using (BinaryReader binReader = new BinaryReader(fs))
          {
            // The size read beforehand sets the byte count; the cast assumes the archive is under
            // 2 GB.
            byte[] contentToSend = binReader.ReadBytes((int)zippedSize);

            SetHeader(MusicManager.Settings.pDB.CustomerId + MusicManager.Settings.GetPassword(true));
            Service.UL(contentToSend, MusicManager.Settings.pDB.CustomerId, MusicManager.Settings.GetPassword(true));
          }
        }
      }
      catch (Exception e)
      {
        Logger.LogException("c792deac-32c1-45e4-97c3-28d2e30bcbae", e);
      }
      finally
      {
        Helper.DeleteDirectory(tempLogDir);
      }
    }

    /// <summary>
    /// Returns true only when the file was copied under its own name. A log over 1 MiB (1048576
    /// bytes) is deleted at its source and not sent, and a missing file or any exception returns
    /// false.
    /// </summary>
    bool CopyLog(string logPath, string destinationFolder)
    {
      try
      {
        if (!File.Exists(logPath))
        {
          return false;
        }

        FileInfo logInfo = new FileInfo(logPath);

        if (logInfo.Length > (1024 * 1024))
        {
          Helper.DeleteFile(logPath);
          return false;
        }

        logInfo.CopyTo(Path.Combine(destinationFolder, logInfo.Name));

        return true;
      }
      catch (Exception e)
      {
        Logger.LogException("557c3c60-bb5d-4ca3-a8fa-578007f3cb12", e);
      }
      return false;
    }

    /// <summary>
    /// Encrypts the key string with bytes derived from that same string and attaches the result to
    /// the proxy, where it stays for the next service call. Every call site therefore sets the
    /// header just before its call. Failures are logged, and the call then goes out with the
    /// previous header.
    /// </summary>
    void SetHeader(string key)
    {
      try
      {
        HelpHeader helphead = new HelpHeader();
        helphead.HelpValue = Cryptography.Cryption.Encrypt(key, Helper.Get128Bytes(key));
        Service.HelpHeaderValue = helphead;
      }
      catch (Exception e)
      {
        Logger.LogException("7b4e6fb1-63ce-4f12-a946-e3dc525e9baa", e);
      }
    }
    #endregion
    #region LoginResult

    internal static bool LoginStatus_Authorized(LS status)
    {
      return status == LS.A;
    }

    internal static bool LoginStatus_AuthorizedUpdateAvailable(LS status)
    {
      return status == LS.AUA;
    }

    internal static bool LoginStatus_Error(LS status)
    {
      return status == LS.E;
    }

    internal static bool LoginStatus_NotAuthorized(LS status)
    {
      return status == LS.NA;
    }

    internal static bool LoginStatus_NotRegistered(LS status)
    {
      return status == LS.NR;
    }

    internal static bool LoginStatus_Transfer(LS status)
    {
      return status == LS.T;
    }

    internal static bool LoginStatus_TrialExpired(LS status)
    {
      return status == LS.TE;
    }

    internal static bool LoginStatus_TrialExpiredUpdateAvailable(LS status)
    {
      return status == LS.TEUA;
    }

    internal static bool LoginStatus_VersionNotSupported(LS status)
    {
      return status == LS.VNS;
    }

    /// <summary>
    /// Factory for the status used by Login when no credentials are stored and by the LS.NR test in
    /// OnDoWork.
    /// </summary>
    internal static LS LoginStatus_NotRegistered()
    {
      return LS.NR;
    }

    internal static LS LoginStatus_Error()
    {
      return LS.E;
    }

    #endregion LoginResult
    #region IsLoggedInResult

    internal static bool IsLoggedInStatus_Error(ILS status)
    {
      return status == ILS.E;
    }

    internal static bool IsLoggedInStatus_InUseOnAnotherMachine(ILS status)
    {
      return status == ILS.IUOAM;
    }

    internal static bool IsLoggedInStatus_LoggedIn(ILS status)
    {
      return status == ILS.LI;
    }

    internal static bool IsLoggedInStatus_LoggedInUploadLogs(ILS status)
    {
      return status == ILS.LIUL;
    }

    internal static bool IsLoggedInStatus_NotAuthorized(ILS status)
    {
      return status == ILS.NA;
    }

    internal static bool IsLoggedInStatus_NotRegistered(ILS status)
    {
      return status == ILS.NR;
    }

    internal static bool IsLoggedInStatus_VersionNotSupported(ILS status)
    {
      return status == ILS.VNS;
    }

    internal static ILS IsLoggedInStatus_NotRegistered()
    {
      return ILS.NR;
    }

    /// <summary>
    /// Login uses this value to mark the session as live before the first poll.
    /// </summary>
    internal static ILS IsLoggedInStatus_LoggedIn()
    {
      return ILS.LI;
    }

    internal static ILS IsLoggedInStatus_Error()
    {
      return ILS.E;
    }
    #endregion
    #region RegisterResult

    internal static bool RegisterStatus_Error(RS status)
    {
      return (status == RS.E);
    }

    internal static bool RegisterStatus_IpAlreadyRegistered(RS status)
    {
      return (status == RS.IAR);
    }

    internal static bool RegisterStatus_Success(RS status)
    {
      return (status == RS.S);
    }

    internal static bool RegisterStatus_Transfer(RS status)
    {
      return (status == RS.T);
    }

    internal static bool RegisterStatus_UserNameExists(RS status)
    {
      return (status == RS.UNE);
    }

    #endregion RegisterResult
    #region RetrievePasswordResult

    internal static bool RetrievePasswordStatus_Error(RPS status)
    {
      return status == RPS.E;
    }

    internal static bool RetrievePasswordStatus_InvalidEmail(RPS status)
    {
      return status == RPS.IE;
    }

    internal static bool RetrievePasswordStatus_Success(RPS status)
    {
      return status == RPS.S;
    }

    internal static RPS RetrievePasswordStatus_Error()
    {
      return RPS.E;
    }

    #endregion RetrievePasswordResult
    #region ChangePasswordResult

    internal static bool ChangePasswordStatus_Error(CPS status)
    {
      return status == CPS.E;
    }

    internal static bool ChangePasswordStatus_InvalidId(CPS status)
    {
      return status == CPS.II;
    }

    internal static bool ChangePasswordStatus_InvalidPassword(CPS status)
    {
      return status == CPS.IP;
    }

    internal static bool ChangePasswordStatus_Success(CPS status)
    {
      return status == CPS.S;
    }

    #endregion ChangePasswordResult

    internal static global::System.Int32 BytesNumber = 128;

    #region Database

    /// <summary>
    /// Valid only when the label table has exactly 687 entries; a throwing lookup counts as
    /// invalid.
    /// </summary>
    internal static bool LabelsDBValid()
    {
      try
      {
        return SettingsDatabase.Labels.Count == 687;
      }
      catch (Exception e)
      {
        Logger.LogException("eaa491aa-c114-4068-b262-f603a3acc157", e);
      }
      return false;
    }

    /// <summary>
    /// An unknown index gives an empty string rather than throwing, and the "@#XMNL#@" token
    /// becomes Environment.NewLine.
    /// </summary>
    internal static String GetLabel(Int32 index)
    {
      try
      {
        if (!SettingsDatabase.Labels.ContainsKey(index))
        {
          return string.Empty;
        }

        return SettingsDatabase.Labels[index].Replace("@#XMNL#@", Environment.NewLine);
      }
      catch (Exception e)
      {
        Logger.LogException("70d0c46a-0f37-41a2-b3f0-23a1a9bd77a6", e);
      }

      return string.Empty;
    }

    /// <summary>
    /// Each overload calls the one with one fewer parameter, then replaces its own placeholder
    /// "@#%n%#@". For example, a label "Copied @#%1%#@ of @#%2%#@" with "3" and "5" gives "Copied 3
    /// of 5". A null parameter removes its placeholder, because String.Replace treats a null
    /// replacement as empty.
    /// </summary>
    internal static string GetMessage(Int32 index, string parameter)
    {
      try
      {
        return GetLabel(index).
          Replace("@#%1%#@", parameter).
          Replace("@#XMNL#@", Environment.NewLine);
      }
      catch (Exception e)
      {
        Logger.LogException("70d0c46a-0f37-41a2-b3f0-23a1a9bd77a6", e);
      }
      return string.Empty;
    }

    internal static string GetMessage(Int32 index, string parameter1, string parameter2)
    {
      try
      {
        return GetMessage(index, parameter1).Replace("@#%2%#@", parameter2);
      }
      catch (Exception e)
      {
        Logger.LogException("297a4b25-0d31-47b7-8ffd-2053f9fab137", e);
      }
      return string.Empty;
    }

    internal static string GetMessage(Int32 index, string parameter1, string parameter2, string parameter3)
    {
      try
      {
        return GetMessage(index, parameter1, parameter2).Replace("@#%3%#@", parameter3);
      }
      catch (Exception e)
      {
        Logger.LogException("358edc5d-1319-472d-a071-feef8b2e04e2", e);
      }
      return string.Empty;
    }

    internal static string GetMessage(Int32 index, string parameter1, string parameter2, string parameter3, string parameter4)
    {
      try
      {
        return GetMessage(index, parameter1, parameter2, parameter3).Replace("@#%4%#@", parameter4);
      }
      catch (Exception e)
      {
        Logger.LogException("2f2124c2-ee49-45ac-98c1-340c37b8f61d", e);
      }
      return string.Empty;
    }

    internal static string GetMessage(Int32 index, string parameter1, string parameter2, string parameter3, string parameter4, string parameter5)
    {
      try
      {
        return GetMessage(index, parameter1, parameter2, parameter3, parameter4).Replace("@#%5%#@", parameter5);
      }
      catch (Exception e)
      {
        Logger.LogException("2f2124c2-ee49-45ac-98c1-340c37b8f61d", e);
      }
      return string.Empty;
    }

    internal static string GetMessage(Int32 index, string parameter1, string parameter2, string parameter3, string parameter4, string parameter5, string parameter6)
    {
      try
      {
        return GetMessage(index, parameter1, parameter2, parameter3, parameter4, parameter5).Replace("@#%6%#@", parameter6);
      }
      catch (Exception e)
      {
        Logger.LogException("6c2a86dd-0fda-48be-bb4c-d56b2ad89f36", e);
      }
      return string.Empty;
    }

    #endregion Database

    #region varibles

    MusicManager MM;

    /// <summary>
    /// DateTime.MinValue marks a time that has not been fetched or whose fetch failed.
    /// </summary>
    DateTime ServerTime = DateTime.MinValue;

    LRN InitialResult = new LRN();

    bool WebServiceActive;

    /// <summary>
    /// Its Url starts from settings and is replaced whenever a login or registration reply asks for
    /// a transfer.
    /// </summary>
    MMService.MMService Service = new MMService.MMService();

    /// <summary>
    /// Sent with every register and login request; replaced through the pProductVersion setter.
    /// </summary>
    Int32 ProductVersion = 1000;

    /// <summary>
    /// Milliseconds between status polls; MonitorLoginStatus overwrites it from LSCF before
    /// polling.
    /// </summary>
    long LoginStatusCheckFrequency = 90000;

    bool ReloginInProgress;

    ILR SubsequentResult = new ILR();

    #endregion
  }
}
