/*
 * Holds the data one section page needs: the detail of its own section and the collection of all
 * sections. Both arguments are required and rejected when null. The title is taken from the
 * section's name at construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Garnovo.BarcodeClient.ViewModels;

namespace Garnovo.BarcodeClient.Sections
{
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class BarcodeSectionViewModel : BaseViewModel
    {
        public BarcodeSectionViewModel(BarcodeSectionDetail sectionDetail, ICollection<BarcodeSectionDetail> sections)
        {
            SectionDetail = sectionDetail ?? throw new ArgumentNullException(nameof(sectionDetail));
            Sections = sections ?? throw new ArgumentNullException(nameof(sections));
            // Copied once, so a later change to SectionName does not update Title.
            Title = sectionDetail.SectionName;
        }

        public BarcodeSectionDetail SectionDetail { get; }
        public ICollection<BarcodeSectionDetail> Sections { get; }

        #region Debugging

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string DebuggerDisplay => System.FormattableString.Invariant($"SectionName=\"{SectionDetail.SectionName}\" : {GetType()}");

        #endregion
    }
}
