using System;
using Prism.Mvvm;
using Xamarin.Forms;

namespace TRM.Utilities
{
    /// <summary>
    /// A trace file in the device's SFTP folder /tdr/, as listed by NetworkUtil.GetSftpFileList.
    /// </summary>
    public class RemoteTraceInfo : BindableBase
    {
        private bool _Checked;

        public string Name { get; set; }

        public DateTime ModifiedDate { get; set; }

        /// <summary>Size in bytes.</summary>
        public long Length { get; set; }

        /// <summary>Size in KB, as the desktop row shows it.</summary>
        public string Size => (Length / 1024).ToString();

        public string FullDirectory => "/tdr/" + Name;

        public bool Checked
        {
            get => _Checked;
            set
            {
                if (SetProperty(ref _Checked, value))
                {
                    RaisePropertyChanged(nameof(SelectionIcon));
                }
            }
        }

        public string SelectionIcon => Checked ? "\uf132" : "\uf131";

        public Color SelectionIconColor => (Color)Application.Current.Resources["SecondryColor"];
    }
}
