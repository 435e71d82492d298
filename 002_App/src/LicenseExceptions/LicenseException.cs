using System;
using System.ServiceModel;

namespace LicenseExceptions
{
    /// <summary>
    /// Provides a base licensing exception.
    /// </summary>
    [Serializable]
    internal class LicenseException : Exception
    {
        /// <summary>
        /// This is assigned only through the private setter, so it stays null for exceptions made
        /// from a message.
        /// </summary>
        private FaultCode faultCode;

        public LicenseException(string message)
            : base(message)
        {
        }

        public LicenseException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// Records the fault's code: its subcode where the code is the generic sender/receiver one.
        /// </summary>
        public LicenseException(FaultException fault)
            : base(fault.Message, fault)
        {
            SetFaultCode(fault.Code.SubCode ?? fault.Code);
        }

        /// <summary>
        /// Gets a <see cref="FaultCode" />.
        /// </summary>
        public FaultCode GetFaultCode()
        {
            // Returns null unless a fault code was recorded.
            return faultCode;
        }

        private void SetFaultCode(FaultCode value)
        {
            faultCode = value;
        }
    }
}
