using System;
using System.Runtime.Serialization;

using System.Drawing.Design;

namespace Devart.Data
{
	/// <summary>
	/// Represents a custom toolbox item that creates an instance of the Data object.
	/// </summary>
	[Serializable()]
	internal class DataLinkToolboxItem : ToolboxItem
	{
		/// <summary>
		/// Initializes a new instance of the DataLinkToolboxItem class.
		/// </summary>
		public DataLinkToolboxItem() : base(typeof(DataLink))
		{
		}

		/// <summary>
		/// Initializes a new instance of the DataLinkToolboxItem class using SerializationInfo and StreamingContext.
		/// </summary>
		/// <param name="info">A SerializationInfo instance.</param>
		/// <param name="context">A StreamingContext instance.</param>
		public DataLinkToolboxItem(SerializationInfo info, StreamingContext context)
			: base(typeof(DataLink))
		{
			// Serialization constructor: the base is set up for DataLink, then Deserialize
			// restores the stored toolbox item state over those defaults.
			Deserialize(info, context);
		}
	}
}
