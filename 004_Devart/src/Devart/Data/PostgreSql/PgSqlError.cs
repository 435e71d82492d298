using System;
using System.Text;
using System.Runtime.Serialization;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Provides ready to use error messages
	/// </summary>
	[Serializable]
	public sealed class PgSqlError : ISerializable
	{
		#region Fields

		/// <summary>
		/// Holds one server message with its fields; null means the server did not send that field.
		/// </summary>
		internal string message = null;
		internal string severityMessage = null;
		internal string errorCode = null;
		internal string detailMsg = null;
		internal string hint = null;
		internal int position;
		internal string callStack = null;
		internal string fileName = null;
		internal int lineNumber;
		internal string procedure = null;
		internal string internalPosition = null;
		internal string internalQuery = null;
		internal string schemaName = null;
		internal string tableName = null;
		internal string columnName = null;
		internal string datatypeName = null;
		internal string constraintName = null;
		internal string errorSql = null;
		/// <summary>
		/// Defaults to Error, but both constructors that take severity text replace it with the
		/// value parsed from that text.
		/// </summary>
		internal Severity severity = Severity.Error;

		#endregion

		#region Constructors

		/// <summary>
		/// Full constructor used when every server field is known; Severity is derived from the
		/// text, so the text and the enum always agree when this constructor is used.
		/// </summary>
		internal PgSqlError(string severityMessage, string errorCode, string message, string detailMsg, string hint, int position,
			string callStack, string fileName,int lineNumber,string procedure, string internalPosition,string internalQuery,string schemaName,
			string tableName, string columnName, string datatypeName,string constraintName, string errorSql)
		{
			this.message = message;
			this.severityMessage = severityMessage;
			// The enum comes from the severity text, so it depends on how PgSqlUtils maps that
			// text.
			severity = PgSqlUtils.StringToSeverity(this.severityMessage);
			this.errorCode = errorCode;
			this.detailMsg = detailMsg;
			this.hint = hint;
			this.position = position;
			this.callStack = callStack;
			this.fileName = fileName;
			this.lineNumber = lineNumber;
			this.procedure = procedure;
			this.internalPosition = internalPosition;
			this.internalQuery = internalQuery;
			this.schemaName = schemaName;
			this.tableName = tableName;
			this.columnName = columnName;
			this.datatypeName = datatypeName;
			this.constraintName = constraintName;
			this.errorSql = errorSql;
		}

		/// <summary>
		/// Short form used when only a message is known; all the other fields stay null and
		/// Position and LineNumber stay 0.
		/// </summary>
		internal PgSqlError(string severityMessage, string message)
		{
			this.message = message;
			this.severityMessage = severityMessage;
			severity = PgSqlUtils.StringToSeverity(this.severityMessage);
			// A Fatal severity gets the fixed code shown, so fatal errors made without a server
			// code still carry one.
			if (severity == Severity.Fatal)
				errorCode = "08006";				
		}

		/// <summary>
		/// Reads every key that GetObjectData writes, including the eight that the exception's own
		/// serialization leaves out; all of them must be present or GetValue throws.
		/// </summary>
		internal PgSqlError(SerializationInfo info, StreamingContext context)
		{
			message = (string)info.GetValue("message", typeof(string));
			detailMsg = (string)info.GetValue("detailmsg", typeof(string));
			errorCode = (string)info.GetValue("errorcode", typeof(string));
			// Stored as an int, so the Severity enum numbers must stay the same for stored data to
			// load back.
			severity = (Severity)(int)info.GetValue("severity", typeof(int));
			severityMessage = (string)info.GetValue("severityMessage", typeof(string));
			hint = (string)info.GetValue("hint", typeof(string));
			position = (int)info.GetValue("position", typeof(int));
			callStack = (string)info.GetValue("callstack", typeof(string));
			fileName = (string)info.GetValue("filename", typeof(string));
			lineNumber = (int)info.GetValue("linenumber", typeof(int));
			procedure = (string)info.GetValue("procedure", typeof(string));
			internalPosition = (string)info.GetValue("internalPosition", typeof(string));
			internalQuery = (string)info.GetValue("internalQuery", typeof(string));
			schemaName = (string)info.GetValue("schemaName", typeof(string));
			tableName = (string)info.GetValue("tableName", typeof(string));
			columnName = (string)info.GetValue("columnName", typeof(string));
			datatypeName = (string)info.GetValue("datatypeName", typeof(string));
			constraintName = (string)info.GetValue("constraintName", typeof(string));
			errorSql = (string)info.GetValue("errorSql", typeof(string));
		}


		#endregion

		#region Methods

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key names must match those read by the deserializing constructor exactly, or the
			// object cannot be restored.
			Devart.Common.Utils.CheckArgumentNull(info, "info");

			info.AddValue("message", message, typeof(string));
			info.AddValue("detailmsg", detailMsg, typeof(string));
			info.AddValue("errorcode", errorCode, typeof(string));
			info.AddValue("severity", (int)severity, typeof(int));
			info.AddValue("severityMessage", severityMessage, typeof(string));
			info.AddValue("hint", hint, typeof(string));
			info.AddValue("position", position, typeof(int));
			info.AddValue("callstack", callStack, typeof(string));
			info.AddValue("filename", fileName, typeof(string));
			info.AddValue("linenumber", lineNumber, typeof(int));
			info.AddValue("procedure", procedure, typeof(string));
			info.AddValue("internalPosition", internalPosition, typeof(string));
			info.AddValue("internalQuery", internalQuery, typeof(string));
			info.AddValue("schemaName", schemaName, typeof(string));
			info.AddValue("tableName", tableName, typeof(string));
			info.AddValue("columnName", columnName, typeof(string));
			info.AddValue("datatypeName", datatypeName, typeof(string));
			info.AddValue("constraintName", constraintName, typeof(string));
			info.AddValue("errorSql", errorSql, typeof(string));
		}
		
		#endregion

		#region Properties

		/// <summary>
		/// Error Message
		/// </summary>
		public string Message
		{
			get { return message; }
		}

		/// <summary>
		/// Error message severity
		/// </summary>
		public Severity Severity
		{
			get { return severity; }
		}

		/// <summary>
		/// Gets Error Message Severity.
		/// </summary>
		public string SeverityMessage
		{
			get { return severityMessage; }
		}

		/// <summary>
		/// PostgreSQL error code
		/// </summary>
		public string ErrorCode
		{
			get { return errorCode; }
		}

		/// <summary>
		/// Gets an optional secondary error message carrying more detail about the problem.
		/// </summary>
		public string DetailMessage
		{
			get { return detailMsg; }
		}

		/// <summary>
		/// Gets an optional suggestion what to do about the problem. This is intended to differ from Detail in that it offers advice (potentially inappropriate) rather than hard facts.
		/// </summary>
		public string Hint
		{
			get { return hint; }
		}

		/// <summary>
		/// Gets a number of a character in the query string to which an error pertains.
		/// </summary>
		public int Position
		{
			get { return position; }
		}

		/// <summary>
		/// Gets an indication of the context in which the error occurred. Presently this includes a call stack traceback of active procedural language functions and internally-generated queries. The trace is one entry per line, most recent first.
		/// </summary>
		public string CallStack
		{
			get { return callStack; }
		}

		/// <summary>
		/// Gets the name of the source-code file that reported the error
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Gets the line number of the source-code file that reported the error
		/// </summary>
		public int LineNumber
		{
			get { return lineNumber; }
		}

		/// <summary>
		/// Gets the name of the source-code procedure that reported the error 
		/// </summary>
		public string ProcedureName
		{
			get { return procedure; }
		}

		/// <summary>
		/// Returned as received, as a string; this type does not parse it into a number.
		/// </summary>
		public string InternalPosition
		{
			get { return internalPosition; }
		}

		public string InternalQuery
		{
			get { return internalQuery; }
		}

		/// <summary>
		/// Gets if the error was associated with a specific database object, the name of the schema containing that object, if any. 
		/// </summary>
		public string SchemaName
		{
			get { return schemaName; }
		}

		/// <summary>
		/// Gets if the error was associated with a specific table, the name of the table.
		/// </summary>
		public string TableName
		{
			get { return tableName; }
		}      
		
		/// <summary>
		/// Gets if the error was associated with a specific table column, the name of the column.
		/// </summary>
		public string ColumnName
		{
			get { return columnName; }
		}
		
		/// <summary>
		/// Gets if the error was associated with a specific data type, the name of the data type. 
		/// </summary>
		public string DataTypeName
		{
			get { return datatypeName; }
		}

		/// <summary>
		/// Gets if the error was associated with a specific constraint, the name of the constraint. 
		/// </summary>
		public string ConstraintName
		{
			get { return constraintName; }
		}

		/// <summary>
		/// Gets the text of the query that caused error. 
		/// </summary>
		public string ErrorSql
		{
			get { return errorSql; }
		}

		#endregion

		/// <summary>
		/// Produces "severity: code: message", leaving out any empty part; for example "ERROR:
		/// 42P01: relation does not exist".
		/// </summary>
		public override String ToString() 
		{
			StringBuilder sb = new StringBuilder();
			if (! string.IsNullOrEmpty(SeverityMessage))
				sb.Append(SeverityMessage.ToString () + ": ");
			if (ErrorCode != null && ErrorCode.Length > 0)
				sb.Append(ErrorCode + ": ");
			sb.Append(Message);
			return sb.ToString();
		}
	}
}
