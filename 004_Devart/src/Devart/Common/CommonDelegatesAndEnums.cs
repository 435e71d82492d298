/*
 * Declares shared callback signatures and option enums: delegates for component add and remove
 * notices, inline comment checks, symbol lookup and transaction state changes, plus bit-flag enums
 * that select dump content, monitored events and parsed query clauses.
 */
using System;
using System.ComponentModel;
namespace Devart.Common
{
    public delegate bool CheckInlineCommentFollowedCharHandler(string inlineComment, char ch);
    public delegate void ComponentAddedEventHandler(IComponent component);
    public delegate void ComponentRemovedEventHandler(IComponent component);
    [FlagsAttribute]
    public enum DumpMode
    {
        /// <summary>
        /// All is Schema | Data (1 | 2 = 3), so a test such as (mode &amp; Schema) != 0 also holds
        /// for All.
        /// </summary>
        All = 3,
        Schema = 1,
        Data = 2
    }
    public delegate object GetSymbolsHandler(string ch);
    [FlagsAttribute]
    public enum MonitorEventFilter
    {
        None = 0,
        OpenConnection = 0x1,
        Disconnect = 0x2,
        Prepare = 0x4,
        Execute = 0x8,
        BeginTransaction = 0x10,
        Commit = 0x20,
        Rollback = 0x40,
        Error = 0x80,
        Custom = 0x100,
        CreatePoolManager = 0x200,
        CreatePoolGroup = 0x400,
        ConnectPooled = 0x800,
        ConnectNonPooled = 0x1000,
        ActivateInPool = 0x2000,
        ReturnToPool = 0x4000,
        CreateObject = 0x8000,
        /// <summary>
        /// Sixteen single-bit members run from 0x1 to 0x8000, and All sets exactly those sixteen
        /// bits.
        /// </summary>
        All = 0xFFFF
    }
    [FlagsAttribute]
    public enum ParserBehavior
    {
        None = 0,
        Columns = 0x1,
        Tables = 0x2,
        Where = 0x4,
        GroupBy = 0x8,
        Having = 0x10,
        OrderBy = 0x20,
        /// <summary>
        /// 0x3F is the union of the six clause bits 0x1 through 0x20.
        /// </summary>
        All = 0x3F
    }
    public delegate void ProxyOptionsPropertyChanged(string name, object value);
    public enum SshHostKeyConfirmation
    {
        Confirm = 0,
        NotConfirm = 1
    }
    public enum TransactionAction
    {
        /// <summary>
        /// Numbering starts at 1, so the other members take 2 to 6 and default(TransactionAction),
        /// which is 0, has no name.
        /// </summary>
        BeginTransaction = 1,
        Commit,
        Rollback,
        Savepoint,
        ReleaseSavepoint,
        RollbackToSavepoint
    }
    public delegate void TransactionStateChangedEventHandler(object sender, TransactionStateChangedEventArgs e);
    public delegate void TransactionStateChangingEventHandler(object sender, TransactionStateChangingEventArgs e);
}
