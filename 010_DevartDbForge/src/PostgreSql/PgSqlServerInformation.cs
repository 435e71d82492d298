/*
 * Holds what is known about a connected PostgreSQL or Amazon Redshift server and answers
 * capability questions by name. Refresh reads the server's version text from the connection. The
 * ServerVersion setter keeps only the number after the first word, flags Redshift and clears the
 * cached numeric version, which ServerVersionNumber then rebuilds lazily as major*1000000 +
 * minor*10000 + patch. IsPropertySupported and GetProperty use that number as a version gate, and
 * PostGisInstalled asks the server once and caches the answer until the next Refresh. The snapshot
 * subclass takes its version from snapshot info instead of a live connection.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Devart.Shell;
using Devart.Data.PostgreSql;
using Devart.Shell.Common;
using Devart.DbForge;
using Devart.DbForge.Data;
namespace Devart.DbForge.PostgreSql
{
    internal class PgSqlServerInformation : IServerInformation, IPropertyProvider, ICloneable
    {
        /// <summary>
        /// Null when built with the parameterless constructor, as snapshot instances are;
        /// PostGisInstalled then answers false without querying.
        /// </summary>
        private IDataConnectionSupport mConnectionSupport;
        /// <summary>
        /// Zero means not yet computed; the ServerVersion setter resets it so ServerVersionNumber
        /// parses the new text.
        /// </summary>
        private int mServerVersionNumber = 0;
        private int mServerEngineNumber;
        /// <summary>
        /// False until Refresh sets it to true.
        /// </summary>
        private bool mAnsiQuotes;
        private bool mIsAmazonRedshift;
        private string mServerVersion = string.Empty;
        private string mServerVersionShort = string.Empty;
        private string mCompleteServerVersion = string.Empty;

        /// <summary>
        /// Null means the server has not been asked yet, or the last query failed on 9.1 or later;
        /// Refresh resets it to null.
        /// </summary>
        private bool? mPostGISInstalled;

        public PgSqlServerInformation(IDataConnectionSupport connectionSupport)
        {
            mConnectionSupport = connectionSupport;
        }

        public PgSqlServerInformation()
        {
        }

        public string ServerVersion
        {
            get { return mServerVersion; }
            // Stores the extracted number, not the text given: for "PostgreSQL 15.4 on x86_64" the
            // getter then returns "15.4", while the Redshift check runs on the full text.
            set
            {
                mServerVersion = GetServerVersionShort(value);
                mIsAmazonRedshift = CheckForRedshift(value);

                mServerVersionNumber = 0;
            }
        }

        [Browsable(false)]
        public int ServerEngineNumber
        {
            get { return mServerEngineNumber; }
        }
        
        public bool IsAmazonRedshift
        {
            get
            {
                return mIsAmazonRedshift;
            }
            private set
            {
                mIsAmazonRedshift = value;
            }
        }

        public bool PostGisInstalled
        {
            get
            {
                // Below 9.0, with no connection support, or with a closed connection, the answer
                // is false but is not cached, so a call made after the connection opens still
                // queries the server.
                if (mPostGISInstalled == null)
                {
                    if (ServerVersionNumber < 9000000)
                        return false;
                    else if (mConnectionSupport != null)
                    {
                        if (mConnectionSupport.IsOpen)
                        {
                            // Request PostGIS version
                            if (CheckPostGisInstalled())
                                return mPostGISInstalled.Value;
                        }
                    }
                }
                else
                    return mPostGISInstalled.Value;

                return false;
            }
        }

        /// <summary>
        /// Splits on dots and weights the first three parts: "9.6.2" gives 9*1000000 + 6*10000 + 2
        /// = 9060002, and "15.4" gives 15040000; parts past the third are ignored.
        /// </summary>
        public int GetServerVersionNumber(string serverVersion)
        {
            Exception conversionEx = null;
            // Null or empty text gives 0, which ServerVersionNumber treats as not computed.
            if (!string.IsNullOrEmpty(serverVersion))
            {
                string[] versionPart = serverVersion.Split('.');
                try
                {
                    int versionNumber = 0;
                    if (versionPart.Length > 0)
                        versionNumber = Int32.Parse(versionPart[0], CultureInfo.InvariantCulture) * 1000000;
                    if (versionPart.Length > 1)
                        versionNumber += Int32.Parse(versionPart[1], CultureInfo.InvariantCulture) * 10000;
                    if (versionPart.Length > 2)
                        versionNumber += Int32.Parse(versionPart[2], CultureInfo.InvariantCulture);
                    return versionNumber;
                }
                catch (ArgumentNullException e)
                {
                    conversionEx = e;
                    return 0;
                }
                catch (FormatException e)
                {
                    conversionEx = e;
                    return 0;
                }
                catch (OverflowException e)
                {
                    conversionEx = e;
                    return 0;
                }
                finally
                {
                    // Each of the three parse failures returns 0 and is written to the tracer when
                    // the finally block runs.
                    if (conversionEx != null)
                        Tracer.WriteException(conversionEx);
                }
            }
            else
                return 0;
        }

        static private string GetServerVersionShort(string serverVersion)
        {
            // Needs a word, whitespace, then digits with optional dot groups, and takes the first
            // match; with no match the named group's Value is empty and the version number works
            // out to 0.
            Regex r = new Regex(@"(\b\w+\b)\s+(?<serverVersion>(\d+)(\.\d+)*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            Match m = r.Match(serverVersion);
            return m.Groups[@"serverVersion"].Value;
        }

        static private bool CheckForRedshift(string serverVersion)
        {
            // Succeeds when "Redshift" followed by whitespace and a version number appears
            // anywhere in the text, in any letter case.
            Regex r = new Regex(@"Redshift\s+(?<redshiftVersion>(\d+)(\.\d+)*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            Match m = r.Match(serverVersion);
            return m.Success;
        }

        [Browsable(false)]
        public int ServerVersionNumber
        {
            get
            {
                // A version that parses to 0 is parsed again on every read, since 0 is also the
                // not-computed marker.
                if (mServerVersionNumber == 0)
                    mServerVersionNumber = GetServerVersionNumber(mServerVersion);
                return mServerVersionNumber;
            }
        }

        [Browsable(false)]
        public Guid Provider
        {
            get { return Constants.PgSqlProviderId; }
        }
        
        public void Refresh(IDbConnectionExtension connection)
        {
            // The connection must be a DbConnection; assigning through the property runs the
            // version extraction and the Redshift check.
            ServerVersion = ((DbConnection)connection).ServerVersion;
            // Forces PostGisInstalled to ask the server again.
            mPostGISInstalled = null;
            mAnsiQuotes = true;
        }

        public object GetProperty(string propertyName, params object[] args)
        {
            // The extra arguments are ignored.
            return GetProperty(propertyName);
        }

        public bool IsPropertySupported(string propertyName)
        {
            switch (propertyName)
            {
                case@"AnsiQuotes":
                case "Table":
                case "View":
                case "Function":
                case "Procedure":
                case "Trigger":
                case "ServerVersion":
                case "IsAmazonRedshift":
                    return true;
                case "TriggerSource":
                case "SupportExclusionConstraint":
                    // 9000000 is version 9.0.0 in the numbering of GetServerVersionNumber.
                    return ServerVersionNumber >= 9000000;
                case "SupportsSchemaName":
                case "SupportsColumnComments":
                case "TargetDatabaseName":
                case "ServerVersionShort":
                    return false;
                // Redshift is always accepted; otherwise the supported range runs from 8.3 through
                // the last 15.x number.
                case "SupportPgSqlServer":
                    if (IsAmazonRedshift)
                        return true;
                    else
                        return ServerVersionNumber >= 8030000 && ServerVersionNumber <= 15999999;
                // Reports only that the question can be asked from 9.0 on; the answer itself comes
                // from PostGisInstalled.
                case "PostGISInstalled":
                    return ServerVersionNumber >= 9000000;
            }

            return false;
        }

        public virtual object GetProperty(string propertyName)
        {
            switch (propertyName)
            {
                // Names outside these six throw NotSupportedException.
                case "AnsiQuotes":
                    return mAnsiQuotes;
                case "MaxAliasLength":
                    return 63;
                case "User":
                    // Parses the user id out of the connection support's connection string on each
                    // call.
                    return (new PgSqlConnectionStringBuilder(mConnectionSupport.ConnectionString)).UserId;
                case "IsAmazonRedshift":
                    return IsAmazonRedshift;
                case "ServerVersion":
                    return ServerVersion;
                case "PostGISInstalled":
                    return PostGisInstalled;
            }
            throw new NotSupportedException(propertyName);
        }

        public virtual void SetProperty(string propertyName, object value)
        {
            // Only the full version text is accepted, and it must be a string because it goes
            // through the ServerVersion setter.
            if (propertyName != "ServerVersion")
                throw new ArgumentException(@"Property name not found.");
            ServerVersion = (string)value;
        }

        #region ICloneable members
        
        public object Clone()
        {
            var result = mConnectionSupport == null ? new PgSqlServerInformation() : new PgSqlServerInformation(mConnectionSupport);
            result.mConnectionSupport = mConnectionSupport;
            // The fields are copied as they are: the ServerVersion setter expects the full version
            // text and would turn the short form into an empty version.
            result.mServerVersionNumber = ServerVersionNumber;
            result.mServerVersion = mServerVersion;
            result.mIsAmazonRedshift = mIsAmazonRedshift;
            result.mAnsiQuotes = mAnsiQuotes;
            // The cached PostGIS answer is copied too, including null, so a clone of an unqueried
            // instance queries on its own through the shared connection support.
            result.mPostGISInstalled = mPostGISInstalled;

            return result;
        }
        #endregion

        private bool CheckPostGisInstalled()
        {
            // Separates 9.0.x from later releases: 9.0 has no extension catalog, so PostGIS is
            // checked by calling its version function, while from 9.1 on
            // pg_available_extension_versions lists postgis versions.
            bool isPostgreSql90 = (ServerVersionNumber >= 9000000 && ServerVersionNumber < 9010000);
            
            // Request PostGIS version
            IDbConnectionExtension currentConnection = mConnectionSupport.LockIDbConnection();
            // The connection is locked for the query and unlocked in the finally block, even when
            // the command throws.
            try
            {
                if (isPostgreSql90)
                {
                    IDbCommand cmd = (IDbCommand)mConnectionSupport.CreateCommand("SELECT postgis_full_version()");
                    cmd.Connection = (IDbConnection)currentConnection;

                    object version = cmd.ExecuteScalar(); // might give exception if postGIS not installed
                    // A NULL result counts as not installed.
                    mPostGISInstalled = !(Convert.IsDBNull(version));
                    return true;
                }
                else
                {
                    IDbCommand cmd = (IDbCommand)mConnectionSupport.CreateCommand("SELECT installed FROM pg_available_extension_versions WHERE name = 'postgis'");
                    cmd.Connection = (IDbConnection)currentConnection;

                    using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                    {
                        // The loop stops at the first installed version; with no rows the value
                        // stays null and is set to false below, and if no row is installed the
                        // last false remains.
                        while (reader.Read())
                        {
                            mPostGISInstalled = reader.GetBoolean(0);
                            if (mPostGISInstalled == true)
                                break;
                        }

                        if (mPostGISInstalled == null)
                            mPostGISInstalled = false;
                    }
                    return true;
                }
            }
            catch (PgSqlException)
            {
                // On 9.0 a failing call is taken as PostGIS being absent and false is cached; on
                // later versions the cache stays null and the next read asks again.
                if (isPostgreSql90)
                    mPostGISInstalled = false;
                // A false return makes PostGisInstalled answer false for this read.
                return false;
            }
            finally
            {
                mConnectionSupport.UnlockIDbConnection((IDbConnection)currentConnection);
            }
        }
    }

    /// <summary>
    /// Server information for a saved snapshot: the version comes from snapshot info and no
    /// connection support is held, so PostGisInstalled answers false.
    /// </summary>
    internal class PgSqlSnapshotServerInformation : PgSqlServerInformation
    {
        private Snapshot.ISnapshotInfo mInfo;

        public PgSqlSnapshotServerInformation()
        { }

        public Snapshot.ISnapshotInfo Info
        {
            get { return mInfo; }
            // Setting Info also sets ServerVersion from the snapshot's version text, so the value
            // must not be null.
            set
            {
                mInfo = value;
                ServerVersion = mInfo.ServerVersion;
            }
        }

        public override object GetProperty(string propertyName)
        {
            // SnapshotInfo is the one extra name; every other name goes to the base lookup.
            if (propertyName == "SnapshotInfo")
                return mInfo;
            return base.GetProperty(propertyName);
        }

        public override void SetProperty(string propertyName, object value)
        {
            if (propertyName == "SnapshotInfo")
                Info = (Snapshot.ISnapshotInfo)value;
            else
                base.SetProperty(propertyName, value);
        }
    }
}
