/*
 * Runs SQL text or stored routines against PostgreSQL and copies output values back into
 * parameters. The user-facing collection FParameters is split by PartitionParameters into
 * FilledParams, which are sent to the server in $n order, and OutParams, which are read back from
 * the first result row. BindParameters scans the SQL and skips quoted text and comments. It either
 * collects placeholders into the collection or rewrites each one as $n or as an inline literal.
 * For a stored procedure, DescribeProcedure reads the routine's arguments from the catalog and
 * CreateStoredProcSql builds a CALL or SELECT. InternalPrepare then builds the protocol Command,
 * and InternalExecute binds values, opens the reader and fills output parameters.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Devart.Common;
using Devart.DbForge.Data;

namespace Devart.Data.PostgreSql
{
  /// <include file='PgSqlDoc.xml' path='docs/Command/Class[@name="PgSqlCommand"]/doc/*'/>
  [ResourceKey("DbCommand_Description")]
  public class PgSqlCommand : DbCommandBase, ICloneable
  {
    /// <summary>
    /// Backing field for Connection. When it is assigned, the setter copies timeout, unprepared and
    /// fetch defaults from the connection options.
    /// </summary>
    private PgSqlConnection FConnection;
    /// <summary>
    /// Created lazily by the Parameters getter or adopted by DescribeProcedure, so it can be null.
    /// Several helpers return early in that case.
    /// </summary>
    private PgSqlParameterCollection FParameters;
    /// <summary>
    /// Passed to PgSqlDataReader.FetchBatch and copied onto cursors returned as output values. The
    /// default is 0.
    /// </summary>
    private int FFetchSize;
    /// <summary>
    /// Set from Smt.LastInsertOid after each InternalExecute and exposed through InsertOid.
    /// </summary>
    private long FInsertOid;

    private bool FUnpreparedExecute;
    /// <summary>
    /// The three Assigned flags mark values the user set explicitly, so a later Connection
    /// assignment does not overwrite them with connection defaults.
    /// </summary>
    private bool FCommandTimeoutAssigned;
    private bool FUnpreparedExecuteAssigned;
    private bool FFetchAllAssigned;
    /// <summary>
    /// Chooses CALL over SELECT in CreateStoredProcSql. DescribeProcedure sets it from the catalog
    /// or the ":proc" suffix, and CreateStoredProcSql sets it from the suffix when ParameterCheck
    /// is off.
    /// </summary>
    private bool FIsProc;
    /// <summary>
    /// Input and InputOutput parameters in collection order. A parameter's position plus one is the
    /// $n number used in the SQL, and it is also its slot in the value array from SetParamsByte.
    /// </summary>
    ArrayList FilledParams = new ArrayList();
    /// <summary>
    /// Output, InputOutput and ReturnValue parameters. PostExecute fills them from the first row of
    /// the result.
    /// </summary>
    ArrayList OutParams = new ArrayList();
    bool FFetchAll = true;

    private bool DesignTimeInternal = false;

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Overload[@name="Ctor"]/doc/*'/>
    public PgSqlCommand():
      base() {
      DesignTimeInternal = false;
      // Only characters listed here are treated as placeholder prefixes by BindParameters. The
      // other constructors set the same four.
      ParameterPrefixes = new string[] { ":", "@", "$", "?" };
    }

    private bool DesignTime {
      get {
        return DesignTimeInternal || Connection != null;
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Overload[@name="Ctor1"]/doc/*'/>
    public PgSqlCommand(string commandText) {
      CommandText = commandText;
      ParameterPrefixes = new string[] { ":", "@", "$", "?" };
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Overload[@name="Ctor2"]/doc/*'/>
    public PgSqlCommand(string commandText, PgSqlConnection connection) {
      CommandText = commandText;
      Connection = connection;
      ParameterPrefixes = new string[] { ":", "@", "$", "?" };
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Overload[@name="Ctor3"]/doc/*'/>
    public PgSqlCommand(string commandText, PgSqlConnection connection, PgSqlTransaction transaction) {
      CommandText = commandText;
      Connection = connection;
      Transaction = transaction;
      ParameterPrefixes = new string[] { ":", "@", "$", "?" };
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Overload[@name="Ctor6"]/doc/*'/>
    public PgSqlCommand(string commandText, PgSqlTransaction transaction) {
      CommandText = commandText;
      // The connection is taken from the transaction, so a null transaction throws
      // NullReferenceException here.
      Connection = transaction.Connection;
      Transaction = transaction;
      ParameterPrefixes = new string[] { ":", "@", "$", "?" };
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Unprepare/*'/>
    protected override void Unprepare() {
      ReleaseStatement();
    }

    /// <summary>
    /// Releases the protocol statement, then resets the base prepared state. It then rebuilds
    /// FilledParams and OutParams so they match the current collection before the next prepare.
    /// </summary>
    internal void ReleaseStatement() {
      if (Stmt != null) {
        ((Command)Stmt).Release();
      }
      base.Unprepare();
      if (FParameters != null)
        PartitionParameters();
    }

    internal void RebuildParameters() {
      CreateParameters();
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/AddCommand/*'/>
    protected override void AddCommand() {
      // These three registrations go through Connection, so they require a non-null connection.
      Connection.AddCommand(this);
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/RemoveCommand/*'/>
    protected override void RemoveCommand() {
      Connection.RemoveCommand(this);
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/AddDataReader/*'/>
    protected override void AddDataReader(DbDataReader reader) {
      Connection.AddDataReader(reader);
    }

    /// <summary>
    /// Linear search using ordinal, case-sensitive string equality. It returns -1 for a null list
    /// or when no name matches. For '@' placeholders the searched name includes the '@'.
    /// </summary>
    private int IndexOf(ArrayList AParams, string AParamName) {
      if (AParams == null)
          return -1;
      for (int i = 0; i < AParams.Count; i++)
        if (((PgSqlParameter)AParams[i]).ParameterName == AParamName)
          return i;
        return -1;
    }

    ///<include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Prepare/*'/>
    public override void Prepare() {
      bool oldParameterCheckValue = ParameterCheck;
      // Base.Prepare runs with ParameterCheck forced on, so preparing rebuilds or describes
      // parameters. The caller's setting is restored afterwards.
      SetParameterCheck(true);
      base.Prepare();
      SetParameterCheck(oldParameterCheckValue);
    }

    /// <summary>
    /// Same search as IndexOf, but it returns the parameter itself and throws
    /// IndexOutOfRangeException when no name matches.
    /// </summary>
    private PgSqlParameter FillParam(ArrayList AParams, string AParamName) {
      for (int K = 0; K < AParams.Count; K++) {
        PgSqlParameter P = (PgSqlParameter)AParams[K];
        if (P.ParameterName == AParamName)
          return P;
      }
      throw new IndexOutOfRangeException();
    }

    /// <summary>
    /// With AParseParams true, each placeholder is rewritten in place, as $n for a prepared
    /// protocol 3 statement or as literal text otherwise, and the rewritten SQL is returned. With
    /// it false, the text is left unchanged and its placeholders replace the contents of
    /// Parameters. Either way FilledParams must already be partitioned, because names and ordinals
    /// are resolved against it.
    /// </summary>
    internal string BindParameters(string ASql, bool AParseParams) {
      // With no prefixes configured, nothing is parsed, and in collecting mode the existing
      // parameters stay as they are.
      if (ParameterPrefixes == null || ParameterPrefixes.Length == 0)
        return ASql;

      List<string> Prefixes = new List<string>(ParameterPrefixes);
      StringBuilder Qry = new StringBuilder(ASql);
      // A prefix character counts as a placeholder only while all four of these flags are false.
      bool InSinglelineComment = false;
      bool InMultilineComment = false;
      bool InQuotedString = false;
      bool InDoubleQoutedString = false;
      int i = 0;
      int pi = 0;
      int Len = ASql == null ? 0 : ASql.Length;
      char c;
      PgSqlParameterCollection AdditParams = null;
      PgSqlParameter P;
      // Counts each placeholder that passed the name check. It is the 1-based ordinal for '?' and
      // the number in generated "ParamN" names.
      int Index = 0;
      string S2 = "";
      // In collecting mode with ParameterCheck off, this points to the next existing filled
      // parameter that a '?' reuses.
      int filledParamIndex = 0;
      while (i < Len) {
        c = Qry[i];
        switch (c) {
          case ':':
          case '?':
          case '@':
          case '$':
            // A fixed marker string. When it starts at a '$', it toggles the single-quote state
            // outside comments and double quotes, and the whole marker is skipped.
            string TagStr = "$F016AF15003A48B3BBAD806803EB3CDD$";
             // The length test keeps the Substring inside the buffer. The four single-character
             // comparisons reject most '$' positions before a string is built.
             if (c == '$' && Qry.Length > (i + TagStr.Length - 1) && 
                            Qry[i + 1] == TagStr[1] && 
                            Qry[i + 2] == TagStr[2] &&
                            Qry[i + 3] == TagStr[3] &&
                            Qry[i + 4] == TagStr[4] &&
                             Qry.ToString().Substring(i, TagStr.Length) == TagStr) {
                if ((!InSinglelineComment) && (!InMultilineComment) && (!InDoubleQoutedString))
                    InQuotedString = !InQuotedString;
                i += TagStr.Length;
                continue;
              }
            // A switch-listed character that is not a configured prefix is plain text. The
            // continue skips the shared i += 1 at the bottom, so i is advanced here.
            if (!Prefixes.Contains(c.ToString())) {
              i++;
              continue;
            }

            if (!InSinglelineComment && !InMultilineComment && !InQuotedString && !InDoubleQoutedString) {
              if (c == '?' && Connection != null && ((PgSqlConnectionOptions)Connection.ConnectionOptions).IgnoreUnnamedParameters) {
                break;
              }

              // In ":a::int" the placeholder ":a" ends at the first colon of the cast, and the
              // shared i += 1 steps over it. The second colon then arrives with a colon before it,
              // and this test keeps "int" from becoming a parameter name.
              if (c == ':' && i > 0 && Qry[i - 1] == ':')
                break;

              // A colon followed by a digit, such as ":2" in a slice bound, stays as text.
              if (c == ':' && Qry.Length > i + 1 && char.IsDigit(Qry[i + 1]))
                break;
              // pi marks the first name character, and pi - 1 is the prefix. Both offsets are used
              // for the text replacement and for ParamsPos.
              pi = i = i + 1;

              // '?' has no name part. The other prefixes take a run of letters, digits and
              // underscores.
              if (c != '?') {
                while (i < Len) {
                  char TestC = Qry[i];
                  if (!char.IsLetterOrDigit(TestC) && TestC != '_') break;
                  i++;
                }
              }

              // ':' and '@' need at least one name character. '$' and '?' go on to their own
              // checks even with no name.
              if ((i > pi) || (c == '$') || (c == '?')) {

                Index++;
                if (AParseParams) {
                  bool paramsFailed = false;
                  int add = 0;
                  P = null;
                  switch (c) {
                    // "$2" with three filled parameters resolves to FilledParams[1]. A non-numeric
                    // or out-of-range number leaves the text as it is, and the continue resumes
                    // scanning right after the name.
                    case '$':
                      S2 = Qry.ToString(pi, i - pi);
                      if (!Utils.IsNumber(S2))
                        continue;
                      int paramNumber;
                      try {
                        // A number too large for int becomes a PgSqlException instead of an
                        // OverflowException.
                        paramNumber = int.Parse(S2);
                      } catch (OverflowException) {
                        throw new PgSqlException("Invalid ordinal number of an unnamed parameter: the number is too large.");
                      }

                      if (FilledParams.Count == 0 || (paramNumber < 0 || paramNumber > FilledParams.Count)) {
                        continue;
                      } else {
                        P = (PgSqlParameter)FilledParams[paramNumber - 1];
                        S2 = P.ParameterName;
                      }

                      break;

                    // The Index-th '?' takes the Index-th filled parameter. When there are fewer,
                    // the error reports the name "$Index".
                    case '?':
                      if (FilledParams.Count == 0 || Index > FilledParams.Count) {
                        S2 = "$" + Index.ToString();
                        paramsFailed = true;
                      } else {
                        P = (PgSqlParameter)FilledParams[Index - 1];
                        S2 = P.ParameterName;
                      }
                      break;

                    // ':' looks up the name without its prefix, so ":id" needs a parameter named
                    // "id".
                    case ':':
                      S2 = Qry.ToString(pi, i - pi);
                      add =IndexOf(FilledParams, S2);
                      if (add < 0) {
                        paramsFailed = true;
                      }
                      else {
                        P = (PgSqlParameter)FilledParams[add];
                      }
                    break;
                    // '@' looks up the name with its prefix. An unknown '@name' is left in the SQL
                    // without error.
                    case '@':
                      S2 = Qry.ToString(pi - 1, i - pi + 1);
                      add = IndexOf(FilledParams, S2);
                      if (add < 0)
                        continue; // in SQLServer this character prefix is used to pass OUT params; ignore it
                      P = (PgSqlParameter)FilledParams[add];
                      break;
                    default:
                      throw new PgSqlException((MessageResources.GetString("ParameterNameMissing")));
                  }
                  if (paramsFailed)
                  {
                    throw new PgSqlException(string.Format(MessageResources.GetString("ParameterMissing"), S2));
                  }
                  P.PreventDataLoss();

                  string paramstr = null;
                  // The $n number is the parameter's position in FilledParams plus one, which
                  // matches the order SetParamsByte later sends values in. The lookup is by S2, so
                  // two parameters with the same name both resolve to the first.
                  if (Connection.ProtocolVersion == Devart.Data.PostgreSql.ProtocolVersion.Ver30 && !UnpreparedExecute)
                  {
                    paramstr = '$' + (IndexOf(FilledParams, S2) + 1).ToString();
                  }
                  else
                  {
                    // For protocol 2 or unprepared execution, the value is inlined as text using
                    // the session encoding, and bytea gets an explicit cast.
                    paramstr = PgSqlUtils.ParamValueToStr(Connection.GetInnerConnection().Session.GetEncoding(), P.PgSqlType, P.Value, true, Connection.GetInnerConnection().ByteaOutputHex);
                    if (P.PgSqlType == PgSqlType.ByteA)
                      paramstr += "::bytea";
                  }

                  // The prefix and name are replaced together. For example, ":id" at offset 7
                  // bound as "$1" removes three characters, inserts two, and sets i to 9.
                  Qry = Qry.Remove(pi - 1, i - pi + 1);
                  Qry = Qry.Insert(pi - 1, paramstr);

                  i = pi - 1 + paramstr.Length;
                  Len = Qry.Length;
                }
                else {
                  // In collecting mode, ordinal stays -1 except for "$n", where it becomes the
                  // 0-based position of an already collected parameter.
                  int ordinal = -1;
                  switch (c) {
                    case '?':
                      // Each '?' gets a new name from the running count, so the second '?' becomes
                      // "Param2".
                      S2 = "Param" + Index.ToString();
                      break;
                    case '$':
                      S2 = Qry.ToString(pi, i - pi);

                      // A '$' not followed by digits, such as "$$", is skipped without being
                      // counted as a parameter.
                      if (!Utils.TryParse(S2, out ordinal))
                        continue;

                      --ordinal; //1-based number is translated into a 0-based index

                      S2 = "$" + S2;
                      break;
                    case '@':
                      // '@' placeholders keep the '@' in the parameter name, while ':'
                      // placeholders drop the colon.
                      S2 = Qry.ToString(pi - 1, i - pi + 1);
                      break;
                    case ':':
                      S2 = Qry.ToString(pi, i - pi);
                      break;
                    default:
                      throw new InvalidOperationException();
                  }

                  if (AdditParams == null)
                    AdditParams = new PgSqlParameterCollection(null);


                  int fillParamIndex = IndexOf(FilledParams, S2);

                  // With ParameterCheck off, a ':' or '@' placeholder whose name already exists in
                  // FilledParams is not collected again.
                  if (!ParameterCheck && fillParamIndex != -1 && c != '?' && c != '$') {
                    continue;
                  }


                  // The first "$1" finds an empty AdditParams, so ordinal 0 is out of range, the
                  // name lookup fails and a new parameter is added. A later "$1" hits ordinal 0 in
                  // range and adds its offset to that same entry.
                  if (ordinal < 0 || ordinal >= AdditParams.Count)
                    ordinal = AdditParams.IndexOf(S2);
                  if (ordinal == -1 || c == '?') {
                    if (fillParamIndex != -1) {
                      // An existing parameter of the same name is cloned, so its value and type
                      // carry over into the rebuilt collection, and the placeholder offset is
                      // recorded.
                      P = ((PgSqlParameter)FilledParams[fillParamIndex]).Clone();
                      P.ParamsPos.Add(pi - 1);
                    }
                    else {
                      // With ParameterCheck off, each '?' takes the next existing filled parameter
                      // in order. It keeps that parameter's name unless the name is empty.
                      if (!ParameterCheck && c == '?' && filledParamIndex < FilledParams.Count) {
                        P = ((PgSqlParameter)FilledParams[filledParamIndex]).Clone();
                        if (P.ParameterName == "")
                          P.ParameterName = S2;
                        filledParamIndex++;
                      } else {
                        P = CreateParameter();
                        P.ParameterName = S2;
                      }
                      P.ParamsPos.Add(pi - 1);
                    }
                    // A clashing name is renamed from the running count until it is unique. For
                    // example, with "Param2" already present at Index 2, the first try is "Param2"
                    // again, then "Param3" succeeds with Index at 4, and later '?' names shift
                    // with it.
                    while (true) {
                      if (!AdditParams.Contains(P.ParameterName)) break;
                      P.ParameterName = "Param" + Index.ToString();
                      Index++;
                    }
                    AdditParams.Add(P);
                  }
                  else {
                    // A repeated named placeholder adds its offset to the parameter already
                    // collected, so one parameter can have several positions.
                    P = AdditParams[ordinal];
                    P.ParamsPos.Add(pi - 1);
                  }
                }
              }
            }

            break;

          // Inside a quoted string, a doubled '' toggles the flag twice, so the string stays open
          // as expected.
          case '\'':
            if ((!InSinglelineComment) && (!InMultilineComment) && (!InDoubleQoutedString))
              InQuotedString = !InQuotedString;
            break;

          // Double quotes and backticks share one flag, so either character closes the other.
          case '\"':
          case '`':
            if (!InQuotedString)
              InDoubleQoutedString = !InDoubleQoutedString;
            break;

          // "--" outside quotes and comments opens a line comment, which lasts until the next
          // '\n'.
          case '-':
            if ((!InSinglelineComment) && (!InMultilineComment) && (!InQuotedString) && (!InDoubleQoutedString) && (i + 1 < Len) && (Qry[i + 1] == '-'))
              InSinglelineComment = true;
            break;

          // Only a newline ends a "--" comment; the comment then runs to that character. A tab
          // inside the comment leaves it open.
          case '\t':
            break;
          case '\n':
            InSinglelineComment = false;
            break;

          case '/':
            if ((!InSinglelineComment) && (!InMultilineComment) && (!InQuotedString) && (!InDoubleQoutedString) && (i + 1 < Len) && (Qry[i + 1] == '*'))
              InMultilineComment = true;
            break;

          case '*':
            if ((!InSinglelineComment) && (!InQuotedString) && (!InDoubleQoutedString) && (InMultilineComment) && (i + 1 < Len) && (Qry[i + 1] == '/'))
              InMultilineComment = false;
            break;

        }
        i += 1;
      }

      // In collecting mode, the collection is emptied and refilled with the parameters in the
      // order they were found, then repartitioned so FilledParams matches the new collection.
      if (!AParseParams) {
        ClearParameters();

        if (AdditParams != null) {
          while (AdditParams.Count > 0) {
            P = AdditParams[0];
            AdditParams.RemoveAt(0);
            this.Parameters.Add(P);
          }
        }
        PartitionParameters();
      }

      // In collecting mode Qry was never changed, so this returns the input text.
      return Qry.ToString();
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/CreateStoredProcSql/*'/>
    protected override string CreateStoredProcSql(string name) {
      // An empty name is rejected with ArgumentNullException, just like null.
      if (name == null || name.Length == 0) {
        throw new ArgumentNullException("name");
      }

      bool onlyOutParams;
      string SqlStatement;
      string returnType;
      int DotPos;

      // With ParameterCheck on, the user's parameters are saved, the routine is described from the
      // server, and the two lists are merged. Each user parameter keeps its name and value but
      // takes the described direction and type.
      if (ParameterCheck)
      {
        PgSqlParameter[] precReflectedParameters = null;
        if (FParameters != null)
        {
          precReflectedParameters = new PgSqlParameter[FParameters.Count];
          FParameters.CopyTo(precReflectedParameters, 0);
        }
        DescribeProcedure(name);
        if (precReflectedParameters != null && Parameters != null)
        {
            for (int i = 0; i < precReflectedParameters.Length; i++)
            {
                bool paramchange = false;
                for (int j = 0; j < FParameters.Count; j++)
                {
                    // On a name match, the server's settings are copied into the user's object,
                    // its name and value are restored, and the user's object replaces the
                    // described one in that slot.
                    if (FParameters[j].ParameterName == precReflectedParameters[i].ParameterName)
                    {
                        paramchange = true;
                        string pname = precReflectedParameters[i].ParameterName;
                        object pvalue = precReflectedParameters[i].Value;
                        FParameters[j].CopyTo(precReflectedParameters[i]);
                        precReflectedParameters[i].ParameterName = pname;
                        precReflectedParameters[i].Value = pvalue;
                        FParameters[j] = precReflectedParameters[i];
                    }
                }
                if (!paramchange)
                {
                    // A user parameter with no name match takes a same-position slot whose name
                    // was generated for an unnamed argument ("$n"). Otherwise it is appended.
                    if (FParameters.Count > i && FParameters[i].GeneratedParamName)
                    {
                        string pname = precReflectedParameters[i].ParameterName;
                        object pvalue = precReflectedParameters[i].Value;
                        FParameters[i].CopyTo(precReflectedParameters[i]);
                        precReflectedParameters[i].ParameterName = pname;
                        precReflectedParameters[i].Value = pvalue;
                        FParameters[i] = precReflectedParameters[i];
                    }
                    else
                        FParameters.Add(precReflectedParameters[i]);
                }
            }
        }
      }

      // Set to true only when a Row-typed ReturnValue exists and no Output or InputOutput
      // parameter does. Any such parameter breaks out of the loop with false, wherever it appears.
      onlyOutParams = false;
      foreach (PgSqlParameter prm in FParameters) {
        if (prm.Direction == ParameterDirection.Output || prm.Direction == ParameterDirection.InputOutput) {
          onlyOutParams = false;
          break;
        }
        if ((prm.Direction == ParameterDirection.ReturnValue) && (prm.PgSqlType == PgSqlType.Row))
          onlyOutParams = true;
      }
      
      // Repartitions after the merge, so the $n list below follows the final collection order.
      PartitionParameters();
      bool oldFormat = false;
      // ParseObjectName strips the ":n" and ":proc" suffixes. DotPos receives the overload index,
      // and it is 0 when no suffix was given.
      name = ParseObjectName(name, out DotPos, out oldFormat);
      if (!ParameterCheck)
      {
        FIsProc = oldFormat;
      }
      if (FilledParams.Count > 0) {
        StringBuilder sb = new StringBuilder("");
        if (FIsProc) {
          sb.Append("CALL " + name + "(");
        }
        else if (onlyOutParams) {
          sb.Append("SELECT " + name + "(");
        }
        else {
          sb.Append("SELECT * from " + name + "(");
        }
        for (int i = 0; i < FilledParams.Count; i++) {
          PgSqlParameter param = (PgSqlParameter)FilledParams[i];
          // Casts are added for non-array arguments when an overload index was given, and for
          // every argument on protocol 2 or in unprepared mode. A fixed-length string of Size 10
          // gets "(10)" added to its type name.
          if ((param.PgSqlType != PgSqlType.Array && DotPos != 0)
            || (Connection.ProtocolVersion == Devart.Data.PostgreSql.ProtocolVersion.Ver20 || UnpreparedExecute)) {
            if (param.PgSqlType != PgSqlType.Row) {
              returnType = PgSqlUtils.PgSqlTypeToString(param.PgSqlType);
              if (param.DbType == DbType.AnsiStringFixedLength || param.DbType == DbType.StringFixedLength) {
                if (param.Size > 0)
                {
                    returnType += string.Format("({0})", param.Size.ToString());
                }
              }
              sb.Append('$' + (i + 1).ToString() + "::" + returnType + ", ");
            }
            else {
              if (!string.IsNullOrEmpty(param.RowTypeName))
              {
                sb.Append('$' + (i + 1).ToString() + "::" + param.RowTypeName + ", ");
              }
              else
              {
                sb.Append('$' + (i + 1).ToString() + ", ");
              }
            }
          }
          else {
            sb.Append('$' + (i + 1).ToString() + ", ");
          }
        }

        // Removes the ", " after the last argument. For f with inputs a and b and no casts, the
        // result is "SELECT * from f($1, $2) AS return_value".
        int P = sb.ToString().LastIndexOf(',');
        if (P != -1)
          sb.Remove(P, 2);
        // CALL gets no alias. Function calls are aliased return_value so the result column has a
        // known name.
        if (FIsProc) {
          sb.Append(")");
        }
        else {
          sb.Append(") AS return_value");
        }
        SqlStatement = sb.ToString();
      }
      else if (! Devart.Common.Utils.IsEmpty(name)) {
        if (FIsProc) {
          SqlStatement = "CALL " + name + "()";
        }
        else if (onlyOutParams) {
          SqlStatement = "SELECT " + name + "() AS return_value";
        }
        else {
          SqlStatement = "SELECT * from " + name + "() AS return_value";
        }
      }
      else {
        // A name that parses to empty text, such as ":2" alone, yields an empty statement.
        SqlStatement = String.Empty;
      }
      return SqlStatement;
    }

    /// <summary>
    /// Returns "schema.name" with the suffixes removed, and reports the suffixes through the out
    /// parameters. For example, "public.f:2" gives "public.f" with index 2, and "f:proc" gives "f"
    /// with AIsProc set.
    /// </summary>
    private string ParseObjectName(string AObjectName, out int AOverloadIndex, out bool AIsProc)
    {
      AOverloadIndex = 0;
      AIsProc = false;
      if (AObjectName == null || AObjectName.Length == 0) {
        return AObjectName;
      }

      string onlyName = "";

      string schemaName = null;

      // splitting schemaname.functionname
      string[] splName = AObjectName.Split('.');
      if (splName.Length > 1)
      {
        schemaName = splName[0];
        AObjectName = splName[1];
      }

      // For a quoted name followed by a suffix, the text after the last quote must start with ':'.
      // Splitting it then leaves an empty first element, so the suffix values start at element 1,
      // the same as in the unquoted branch.
      if ((AObjectName.IndexOf("\"") == 0) && AObjectName.LastIndexOf("\"") != AObjectName.Length - 1) {
        onlyName = AObjectName.Substring(0, AObjectName.LastIndexOf("\"") + 1);
        string remain = AObjectName.Substring(AObjectName.LastIndexOf("\"") + 1).Trim();
        if (remain.IndexOf(":") != 0) {
          throw new InvalidOperationException("Incorect function name");
        }
        splName = remain.Split(':');
        if (splName.Length > 1) {
          if (splName[1] == "proc")
            AIsProc = true;
          else
          {
            // A non-numeric suffix other than "proc" throws FormatException from int.Parse. Zero
            // or negative values are rejected because numbering starts at 1.
            AOverloadIndex = int.Parse(splName[1]);
            if (AOverloadIndex <= 0) {
              throw new InvalidOperationException("Wrong overload index. The numeration is 1-based.");
            }
          }
        }
        // A third element accepts the other order, so "f:2:proc" and "f:proc:2" both set the index
        // and the flag.
        if (splName.Length > 2) {
          if (splName[2] == "proc")
            AIsProc = true;
          else
          {
            AOverloadIndex = int.Parse(splName[2]);
            if (AOverloadIndex <= 0) {
              throw new InvalidOperationException("Wrong overload index. The numeration is 1-based.");
            }
          }
        }
      }
      else {
        int len = AObjectName.Length;
        if (len > 0 && (AObjectName.IndexOf(":") != -1)) {
          // A name wrapped entirely in backticks or double quotes keeps its colons as part of the
          // name.
          if ((AObjectName[0] != '`' || AObjectName[len - 1] != '`') && (AObjectName[0] != '"' || AObjectName[len - 1] != '"')) {
            splName = AObjectName.Split(':');
            if (splName.Length > 3) {
              throw new InvalidOperationException("Incorect function name");
            }

            onlyName = splName[0].Trim();
            if (splName.Length > 1) {
              if (splName[1] == "proc")
                  AIsProc = true;
              else
              {
                AOverloadIndex = int.Parse(splName[1].Trim());
                if (AOverloadIndex <= 0) {
                  throw new InvalidOperationException("Wrong overload index. The numeration is 1-based.");
                }
              }
            }
            if (splName.Length > 2) {
              if (splName[2] == "proc")
                AIsProc = true;
              else
              {
                AOverloadIndex = int.Parse(splName[2].Trim());
                if (AOverloadIndex <= 0) {
                  throw new InvalidOperationException("Wrong overload index. The numeration is 1-based.");
                }
              }
            }
          }
          else
            onlyName = AObjectName;
        }
        else
          onlyName = AObjectName;
      }

      if (schemaName != null)
      {
        return schemaName + "." + onlyName;
      }

      return onlyName;
    }

    /// <summary>
    /// Drops the arguments (input, input-output and output parameters) from the collection and
    /// keeps a return value, so re-describing adds each argument once.
    /// </summary>
    private void ClearInputParams() {
      // FilledParams still holds the arguments being removed, so it is cleared with them.
      FilledParams.Clear();
      int K = 0;
      while (K < FParameters.Count) {
        if (FParameters[K].Direction != ParameterDirection.ReturnValue)
          FParameters.RemoveAt(K);
        else
          K++;
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/DescribeParameters/*'/>
    protected override void DescribeProcedure(string name) {
      // On the first call the command's own collection is created and adopted. On later calls old
      // arguments are dropped, and return values are kept for the return_value check at the end.
      if (FParameters == null) {
        FParameters = Parameters;
      }
      else {
        ClearInputParams();
      }

      string schemaName = string.Empty;

      // splitting schemaname.functionname
      string[] splName = name.Split('.');
      // Here the last two dot-separated parts are used. For "a.s.f" the schema is "s" and the
      // function is "f".
      string funcName = splName[splName.Length -1];
      if (splName.Length > 1)
      {
        schemaName = splName[splName.Length - 2];
      }

      int index;
      bool isProc;
      funcName = ParseObjectName(funcName, out index, out isProc);
      int strLength = funcName.Length;
      if (strLength > 0) {
        // Quoted identifiers are matched exactly without their quotes. Unquoted ones are
        // lowercased, following PostgreSQL's folding of unquoted names.
        if ((funcName.StartsWith("\"")) && (funcName.EndsWith("\""))) {
          funcName = funcName.Substring(1, strLength - 2);
        }
        else {
          funcName = funcName.ToLower();
        }
      }
      strLength = schemaName.Length;
      if (strLength > 0) {
        if ((schemaName.StartsWith("\"")) && (schemaName.EndsWith("\""))) {
          schemaName = schemaName.Substring(1, strLength - 2);
        }
        else {
          schemaName = schemaName.ToLower();
        }
      }

      PgSqlCommand cmd = Connection.CreateCommand();
      String[] restr = null;
      string funcReturnType;
      string optfield = "";
      string proccheck = "";

      // This is a string comparison of the normalized version, so "12.04" passes and "09.06" does
      // not. The prokind column used below only exists from version 11 on.
      if (String.Compare(Connection.InnerConnection.ServerVersionNormalized, "11.00") >= 0)
      {
        // Without ":proc", an IsProc column is selected and read later. With ":proc", the query is
        // limited to procedures, whose prokind is 'p'.
        optfield = (isProc) ? "" : ",(CASE WHEN prokind = 'p' THEN true ELSE false END) as IsProc";
        proccheck = (isProc) ? "c.prokind = 'p' AND" : "";
      }
      using (cmd) {
        // With no schema in the name, routines are searched in current_schema(). When the Schema
        // option lists more than one comma-separated entry, each entry becomes an OR'ed LIKE test
        // instead.
        if ((schemaName == null) || schemaName == string.Empty) {

          string schemanamecheckstr = "n.nspname = current_schema()";

          string searchpath = ((PgSqlConnectionOptions)Connection.ConnectionOptions).Schema;
          if (!String.IsNullOrEmpty(searchpath))
          {
              string[] paths = searchpath.Split(',');
              if (paths.Length > 1)
              {
                  schemanamecheckstr = "";
                  for (int i = 0; i < paths.Length; i++)
                  {
                      if (i > 0) schemanamecheckstr += " OR ";
                      string pathitem = paths[i].Trim();
                      schemanamecheckstr += String.Format("n.nspname LIKE {0}", PgSqlUtils.FormatObjectNameLikePattern(PgSqlUtils.IsQuoted(pathitem) ? PgSqlUtils.UnQuoteName(pathitem) : pathitem.ToLower(), Connection));
                  }

              }
          }

          // no schema specified
          string sql = @"SELECT c.oid, t.typname as return_type {2}
  FROM pg_proc c INNER JOIN pg_namespace n on (c.pronamespace = n.oid)
 INNER JOIN pg_type t on (c.prorettype = t.oid)
  WHERE "+proccheck+@" c.proname LIKE {0} AND ({1}) ORDER BY 1";
          cmd.CommandText = String.Format(sql, PgSqlUtils.FormatObjectNameLikePattern(funcName, Connection), schemanamecheckstr, optfield);
        }
        else {
          // With a schema, matches from pg_catalog are unioned in with priority 2. Matches from
          // the named schema have priority 0 and come first, and each group is ordered by oid.
          string sql = @"SELECT c.oid, t.typname as return_type {2}, 2 as priority
  FROM pg_proc c INNER JOIN pg_namespace n on (c.pronamespace = n.oid)
 INNER JOIN pg_type t on (c.prorettype = t.oid)
  WHERE " + proccheck + @" c.proname LIKE {0} AND n.nspname LIKE " + PgSqlUtils.FormatObjectNameLikePattern("pg_catalog", Connection) + @"
UNION
SELECT c.oid, t.typname as return_type {2}, 0 as priority
  FROM pg_proc c INNER JOIN pg_namespace n on (c.pronamespace = n.oid)
 INNER JOIN pg_type t on (c.prorettype = t.oid)
  WHERE " + proccheck + @" c.proname LIKE {0} AND n.nspname LIKE {1}
 order by priority, oid";
          cmd.CommandText = String.Format(sql, PgSqlUtils.FormatObjectNameLikePattern(funcName, Connection), PgSqlUtils.FormatObjectNameLikePattern(schemaName, Connection), optfield);
        }

        // parse result rows
        PgSqlDataReader dr = cmd.ExecuteReader();

        // The overload index counts rows in the query's order, so ":2" selects the second matching
        // routine. No row at all means the function is not found, and too few rows means the
        // overload does not exist.
        if (index == 0)
        {
          index = 1; // ordinal number is 1-based
        }
        for (int i = 0; i < index; i++)
        {
          if (!dr.Read())
          {
            dr.Close();
            if (i == 0)
            {
              throw new InvalidOperationException(string.Format(MessageResources.GetString("Fun_Not_Found"), funcName));
            }
            else
            {
              throw new InvalidOperationException(string.Format("Function {0} does not have overload number {1}.", funcName, index));
            }
          }
        }

        // common function info
        funcReturnType = dr.GetString(1);

        if ((schemaName == null) || schemaName == string.Empty) {
          // The selected row's oid is the last restriction, so the argument rows belong to that
          // single overload.
          restr = new String[] { "%", funcName, "%", "%", dr.GetInt32(0).ToString() };
        }
        else {
          restr = new String[] { schemaName, funcName, "%", "%", dr.GetInt32(0).ToString() };
        }

        // When the IsProc column was queried it decides CALL versus SELECT. Otherwise the ":proc"
        // suffix does.
        if (!string.IsNullOrEmpty(optfield))
            FIsProc = dr.GetBoolean(2);
        else
          FIsProc = isProc;

        dr.Close();
      }

      // function arguments
      DataTable table = Connection.GetSchema("arguments", restr);
      bool outParams = false;
      bool tableParams = false;

      for (int j = 0; j < table.Rows.Count; j++) {
        bool generatedParamName = false;
        string paramName = table.Rows[j]["Name"] as string;
        // Unnamed arguments get "$n" names from their 1-based position and are flagged, so
        // CreateStoredProcSql can match user parameters to them by position.
        if (paramName == null || paramName == string.Empty)
        {
            paramName = "$" + (j + 1);
            generatedParamName = true;
        }

        int typeOIDValue = (int)table.Rows[j]["DataTypeOID"];
        PgSqlType type = TypeMapper.GetPgSQLType(typeOIDValue, Connection);

        // A type that maps to no defined PgSqlType value falls back to VarChar.
        if (!Enum.IsDefined(typeof(PgSqlType), type))
        {
          type = PgSqlType.VarChar;
        }

        PgSqlParameter param = new PgSqlParameter(paramName, type);
        param.GeneratedParamName = generatedParamName;
        if (type == PgSqlType.Row)
          param.RowTypeName = table.Rows[j]["DataType"] as string;
        if ((string)table.Rows[j]["Direction"] == "IN") {
          param.Direction = ParameterDirection.Input;
        }
        else if ((string)table.Rows[j]["Direction"] == "INOUT") {
          param.Direction = ParameterDirection.InputOutput;
          outParams = true;
        }
        else if ((string)table.Rows[j]["Direction"] == "OUT") {
          param.Direction = ParameterDirection.Output;
          outParams = true;
        }
        else if ((string)table.Rows[j]["Direction"] == "TABLE") {
          tableParams = true;
          continue;
        }
        // Arguments are inserted by position ahead of any kept return value.
        FParameters.Insert(j, param);

      }

      // A function returning "record" without OUT or TABLE arguments gets one Row-typed
      // ReturnValue named return_value, unless one survived from an earlier describe.
      if ((funcReturnType == "record")
         && (!outParams)
         && (!tableParams)) {
        bool bReturnValue = true;
        foreach (PgSqlParameter ret in FParameters) {
          if (ret.ParameterName == "return_value") {
            bReturnValue = false;
            break;
          }
        }
        if (bReturnValue) {
          PgSqlParameter ret = new PgSqlParameter("return_value", PgSqlType.Row);
          ret.Direction = ParameterDirection.ReturnValue;
          FParameters.Add(ret);
        }
      }

    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/ParseSqlParameters/*'/>
    protected override void ParseSqlParameters(string sql) {
      // Partitioning first gives BindParameters an up-to-date FilledParams to clone existing
      // parameters from.
      PartitionParameters();

      BindParameters(sql, false);
    }

    /// <summary>
    /// With start 20 and max 10, the query is wrapped as "SELECT * FROM (q ) AS PAGE_READ_T LIMIT
    /// 10 OFFSET 20" and OnServer is true. SchemaOnly with max 0 produces LIMIT 0. Start 0 and max
    /// 0 without SchemaOnly return the text unchanged.
    /// </summary>
    private string AddPagingHandling(string ASql, int AStartRecord, int AMaxRecords, CommandBehavior ABehavior, out bool OnServer) {
      OnServer = false;
      if ((AStartRecord == 0) && (ABehavior != CommandBehavior.SchemaOnly) && (AMaxRecords == 0))
        return ASql;
      StringBuilder sb = new StringBuilder(ASql.Length + 50);
      sb.Append("SELECT * FROM (");
      sb.Append(ASql);
      sb.Append("\r\n ) AS PAGE_READ_T");
      if ((AMaxRecords > 0) || (ABehavior == CommandBehavior.SchemaOnly)) {
        sb.Append("\r\n LIMIT ");
        sb.Append(AMaxRecords);
      }
      if (AStartRecord > 0) {
        sb.Append("\r\n OFFSET ");
        sb.Append(AStartRecord);
      }
      OnServer = true;
      return sb.ToString();
    }

    internal string BuildSql() {
      return CreateSql();
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/CreateSql/*'/>
    protected override string CreateSql() {
      PgSqlInnerConnection InnerConn = Connection.GetInnerConnection();

      string SqlStmt = base.CreateSql();
      // Placeholders in plain SQL are turned into $n only for a prepared protocol 3 statement.
      // Otherwise the text is returned as the base built it, and values are bound later in
      // InternalExecute.
      if ((CommandType == CommandType.Text) && (InnerConn.ProtocolVersion == ProtocolVersion.Ver30) && (!UnpreparedExecute))
        return BindParameters(SqlStmt, true);
      else
        return SqlStmt;
    }

    /// <summary>
    /// For example, [a Input, r ReturnValue, b InputOutput] gives FilledParams [a, b], sent as $1
    /// and $2, and OutParams [r, b]. Both lists keep collection order.
    /// </summary>
    internal void PartitionParameters() {
      if (FParameters == null)
        return;
      FilledParams.Clear();
      OutParams.Clear();
      if (FParameters.Count == 0)
        return;

      for (int I = 0; I < FParameters.Count; I++) {
        PgSqlParameter cs = FParameters[I];
        ParameterDirection PD = cs.Direction;
        switch (PD) {
          case ParameterDirection.Input: {
            FilledParams.Add(cs);
            break;
          }
          case ParameterDirection.InputOutput: {
            string sServerVersion = "";
            try {
              // The server version is not read for native connections, and a NotSupportedException
              // leaves it empty. In both cases InputOutput is allowed.
              if (Connection != null && !(Connection.InnerConnection is PgSqlNativeConnection))
                sServerVersion = Connection.InnerConnection.ServerVersionNormalized;
            }
            catch (NotSupportedException) {
            };

            // On a known server older than 08.01, an InputOutput parameter is rejected.
            if (string.IsNullOrEmpty(sServerVersion) || String.Compare(sServerVersion, "08.01") >= 0) {
              FilledParams.Add(cs);
              OutParams.Add(cs);
            }
            else {
              throw new NotSupportedException(string.Format("Parameter {0} direction {1} is not supported.", cs.ParameterName, cs.Direction.ToString()));
            }
            break;
          }
          case ParameterDirection.Output:
          case ParameterDirection.ReturnValue: {
            OutParams.Add(cs);
            break;
          }
        }
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/InternalPrepare/*'/>
    protected override IDisposable InternalPrepare(bool implicitPrepare, int startRecord, int maxRecords) {
      PgSqlInnerConnection InnerConn = Connection.GetInnerConnection();
      // Partitioned before CreateSql, which binds or describes against FilledParams, and again
      // afterwards because describing can rebuild the collection.
      PartitionParameters();
      if (ParameterCheck && !IsPrepared)
        Sql = CreateSql();
      PartitionParameters();

      for (int i = 0; i < Parameters.Count; i++) {
        PgSqlParameter p = Parameters[i];
        // A parameter with a row type name but no resolved row type gets one looked up on this
        // connection.
        if (!(p.RowTypeName == null || p.RowTypeName == "") && p.RowType == null)
          p.RowType = PgSqlRowType.GetRowType(p.RowTypeName, Connection);
      }

      bool NeedPaging;
      // Paging uses only the start and maximum record counts here, because Default behavior is
      // passed.
      Command FExecCmd = new Command(InnerConn.Protocol, AddPagingHandling(Sql, startRecord, maxRecords, CommandBehavior.Default, out NeedPaging), FetchAll);
      FExecCmd.SetUseCursorStatement(NeedPaging);
      // A statement without parameters that is prepared only for this run goes as a simple query,
      // which also lets one command hold several statements.
      FExecCmd.SetUnpreparedExecute(UnpreparedExecute || (implicitPrepare && FilledParams.Count == 0 && CommandType != CommandType.StoredProcedure));
      FExecCmd.SetImplicitPrepare(implicitPrepare);
      FExecCmd.SetFastUpdate(InnerConn.SupportDescribeMetadata());
      FExecCmd.SetHexEncoding(InnerConn.ByteaOutputHex);
      InnerConn.Protocol.SetTimeout(CommandTimeout);
      // Unless preparation is delayed, the statement is prepared now. The types the server reports
      // for parameters then overwrite the client-side types through SetRealParams.
      if (!FExecCmd.IsDelayedPrepareState()) {
        PgSqlMonitor.TracePrepare(MonitorTracePoint.ExecuteStart, this, Sql);
        try {
          FExecCmd.FastExecute();
          if (FilledParams.Count > 0)
          {
            FieldDescriptor[] RealParmsDesc = FExecCmd.GetParamsDescription();
            SetRealParams(RealParmsDesc);
          }
          PgSqlMonitor.TracePrepare(MonitorTracePoint.ExecuteFinish, this, Sql);
        }
        catch (Exception E) {
          // This local shadows the Connection property within the catch block, so
          // Connection.Options below reads the inner connection. this.Connection and FConnection
          // reach the command's connection.
          PgSqlInnerConnection Connection = this.Connection.GetInnerConnection();
          PgSqlMonitor.TraceError(E, this);

          PgSqlException PgSqlE = E as PgSqlException;
          Connection.HandleFatalError(E);
          if (PgSqlE != null && !this.Connection.LocalFailover)
            FConnection.OnError(this, PgSqlE.Error);


          // Rollback failures are swallowed, so the original exception is the one rethrown.
          if (Transaction != null && Connection.Options.TransactionErrorBehavior == TransactionErrorBehavior.RollbackTransaction) {
            try {
              Transaction.Rollback();
            }
            catch {
            }
          }

          throw;
        }
      }
      // The returned Command is the statement handle that InternalExecute later receives.
      return FExecCmd;
    }

    private void SetRealParams(FieldDescriptor[] APrecPs) {
      if (APrecPs == null)
        return;

      // More server-side parameters than filled ones means a value is missing. Fewer means a
      // placeholder has no parameter.
      if (APrecPs.Length != FilledParams.Count) {
        if (APrecPs.Length > FilledParams.Count) {
          throw new PgSqlException(MessageResources.GetString("ParameterValueMissing"));
        }
        else {
          throw new PgSqlException(MessageResources.GetString("ParameterNameMissing"));
        }
      }

      for (int i = 0; i < FilledParams.Count; i++) {
        PgSqlParameter tmpP = (PgSqlParameter)FilledParams[i];

        // A supported OID maps to its PgSqlType, or VarChar when the mapped value is undefined. An
        // array OID maps to Array, and anything else to VarChar. The OID itself is kept for
        // SetParamsByte.
        if (TypeMapper.IsSupportedOid(APrecPs[i].typeID)) {
          PgSqlType type = TypeMapper.GetPgSQLType(APrecPs[i].typeID, null);
          if (!Enum.IsDefined(typeof(PgSqlType), type)) {
            type = PgSqlType.VarChar;
          }
          tmpP.PgSqlType = type;
        }
        else {
          if (TypeMapper.IsArrayOid(APrecPs[i].typeID)) {
            tmpP.PgSqlType = PgSqlType.Array;
          }
          else {
            tmpP.PgSqlType = PgSqlType.VarChar;
          }
        }
        tmpP.TypeOid = APrecPs[i].typeID;
      }
    }

    /// <summary>
    /// Produces one encoded value per filled parameter, in the same order as the statement's $n
    /// numbers. A null list yields null.
    /// </summary>
    private static byte[][] SetParamsByte(string AServerVersion, System.Text.Encoding AEncoding, ArrayList Params, bool APositionalStmt) {
      if (Params != null) {
        byte[][] Res = new byte[Params.Count][];
        for (int i = 0; i < Params.Count; i++) {
          PgSqlParameter Param = (PgSqlParameter)Params[i];
          Res[i] = PgSqlUtils.ParamValueToBytes(AServerVersion, AEncoding, Param.PgSqlType, Param.Value, Param.TypeOid, APositionalStmt);
        }
        return Res;
      }
      return null;
    }

    // parameters

    private void PostExecute(PgSqlDataReader AReader, PgSqlParameter AParam) {
      // The column is found in this order. A leading '@' is dropped, then "$n" means column n-1,
      // then the name is looked up. For a PgSqlRow value whose name is not a column, each
      // attribute is read from the column with the same name.
      string ParamName = AParam.ParameterName;
      if (ParamName[0] == '@')
        ParamName = ParamName.Substring(1, ParamName.Length - 1);
      int i = -1;
      try {
        // try to parse the name of parameter as fieldname or parameter number (positional parameters)
        if (ParamName != null && ParamName != string.Empty)
          if (ParamName.StartsWith("$"))
          {
              try
              {
                  i = int.Parse(ParamName.Substring(1));
                  i--;
              }
              catch
              {
                  i = -1;
              }
          }

        if (i < 0)
        {
            try
            {
                i = AReader.GetOrdinal(ParamName);
            }
            catch (IndexOutOfRangeException) // not found a field with the name of output parameter
            {
                // check for 1:1 association with row type
                if (AParam.Value is PgSqlRow)
                {
                    foreach (PgSqlAttribute Attr in ((PgSqlRow)AParam.Value).RowType.Attributes)
                    {
                        (AParam.Value as PgSqlRow)[Attr] = AReader.GetValue(AReader.GetOrdinal(Attr.Name));
                    }
                    return;
                }
                else
                {
                    // The rethrow is caught by the outer catch, so every failure here surfaces as
                    // ArgumentOutOfRangeException naming the parameter.
                    throw;
                }
            }
        }

        AReader.FillOutParameter(i, AParam);
        // A cursor returned as an output value inherits this command's fetch settings.
        if (AParam.PgSqlValue is PgSqlCursor) {
          (AParam.PgSqlValue as PgSqlCursor).FetchAll = FetchAll;
          (AParam.PgSqlValue as PgSqlCursor).FetchSize = FetchSize;
        }
      }
      catch {
        throw new ArgumentOutOfRangeException(AParam.ParameterName, MessageResources.GetString("OutParameterValueMissing", AParam.ParameterName));
      }
    }

    /// <summary>
    /// Output values come only from the first row. If there is no row, they are left unchanged.
    /// ResetRowIndex runs whether or not a row was read.
    /// </summary>
    private void PostExecute(PgSqlDataReader AReader) {
      if (OutParams.Count == 0)
        return;

      try {
        if (!AReader.Read())
          return;
        for (int I = 0; I < OutParams.Count; I++) {
          PgSqlParameter P = (PgSqlParameter)OutParams[I];
          PostExecute(AReader, P);
        }
      }
      finally {
        AReader.ResetRowIndex();
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/InternalExecute/*'/>
    protected override DbDataReader InternalExecute(CommandBehavior behavior, IDisposable stmt, int startRecord, int maxRecords) {
      PgSqlInnerConnection InnerConn = Connection.GetInnerConnection();
      Command Smt = (Command)stmt;

      try {

        // A delayed statement gets its SQL bound now, paged with the real behavior. An already
        // prepared one receives its values as encoded bytes in FilledParams order.
        if (Smt.IsDelayedPrepareState()) {
          bool NeedPaging;
          Smt.SetSql(BindParameters(AddPagingHandling(Sql, startRecord, maxRecords, behavior, out NeedPaging), true));
          Smt.SetUseCursorStatement(NeedPaging);
        }
        else Smt.SetParams(SetParamsByte(InnerConn.ServerVersionNormalized, InnerConn.Session.GetEncoding(), FilledParams, InnerConn.IsPositionalQuery()));
        PgSqlMonitor.TraceExecute(MonitorTracePoint.ExecuteStart, this, Smt.GetPlan(), -1);
        CommandBehavior CorrectedBehavior = behavior;

        if (Smt.GetParamDescriptions() != null && Smt.GetParamDescriptions().Length > 0)
        {
          foreach (FieldDescriptor precDesc in Smt.GetParamDescriptions())
          {
            // If any parameter description has type OID 1790, SchemaOnly is removed from the
            // behavior.
            if (precDesc.TypeOid == 1790)
            {
              int correctedMask = ~ (int)CommandBehavior.SchemaOnly;
              CorrectedBehavior = (CommandBehavior)((int)CorrectedBehavior & (int)correctedMask);
              CorrectedBehavior = (CommandBehavior)((int)CorrectedBehavior & (int)correctedMask);
              break;
            }
          }
        }

        if (CommandType == CommandType.StoredProcedure)
        {
          // Stored procedure results are read without SequentialAccess.
          CorrectedBehavior = CorrectedBehavior & ~CommandBehavior.SequentialAccess;
        } 

        PgSqlDataReader Res = new PgSqlDataReader(this, Smt, CorrectedBehavior);
        Res.FetchBatch(FFetchSize);
        FInsertOid = Smt.LastInsertOid();
        PostExecute(Res);

        // When the only parameter is return_value of OID 1790 and the result is one row with one
        // column, that value is read as text. A PgSqlCursor is opened by that text and its reader
        // is returned instead, after the first reader is closed.
        if (Smt.GetParamDescriptions() != null && Smt.GetParamDescriptions().Length == 1
          && Smt.GetParamDescriptions()[0].TypeOid == 1790
          && Smt.GetParamDescriptions()[0].name == "return_value"
          && Smt.GetColumnCount() == 1
          && Smt.GetRowCount() == 1
          )
        {
            if (Res.Read())
            {
                string text = Res.GetString(0);
                Res.Close();
                return new PgSqlCursor(text, Connection) { FetchAll = FetchAll, FetchSize = FetchSize }.GetDataReader(behavior);
            }
        }
        else 
        if (Res.TryLoadStatements())
          Res.NextResult();
        PgSqlMonitor.TraceExecute(MonitorTracePoint.ExecuteFinish, this, Smt.GetPlan(), -1);
        return Res;
      }
      catch (Exception E) {
        PgSqlInnerConnection innerConnection = Connection.GetInnerConnection();
        PgSqlMonitor.TraceError(E, this);

        PgSqlException PgSqlE = E as PgSqlException;
        innerConnection.HandleFatalError(E);


        if (PgSqlE != null && !Connection.LocalFailover)
          FConnection.OnError(this, PgSqlE.Error);

        if (Transaction != null && innerConnection.Options.TransactionErrorBehavior == TransactionErrorBehavior.RollbackTransaction) {
          try {
            Transaction.Rollback();
          }
          catch {
          }
        }

        throw;
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Cancel/*'/>
    public override void Cancel() {
      // Cancelling goes through the inner connection and only when the connection is not closed.
      // Otherwise nothing happens.
      if (FConnection != null && FConnection.State != ConnectionState.Closed) {
        PgSqlInnerConnection IntConn = FConnection.GetInnerConnection();
        if (IntConn != null)
          IntConn.CancelCommand();
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/ExecuteReader1/*'/>
    public new PgSqlDataReader ExecuteReader() {
      return (PgSqlDataReader)base.ExecuteReader(CommandBehavior.Default);
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/ExecuteReader/*'/>
    public new PgSqlDataReader ExecuteReader(CommandBehavior behavior) {
      return (PgSqlDataReader)base.ExecuteReader(behavior);
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/ExecutePageReader/*'/>
    public new PgSqlDataReader ExecutePageReader(CommandBehavior behavior, int startRecord, int maxRecords) {
      return (PgSqlDataReader)base.ExecutePageReader(behavior, startRecord, maxRecords);
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/EndExecuteReader/*'/>
    public new PgSqlDataReader EndExecuteReader(IAsyncResult result) {
      return (PgSqlDataReader)base.EndExecuteReader(result);
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/CreateParameter/*'/>
    public PgSqlParameter CreateParameter() {
      // Creates a parameter that is not added to any collection.
      return new PgSqlParameter();
    }

    #region ICloneable Members

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/CreateDbParameter/*'/>
    protected override DbParameter CreateDbParameter() {
      DbParameter param = CreateParameter();
      SaveParameter(param);
      return param;
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Clone/*'/>
    public PgSqlCommand Clone() {
      // Connection is assigned first, and its defaults are then overwritten by the explicit
      // property copies. Parameters are cloned one by one, while ParameterPrefixes shares the same
      // array.
      PgSqlCommand command = new PgSqlCommand();
      command.Connection = Connection;
      command.CommandType = CommandType;
      command.CommandText = CommandText;
      command.UnpreparedExecute = UnpreparedExecute;
      command.CommandTimeout = CommandTimeout;
      command.DesignTimeVisible = DesignTimeVisible;
      command.Transaction = Transaction;
      command.UpdatedRowSource = UpdatedRowSource;

      foreach (PgSqlParameter param in Parameters)
        command.Parameters.Add(param.Clone());

      command.ParameterCheck = ParameterCheck;

      command.UpdatedRowSource = UpdatedRowSource;

      command.ParameterPrefixes = ParameterPrefixes;

      // The property setters above mark every value as assigned, so the source's flags are copied
      // back afterwards.
      command.FCommandTimeoutAssigned = FCommandTimeoutAssigned;
      command.FUnpreparedExecuteAssigned = FUnpreparedExecuteAssigned;
      command.FFetchAllAssigned = FFetchAllAssigned;

      return command;
    }

    object ICloneable.Clone() {
      return Clone();
    }

    #endregion

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/ClearParameters/*'/>
    protected override void ClearParameters() {
      if (FParameters != null) {
        FParameters.Clear();
        FilledParams.Clear();
        OutParams.Clear();
      }
    }

    /// <summary>
    /// Returns insert Oid value of last executed command.
    /// </summary>
    [Browsable(false)]
    public long InsertOid {
      // Holds the value from the most recent InternalExecute, and 0 before any execution.
      get { return FInsertOid; }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/DbConnection/*'/>
    protected override DbConnection DbConnection {
      get {
        return Connection;
      }
      set {
        // A connection of any other type fails the cast with InvalidCastException.
        Connection = (PgSqlConnection)value;
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/DbParameterCollection/*'/>
    protected override DbParameterCollection DbParameterCollection {
      get {
        return Parameters;
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/DbTransaction/*'/>
    protected override DbTransaction DbTransaction {
      // The transaction is always read from the connection. The setter discards its value.
      get {
        if (FConnection == null)
          return null;
        else
          return FConnection.Transaction;
      }

      set {
      }
    }

    /// <summary>
    /// Removes Output and ReturnValue parameters and keeps inputs. i is decremented after each
    /// removal because the following items shift down.
    /// </summary>
    private void MakeCommonParams() {
      if (FParameters != null) {
        OutParams.Clear();
        for (int i = 0; i < FParameters.Count; i++) {
          if ((FParameters[i].Direction == ParameterDirection.ReturnValue) || (FParameters[i].Direction == ParameterDirection.Output)) {
            FParameters.RemoveAt(i);
            i--;
          }
        }
      }
    }

    // properties

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/CommandText/*'/>
    [ResourceKey("DbCommand_CommandText")]
    [Category("Data")]
    [Editor("Devart.Data.PostgreSql.Design.PgSqlCommandTextEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.Repaint)]
    public override string CommandText {
      get {
        return base.CommandText;
      }
      set {
        // With ParameterCheck on, outputs described for the previous text are dropped before the
        // new text takes effect.
        if (ParameterCheck) {
          MakeCommonParams();
        }
        base.CommandText = value;
      }
    }
    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/CommandTimeout/*'/>
    public override int CommandTimeout {
      get {
        return base.CommandTimeout;
      }
      set {
        base.CommandTimeout = value;
        FCommandTimeoutAssigned = true;
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/CommandType/*'/>
    [DefaultValue(CommandType.Text)]
    [RefreshProperties(RefreshProperties.Repaint)]
    [Category("Data")]
    [ResourceKey("DbCommand_CommandType")]
    public override CommandType CommandType {
      get {
        return base.CommandType;
      }
      set {
        if (ParameterCheck) {
          MakeCommonParams();
        }
        base.CommandType = value;
      }
    }
    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Connection/*'/>
    [Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
    [TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design")]
    [ResourceKey("DbCommand_Connection")]
    [MergableProperty(false)]
    [RefreshProperties(RefreshProperties.Repaint)]
    [Category("Behavior")]
    public PgSqlConnection Connection {
      get {
        return FConnection;
      }
      set {
        // Defaults are copied only for values not set explicitly. Each flag is reset afterwards
        // because the property setters mark them as assigned, and a connection default must not
        // count as a user choice.
        if (FConnection != value) {
          PropertyChanging();
          FConnection = value;
          if (FConnection != null) {
            PgSqlConnectionOptions connectionOptions = FConnection.ConnectionOptions as PgSqlConnectionOptions;
            if (connectionOptions != null) {
              if (!FCommandTimeoutAssigned) {
                CommandTimeout = connectionOptions.CommandTimeout;
                FCommandTimeoutAssigned = false;
              }
              if (!FUnpreparedExecuteAssigned) {
                UnpreparedExecute = connectionOptions.UnpreparedExecute;
                FUnpreparedExecuteAssigned = false;
              }
              if (!FFetchAllAssigned) {
                FetchAll = connectionOptions.DefaultFetchAll;
                FFetchAllAssigned = false;
              }
            }
          }
        }
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/Parameters/*'/>
    [Category("Data")]
    [ResourceKey("DbCommand_Parameters")]
    [Editor("Devart.Data.PostgreSql.Design.PgSqlCommandParametersEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
    [MergableProperty(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public PgSqlParameterCollection Parameters {
      get {
        if (FParameters == null) {
          // The collection is created with this command as its owner, unlike the ownerless
          // temporary collection in BindParameters.
          FParameters = new PgSqlParameterCollection(this);
        }
        return FParameters;
      }
    }

    private bool HasParameters() {
      return (FParameters != null) && (FParameters.Count > 0);
    }

    private void ClearCommonParams() {
      if (FParameters != null) {
        FParameters.Clear();
        FilledParams.Clear();
        OutParams.Clear();
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/FetchSize/*'/>
    [ResourceKey("PgSqlCommand_FetchSize")]
    [RefreshProperties(RefreshProperties.Repaint)]
    [DefaultValue(0)]
    [Category("Behavior")]
    public int FetchSize {
      get {
        return FFetchSize;
      }
      set {
        FFetchSize = value;
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/FetchAll/*'/>
    [RefreshProperties(RefreshProperties.Repaint)]
    [ResourceKey("PgSqlCommand_FetchAll")]
    [Category("Behavior")]
    [DefaultValue(true)]
    public bool FetchAll {
      get {
        return FFetchAll;
      }
      set {
        // Marking the value as assigned keeps a later Connection change from replacing it with
        // DefaultFetchAll. FetchAllInternal goes through this setter too.
        FFetchAll = value;
        FFetchAllAssigned = true;
      }
    }

    /// <summary>
    /// <para>
    /// <see cref="DbCommandBase.FetchAllInternal"/>.
    /// </para>
    /// <para>Note: internal use only.</para>
    /// </summary>
    protected override bool FetchAllInternal {
      get {
        return FetchAll;
      }
      set {
        FetchAll = value;
      }
    }

    /// <summary>
    /// Provides access to LocalFailoverManager of the Connection property.
    /// </summary>
    protected override ILocalFailoverManager LocalFailoverManager {
      get {
        // This reads through FConnection, so it requires a connection.
        return FConnection.LocalFailoverManager;
      }
    }

    /// <include file='PgSqlDoc.xml' path='docs/Command/PgSqlCommand/UnpreparedExecute/*'/>
    [DefaultValue(false)]
    [RefreshProperties(RefreshProperties.Repaint)]
    [ResourceKey("PgSqlCommand_UnpreparedExecute")]
    [Category("Behavior")]
    public bool UnpreparedExecute {
      get {
        return FUnpreparedExecute;
      }
      set {
        // When true, CreateSql skips binding, values are inlined as text, stored-procedure
        // arguments get casts, and the statement is sent unprepared.
        FUnpreparedExecute = value;
        FUnpreparedExecuteAssigned = true;
      }
    }

  }
}
