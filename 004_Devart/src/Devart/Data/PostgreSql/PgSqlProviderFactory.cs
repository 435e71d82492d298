/*
 * Exposes the provider's command, connection, adapter, parameter, enumerator, connection string
 * builder and command builder types through the standard DbProviderFactory, so generic data code
 * can create them without naming concrete classes. Its IServiceProvider part locates an entity
 * provider services type by reflection and caches that type's static Instance value in a static
 * field, so the search only repeats while nothing has been found.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace Devart.Data.PostgreSql
{
	public class PgSqlProviderFactory : DbProviderFactory, IServiceProvider
	{
		public PgSqlProviderFactory()
		{
		}

		/// <summary>
		/// Creates a new command instance.
		/// </summary>
		public override DbCommand CreateCommand()
		{
			return new PgSqlCommand();
		}

		/// <summary>
		/// Creates a new connection instance.
		/// </summary>
		public override DbConnection CreateConnection()
		{
			return new PgSqlConnection();
		}

		/// <summary>
		/// Creates a new data adapter instance.
		/// </summary>
		public override DbDataAdapter CreateDataAdapter()
		{
			return new PgSqlDataAdapter();
		}

		public override DbParameter CreateParameter()
		{
			return new PgSqlParameter();
		}

		public override DbDataSourceEnumerator CreateDataSourceEnumerator()
		{
			return new PgSqlDataSourceEnumerator();
		}

		public override bool CanCreateDataSourceEnumerator
		{
			get { return true; }
		}

		/// <summary>
		/// Creates the connection string builder.
		/// </summary>
		public override DbConnectionStringBuilder CreateConnectionStringBuilder()
		{
			return new PgSqlConnectionStringBuilder();
		}

		public override DbCommandBuilder CreateCommandBuilder()
		{
			return new PgSqlCommandBuilder() { Quoted = true };
		}

		#region IServiceProvider Members

		private static object providerInstance = null;

		/// <summary>
		/// The requested serviceType is ignored: every call returns the same cached object, or null
		/// when no candidate assembly supplies one.
		/// </summary>
		object IServiceProvider.GetService(Type serviceType)
		{
			if (providerInstance != null)
				return providerInstance;

			string[] versions = null;
			// Runtime 4 and later tries "EF4" alone if the entry assembly references that entity
			// assembly, otherwise "EF5" then "EF4"; older runtimes try only "EF1".
			if (Environment.Version.Major >= 4)
			{
				try
				{

					// GetEntryAssembly can return null, and any exception here is swallowed so the
					// default candidate order is used.
					AssemblyName[] referencedAssemblies = Assembly.GetEntryAssembly().GetReferencedAssemblies();
					foreach (AssemblyName referencedAssembly in referencedAssemblies)
					{
						if (referencedAssembly.Name == "Devart.Data.PostgreSql.Entity.EF4")
						{
							versions = new string[] { "EF4" };
							break;
						}
					}
				}
				catch
				{
				}

				if (versions == null)
					versions = new string[] { "EF5", "EF4" };
			}
			else
				versions = new string[] { "EF1" };


			string className = "PgSqlEntityProviderServices";
			string nameSpace = "Devart.Data.PostgreSql.Entity." + className;
			string assemblyName = "Devart.Data.PostgreSql.Entity.{0}, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701";
			Type type = null;
			foreach (string version in versions)
			{
				// Passing false makes a missing type yield null, so the next candidate is tried.
				type = Type.GetType(nameSpace + ", " + string.Format(assemblyName, version), /*throwOnError*/false);
				if (type != null)
					break;
			}

			// Load reference if assembly is no already loaded
			if (type == null)
			{
				Assembly assembly = null;
				foreach (string version in versions)
				{
					// FileNotFoundException derives from IOException, so an absent assembly moves
					// on to the next candidate; other load errors propagate.
					try { assembly = Assembly.Load(string.Format(assemblyName, version)); }
					catch (System.IO.IOException) { assembly = null; }
					if (assembly != null)
						break;
				}
				if (assembly != null)
					type = assembly.GetType("Devart.Data.PostgreSql.Entity." + className);
			}

			if (type != null && providerInstance == null)
			{
				FieldInfo info = type.GetField("Instance", BindingFlags.Static | BindingFlags.Public);
				if (info != null)
					providerInstance = info.GetValue(null);
			}
			return providerInstance;
		}

		#endregion

		/// <summary>
		/// DbProviderFactories looks up a registered factory through a public static field named
		/// Instance.
		/// </summary>
		public static PgSqlProviderFactory Instance = new PgSqlProviderFactory();
	}
}
