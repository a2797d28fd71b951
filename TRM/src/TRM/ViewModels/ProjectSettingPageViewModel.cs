/*
 * Backs a project settings popup: it edits a Vp value with its unit and the project, header and
 * footer notes, all copied from TraceManager and ProjectManager when the view model is built.
 * Switching the unit rescales the Vp text by converting it from the previous unit to "Decimal" and
 * then to the new one, with PreviousSelectedVpUnit recording which unit the text is in. ValidateVp
 * filters and checks the text and enables Save, and VpUnfocused commits or reverts it. Saving
 * converts Vp to "Decimal", checks it with TraceManager.IsVpValid, publishes a ProjectSettingData
 * event and pops the popup. Closing pops it only once CheckChanges finds no unsaved edit or the
 * user confirms the discard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Localizations;
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using TRM.Events;
using TRM.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Common.Constants.VPUnits;
using Device = Xamarin.Forms.Device;

namespace TRM.ViewModels
{
    public class ProjectSettingPageViewModel : BindableBase, INavigationAware, IInitialize
    {
        #region Fields
        /// <summary>
        /// Used both to subscribe to ControlFocusEvent and to publish the project setting, menu
        /// selection and main page visibility events.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Fallback text for Vp: VpUnfocused restores it when the typed value is rejected, and
        /// VpSelectionChange rescales it when Vp itself is blank or unparsable.
        /// </summary>
        private string _LastFocusedEntryValue;
        private Color _UwpVpBackColor;
        /// <summary>
        /// Field initializers run once per instance, so these are snapshots taken when the page
        /// opens; null or blank sources become empty strings, which CheckChanges treats as equal to
        /// a blank stored note.
        /// </summary>
        private string _Vp = string.IsNullOrWhiteSpace(TraceManager.DisplayVp) ? string.Empty : TraceManager.DisplayVp;
        private string _ProjectNotes = string.IsNullOrWhiteSpace(ProjectManager.Current.Project?.ProjectNotes) ? string.Empty : ProjectManager.Current.Project?.ProjectNotes;
        private string _HeaderNotes = string.IsNullOrWhiteSpace(ProjectManager.Current.Project?.HeaderNotes) ? string.Empty : ProjectManager.Current.Project?.HeaderNotes;
        private string _FooterNotes = string.IsNullOrWhiteSpace(ProjectManager.Current.Project?.FooterNotes) ? string.Empty : ProjectManager.Current.Project?.FooterNotes;
        /// <summary>
        /// Both unit fields start at TraceManager.VpUnit; only VpSelectionChange moves the previous
        /// unit forward after a conversion.
        /// </summary>
        private string _SelectedVpUnit = TraceManager.VpUnit;

        private string _PreviousSelectedVpUnit = TraceManager.VpUnit;
        /// <summary>
        /// Cast from an application resource; ValidateVp switches it between PrimaryTitleColor and
        /// PrimaryColor.
        /// </summary>
        private Color _MobileVpColor = (Color)Application.Current.Resources["PrimaryTitleColor"];
        /// <summary>
        /// Used as a toggle rather than a state: UnfocusPicker flips it on every focus event so a
        /// bound view sees a change each time.
        /// </summary>
        private bool _FocusVpPicker;
        private bool _IsSaveBtnEnabled;
        #endregion

        #region Properties
        public ICommand CloseProjectSettingsCommand { get; set; }
        public ICommand SaveProjectSettingsCommand { get; set; }
        public ICommand RadioButtonCommand { get; set; }

        public string Vp
        {
            get { return _Vp; }
            set
            {
                _Vp = value;
                RaisePropertyChanged(nameof(Vp));
            }
        }

        /// <summary>
        /// VpUnits comes from the static import of Common.Constants.VPUnits.
        /// </summary>
        public List<string> VpUnitsList
        {
            get
            {
                return VpUnits;
            }
        }

        public string ProjectNotes
        {
            get { return _ProjectNotes; }
            set
            {
                _ProjectNotes = value;
                RaisePropertyChanged(nameof(ProjectNotes));
                RaisePropertyChanged(nameof(ProjectNotesCount));
            }
        }

        /// <summary>
        /// Counter text for the notes entry, such as "Hello" giving "5/200"; empty or whitespace
        /// notes give an empty string. The 200 is only displayed, nothing here truncates the text.
        /// </summary>
        public string ProjectNotesCount
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ProjectNotes))
                {
                    return string.Empty;
                }
                return ProjectNotes.Count().ToString() + "/" + 200.ToString();
            }
        }

        public string HeaderNotes
        {
            get { return _HeaderNotes; }
            set
            {
                _HeaderNotes = value;
                RaisePropertyChanged(nameof(HeaderNotes));
                RaisePropertyChanged(nameof(HeaderNotesCount));
            }
        }

        public string HeaderNotesCount
        {
            get
            {
                if (string.IsNullOrWhiteSpace(HeaderNotes))
                {
                    return string.Empty;
                }
                return HeaderNotes.Count().ToString() + "/" + 200.ToString();
            }
        }

        public string FooterNotes
        {
            get { return _FooterNotes; }
            set
            {
                _FooterNotes = value;
                RaisePropertyChanged(nameof(FooterNotes));
                RaisePropertyChanged(nameof(FooterNotesCount));
            }
        }

        /// <summary>
        /// Same counter as the other notes, shown against 60 characters.
        /// </summary>
        public string FooterNotesCount
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FooterNotes))
                {
                    return string.Empty;
                }
                return FooterNotes.Count().ToString() + "/" + 60.ToString();
            }
        }

        public string LastFocusedEntryValue
        {
            get { return _LastFocusedEntryValue; }
            set
            {
                _LastFocusedEntryValue = value;
                RaisePropertyChanged(nameof(LastFocusedEntryValue));
            }
        }

        /// <summary>
        /// Setting the unit does not convert Vp by itself; RadioButtonCheckChanged calls
        /// VpSelectionChange right after. The three Is-unit flags are raised because they are
        /// derived from this value.
        /// </summary>
        public string SelectedVpUnit
        {
            get { return _SelectedVpUnit; }
            set
            {
                _SelectedVpUnit = value;
                RaisePropertyChanged(nameof(SelectedVpUnit));
                RaisePropertyChanged(nameof(IsUnitDecimal));
                RaisePropertyChanged(nameof(IsUnitMetrePerNanoseconds));
                RaisePropertyChanged(nameof(IsUnitFeetPerNanoseconds));
            }
        }

        public Color UwpVpBackColor
        {
            get { return _UwpVpBackColor; }
            set
            {
                _UwpVpBackColor = value;
                RaisePropertyChanged(nameof(UwpVpBackColor));
            }
        }

        public string PreviousSelectedVpUnit
        {
            get { return _PreviousSelectedVpUnit; }
            set
            {
                _PreviousSelectedVpUnit = value;
                RaisePropertyChanged(nameof(PreviousSelectedVpUnit));
            }
        }

        public Color MobileVpColor
        {
            get { return _MobileVpColor; }
            set
            {
                _MobileVpColor = value;
                RaisePropertyChanged(nameof(MobileVpColor));
            }
        }

        /// <summary>
        /// Exact string comparisons, so a unit other than the three literals leaves all three flags
        /// false.
        /// </summary>
        public bool IsUnitDecimal
        {
            get { return SelectedVpUnit == "Decimal"; }
        }

        public bool IsUnitMetrePerNanoseconds
        {
            get { return SelectedVpUnit == "m/µs"; }
        }

        public bool IsUnitFeetPerNanoseconds
        {
            get { return SelectedVpUnit == "f/µs"; }
        }

        public bool FocusVpPicker
        {
            get
            {
                return _FocusVpPicker;
            }
            set
            {
                if (_FocusVpPicker != value)
                {
                    _FocusVpPicker = value;
                    RaisePropertyChanged(nameof(FocusVpPicker));
                }
            }
        }

        /// <summary>
        /// Only raises PropertyChanged when the value actually changes.
        /// </summary>
        public bool IsSaveBtnEnabled
        {
            get
            {
                return _IsSaveBtnEnabled;
            }
            set
            {
                if (_IsSaveBtnEnabled != value)
                {
                    _IsSaveBtnEnabled = value;
                    RaisePropertyChanged(nameof(IsSaveBtnEnabled));
                }
            }
        }
        #endregion
        #region Base Methods

        /// <summary>
        /// Command runs the async lambdas without awaiting them, so Execute returns while closing
        /// or saving is still in progress.
        /// </summary>
        public ProjectSettingPageViewModel(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            _EventAggregator = eventAggregator;
            CloseProjectSettingsCommand = new Command(async () =>
            {
                await CloseProjectSettings();
            });
            SaveProjectSettingsCommand = new Command(async () =>
            {
                await SaveProjectSetting();
            });
            // The string CommandParameter of the tapped radio button is passed straight to
            // RadioButtonCheckChanged.
            RadioButtonCommand = new Command<string>(RadioButtonCheckChanged);
            // The subscription keeps a weak reference, so this view model is released with its page.
            _EventAggregator.GetEvent<ControlFocusEvent>().Subscribe(UnfocusPicker, ThreadOption.UIThread, false);
        }

        /// <summary>
        /// Sets the initial Save state on desktop only: a Vp that parses as both decimal and double
        /// is converted to "Decimal" and checked. Elsewhere, or with unparsable Vp such as an empty
        /// string, IsSaveBtnEnabled keeps its default of false.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            decimal decimalValue;
            double numberValue;
            if (DeviceInfo.Idiom == DeviceIdiom.Desktop && decimal.TryParse(Vp, out decimalValue) && double.TryParse(Vp, out numberValue))
            {
                numberValue = TraceManager.ConvertVp(numberValue, SelectedVpUnit, "Decimal");

                // FormatVp returns text, which is parsed again so the check applies to the
                // formatted value, the same value that saving stores.
                if (TraceManager.IsVpValid(double.Parse(TraceUtil.FormatVp(numberValue))))
                {
                    IsSaveBtnEnabled = true;
                }
                else
                {
                    IsSaveBtnEnabled = false;
                }
            }
        }
        #endregion

        #region Functional Methods
        /// <summary>
        /// The event payload is ignored; each ControlFocusEvent just inverts FocusVpPicker.
        /// </summary>
        private void UnfocusPicker(ControlFocusEventData obj)
        {
            FocusVpPicker = !FocusVpPicker;
        }

        /// <summary>
        /// Only the three known unit strings are accepted; any other parameter leaves the unit and
        /// Vp unchanged.
        /// </summary>
        public void RadioButtonCheckChanged(string vpUnit)
        {
            if (vpUnit.Equals("Decimal") || vpUnit.Equals("f/µs") || vpUnit.Equals("m/µs"))
            {
                SelectedVpUnit = vpUnit;
                VpSelectionChange();
            }
        }

        /// <summary>
        /// Both branches require Vp to parse as decimal and as double and to be valid once
        /// converted to "Decimal"; otherwise nothing happens and the popup stays open. The
        /// published event carries Vp as text in the selected unit together with that unit.
        /// </summary>
        public async Task SaveProjectSetting()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                decimal d;
                double n;
                if (decimal.TryParse(Vp, out d) && double.TryParse(Vp, out n))
                {
                    n = TraceManager.ConvertVp(n, SelectedVpUnit, "Decimal");

                    if (TraceManager.IsVpValid(double.Parse(TraceUtil.FormatVp(n))))
                    {
                        // Only the desktop branch writes the converted value to TraceManager.Vp
                        // and to the "Vp" preference here.
                        TraceManager.Vp = double.Parse(TraceUtil.FormatVp(n));
                        // The preference holds the value as text formatted with the current
                        // culture.
                        Preferences.Set("Vp", double.Parse(TraceUtil.FormatVp(n)).ToString());
                        ProjectSettingData eventData = new ProjectSettingData()
                        {
                            ProjectNotes = ProjectNotes,
                            HeaderNotes = HeaderNotes,
                            FooterNotes = FooterNotes,
                            Vp = Vp,
                            VpUnit = SelectedVpUnit
                        };
                        PublishProjectData(eventData);
                        await NavigateToHome();
                    }
                }
            }
            else
            {
                double num;
                decimal value;
                if (decimal.TryParse(Vp, out value) && double.TryParse(Vp, out num))
                {
                    num = TraceManager.ConvertVp(num, SelectedVpUnit, "Decimal");


                    if (TraceManager.IsVpValid(double.Parse(TraceUtil.FormatVp(num))))
                    {
                        // The mobile branch waits 300 ms before publishing and closing.
                        await Task.Delay(300);
                        ProjectSettingData eventData = new ProjectSettingData()
                        {
                            ProjectNotes = ProjectNotes,
                            HeaderNotes = HeaderNotes,
                            FooterNotes = FooterNotes,
                            Vp = Vp,
                            VpUnit = SelectedVpUnit
                        };
                        PublishProjectData(eventData);
                        await NavigateToHome();
                    }
                }
            }
        }

        /// <summary>
        /// On UWP with a popup open the popup is popped at once, skipping the unsaved changes
        /// check; otherwise the popup is popped only when CheckChanges returns false.
        /// </summary>
        public async Task CloseProjectSettings()
        {
            // this code snippet to avoid double tap in UWP app close button 
            if (Device.RuntimePlatform == Device.UWP && PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await NavigateToHome();
                return;
            }
            else
            {
                await Task.Delay(300);
            }
            bool isKeepEditing = await CheckChanges();
            if (!isKeepEditing)
            {
                await NavigateToHome();
            }
        }

        /// <summary>
        /// Rescales the current text into the newly selected unit by going through "Decimal",
        /// formatted to three decimals in the current culture, such as 0.5 becoming "0.500".
        /// </summary>
        public void VpSelectionChange()
        {
            double vp;
            if (!string.IsNullOrWhiteSpace(SelectedVpUnit) && !string.IsNullOrWhiteSpace(Vp) && double.TryParse(Vp, out vp))
            {
                double convertedVp = TraceManager.ConvertVp(vp, PreviousSelectedVpUnit, "Decimal");

                Vp = TraceManager.ConvertVp(convertedVp, "Decimal", SelectedVpUnit).ToString("0.000");
            }
            else if (!string.IsNullOrWhiteSpace(LastFocusedEntryValue) && double.TryParse(LastFocusedEntryValue, out vp))
            {
                double convertedVp = TraceManager.ConvertVp(vp, PreviousSelectedVpUnit, "Decimal");

                LastFocusedEntryValue = TraceManager.ConvertVp(convertedVp, "Decimal", SelectedVpUnit).ToString("0.000");
            }
            // Runs on every path, so even when neither text parses, the next switch converts from
            // the unit selected now.
            PreviousSelectedVpUnit = SelectedVpUnit;
        }


        /// <summary>
        /// Runs on the Vp text: blank text restores the normal colors and disables Save; other text
        /// is filtered, normalized and checked.
        /// </summary>
        public void ValidateVp(string newTextValue = null, string oldTextValue = null)
        {
            if (string.IsNullOrWhiteSpace(Vp))
            {
                UwpVpBackColor = (Color)Application.Current.Resources["PrimaryWhite"];
                MobileVpColor = (Color)Application.Current.Resources["PrimaryTitleColor"];
                IsSaveBtnEnabled = false;
                return;
            }

            // Drops every character except digits, '.' and ','; each assignment to Vp raises
            // PropertyChanged again.
            Vp = new string(Vp.Where(x => x == '.' || x == ',' || char.IsDigit(x)).ToArray());
            // A second '.' or ',' removes the last character, so typing "1.2." leaves "1.2".
            if (Vp.Count(x => x.ToString() == ".") > 1 || Vp.Count(x => x.ToString() == ",") > 1)
            {
                Vp = Vp.Substring(0, Vp.Length - 1);
            }

            // Both separators become the culture's decimal separator, so "1.5" reads "1,5" under a
            // culture that uses a comma.
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                Vp = Vp.Replace('.', ',');
            }
            else
            {
                Vp = Vp.Replace(',', '.');
            }

            // With no selected unit the colors and Save state are left as they were.
            if (SelectedVpUnit != null)
            {
                double _vp = 0;
                // A failed parse leaves _vp at 0, and 0 is then converted and checked like any
                // other value.
                double.TryParse(Vp, out _vp);

                _vp = TraceManager.ConvertVp(_vp, SelectedVpUnit, "Decimal");

                if (TraceManager.IsVpValid(double.Parse(TraceUtil.FormatVp(_vp))))
                {
                    UwpVpBackColor = (Color)Application.Current.Resources["PrimaryWhite"];
                    MobileVpColor = (Color)Application.Current.Resources["PrimaryTitleColor"];
                    IsSaveBtnEnabled = true;
                }
                else
                {
                    UwpVpBackColor = (Color)Application.Current.Resources["UwpInvalidColor"];
                    MobileVpColor = (Color)Application.Current.Resources["PrimaryColor"];
                    IsSaveBtnEnabled = false;
                }
            }
        }

        /// <summary>
        /// Change to the previous setting if vp is invalid 
        /// </summary>
        public void VpUnfocused()
        {
            // A valid value is reformatted and committed; a parsable but invalid value reverts to
            // LastFocusedEntryValue or an empty string, and unparsable text reverts to
            // LastFocusedEntryValue as is.
            double vp;
            if (double.TryParse(Vp, out vp))
            {
                double _vp = TraceManager.ConvertVp(vp, SelectedVpUnit, "Decimal");
                if (TraceManager.IsVpValid(double.Parse(TraceUtil.FormatVp(_vp))))
                {
                    // Vp keeps the value in the selected unit, while TraceManager.Vp and the
                    // preference receive the value converted to "Decimal".
                    Vp = TraceUtil.FormatVp(vp);
                    Preferences.Set("Vp", double.Parse(TraceUtil.FormatVp(_vp)).ToString());
                    TraceManager.Vp = double.Parse(TraceUtil.FormatVp(_vp));
                }
                else
                {
                    Vp = string.IsNullOrWhiteSpace(LastFocusedEntryValue) ? string.Empty : LastFocusedEntryValue;
                }
            }
            else
            {
                Vp = LastFocusedEntryValue;
            }
        }

        /// <summary>
        /// Subscribers of ProjectSettingEvent receive the notes and the unconverted Vp with its
        /// unit.
        /// </summary>
        public void PublishProjectData(ProjectSettingData data)
        {
            _EventAggregator.GetEvent<ProjectSettingEvent>().Publish(data);
        }

        #region Page Navigations
        /// <summary>
        /// Pops the topmost popup when the popup stack has any entry; with an empty stack it does
        /// nothing.
        /// </summary>
        public async Task NavigateToHome()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }
        }

        /// <summary>
        /// Check if there are any changes in Project Settings, open confirmation dialog box to confirm for changes doesn't save
        /// </summary>
        /// <returns>Returns false if there are no changes or the user discards them, else returns true</returns>
        public async Task<bool> CheckChanges()
        {
            // Vp counts as unchanged when blank or equal to TraceManager.DisplayVp, and each note
            // when equal to the stored one or when both are blank; for example an empty Vp,
            // untouched notes and the same unit return false without a prompt.
            if ((string.IsNullOrWhiteSpace(Vp) || Vp == TraceManager.DisplayVp)
                && (ProjectNotes == ProjectManager.Current.Project.ProjectNotes || (string.IsNullOrWhiteSpace(ProjectManager.Current.Project.ProjectNotes) && string.IsNullOrWhiteSpace(ProjectNotes)))
                && (HeaderNotes == ProjectManager.Current.Project.HeaderNotes || (string.IsNullOrWhiteSpace(ProjectManager.Current.Project.HeaderNotes) && string.IsNullOrWhiteSpace(HeaderNotes)))
                && (FooterNotes == ProjectManager.Current.Project.FooterNotes || (string.IsNullOrWhiteSpace(ProjectManager.Current.Project.FooterNotes) && string.IsNullOrWhiteSpace(FooterNotes))))
            {
                // A changed unit is only treated as an edit when traces are loaded; with no traces
                // it is ignored. An edited unit goes on to the discard prompt below.
                if (SelectedVpUnit == TraceManager.VpUnit
                    || (SelectedVpUnit != TraceManager.VpUnit
                    && !TraceManager.Current.Traces.Any()))
                {
                    return false;
                }
            }

            // When the alert page cannot be opened the method falls through to true, so the popup
            // stays open.
            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
            {
                // Show returns text; only "true", from the Discard button, counts as discarding
                // the changes.
                if ((await new CustomAlertPageMobile(new CustomAlertData() { Title = AppResources.Confirmation, Message = "Are you sure you want to discard your changes?", ConfirmText = "Discard", CancelText = AppResources.Cancel, IsDisplayAlert = true }, true, 1d).Show()).Equals("true"))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion



        /// <summary>
        /// Forwards the data unchanged to MenuSelectionChangeEvent subscribers.
        /// </summary>
        public void PublishMenuSelectionChangeEvent(MenuSelectionChangeEventData data)
        {
            _EventAggregator.GetEvent<MenuSelectionChangeEvent>().Publish(data);
        }

        /// <summary>
        /// Wraps the flag in MainPageVisibilityEventData before publishing it.
        /// </summary>
        public void ChangeMainPageVisibility(bool visibility)
        {
            _EventAggregator.GetEvent<MainPageVisibilityEvent>().Publish(new MainPageVisibilityEventData() { Visibility = visibility });
        }
        /// <summary>
        /// Empty members that satisfy INavigationAware; all setup happens in the constructor and
        /// Initialize.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }
        #endregion
    }
}
