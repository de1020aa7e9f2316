// Part of the stand-in servers (see Program.cs): stands in for the MMService account web service, the maker's
// licence and account server, at /MMService.asmx. It answers the SOAP calls of the program's client
// (MusicManager.MMService.MMService: SOAP 1.1, document/literal, namespace urn:MMService) and refuses every one:
//   GST  the server's time (no account is involved; the program limits its calls by it)
//   LN   login                    S = NR: no account matches the user name and password
//   RBL  registration             S = E  (error)
//   ILI  is the login still valid S = NA (not authorized; only asked after a login succeeded, which never happens)
//   RP   retrieve a password      S = E
//   CP   change a password        S = E
//   SF   send feedback            an error text (the program takes an empty answer as success)
//   GRH  release history          an empty list
//   UL   upload the logs          taken and thrown away
// Each refusal carries the reason in EM. Any other call gets a SOAP fault; a request that is not a POST, 405.
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace StandInServer
{
    internal class AccountService
    {
        internal const string ServicePath = "/MMService.asmx";
        internal const string ServiceNamespace = "urn:MMService";

        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Refusal = "Refused: this is the stand-in account service; it accepts no login, registration, password or feedback.";

        #region Handler

        /// <summary>
        /// A SOAP call to /MMService.asmx: answered with its refusal.
        /// </summary>
        internal bool HandleCall(StandInRequest request, Stream output)
        {
            if (!request.Path.Equals(ServicePath, StringComparison.OrdinalIgnoreCase))
                return false;

            if (request.Method != "POST")
            {
                StandInResponse.WriteText(output, 405, "Method Not Allowed", "text/plain", "MMService stand-in: SOAP POST requests only\n");
                return true;
            }

            string method = GetMethodName(request);
            Console.WriteLine("  MMService." + (method ?? "?"));

            string result = GetResult(method);
            if (result == null)
            {
                WriteEnvelope(output, 500, "Internal Server Error", Fault("soap:Client", "Unknown call: " + (method ?? "none")));
                return true;
            }

            WriteEnvelope(output, 200, "OK", "<" + method + "Response xmlns=\"" + ServiceNamespace + "\">" + result + "</" + method + "Response>");
            return true;
        }

        #endregion

        #region Answers

        /// <summary>
        /// The content of the call's response element; null for a call the service does not have.
        /// </summary>
        private static string GetResult(string method)
        {
            string now = XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local);
            string refusal = "<EM>" + SecurityElement.Escape(Refusal) + "</EM>";

            switch (method)
            {
                case "GST":
                    return "<GSTResult>" + now + "</GSTResult>";
                case "LN":
                    return "<LNResult><S>NR</S>" + refusal + "<ST>" + now + "</ST><CI>0</CI><LSCF>0</LSCF></LNResult>";
                case "RBL":
                    return "<RBLResult><S>E</S>" + refusal + "<CI>0</CI></RBLResult>";
                case "ILI":
                    return "<ILIResult><S>NA</S>" + refusal + "</ILIResult>";
                case "RP":
                    return "<RPResult><S>E</S>" + refusal + "</RPResult>";
                case "CP":
                    return "<CPResult><S>E</S>" + refusal + "</CPResult>";
                case "SF":
                    return "<SFResult>" + SecurityElement.Escape(Refusal) + "</SFResult>";
                case "GRH":
                    return "<GRHResult />";
                case "UL":
                    return string.Empty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The call's name: the element in the SOAP body, else the SOAPAction header's last part.
        /// </summary>
        private static string GetMethodName(StandInRequest request)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(Encoding.UTF8.GetString(request.Body));

                XmlNamespaceManager names = new XmlNamespaceManager(document.NameTable);
                names.AddNamespace("soap", SoapNamespace);
                XmlNode body = document.SelectSingleNode("/soap:Envelope/soap:Body", names);
                if (body != null)
                {
                    foreach (XmlNode node in body.ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Element)
                            return node.LocalName;
                    }
                }
            }
            catch (XmlException)
            {
                // not XML: fall back to the header
            }

            string action = request.GetHeader("SOAPAction");
            if (string.IsNullOrEmpty(action))
                return null;

            action = action.Trim('"');
            int slash = action.LastIndexOf('/');
            return slash < 0 ? action : action.Substring(slash + 1);
        }

        private static string Fault(string code, string text)
        {
            return "<soap:Fault><faultcode>" + code + "</faultcode><faultstring>" + SecurityElement.Escape(text) + "</faultstring></soap:Fault>";
        }

        private static void WriteEnvelope(Stream output, int status, string reason, string body)
        {
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"" + SoapNamespace + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                + "<soap:Body>" + body + "</soap:Body></soap:Envelope>";
            StandInResponse.WriteText(output, status, reason, "text/xml", envelope);
        }

        #endregion
    }
}
