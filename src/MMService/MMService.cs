using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace MusicManager.MMService
{
    /// <summary>
    /// The client of the MMService account web service (the proxy a web reference generates): SOAP calls,
    /// with the HelpHeader that signs each of them. An unreachable service throws WebException.
    /// </summary>
    [WebServiceBinding(Name = "MMServiceSoap", Namespace = MMService.ServiceNamespace)]
    [DesignerCategory("code")]
    internal class MMService : SoapHttpClientProtocol
    {
        internal const string ServiceNamespace = "urn:MMService";

        public HelpHeader HelpHeaderValue;

        #region Constructors

        /// <summary>
        /// The service at the address of the shipped settings (AuthorizationHelper points it at the settings DB's address).
        /// </summary>
        public MMService()
        {
            try
            {
                this.Url = global::MusicManager.Properties.Settings.Default.WebServiceUrl;
            }
            catch (Exception ex)
            {
                Logger.LogException("7dbe9937-9420-46af-9903-ff944eee1d20", ex);
            }
        }

        #endregion

        #region Calls

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/GST", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public DateTime GST(string cn)
        {
            return (DateTime)this.Invoke("GST", new object[] { cn })[0];
        }

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/LN", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public LRN LN(long ci, string un, string pd, Guid lg, int pv, string hn, string ip)
        {
            return (LRN)this.Invoke("LN", new object[] { ci, un, pd, lg, pv, hn, ip })[0];
        }

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/RBL", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public RRN RBL(string un, string pd, string hn, string ip, int pv, string lk, string os)
        {
            return (RRN)this.Invoke("RBL", new object[] { un, pd, hn, ip, pv, lk, os })[0];
        }

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/ILI", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public ILR ILI(long ci, Guid lg)
        {
            return (ILR)this.Invoke("ILI", new object[] { ci, lg })[0];
        }

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/RP", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public RPR RP(string un)
        {
            return (RPR)this.Invoke("RP", new object[] { un })[0];
        }

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/CP", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public CPR CP(long ci, string op, string np)
        {
            return (CPR)this.Invoke("CP", new object[] { ci, op, np })[0];
        }

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/GRH", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public RI[] GRH(int sv)
        {
            return (RI[])this.Invoke("GRH", new object[] { sv })[0];
        }

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/UL", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public void UL(byte[] c, long ci, string pd)
        {
            this.Invoke("UL", new object[] { c, ci, pd });
        }

        [SoapHeader("HelpHeaderValue")]
        [SoapDocumentMethod(ServiceNamespace + "/SF", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
        public string SF(long ci, string cn, short ft, string f)
        {
            return (string)this.Invoke("SF", new object[] { ci, cn, ft, f })[0];
        }

        #endregion
    }

    [XmlRoot(Namespace = MMService.ServiceNamespace, IsNullable = false)]
    public class HelpHeader : SoapHeader
    {
        public string HelpValue;
    }

    #region Results

    /// <summary>Login result: status, server time, customer id, transfer url, user name, password, check frequency (minutes).</summary>
    public class LRN
    {
        public LS S;
        public string EM;
        public DateTime ST;
        public long CI;
        public string WSU;
        public string UN;
        public string PD;
        public int LSCF;
    }

    /// <summary>Is-logged-in result: status, host name and IP of the machine that holds the login.</summary>
    public class ILR
    {
        public ILS S;
        public string EM;
        public string HN;
        public string CI;
    }

    /// <summary>Registration result.</summary>
    public class RRN
    {
        public RS S;
        public string EM;
        public long CI;
        public string WSU;
        public string UN;
        public string PD;
    }

    /// <summary>Retrieve-password result.</summary>
    public class RPR
    {
        public RPS S;
        public string EM;
    }

    /// <summary>Change-password result.</summary>
    public class CPR
    {
        public CPS S;
        public string EM;
    }

    /// <summary>Release info: version, date, notes.</summary>
    public class RI
    {
        public int V;
        public DateTime D;
        public string N;
    }

    #endregion

    #region Statuses

    /// <summary>Login: Authorized, AuthorizedUpdateAvailable, Error, NotAuthorized, NotRegistered, Transfer, TrialExpired, TrialExpiredUpdateAvailable, VersionNotSupported.</summary>
    public enum LS { A, AUA, E, NA, NR, T, TE, TEUA, VNS }

    /// <summary>Is logged in: Error, InUseOnAnotherMachine, LoggedIn, LoggedInUploadLogs, NotAuthorized, NotRegistered, VersionNotSupported.</summary>
    public enum ILS { E, IUOAM, LI, LIUL, NA, NR, VNS }

    /// <summary>Register: Error, IpAlreadyRegistered, Success, Transfer, UserNameExists.</summary>
    public enum RS { E, IAR, S, T, UNE }

    /// <summary>Retrieve password: Error, InvalidEmail, Success.</summary>
    public enum RPS { E, IE, S }

    /// <summary>Change password: Error, InvalidId, InvalidPassword, Success.</summary>
    public enum CPS { E, II, IP, S }

    #endregion
}
