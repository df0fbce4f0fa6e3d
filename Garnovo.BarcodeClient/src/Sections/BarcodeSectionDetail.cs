/*
 * Describes one barcode section: its group and section name, the type that runs it, and the
 * AllowBreakTo and IsOverride flags also carried by BarcodeSectionAttribute. IsEqualTo compares
 * only the two names.
 */
using System;
using Garnovo.Barcoding;

namespace Garnovo.BarcodeClient.Sections
{
    public class BarcodeSectionDetail : IBarcodeSectionIdentifier
    {
        public BarcodeSectionDetail(string groupName, string sectionName, Type sectionType)
        {
            GroupName = groupName;
            SectionName = sectionName;
            SectionType = sectionType;
        }

        public string GroupName { get; }

        public string SectionName { get; }

        public Type SectionType { get; }

        public bool AllowBreakTo { get; set; }

        public bool IsOverride { get; set; }
    }
}
