using System.Runtime.InteropServices;

namespace Devart.DbForge.MySql.Studio
{
	/// <summary>
	/// Represents an instance of the <see cref="MySqlConsoleDataCompareProviderModule"/> type.
	/// </summary>
	[Devart.Shell.Module("B593D99D-094E-4BFE-BE32-A52744872D82", true, Feature = "Provider")]
	[Guid("B593D99D-094E-4BFE-BE32-A52744872D82")]
	public sealed class MySqlConsoleDataCompareProviderModule : MySqlProviderModule
	{
		/// <summary>
		/// Creates a new instance of the <see cref="MySqlConsoleDataCompareProviderModule"/> type.
		/// </summary>
		public MySqlConsoleDataCompareProviderModule()
		{
		}
	}
}
