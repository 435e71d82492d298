/*
 * Joins an ordered name-value collection into one dot-separated identifier made of key[value]
 * parts, in collection order.
 */
using System;
using System.Collections.Specialized;
using System.Text;

namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    public static class PgSqlDbObjectUIDGenerator
    {
        public static string Generate(NameValueCollection names)
        {
            // Rejects null or empty input, which also keeps the trailing-dot removal below from
            // running on an empty builder.
            if (names == null || names.Count == 0)
            {
                throw new ArgumentException("Empty dictionary for UIDs");
            }
            var builder = new StringBuilder();
            for (int i = 0; i < names.Count; i++)
            {
                builder.AppendFormat("{0}[{1}].", names.AllKeys[i], names[i]);
            }
            // Drops the final dot; e.g. schema=public, table=t gives "schema[public].table[t]".
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }
    }
}
