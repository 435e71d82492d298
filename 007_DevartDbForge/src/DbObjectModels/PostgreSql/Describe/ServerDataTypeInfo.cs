using System.Collections.Generic;
using System.Linq;

namespace Devart.DbForge.DbObjectModels.PostgreSql.Describe
{
    /// <summary>
    /// Holds an information about data type from a server.
    /// </summary>
    public class ServerDataTypeInfo
    {
        private IList<string> fullName;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ServerDataTypeInfo()
        {
            // Always starts as an empty list, so GetName throws until at least one name part has
            // been added.
            FullName = new List<string>();
        }

        /// <summary>
        /// Specifies a fullname of the type.
        /// </summary>
        public IList<string> FullName
        {
            get
            {
                return fullName;
            }
            private set
            {
                fullName = value;
            }
        }

        /// <summary>
        /// Specifies a first digit of the type.
        /// </summary>
        public string FirstDigit { get; internal set; }

        /// <summary>
        /// Specifies a second digit of the type.
        /// </summary>
        public string SecondDigit { get; internal set; }

        /// <summary>
        /// Specifies whether it's an array.
        /// </summary>
        public bool IsArray { get; internal set; }

        /// <summary>
        /// Specifies a number of array dimensions.
        /// </summary>
        public int Dimensions { get; set; }

        /// <summary>
        /// Specifies type as SERIAL type.
        /// </summary>
        public bool IsSerial { get; set; }

        /// <summary>
        /// Specifies type as system type.
        /// </summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// Retrieves a name from the type.
        /// </summary>
        /// <returns>Returns a fullName entry.</returns>
        public string GetName()
        {
            // The last entry is the unqualified type name; on an empty list Last() throws
            // InvalidOperationException.
            return FullName.Last();
        }

        /// <summary>
        /// Converts data type into parameters list.
        /// </summary>
        /// <returns>Type parameters.</returns>
        public List<string> ToParameters()
        {
            // Empty digits are skipped, so "numeric(10,2)" gives ["10","2"], "varchar(5)" gives
            // ["5"], and "text" gives an empty list.
            List<string> result = new List<string>();
            
            if (!string.IsNullOrEmpty(FirstDigit))
                result.Add(FirstDigit);
            if (!string.IsNullOrEmpty(SecondDigit))
                result.Add(SecondDigit);

            return result;
        }
    }
}
