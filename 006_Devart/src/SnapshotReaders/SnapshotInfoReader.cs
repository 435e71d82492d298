/*
 * Reads snapshot header data from XML into a SnapshotInfo. ServerName, ServerVersion, Date,
 * DatabaseName, SnapshotVersion and CategoryId are read in that fixed order. Read throws
 * NotSupportedException.
 */
using System;
using System.Xml;
using System.Globalization;
using Devart.DbForge;
using Devart.DbForge.Snapshot;

namespace SnapshotReaders
{
	class SnapshotInfoReader : ISnapshotObjectReader
	{
		#region ISnapshotObjectReader Members

		public ISnapshotInfo ReadSnapshotInfo(XmlReader xmlReader)
		{
			// The reader skips ahead to ServerName. ReadElementString then needs each following
			// element to appear next, in this exact order.
			xmlReader.ReadToFollowing("ServerName");
			string serverName = xmlReader.ReadElementString("ServerName");
			string serverVersion = xmlReader.ReadElementString("ServerVersion");
			// Date and version are parsed with the invariant culture, so a version written as
			// "1.5" parses the same under any locale.
			DateTime date = DateTime.Parse(xmlReader.ReadElementString("Date"), CultureInfo.InvariantCulture);
			string dbName = xmlReader.ReadElementString("DatabaseName");
			float snapshotVersion = float.Parse(xmlReader.ReadElementString("SnapshotVersion"), CultureInfo.InvariantCulture);
			Guid categoryId = Guid.Empty;
			// CategoryId is optional: if the element is absent, empty or malformed, categoryId is
			// Guid.Empty.
			try
			{
				string categoryIdText = xmlReader.ReadElementString("CategoryId");
				if (!string.IsNullOrEmpty(categoryIdText))
				{
					categoryId = new Guid(categoryIdText);
				}
			}
			catch { categoryId = Guid.Empty; }
			return new SnapshotInfo(serverName, serverVersion, date, dbName, snapshotVersion, categoryId);
		}

		public IDbObjectModel Read(XmlReader xmlReader)
		{
			string objectTypeString = xmlReader.GetAttribute("type");
			DbObjectType.FromString(objectTypeString);
			throw new NotSupportedException();
		}

		#endregion
	}
}
