using System;

namespace Garnovo.Barcoding
{
    public interface IBarcodeSectionIdentifier
    {
        string GroupName { get; }

        string SectionName { get; }
    }

    public static class BarcodeSectionIdentifierExtensionMethods
    {
        /// <summary>
        /// Two identifiers are equal when both their group and their section names are.
        /// </summary>
        public static bool IsEqualTo(this IBarcodeSectionIdentifier identifier, IBarcodeSectionIdentifier other)
        {
            return identifier != null && other != null
                && string.Equals(identifier.GroupName, other.GroupName, StringComparison.Ordinal)
                && string.Equals(identifier.SectionName, other.SectionName, StringComparison.Ordinal);
        }
    }
}
