using System;
using System.IO;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.Models
{
    /// <summary>
    /// A trace (.tdr), project (.trw) or report (.pdf) file in the app's folder, as listed by
    /// IFileService.GetFileList.
    /// </summary>
    public class FileInfoModel : BindableBase
    {
        private bool _IsSelected;
        private bool _IsSelectable;

        /// <summary>File name with its extension.</summary>
        public string Name { get; set; }

        public string FullPath { get; set; }

        /// <summary>Size in KB.</summary>
        public long Size { get; set; }

        /// <summary>Last write time.</summary>
        public DateTime CreatedDate { get; set; }

        public string Extension => Path.GetExtension(Name);

        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                if (SetProperty(ref _IsSelected, value))
                {
                    RaisePropertyChanged(nameof(SelectionIcon));
                }
            }
        }

        /// <summary>True while the list is in selection mode.</summary>
        public bool IsSelectable
        {
            get => _IsSelectable;
            set => SetProperty(ref _IsSelectable, value);
        }

        public string SelectionIcon => IsSelected ? "\uf132" : "\uf131";

        public Color SelectionIconColor => (Color)Application.Current.Resources["SecondryColor"];
    }
}
