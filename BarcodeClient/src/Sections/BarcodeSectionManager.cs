/*
 * Finds every concrete class in the loaded assemblies that implements IBarcodeSection and carries
 * a BarcodeSectionAttribute, wraps each in a BarcodeSectionDetail, and caches the resulting list.
 * The Sections getter fills the cache lazily under a lock, GetLoadedSections performs the
 * reflection scan, and FilterOverrideSections then drops plain sections matched by an override.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Garnovo.BarcodeClient.Sections;
using Garnovo.Barcoding;

namespace BarcodeClient.Sections
{
    public class BarcodeSectionManager
    {
        private readonly object lockObject = new object();
        private List<BarcodeSectionDetail> barcodeSections = new List<BarcodeSectionDetail>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<BarcodeSectionDetail> Sections
        {
            get
            {
                lock (lockObject)
                {
                    // An empty list means the cache is unfilled, so if the scan finds no sections
                    // it is repeated on every read.
                    if (barcodeSections.Count == 0)
                    {
                        barcodeSections = GetLoadedSections();
                    }

                    return barcodeSections;
                }
            }
        }

        private static List<BarcodeSectionDetail> GetLoadedSections()
        {
            var sections = new List<BarcodeSectionDetail>();
            Type barcodeSectionInterfaceType = typeof(IBarcodeSection);

            // Sorting assemblies by full name keeps discovery order stable regardless of the order
            // assemblies were loaded.
            List<Type> sectionTypes = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(assembly => assembly.FullName)
                .SelectMany(assembly => assembly.GetTypes())
                .Where(t => !t.IsInterface && !t.IsAbstract && t.IsClass && barcodeSectionInterfaceType.IsAssignableFrom(t))
                .ToList();

            foreach (Type sectionType in sectionTypes)
            {
                BarcodeSectionAttribute attribute = sectionType.GetCustomAttribute<BarcodeSectionAttribute>();
                // Classes that implement the interface but lack the attribute are skipped.
                if (attribute != null)
                {
                    sections.Add(new BarcodeSectionDetail(attribute.GroupName, attribute.SectionName, sectionType)
                    {
                        AllowBreakTo = attribute.AllowBreakTo,
                        IsOverride = attribute.IsOverride
                    });
                }
            }

            return FilterOverrideSections(sections);
        }

        private static List<BarcodeSectionDetail> FilterOverrideSections(List<BarcodeSectionDetail> sections)
        {
            var result = new List<BarcodeSectionDetail>(sections);

            // ToList snapshots the override entries so result can be changed inside the loop; an
            // override is never removed because only entries with IsOverride false, other than the
            // override itself, that IsEqualTo reports as matching are deleted.
            foreach (BarcodeSectionDetail overrideSection in result.Where(o => o.IsOverride).ToList())
            {
                result.RemoveAll(o => o.IsEqualTo(overrideSection)
                    && !o.Equals(overrideSection)
                    && !o.IsOverride);
            }

            return result;
        }
    }
}
