using System;

/// <summary>
/// The client side of a GSSAPI/SSPI login (authentication codes 7-9). It needs the Windows SSPI
/// libraries, which this Mono build does not have: creating one reports that.
/// </summary>
internal sealed class SspiNegotiator
{
    public SspiNegotiator(string server, string service, bool kerberos)
    {
        throw new NotSupportedException("Integrated (GSSAPI/SSPI) authentication is not available on this platform.");
    }

    public byte[] GetToken(byte[] serverToken)
    {
        throw new NotSupportedException("Integrated (GSSAPI/SSPI) authentication is not available on this platform.");
    }
}
