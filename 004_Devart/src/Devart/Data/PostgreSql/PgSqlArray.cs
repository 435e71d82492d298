/*
 * Holds a PostgreSQL array as one flat row-major object array, with a length and a lower bound for
 * each dimension. A null element store marks the SQL NULL value, which is also the state of the
 * default struct. Parse reads the server's text form, including an optional "[lb:ub]=" prefix,
 * through the recursive ParseToArray and the split helpers. ToString writes the same form back,
 * and XML serialization and IConvertible both go through that text. GetValue, SetValue and the
 * indexer take 1-based positions within each dimension, whatever the lower bounds are, and stored
 * values pass through PgSqlUtils.ObjectToPgSqlValue.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Represents a PostgreSQL array of CLR values
	/// </summary>
	[Serializable()]
	public struct PgSqlArray : INullable, IEnumerable, IXmlSerializable, IConvertible
	{
		/// <summary>
		/// Number of dimensions; every constructor path and ReadXml keep it equal to
		/// dimensions.Length.
		/// </summary>
		private int rank;
		private PgSqlType elementType;
		/// <summary>
		/// Length of each dimension, outermost first; elements are stored row-major, so the last
		/// dimension varies fastest.
		/// </summary>
		private int[] dimensions;
		/// <summary>
		/// First subscript of each dimension; it affects the bounds, equality, the hash and the
		/// text form, but not element lookup.
		/// </summary>
		private int[] lowerBounds;
		/// <summary>
		/// Flat element storage; null means the array is Null. Copies of the struct share this
		/// array, so SetValue on one copy is seen by the others.
		/// </summary>
		internal object[] elements;

		/// <summary>
		/// Represents a Null value that can be assigned to the PgSqlArray variable.
		/// </summary>
		public static PgSqlArray Null;

		/// <summary>
		/// Stores the given arrays as they are, without checking shape; callers must pass
		/// values.Length equal to the product of dimensions and one left bound per dimension.
		/// </summary>
		internal PgSqlArray(object[] values, int[] dimensions, int[] leftBounds, PgSqlType type)
		{
			if (values == null)
				throw new ArgumentNullException("values");
			if (dimensions == null)
				throw new ArgumentNullException("dimensions");
			if (leftBounds == null)
				throw new ArgumentNullException("leftBounds");

			this.dimensions = dimensions;
			this.lowerBounds = leftBounds;
			this.elements = values;
			this.elementType = type;
			this.rank = dimensions.Length;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name='elementType'>PgSqlType value, representing element type of array.</param>
		/// <param name='rank'> Number of dimentions of array.</param>
		/// <param name='dimensions'> Dimentions of array.</param>
		public PgSqlArray(PgSqlType elementType, int rank, params int[] dimensions)
			: this(null, elementType, rank, dimensions)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name='elements'>Valus of array elementts.</param>
		/// <param name='elementType'>PgSqlDbType value, representing element type of array.</param>
		/// <param name='rank'> Number of dimentions of array.</param>
		/// <param name='dimensions'> Dimentions of array.</param>		
		public PgSqlArray(object[] elements, PgSqlType elementType, int rank, params int[] dimensions)
		{
			if (rank < 0)
				throw new ArgumentOutOfRangeException("rank", "Index was outside the bounds of the array.");
			if (dimensions.Length != rank)
				throw new ArgumentException("dimentions", "Index was outside the bounds of the array.");
			if (elementType == PgSqlType.Array)
				throw new ArgumentException("elementType", "Type of elements can not be PgSqlType.Array.");

			// Each dimension must be at least 1, so an array with no elements can only be built
			// through the internal constructor, as CreateEmptyArray and Parse("{}") do.
			for (int i = 0; i < dimensions.Length; i++)
			{
				if (dimensions[i] < 1)
					throw new ArgumentOutOfRangeException("dimensions", "Index was outside the bounds of the array.");
			}

			this.rank = rank;
			this.elementType = elementType;
			this.dimensions = dimensions;
			this.lowerBounds = null;
			this.elements = null;

			// SetRange allocates product-of-dimensions slots and sets every lower bound to 1. For
			// dimensions {2,3} there are 6 slots: 8 values fill all 6 and the rest are dropped,
			// while 4 values leave the last 2 slots null.
			SetRange(elementType, rank, dimensions, null, elements);
		}

		/// <summary>
		/// Return empty PgSqlArray.
		/// </summary>
		public static PgSqlArray CreateEmptyArray(PgSqlType type)
		{
			// Rank 0 with no dimensions, so IsEmty is true and ToString gives "{}".
			return new PgSqlArray(new object[0], new int[0], new int[0], type);
		}

		/// <summary>
		/// Gets the value of n element of arrey.
		/// </summary>
		/// <param name='indices'>Indices of array element.</param>
		/// <returns>Gets the value of n element of arrey.</returns>
		public object GetValue(params int[] indices)
		{
			if (IsNull)
				throw new InvalidOperationException("Data is Null. This method or property cannot be called on Null values.");

			// Fewer indices than the rank select a subarray. On a 2x3 array, GetValue(2) returns a
			// 1-D array of 3 elements, and GetValue(2,3) returns a single element.
			if (indices.Length > this.Rank)
				throw new ArgumentOutOfRangeException("Index was outside the bounds of the array.");
			for (int i = 0; i < indices.Length; i++)
			{
				// Indices run from 1 to the dimension length, whatever the lower bound is; in
				// "[0:1]={a,b}" the element b is at index 2.
				if (indices[i] > this.dimensions[i] || indices[i] < 1)
					throw new ArgumentOutOfRangeException("Index was outside the bounds of the array.");
			}

			if (indices.Length == this.Rank)
				return GetElement(indices);
			else
				return GetSubarray(indices);
		}

		/// <summary>
		/// Sets the value of n element of arrey.
		/// </summary>
		/// <param name='value'>Value of array element.</param>
		/// <param name='indices'>Indices of array element.</param>
		public void SetValue(object value, params int[] indices)
		{
			if (IsNull)
				throw new InvalidOperationException("Data is Null. This method or property cannot be called on Null values.");

			for (int i = 0; i < indices.Length; i++)
			{
				if (indices[i] > this.dimensions[i] || indices[i] < 1)
					throw new ArgumentOutOfRangeException("Index was outside the bounds of the array.");
			}

			// Only a full set of indices names a single slot; subarrays cannot be assigned.
			if (indices.Length != this.Rank)
				throw new ArgumentOutOfRangeException("Index was outside the bounds of the array.");

			SetValueInternal(value, indices);
		}

		/// <summary>
		/// Getting length of dimension.
		/// </summary>
		/// <param name="dimension">Dimension number. Started from 1.</param>
		/// <returns>Length of dimension.</returns>
		public int GetLength(int dimension)
		{
			if (dimension < 1 || dimension > this.rank)
				throw new ArgumentOutOfRangeException("Index was outside the bounds of the array.");

			// Dimensions are numbered from 1.
			return this.dimensions[dimension - 1];
		}

		/// <summary>
		/// Getting lover bound of dimension. Default lower bounds is 1.
		/// </summary>
		/// <seealso cref="GetUpperBound"/>
		/// <param name="dimension">Dimension number. Started from 1.</param>
		/// <returns>Lower bound of dimension.</returns>
		public int GetLowerBound(int dimension)
		{
			if (dimension < 1 || dimension > this.rank)
				throw new ArgumentOutOfRangeException("Index was outside the bounds of the array.");
			return this.lowerBounds[dimension - 1];
		}

		/// <summary>
		/// Getting upper bound of dimension.
		/// </summary>
		/// <seealso cref="GetLowerBound"/>
		/// <param name="dimension">Dimension number. Started from 1.</param>
		/// <returns>Upper bound of dimension.</returns>
		public int GetUpperBound(int dimension)
		{
			if (dimension < 1 || dimension > this.rank)
				throw new ArgumentOutOfRangeException("Index was outside the bounds of the array.");
			// For lower bound 0 and length 2, the upper bound is 0 + 2 - 1 = 1.
			return this.lowerBounds[dimension - 1] + this.dimensions[dimension - 1] - 1;
		}

		/// <summary>
		/// Gets element from the specified index.
		/// </summary>
		public object this[params int[] index]
		{
			get
			{
				return GetValue(index);
			}
		}

		/// <summary>
		/// Gets the number of dimensions of the array.
		/// </summary>
		public int Rank
		{
			get
			{
				return rank;
			}
		}

		/// <summary>
		/// Gets the length of the array.
		/// </summary>
		public int Length
		{
			get
			{
				// Counts every element across all dimensions, for example 6 for a 2x3 array, not
				// the first dimension.
				return elements.Length;
			}
		}

		/// <summary>
		/// Gets PgSqlDbType of array elements.
		/// </summary>
		public PgSqlType PgSqlType
		{
			get { return this.elementType; }
		}

		/// <summary>
		/// Gets value indicating is PgSqlArray equals Null.
		/// </summary>
		public bool IsNull { get { return this.elements == null; } }

		/// <summary>
		/// Gets value indicating is PgSqlArray equals EmptyArray.
		/// </summary>
		public bool IsEmty { get { return !this.IsNull && (this.elements.Length == 0 && this.rank == 0 && this.dimensions.Length == 0); } }

		/// <summary>
		/// Checks equality of two PgSqlArray.
		/// </summary>
		public static bool operator ==(PgSqlArray left, PgSqlArray right)
		{
			// Two Null arrays are equal and a Null array never equals a non-null one; otherwise
			// ArrayEquals compares shape and elements.
			if (left.IsNull)
				if (right.IsNull)
					return true;
				else
					return false;

			if (right.IsNull)
				return false;

			return left.ArrayEquals(right);
		}

		/// <summary>
		/// Checks equality of two PgSqlArray.
		/// </summary>
		public static bool operator !=(PgSqlArray left, PgSqlArray right)
		{
			if (left.IsNull)
				if (right.IsNull)
					return false;
				else
					return true;

			if (right.IsNull)
				return true;

			return !left.ArrayEquals(right);
		}

		/// <summary>
		/// Converts string of provided element type to PgSqlArray.
		/// </summary>
		public static PgSqlArray Parse(string val, PgSqlType elementType)
		{
			// Input that Utils.IsEmpty reports as empty gives Null. Spaces are removed only for
			// the "{}" test below.
			if (Utils.IsEmpty(val))
			{
				return PgSqlArray.Null;
			}
			if (val.Replace(" ", "") == "{}")
				return new PgSqlArray(new Object[0], new int[0], new int[0], elementType);

			// Arrays whose lower bounds are not 1 come with their bounds first, for example
			// "[0:1][-1:0]={{1,2},{3,4}}".
			int[] lowerBounds = null;
			if (val[0] == '[' && val.IndexOf("]=") > 0)
			{
				// For the prefix "[0:1][-1:0]", the text between the first '[' and "]=" splits
				// into "0:1" and "-1:0". The colon search starts at 1 so that a leading minus sign
				// stays with the number, which gives lower bounds {0,-1}. Upper bounds in the
				// prefix are not read.
				string[] bounds = val.Substring(1, val.IndexOf("]=") - 1).Split(new string[] { "][" }, StringSplitOptions.None);
				lowerBounds = new int[bounds.Length];
				for (int i = 0; i < bounds.Length; i++)
					lowerBounds[i] = int.Parse(bounds[i].Substring(0, bounds[i].IndexOf(':', 1)));
				val = val.Substring(val.IndexOf("]=") + 2);
			}

			if (val[0] != '{')
				throw new InvalidCastException("Incorrect string value");

			// The rank is the count of leading braces, so "{{1,2},{3,4}}" has rank 2.
			int rank = 0;
			while (rank < val.Length)
			{
				if (val[rank] != '{')
					break;
				rank++;
			}

			// Every entry starts at 0; ParseToArray sets it on the first subarray of that depth
			// and checks that later siblings match.
			int[] dim = new int[rank];
			ArrayList values = new ArrayList();
			ParseToArray(val, dim, 1, values, elementType);

			// Validates the parsed shape through the public constructor; the lower bounds are 1
			// unless the text gave them.
			PgSqlArray result = new PgSqlArray(values.ToArray(), elementType, rank, dim);
			// Bounds from the text apply only when there is one per dimension; otherwise the 1s
			// set by the constructor stay.
			if (lowerBounds != null && lowerBounds.Length == rank)
				result.lowerBounds = lowerBounds;
			return result;
		}

		/// <summary>
		/// Returns a string that represents the current PgSqlArray object.
		/// </summary>
		/// <returns>A string that represents the current PgSqlArray object.</returns>
		public override string ToString()
		{
			// A Null array is written as the empty string, which Parse turns back into Null.
			if (this.IsNull == true)
				return string.Empty;

			return ToStringInternal();
		}

		/// <summary>
		/// Returns the hash code for the current PgSqlArray object.
		/// </summary>
		/// <returns>The hash code for the current PgSqlArray object.</returns>
		public override int GetHashCode()
		{
			if (this.IsNull == true)
				return 0;

			// XORs the rank, the type, each dimension and bound, and the hash of each non-null
			// element. Arrays that ArrayEquals calls equal get the same hash, but arrays whose
			// elements differ only in order collide.
			int hash = rank ^ PgSqlType.GetHashCode();
			for (int i = 0; i < rank; i++)
			{
				hash ^= dimensions[i] ^ lowerBounds[i];
			}
			for (int i = 0; i < elements.Length; i++)
			{
				if (elements[i] != null)
					hash ^= elements[i].GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Returns a value indicating whether this instance is equal to a specified object.
		/// </summary>
		/// <param name="obj">Object to compare with this instance.</param>
		/// <returns>Inherited from Object.</returns>
		public override bool Equals(object obj)
		{
			// A Null array is also equal to DBNull.Value.
			if (obj is PgSqlArray)
				return (PgSqlArray)obj == this;
			else
				return obj != null && obj.Equals(System.DBNull.Value) && this.IsNull;
		}

		/// <summary>
		/// Returns enumerator fo this.
		/// </summary>
		/// <returns>Enumerator fo this.</returns>
		public IEnumerator GetEnumerator()
		{
			// Walks the first dimension, yielding elements for a 1-D array and subarrays for
			// higher ranks.
			return new ElementEnumerator(this);
		}

		/// <summary>
		/// Parses one brace-wrapped level at depth currentDim (1-based), appends the innermost
		/// element values in text order to values, and records the element count of this level in
		/// dimensions.
		/// </summary>
		private static void ParseToArray(string str, int[] dimensions, int currentDim, ArrayList values, PgSqlType type)
		{
			if ((str.Length < 2) || (str[0] != '{') || (str[str.Length - 1] != '}'))
				throw new InvalidCastException("Incorrect string value.");

			// Box text itself contains commas, so box elements are separated by ';'.
			char separator = (type == PgSqlType.Box) ? ';' : ',';

			string body = str.Substring(1, str.Length - 2);

			int nextLevel = dimensions.Length - currentDim;
			int count = 0;

			StringBuilder sb = new StringBuilder();
			// The delimiter between sibling subarrays is nextLevel closing braces, the separator
			// and nextLevel opening braces, for example "},{" at depth 1 of a rank-2 array.
			for (int i = 0; i < nextLevel; i++)
				sb.Append("}");
			sb.Append(separator);
			for (int i = 0; i < nextLevel; i++)
				sb.Append("{");

			if (nextLevel < 1)
			{
				string[] splitData;
				if (PgSqlUtils.IsGeometricTypes(type))
				{
					splitData = SplitGeometricTypeString(body, type);
				}
				else
				{
					splitData = SplitString(body, type, separator);
				}
				// At the innermost level the count is the number of element strings in this group.
				count = splitData.Length;
				for (int i = 0; i < splitData.Length; i++)
					// An unquoted NULL is a null element; a quoted one is the text "NULL".
					values.Add(string.Equals(splitData[i].Trim(), "NULL", StringComparison.OrdinalIgnoreCase) ? null : PgSqlUtils.ObjectToPgSqlValue(ClearString(splitData[i], type), type));
			}
			else
			{
				int index = 0;
				int prev = 0;
				int nextDelim = 0;
				while (index > -1)
				{
					count++;
					// For the body "{1,2},{3,4}", "},{" is found at 4, so nextDelim is 5 and
					// "{1,2}" is parsed. prev moves to 6, the next search fails, and the rest,
					// "{3,4}", is parsed, which gives a count of 2.
					index = body.IndexOf(sb.ToString(), prev);
					nextDelim = (index == -1) ? body.Length : index + nextLevel;
					ParseToArray(body.Substring(prev, nextDelim - prev), dimensions, currentDim + 1, values, type);
					prev = prev = nextDelim + 1;
				}
			}
			// All siblings must have the same length: in "{{1,2},{3}}" the first inner group sets
			// 2 and the second gives 1, so an InvalidCastException is thrown.
			if (dimensions[currentDim - 1] != 0 && dimensions[currentDim - 1] != count)
				throw new InvalidCastException("Incorrect string value");
			dimensions[currentDim - 1] = count;
		}

		/// <summary>
		/// Split PostgreSql geometry types as Circle, Line, Lseg, Point, Polygon
		/// </summary>
		/// <param name="str">string to split</param>
		/// <param name="type">Item type</param>
		/// <returns>Array with splited items</returns>
		private static string[] SplitGeometricTypeString(string str, PgSqlType type)
		{
			// An empty body yields one empty string, so "{}" inside a nested level parses as a
			// single element.
			if (string.IsNullOrEmpty(str))
				return new string[] { string.Empty };

			bool pointType = (type == PgSqlType.Point || type == PgSqlType.Circle);
			str = str.Replace(" ", "");
			// Points and circles are separated by "),(" and the other geometric types by ")),((".
			// Spaces are removed first so these delimiters match.
			string valueDelimiter = (pointType) ? "),(" : ")),((";
			int start = 0;
			int index = 0;
			List<string> itemsList = new List<string>();
			while (index > -1)
			{
				index = str.IndexOf(valueDelimiter, start);
				if (index != -1)
				{
					// For "(1,2),(3,4)", "),(" is found at 4, so "(1,2)" is taken and start moves
					// to 6. The tail "(3,4)" is added after the loop because start is less than
					// length - 1.
					itemsList.Add(str.Substring(start, (pointType) ? index + 1 - start : index + 2 - start));
					start = (pointType) ? index + 2 : index + 3;
				}
			}
			if (start < str.Length - 1)
			{
				itemsList.Add(str.Substring(start, str.Length - start));
			}
			return itemsList.ToArray();
		}

		/// <summary>
		/// For quotable types, splits on commas outside double quotes; a quote preceded by a
		/// backslash does not toggle the quoted state. Other types use a plain split on the
		/// separator. An empty string yields one empty element.
		/// </summary>
		private static string[] SplitString(string str, PgSqlType type, char separator)
		{
			List<string> values = new List<string>();
			if (str != string.Empty)
			{
				if (IsArrayStringQuotable(type))
				{
					int pos = 0;
					bool quoted = false;
					int startValue = 0;
					bool markOfClosingQuotes = false;
					for (; pos < str.Length; pos++)
					{
						if (str[pos] == '\"')
						{
							if (pos == 0 || (pos > 0 && str[pos - 1] != '\\'))
							{
								quoted = !quoted;
								// A second quoted section opening before the next comma, as in
								// "a""b" with both parts quoted, is rejected with a
								// FormatException.
								if (quoted && markOfClosingQuotes)
									throw new FormatException(String.Format("The string representation of the array has invalid format: missing delimiter or closing double quotes.\r\n {0}", str));
								markOfClosingQuotes = true;
							}
						}
						if ((str[pos] == ',') && (!quoted))
						{
							values.Add(str.Substring(startValue, pos - startValue));
							startValue = pos + 1;
							markOfClosingQuotes = false;
						}
					}
					if (startValue < pos)
					{
						values.Add(str.Substring(startValue, pos - startValue));
					}
				}
				else
				{
					values.AddRange(str.Split(separator));
				}
			}
			else
			{
				values.Add(string.Empty);
			}
			return values.ToArray();
		}

		/// <summary>
		/// Element types whose text may contain quotes or commas, so their elements need
		/// quote-aware splitting.
		/// </summary>
		private static bool IsArrayStringQuotable(PgSqlType type)
		{
			switch (type)
			{
				case PgSqlType.TimeStamp:
				case PgSqlType.TimeStampTZ:
				case PgSqlType.Row:
					return true;
			}
			if (PgSqlUtils.IsTextTypes(type) || PgSqlUtils.IsRangeTypes(type))
				return true;
			return false;
		}

		private void SetRange(PgSqlType type, int rank, int[] dimentions, int[] leftBounds, object[] values)
		{
			this.rank = rank;
			this.elementType = type;

			this.dimensions = dimentions;

			int length = 1;
			// With no dimensions the storage has 0 slots instead of the empty product 1.
			if (dimentions.Length != 0)
			{
				for (int i = 0; i < dimentions.Length; i++)
				{
					length *= this.dimensions[i];
				}
			}
			else
				length = 0;

			this.elements = new object[length];

			this.lowerBounds = new int[rank];
			if (leftBounds != null)
			{
				for (int i = 0; i < rank; i++)
				{
					if (i < leftBounds.Length)
						lowerBounds[i] = leftBounds[i];
					else
						lowerBounds[i] = 1;
				}
			}
			else
				for (int i = 0; i < rank; i++)
					lowerBounds[i] = 1;

			if (values != null)
			{
				// Values beyond the allocated length are ignored, and slots without a value stay
				// null.
				int min = (values.Length > length) ? length : values.Length;
				for (int i = 0; i < min; i++)
				{
					this.elements[i] = PgSqlUtils.ObjectToPgSqlValue(values[i], type);
				}
			}
		}

		/// <summary>
		/// Row-major offset from 1-based indices. For dimensions {2,3} and indices (2,3): step
		/// becomes 6/2 = 3 and position (2-1)*3 = 3, then adding the last index gives 6, so
		/// elements[5] is read.
		/// </summary>
		private object GetElement(int[] indices)
		{
			int position = 0;
			int step = this.elements.Length;
			for (int i = 0; i < indices.Length - 1; i++)
			{
				step /= dimensions[i];
				position = position + (indices[i] - 1) * step;
			}
			position = position + indices[this.Rank - 1];

			return elements[position - 1];
		}

		/// <summary>
		/// Copies one contiguous block for the leading indices. For dimensions {2,3} and index (2),
		/// step is 3 and pos is 3, so elements 3 to 5 become a 1-D array with the last dimension's
		/// length and lower bound. The copy does not share storage with the source.
		/// </summary>
		private PgSqlArray GetSubarray(int[] indices)
		{
			int pos = 0;
			int step = this.elements.Length;
			int currentRank = this.dimensions.Length;
			for (int i = 0; i < indices.Length; i++)
			{
				step /= this.dimensions[i];
				pos = pos + (indices[i] - 1) * step;
				currentRank--;
			}

			object[] temp = new object[step];
			System.Array.Copy(this.elements, pos, temp, 0, step);

			int[] tempDims = new int[currentRank];
			System.Array.Copy(this.dimensions, this.dimensions.Length - currentRank, tempDims, 0, currentRank);

			int[] tempLBs = new int[currentRank];
			System.Array.Copy(this.lowerBounds, this.lowerBounds.Length - currentRank, tempLBs, 0, currentRank);

			return new PgSqlArray(temp, tempDims, tempLBs, this.elementType);
		}

		/// <summary>
		/// Uses the same row-major arithmetic as GetElement and converts the value to the element
		/// type before storing it.
		/// </summary>
		private void SetValueInternal(object value, int[] indices)
		{
			int position = 0;
			int step = this.elements.Length;
			for (int i = 0; i < this.Rank - 1; i++)
			{
				step /= this.dimensions[i];
				position = position + (indices[i] - 1) * step;
			}
			position = position + indices[this.Rank - 1];

			this.elements[position - 1] = PgSqlUtils.ObjectToPgSqlValue(value, this.PgSqlType);
		}

		/// <summary>
		/// Reads "lb:ub" or "ub" subscripts, clamping ub to the dimension length and lb to at least
		/// 1; dimensions without a subscript take their full range. On success it returns the
		/// selected element count: for dimensions {3,4} and {"2:5"}, the ranges 2..3 and 1..4 give
		/// 2*4 = 8.
		/// </summary>
		private int ParseSubscript(string[] subscripts, ref int[] lowerBounds, ref int[] upperBounds)
		{
			int returnValue = -1;

			if (subscripts.Length > this.Rank)
			{
				throw new ArgumentOutOfRangeException("subscript", "Count of subscript must be equals or less then dimensional PgSqlArray");
			}
			for (int i = 0; i < subscripts.Length; i++)
			{
				string[] splitValues = subscripts[i].Split(':');
				if (!(splitValues.Length == 1 || splitValues.Length == 2))
				{
					throw new ArgumentException("Incorrect format parameter", subscripts[i]);
				}
				int lb = 0, ub = 0;
				if (splitValues.Length == 2)
				{
					lb = int.Parse(splitValues[0]);
					ub = int.Parse(splitValues[1]);
				}
				else
				{
					lb = 1;
					ub = int.Parse(splitValues[0]);
				}

				returnValue = ((ub <= 0) ? -1 : 1);

				ub = ub > this.dimensions[i] ? this.dimensions[i] : ub;
				lb = (lb <= 0) ? 1 : lb;
				returnValue = ((lb > ub) ? -1 : 1);

				lowerBounds[i] = lb;
				upperBounds[i] = ub;
			}
			if (subscripts.Length < this.Rank)
			{
				for (int i = subscripts.Length; i < this.Rank; i++)
				{
					lowerBounds[i] = 1;
					upperBounds[i] = this.dimensions[i];
				}
			}
			if (returnValue == 1)
			{
				for (int i = 0; i < this.Rank; i++)
				{
					returnValue *= (upperBounds[i] - (lowerBounds[i] - 1));
				}
			}
			return returnValue;
		}

		private string ToStringInternal()
		{
			StringBuilder retval = new StringBuilder();
			char separator = (this.PgSqlType == PgSqlType.Box) ? ';' : ',';

			// Rank 0 is the empty array.
			if (rank == 0)
				return "{}";

			// Lower bounds other than 1 are written before the elements, as the server does.
			if (Array.Exists(lowerBounds, bound => bound != 1))
			{
				for (int i = 0; i < rank; i++)
					retval.Append('[').Append(lowerBounds[i]).Append(':').Append(lowerBounds[i] + dimensions[i] - 1).Append(']');
				retval.Append('=');
			}

			// One opening brace per dimension before the first element; the loop below closes and
			// reopens groups after each element.
			for (int i = 0; i < rank; i++)
				retval.Append("{");

			for (int i = 0; i < elements.Length; i++)
			{
				int tab;
				if (elements[i] != null)
				{
					// Bit strings held as BitArray are written as a run of 0 and 1 digits.
					if ((elementType == PgSqlType.Bit || elementType == PgSqlType.VarBit) && elements[i] is BitArray)
					{
						foreach (bool bit in (BitArray)elements[i])
						{
							if (bit)
								retval.Append(1);
							else
								retval.Append(0);
						}
					}
					else
					{
						string val = PgSqlUtils.ParamValueToStr(EncodingHelper.DefaultEncoding(), this.PgSqlType, elements[i], false, false);
						if (val == null)
							retval.Append("NULL");
						else
						{
							// Quotes and escapes the value by type. Braces are then
							// backslash-escaped, except in JSON, whose braces are part of the
							// value.
							string tmp = QuoteString(val, this.PgSqlType);
							if (this.PgSqlType != PgSqlType.Json && this.PgSqlType != PgSqlType.JsonB)
								tmp = tmp.Replace("{", "\\{").Replace("}", "\\}");
							retval.Append(tmp);
						}
					}
				}
				else
				{
					retval.Append("NULL");
				}
				tab = 1;
				// Closes one brace for each dimension whose group ends at this element, otherwise
				// writes a separator and reopens the inner groups. For dimensions {2,3}: after the
				// 1st element ","; after the 3rd "}" then ",{"; after the 6th "}}".
				for (int j = dimensions.Length - 1; j > -1 ; j--)
				{
					if ((i + 1) % (tab * dimensions[j]) == 0)
					{
						retval.Append("}");
						tab = dimensions[j] * tab;
					}
					else
					{
						retval.Append(separator);
						for (int k = j; k < dimensions.Length - 1; k++)
						{
							retval.Append("{");
						}
						break;
					}
				}
			}
			return retval.ToString();
		}

		/// <summary>
		/// Requires the same rank, dimensions and lower bounds, and elements equal by object.Equals
		/// in order; the element type is not compared.
		/// </summary>
		private bool ArrayEquals(PgSqlArray arrayToCompare)
		{
			if (rank != arrayToCompare.rank)
				return false;
			for (int i = 0; i < rank; i++)
			{
				if (dimensions[i] != arrayToCompare.dimensions[i] || lowerBounds[i] != arrayToCompare.lowerBounds[i])
					return false;
			}

			for (int i = 0; i < elements.Length; i++)
			{
				if (!object.Equals(elements[i], arrayToCompare.elements[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Geometric and range values are always quoted. Timestamp and row values are escaped and
		/// quoted only when they contain a comma, and text values follow the rule below. Values of
		/// other types are returned unchanged.
		/// </summary>
		private static string QuoteString(string value, PgSqlType type)
		{
			if (value != null)
			{
				if (PgSqlUtils.IsGeometricTypes(type))
				{
					value = string.Format("\"{0}\"", value);
				}
				else if (type == PgSqlType.TimeStamp || type == PgSqlType.TimeStampTZ || type == PgSqlType.Row)
				{
					value = Escape(value, type);
					if (value.IndexOf(',') != -1)
						value = string.Format("\"{0}\"", value);
				}
				else if (PgSqlUtils.IsTextTypes(type))
				{
					value = Escape(value, type);
					// Empty strings, the text NULL and values containing braces, commas or spaces are
					// quoted, so they round-trip through Parse.
					if (value == string.Empty || value.IndexOfAny(new char[] { '{', '}', ',', ' ' }) != -1 || string.Equals(value, "NULL", StringComparison.OrdinalIgnoreCase))
						value = string.Format("\"{0}\"", value);
				}
				else if (PgSqlUtils.IsRangeTypes(type))
				{
					value = Escape(value, type);
					value = string.Format("\"{0}\"", value);
				}
			}
			return value;
		}

		/// <summary>
		/// Trims the element text, then removes surrounding double quotes and unescapes backslash
		/// pairs. Otherwise it strips a backslash-quote pair from each end.
		/// </summary>
		private static string ClearString(string value, PgSqlType type)
		{
			if (value != null)
			{
				value = value.Trim();

				if (value.Length > 1 && value[0] == '\"' && value[value.Length - 1] == '\"')
				{
					// Inside quotes the server escapes '"' and '\' with a backslash.
					value = System.Text.RegularExpressions.Regex.Replace(value.Substring(1, value.Length - 2), @"\\(.)", "$1");
				}
				else if (value.Length > 3 && value[0] == 92 && value[1] == '\"' && value[value.Length - 2] == 92 && value[value.Length - 1] == '\"')
				{
					value = value.Substring(2, value.Length - 4);
				}
			}
			return value;
		}

		private static string Escape(string value, PgSqlType type)
		{
			if (value != null)
			{
				// Backslashes are doubled first so that the backslashes added before quotes are
				// not doubled again.
				value = value.Replace("\\", "\\\\");
				value = value.Replace("\"", "\\\"");
			}
			return value;
		}

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Restores the type from the pgsqltype attribute, falling back to VarChar for an unknown
		/// name and keeping the current type when the attribute is absent. It then parses the
		/// element text produced by WriteXml.
		/// </summary>
		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			if (PgSqlUtils.ReadNullValueFromXml(reader))
			{
				this.elements = null;
				return;
			}

			string pgsqltype = reader.GetAttribute("pgsqltype");
			if (pgsqltype != null)
			{
				try
				{
					elementType = (PgSqlType)Enum.Parse(typeof(PgSqlType), pgsqltype, true);
				}
				catch (Exception)
				{
					elementType = PgSqlType.VarChar;
				}
			}
			PgSqlArray parsedArray = PgSqlArray.Parse(reader.ReadElementString(), this.elementType);
			this.dimensions = parsedArray.dimensions;
			this.lowerBounds = parsedArray.lowerBounds;
			this.elements = parsedArray.elements;
			this.rank = dimensions.Length;
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (IsNull)
			{
				PgSqlUtils.WriteNullValueToXml(writer);
			}
			else
			{
				// The text written here is the ToString form, which ReadXml turns back into an
				// array with Parse.
				writer.WriteAttributeString("pgsqltype", this.elementType.ToString());
				writer.WriteString(this.ToString());
			}
		}

		#endregion

		#region IConvertible Members

		/// <summary>
		/// Reports String because every IConvertible conversion below works on the ToString text.
		/// </summary>
		public TypeCode GetTypeCode()
		{
			if (this.IsNull)
				return TypeCode.DBNull;
			else
				return TypeCode.String;
		}

		bool IConvertible.ToBoolean(IFormatProvider provider)
		{
			// Like the numeric and date conversions below, this succeeds only when the array text
			// itself parses as the target type, so "{1}" fails.
			return Convert.ToBoolean(ToString());
		}

		char IConvertible.ToChar(IFormatProvider provider)
		{
			return Convert.ToChar(ToString());
		}

		sbyte IConvertible.ToSByte(IFormatProvider provider)
		{
			return Convert.ToSByte(ToString());
		}

		byte IConvertible.ToByte(IFormatProvider provider)
		{
			return Convert.ToByte(ToString());
		}

		short IConvertible.ToInt16(IFormatProvider provider)
		{
			return Convert.ToInt16(ToString());
		}

		ushort IConvertible.ToUInt16(IFormatProvider provider)
		{
			return Convert.ToUInt16(ToString());
		}

		int IConvertible.ToInt32(IFormatProvider provider)
		{
			return Convert.ToInt32(ToString());
		}

		uint IConvertible.ToUInt32(IFormatProvider provider)
		{
			return Convert.ToUInt32(ToString());
		}

		long IConvertible.ToInt64(IFormatProvider provider)
		{
			return Convert.ToInt64(ToString());
		}

		ulong IConvertible.ToUInt64(IFormatProvider provider)
		{
			return Convert.ToUInt64(ToString());
		}

		float IConvertible.ToSingle(IFormatProvider provider)
		{
			return Convert.ToSingle(ToString());
		}

		double IConvertible.ToDouble(IFormatProvider provider)
		{
			return Convert.ToDouble(ToString());
		}

		decimal IConvertible.ToDecimal(IFormatProvider provider)
		{
			return Convert.ToDecimal(ToString());
		}

		DateTime IConvertible.ToDateTime(IFormatProvider provider)
		{
			return Convert.ToDateTime(ToString());
		}

		object IConvertible.ToType(Type type, IFormatProvider provider)
		{
			// Delegates to the string's own IConvertible conversion of the array text.
			return ((IConvertible)(ToString())).ToType(type, provider);
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			return ToString();
		}

		#endregion

		private sealed class ElementEnumerator : IEnumerator
		{
			int cursor;
			/// <summary>
			/// A copy of the struct; it shares the element storage, so values changed through
			/// SetValue are seen by the enumerator.
			/// </summary>
			readonly PgSqlArray array;

			internal ElementEnumerator(PgSqlArray array)
			{
				this.array = array;
				cursor = 0;
			}

			#region IEnumerator Members
			bool IEnumerator.MoveNext()
			{
				// The cursor holds the last 1-based index of the first dimension that was
				// returned; Current reads the array at that index, so Current before the first
				// MoveNext asks for index 0, which GetValue rejects.
				int i = cursor;
				// An empty array (rank 0) has no first dimension and yields nothing.
				while (array.Rank > 0 && i < array.GetLength(1))
				{
					cursor = ++i;
					return true;
				}
				return false;
			}

			void IEnumerator.Reset()
			{
				cursor = 0;
			}

			object IEnumerator.Current
			{
				get
				{
					return (array[cursor]);
				}
			}
			#endregion
		}
	}
}
