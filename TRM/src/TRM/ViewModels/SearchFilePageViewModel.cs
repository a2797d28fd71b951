/*
 * Backs a file search page by asking the platform file service for the device's files and keeping
 * those with a wanted extension in two collections: SearchItems holds the full set and FileList
 * holds what the page shows. Which extensions count depends on the GlobalFiles preference and,
 * when that is off, on the tab index. Search text swaps FileList for a filtered copy of
 * SearchItems, and clearing the text restores a full copy. Initialize must load the files first,
 * or searches have nothing to filter.
 */
using Fenberio.TraceViewer.Utilities;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using TRM.Events;
using TRM.Interfaces;
using TRM.Utilities;
using Xamarin.Forms;

namespace TRM.ViewModels
{
    public class SearchFilePageViewModel : BindableBase, Prism.Navigation.IInitialize
    {
        private bool _IsClearVisible;

        /// <summary>
        /// Read from stored preferences on every access, and true when never set; no change
        /// notification is raised for it.
        /// </summary>
        public bool IsGlobalFiles
        {
            get
            {
                return Xamarin.Essentials.Preferences.Get("GlobalFiles", true);
            }
        }

        private bool _IsSearchPageEnabled = true;


        public bool IsSearchPageEnabled
        {
            get
            {
                return _IsSearchPageEnabled;
            }
            set
            {
                _IsSearchPageEnabled = value;
                RaisePropertyChanged("IsSearchPageEnabled");
            }
        }

        public bool IsClearVisible
        {
            get
            {
                return _IsClearVisible;
            }
            set
            {
                _IsClearVisible = value;
                RaisePropertyChanged("IsClearVisible");
            }
        }

        /// <summary>
        /// Starts true so the page counts as loading until GetFiles finishes.
        /// </summary>
        private bool _IsBusy = true;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                RaisePropertyChanged("IsBusy");
                // IsLoaded is derived from IsBusy, so both notifications are raised together.
                RaisePropertyChanged("IsLoaded");
            }
        }
        public bool IsLoaded => !IsBusy;

        /// <summary>
        /// Searches replace this collection rather than editing it, and the auto-property setter
        /// raises nothing, so callers raise FileList themselves.
        /// </summary>
        public ObservableCollection<Fenberio.TraceViewer.Models.FileInfoModel> FileList { get; set; } = new ObservableCollection<Fenberio.TraceViewer.Models.FileInfoModel>();

        /// <summary>
        /// Unfiltered source for searches; only GetFiles changes its contents.
        /// </summary>
        public ObservableCollection<Fenberio.TraceViewer.Models.FileInfoModel> SearchItems { get; set; } = new ObservableCollection<Fenberio.TraceViewer.Models.FileInfoModel>();

        public SearchFilePageViewModel()
        {
        }

        public void GetFiles(int tabIndex = 0)
        {
            List<Fenberio.TraceViewer.Models.FileInfoModel> fileList = DependencyService.Get<IFileService>().GetFileList();
            // With GlobalFiles off, tab 0 lists .tdr files and tab 1 lists .trw files, and any
            // other tab index leaves both lists unchanged; extension matches are case-sensitive.
            if (!IsGlobalFiles)
            {
                if (tabIndex == 0)
                {
                    FileList.Clear();
                    SearchItems.Clear();
                    for (int i = 0; i < fileList.Count; i++)
                    {
                        if (fileList[i].Extension == ".tdr")
                        {
                            FileList.Add(fileList[i]);
                            SearchItems.Add(fileList[i]);
                        }
                    }
                }
                else if (tabIndex == 1)
                {
                    FileList.Clear();
                    SearchItems.Clear();
                    for (int i = 0; i < fileList.Count; i++)
                    {
                        if (fileList[i].Extension == ".trw")
                        {
                            FileList.Add(fileList[i]);
                            SearchItems.Add(fileList[i]);
                        }
                    }
                }
            }
            else
            {
                FileList.Clear();
                SearchItems.Clear();
                if (IsGlobalFiles)
                {
                    foreach (var item in fileList)
                    {
                        // Here the extension comes from the file name, and PDFs are kept along
                        // with both trace types.
                        var extension = Path.GetExtension(item.Name);
                        if (extension == ".pdf" || extension == ".tdr" || extension == ".trw")
                        {
                            FileList.Add(item);
                            SearchItems.Add(item);
                        }
                    }

                }

            }

            IsBusy = false;
        }

        public void SearchTextChanged(string searchText)
        {
            // Null, empty or whitespace-only text counts as no search and hides the clear control.
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                IsClearVisible = true;

                SearchFromList(searchText);
            }
            else
            {
                IsClearVisible = false;

                // FileList gets its own copy of SearchItems, so a later GetFiles fills each once.
                FileList = new ObservableCollection<Fenberio.TraceViewer.Models.FileInfoModel>(SearchItems);

                RaisePropertyChanged("FileList");
            }
        }

        private void SearchFromList(string fileName)
        {
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // Case-insensitive substring match on the name: searching "Log" keeps
                // "trace_log.tdr" but drops "run1.trw".
                FileList = new ObservableCollection<Fenberio.TraceViewer.Models.FileInfoModel>(SearchItems.Where(x => x.Name.ToLower().Contains(fileName?.ToLower())));
            }
            RaisePropertyChanged("FileList");
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Loads tab 0, which is the .tdr tab when GlobalFiles is off.
            GetFiles(0);
        }
    }
}
