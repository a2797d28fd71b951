/*
 * Turns a CustomFilterInfo's capability flags into bindable booleans that show or hide actions on
 * a filter page. Each flag reads false when no info is set, and assigning new info raises
 * notifications for all of them plus ShowTitle. IsDimensioned is the one piece of state owned
 * here; it is toggled independently and is not reset when new info arrives.
 */
using Fenberio.TraceViewer.Models;
using Prism.Mvvm;

namespace Fenberio.TraceViewer.ViewModels
{
    public class CustomFilterPageViewModel : BindableBase
    {
        public bool IsOpenable => CustomFilterInfo != null && CustomFilterInfo.IsOpenable;
        public bool IsRenamable => CustomFilterInfo != null && CustomFilterInfo.IsRenamable;
        public bool IsSharable => CustomFilterInfo != null && CustomFilterInfo.IsSharable;
        public bool IsDeletable => CustomFilterInfo != null && CustomFilterInfo.IsDeletable;
        public bool IsSortableDate => CustomFilterInfo != null && CustomFilterInfo.IsSortableDate;
        public bool IsSortableName => CustomFilterInfo != null && CustomFilterInfo.IsSortableName;
        public bool IsImportable => CustomFilterInfo != null && CustomFilterInfo.IsExportable;
        public bool IsBrowsable => CustomFilterInfo != null && CustomFilterInfo.IsBrowsable;
        /// <summary>
        /// Requires both the existing-project and the new-project options to be openable; either
        /// one alone gives false.
        /// </summary>
        public bool IsFilesExists => CustomFilterInfo != null && (CustomFilterInfo.IsOpenableExistingProject && CustomFilterInfo.IsOpenableNewProject);
        public bool IsDimensionable => CustomFilterInfo != null && CustomFilterInfo.IsDimensionable;
        
        private bool _IsDimensioned;
        /// <summary>
        /// Changing this raises only its own notification; nothing derived in this class depends on
        /// it.
        /// </summary>
        public bool IsDimensioned
        {
            get { return _IsDimensioned; }
            set
            {
                SetProperty(ref _IsDimensioned, value);
            }
        }

        /// <summary>
        /// The title appears only when none of the browse, open-project, open or dimension options
        /// is available. For example, a null CustomFilterInfo shows it.
        /// </summary>
        public bool ShowTitle => !IsBrowsable && !IsFilesExists && !IsOpenable && !IsDimensionable;

        private CustomFilterInfo _CustomFilterInfo;
        public CustomFilterInfo CustomFilterInfo
        {
            get { return _CustomFilterInfo; }
            set
            {
                // SetProperty raises CustomFilterInfo itself; the dependent flags below are raised
                // explicitly.
                SetProperty(ref _CustomFilterInfo, value);

                RaisePropertyChanged(nameof(IsOpenable));
                RaisePropertyChanged(nameof(IsDeletable));
                RaisePropertyChanged(nameof(IsRenamable));
                RaisePropertyChanged(nameof(IsSharable));
                RaisePropertyChanged(nameof(IsSortableDate));
                RaisePropertyChanged(nameof(IsSortableName));
                RaisePropertyChanged(nameof(IsBrowsable));
                RaisePropertyChanged(nameof(ShowTitle));
                RaisePropertyChanged(nameof(IsImportable));
                RaisePropertyChanged(nameof(IsFilesExists));
                RaisePropertyChanged(nameof(IsDimensionable));
            }
        }
    }
}
