/*
 * Pairs a caught exception with an identifier string and formats them as a multi-line log entry.
 * The entry holds a timestamp header and the identifier, then the message, source, stack trace,
 * target method name and help link where present, and finally one line per inner exception.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IxlaNex.Logging
{
    class Error
    {
        public Exception Ex{ get; set; }
        public string Guid{ get; set; }

        public Error(string guid, Exception ex) 
        {
            this.Guid = guid;
            this.Ex = ex;
        }



        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.AppendLine("ERR******************" + DateTime.Now.ToString() + "*********************");
            sb.AppendLine("Guid: " + this.Guid);


            // With a null exception, only the header and identifier lines are written.
            if (this.Ex != null)
            {
                sb.AppendLine("Message: " + this.Ex.Message);

                if (!string.IsNullOrEmpty(this.Ex.Source))
                {
                    sb.AppendLine("Source: " + this.Ex.Source);
                }

                if (!string.IsNullOrEmpty(this.Ex.StackTrace))
                {
                    sb.AppendLine("Stack Trace: " + this.Ex.StackTrace);
                }

                if (this.Ex.TargetSite != null && !(string.IsNullOrEmpty(this.Ex.TargetSite.Name)))
                {
                    sb.AppendLine("TargetSite.Name: " + this.Ex.TargetSite.Name.ToString());
                }

                if (!string.IsNullOrEmpty(this.Ex.HelpLink))
                {
                    sb.AppendLine("Help link: " + this.Ex.HelpLink);
                }

                sb.AppendLine(Error.GetInnerExceptionFullMessage(this.Ex));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Walks the InnerException chain from the outermost exception inward and records only each
        /// inner message. With no inner exception it returns an empty string, which still adds a
        /// blank line to the entry.
        /// </summary>
        static string GetInnerExceptionFullMessage(Exception ex)
        {
            StringBuilder innerAsText = new StringBuilder();

            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                innerAsText.AppendLine("Inner Exception: " + ex.Message);
            }

            return innerAsText.ToString();
        }
    }
}
