using System.Runtime.Serialization;
using Devart.Common;
using System.Data.Common;
using System;

namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Exception surfaced for PostgreSQL server and client errors; every property reads through the
	/// single PgSqlError it wraps, so that object is the one source of the reported details.
	/// </summary>
	[Serializable]
	public class PgSqlException : DbException, ISerializable
	{
		#region Fields
		#region | Private |

		private PgSqlError error;

		#endregion

		#endregion

		#region Constructors

		internal PgSqlException()
		{
			// No message is given, so the wrapped error keeps a null message; the Error severity
			// text means Severity ends up as Error.
			error = new PgSqlError(PgSqlLocalization.ServerMessageSeverityError, null);
		}

		internal PgSqlException(PgSqlError error)
		{
			// The passed error is stored as is, and nothing is passed to the base constructor, so
			// Message still comes from this error.
			this.error = error;
		}

		internal PgSqlException(string message)
			: base(message)
		{
			// The same text goes to both the base exception and the wrapped error, and the Message
			// override reads the wrapped copy.
			error = new PgSqlError(PgSqlLocalization.ServerMessageSeverityError, message);
		}

		internal PgSqlException(string message, string errorCode, Exception innerException)
			: base(message, innerException)
		{
			// Every optional server field is set to an empty string and the positions to 0, so
			// callers get empty values rather than null here.
			error = new PgSqlError(PgSqlLocalization.ServerMessageSeverityError, errorCode, message, string.Empty, string.Empty, 0, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
		}

		internal PgSqlException(Severity errorSeverity, string errorCode, string message, string detailMessage, string hint, int position, string callStack, 
			string fileName, int lineNumber, string procedure, string internalPosition, string internalQuery, string schemaName, string tableName, string columnName, string dataTypeName, string constraintName, string errorSql)
			: base(message)
		{
		    string severity;
		    // The enum is turned back into its localized text because PgSqlError derives its
		    // Severity from that text, not from the enum.
		    switch (errorSeverity)
		    {
		        case Severity.Fatal:
		            severity = PgSqlLocalization.ServerMessageSeverityFatal;
		            break;
		        case Severity.Error:
		            severity = PgSqlLocalization.ServerMessageSeverityError;
		            break;
		        case Severity.Panic:
		            severity = PgSqlLocalization.ServerMessageSeverityPanic;
		            break;
		        case Severity.Notice:
		            severity = PgSqlLocalization.ServerMessageSeverityNotice;
		            break;
		        case Severity.Debug:
		            severity = PgSqlLocalization.ServerMessageSeverityDebug;
		            break;
		        case Severity.Info:
		            severity = PgSqlLocalization.ServerMessageSeverityInfo;
		            break;
		        case Severity.Log:
		            severity = PgSqlLocalization.ServerMessageSeverityLog;
		            break;
		        case Severity.Warning:
		            severity = PgSqlLocalization.ServerMessageSeverityWarning;
		            break;
		        default:
		            // Values not listed above are reported as Error.
		            severity = PgSqlLocalization.ServerMessageSeverityError;
		            break;
		    }
		    error = new PgSqlError(severity, errorCode, message, detailMessage, hint, position, callStack, fileName, lineNumber, procedure, internalPosition, internalQuery, schemaName, tableName, columnName, dataTypeName, constraintName, errorSql);
		}

		internal PgSqlException(string message, Exception innerException)
			: base(message, innerException)
		{
			error = new PgSqlError(PgSqlLocalization.ServerMessageSeverityError, message);
		}

		/// <summary>
		/// Restores only the fields that GetObjectData writes for this exception; the internal
		/// position and query and the schema, table, column, type, constraint and SQL fields stay
		/// null after a round trip.
		/// </summary>
		internal PgSqlException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// A default error is built first so that the fields not restored below keep their
			// initial values.
			error = new PgSqlError(PgSqlLocalization.ServerMessageSeverityError, null);
			
			error.message = (string)info.GetValue("message", typeof(string));
			error.detailMsg = (string)info.GetValue("detailmsg", typeof(string));
			error.errorCode = (string)info.GetValue("errorcode", typeof(string));
			// Severity is stored as an int and cast back, so the names and numbers in the Severity
			// enum must stay stable for stored data to read back correctly.
			error.severity = (Severity)(int)info.GetValue("severity", typeof(int));
			error.severityMessage = (string)info.GetValue("severityMessage", typeof(string));
			error.hint = (string)info.GetValue("hint", typeof(string));
			error.position = (int)info.GetValue("position", typeof(int));
			error.callStack = (string)info.GetValue("callstack", typeof(string));
			error.fileName = (string)info.GetValue("filename", typeof(string));
			error.lineNumber = (int)info.GetValue("linenumber", typeof(int));
			error.procedure = (string)info.GetValue("procedure", typeof(string));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data is written first, and the keys added below must stay exactly the same
			// as those read by the deserializing constructor.
			Devart.Common.Utils.CheckArgumentNull(info, "info");
			base.GetObjectData(info, context);
		
			info.AddValue("message", error.message, typeof(string));
			info.AddValue("detailmsg", error.detailMsg, typeof(string));
			info.AddValue("errorcode", error.errorCode, typeof(string));
			info.AddValue("severity", (int)error.severity, typeof(int));
			info.AddValue("severityMessage", error.severityMessage, typeof(string));
			info.AddValue("hint", error.hint, typeof(string));
			info.AddValue("position", error.position, typeof(int));
			info.AddValue("callstack", error.callStack, typeof(string));
			info.AddValue("filename", error.fileName, typeof(string));
			info.AddValue("linenumber", error.lineNumber, typeof(int));
			info.AddValue("procedure", error.procedure, typeof(string));		
		}

		#endregion

		#region Properties

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <value><inheritdoc/></value>
        public override string Message
		{
			// The message comes from the wrapped error rather than the base exception, so the two
			// constructors that give the base no message still report the error's own text.
			get { return error.Message; }
		}

		/// <summary>
		/// Gets severity of a PostgreSQL message.
		/// </summary>
		public Severity Severity
		{
			get { return error.Severity; }
		}

		/// <summary>
		/// Gets Error Message Severity.
		/// </summary>
		public string SeverityMessage
		{
			get { return error.SeverityMessage; }
		}

		/// <summary>
		/// Gets the SQLSTATE code for the error.
		/// </summary>
		public string ErrorCode
		{
			get { return error.ErrorCode; }
		}

		/// <summary>
		/// Gets an optional secondary error message carrying more detail about the problem.
		/// </summary>
		public string DetailMessage
		{
			get { return error.DetailMessage; }
		}

		/// <summary>
		/// Gets an optional suggestion what to do about the problem. This is intended to differ from Detail in that it offers advice (potentially inappropriate) rather than hard facts.
		/// </summary>
		public string Hint
		{
			get { return error.Hint; }
		}

		/// <summary>
		/// Gets a number of a character in the query string to which an error pertains.
		/// </summary>
		public int Position
		{
			get { return error.Position; }
		}

		/// <summary>
		/// Gets an indication of the context in which the error occurred. Presently this includes a call stack traceback of active procedural language functions and internally-generated queries. The trace is one entry per line, most recent first.
		/// </summary>
		public string CallStack
		{
			get { return error.CallStack; }
		}

		/// <summary>
		/// Gets the name of the source-code file that reported the error
		/// </summary>
		public string FileName
		{
			get { return error.FileName; }
		}

		/// <summary>
		/// Gets the line number of the source-code file that reported the error
		/// </summary>
		public int LineNumber
		{
			get { return error.LineNumber; }
		}

		/// <summary>
		/// Gets the name of the source-code procedure that reported the error 
		/// </summary>
		public string ProcedureName
		{
			get { return error.ProcedureName; }
		}

		/// <summary>
		/// Passed through from the wrapped error; it is not kept when this exception is serialized.
		/// </summary>
		public string InternalPosition
		{
			get { return error.InternalPosition; }
		}

		public string InternalQuery
		{
			get { return error.InternalQuery; }
		}

		/// <summary>
		/// Gets if the error was associated with a specific database object, the name of the schema containing that object, if any. 
		/// </summary>
		public string SchemaName
		{
			get { return error.SchemaName; }
		}

		/// <summary>
		/// Gets if the error was associated with a specific table, the name of the table.
		/// </summary>
		public string TableName
		{
			get { return error.TableName; }
		}      
		
		/// <summary>
		/// Gets if the error was associated with a specific table column, the name of the column.
		/// </summary>
		public string ColumnName
		{
			get { return error.ColumnName; }
		}
		
		/// <summary>
		/// Gets if the error was associated with a specific data type, the name of the data type. 
		/// </summary>
		public string DataTypeName
		{
			get { return error.DataTypeName; }
		}

		/// <summary>
		/// Gets if the error was associated with a specific constraint, the name of the constraint. 
		/// </summary>
		public string ConstraintName
		{
			get { return error.ConstraintName; }
		}

		/// <summary>
		/// Gets the text of the query that caused error. 
		/// </summary>
		public string ErrorSql
		{
			get { return error.ErrorSql; }
		}

		/// <summary>
		/// The wrapped error object itself is returned, not a copy.
		/// </summary>
		public PgSqlError Error
		{
			get { return error; }
		}

		#endregion
	}
}
