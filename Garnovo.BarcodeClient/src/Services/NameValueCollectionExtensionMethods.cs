/*
 * Adds nullable numbers to a NameValueCollection as strings made by ToStringInvariant, skipping
 * nulls so that optional parameters leave no entry.
 */
using System;
using System.Collections.Specialized;
using Garnovo.Barcoding;

namespace Garnovo.BarcodeClient.Services
{
    public static class NameValueCollectionExtensionMethods
    {
        /// <summary>
        /// A null collection throws even when value is null. For example, 'page' with 3 adds
        /// 'page'='3', and with null adds nothing; an existing name gets an extra value rather than
        /// being replaced.
        /// </summary>
        public static void Add(this NameValueCollection collection, string name, int? value)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (value.HasValue)
            {
                collection.Add(name, value.Value.ToStringInvariant());
            }
        }
        public static void Add(this NameValueCollection collection, string name, double? value)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (value.HasValue)
            {
                collection.Add(name, value.Value.ToStringInvariant());
            }
        }
    }
}
