/*
 * WCF fault payload for kill-switch operations that pairs a wrapped ExceptionDetail with an
 * optional Win32 error code.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace LorbeRel.Teams.ServiceContracts.Exceptions
{
    [DataContract]
    public class KillSwitchApiExceptionDetails
    {
        [DataMember]
        public ExceptionDetail InnerExceptionDetails { get; set; }

        [DataMember]
        public int? Win32ErrorCode { get; set; }

        /// <summary>
        /// Returns only the inner detail's text and leaves Win32ErrorCode out.
        /// </summary>
        public override string ToString()
        {
            return InnerExceptionDetails.ToString();
        }
    }
}
