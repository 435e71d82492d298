/// <summary>
/// States of the protocol conversation, as the handlers move through login, prepare, execute and
/// fetch.
/// </summary>
internal enum MessageType
{
    Idle,
    Authenticating,
    Authenticated,
    Ready,
    Active,
    Preparing,
    Prepared,
    Executing,
    Fetching,
    ReadyForQuery,
    PortalSuspended,
    CopyIn,
    FunctionResult
}
