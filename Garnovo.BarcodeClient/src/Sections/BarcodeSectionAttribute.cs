using System;

namespace Garnovo.BarcodeClient.Sections
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BarcodeSectionAttribute : Attribute
    {
        public BarcodeSectionAttribute(string groupName, string sectionName)
        {
            GroupName = groupName;
            SectionName = sectionName;
        }

        public string GroupName { get; }

        public string SectionName { get; }

        public bool AllowBreakTo { get; set; }

        /// <summary>
        /// An override replaces the section with the same group and section name.
        /// </summary>
        public bool IsOverride { get; set; }
    }
}
