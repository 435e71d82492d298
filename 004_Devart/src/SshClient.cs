/*
 * Runs the SSH version-banner exchange as a waitable operation. AsyncOperation records an outcome
 * and message, then signals a ManualResetEvent. This lets one thread block in Wait while the
 * receive path calls Succeed, Fail or Complete. VersionExchange is the handler fed with received
 * bytes. It reads the server banner, keeps its text and line ending, checks the version against
 * the configured SshVersion and reports success or failure.
 */
using System;
using System.Text;
using System.Threading;

internal abstract class AsyncOperation
{
    protected ManualResetEvent Completion;
    protected OperationState Outcome;
    protected string ErrorMessage;

    /// <summary>
    /// Each completion method stores the outcome before calling Set, so a thread released from Wait
    /// already sees State and Error.
    /// </summary>
    public virtual void Complete()
    {
        Outcome = OperationState.Closed;
        Completion.Set();
    }

    public virtual void Fail(string message)
    {
        this.ErrorMessage = message;
        Outcome = OperationState.Failed;
        Completion.Set();
    }

    public virtual void Succeed()
    {
        Outcome = OperationState.Success;
        Completion.Set();
    }

    public System.Threading.WaitHandle Handle
    {
        get { return Completion; }
    }

    public OperationState State
    {
        get { return Outcome; }
    }

    public string Error
    {
        get { return ErrorMessage; }
    }

    /// <summary>
    /// Resets after waking, so the next Wait blocks until the operation is signalled again.
    /// </summary>
    public void Wait()
    {
        Completion.WaitOne();
        Completion.Reset();
    }

    protected AsyncOperation()
    {
        Completion = new ManualResetEvent(false);
    }
}

internal class VersionExchange : AsyncOperation, IProtocolHandler, IVersionReader
{
    protected string ServerVersionText;
    protected SessionSettings Settings;
    protected string Newline;

    public VersionExchange(SessionSettings parameters)
    {
        Settings = parameters;
        // Preset so that Error holds this message if the operation ends through Complete rather
        // than Fail.
        ErrorMessage = PgSqlResources.GetString("NotSSHServer");
    }

    public string ServerVersion
    {
        get { return ServerVersionText; }
    }

    public string LineEnding
    {
        get { return Newline; }
    }

    public void ProcessInput(PacketBuffer stream, out int packetLength)
    {
        packetLength = 0;
        try
        {
            // The whole unread span is taken as the banner. It must be at least 3 bytes and end
            // with a newline, or the server is treated as non-SSH.
            int len = stream.Count - stream.Position;
            if (len < 3 || stream.Buffer[stream.Position + len - 1] != '\n')
            {
                throw new CipherNotSupportedException(PgSqlResources.GetString("NotSSHServer"));
            }
            string versionString = Encoding.ASCII.GetString(stream.Buffer, stream.Position, len);
            this.ServerVersionText = versionString.Trim();
            if (versionString.EndsWith("\r\n"))
                Newline = "\r\n";
            else
                Newline = "\n";
            stream.Position += len;
            int firstIndex = this.ServerVersionText.IndexOf('-');
            if (firstIndex == -1)
                throw new CipherNotSupportedException("Format of server version is invalid");
            int lastIndex = this.ServerVersionText.IndexOf('-', firstIndex + 1);
            if (lastIndex == -1)
                throw new CipherNotSupportedException("Format of server version is invalid");
            // Major and minor are read between the first two dashes: "SSH-2.0-x" gives 2 and 0,
            // and "SSH-1.99-x" gives 1 and 99.
            int index = this.ServerVersionText.IndexOf('.', firstIndex, lastIndex - firstIndex);
            if (index == -1)
                throw new CipherNotSupportedException("Format of server version is invalid");
            int major = int.Parse(this.ServerVersionText.Substring(firstIndex + 1, index - firstIndex - 1));
            int minor = int.Parse(this.ServerVersionText.Substring(index + 1, lastIndex - index - 1));
            if (Settings.Version == SshVersion.Ssh1)
            {
                if (major != 1)
                    throw new CipherNotSupportedException(
                        "The protocol version of server is not compatible for Ssh1");
            }
            else
            {
                // For Ssh2, major 2 passes with any minor, and major 1 passes only as 1.99.
                // Everything else, including int.Parse failures caught below, ends in Fail with
                // the exception message.
                if (major >= 3 || (major <= 0) || (major == 1 && minor != 99))
                    throw new CipherNotSupportedException(
                        "The protocol version of server is not compatible with Ssh2");
            }
            stream.Shrink();
            Succeed();
        }
        catch (System.Exception exc)
        {
            OnError(exc, exc.Message);
        }
    }

    public void OnError(System.Exception exc, string message)
    {
        base.Fail(message);
    }

    public void OnComplete()
    {
        base.Complete();
    }
}
