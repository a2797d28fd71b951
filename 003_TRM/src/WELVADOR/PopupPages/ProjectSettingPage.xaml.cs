using Fenberio.TraceViewer.CustomRenderer;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELVADOR.PopupPages {
    public partial class ProjectSettingPage : Fenberio.TraceViewer.CustomRenderer.PopUpBase {
        
        /// <summary>
        /// Runtime counterpart of the XAML-generated InitializeComponent: loads the page's XAML,
        /// then binds each x:Name element to its field.
        /// </summary>
        private void __InitComponentRuntime() {
            // Must run before every FindByName below, since the name scope only exists once the
            // XAML has been loaded.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ProjectSettingPage));
            // Each lookup's type argument has to match the element type declared in the XAML, or
            // the cast fails at runtime; a missing name leaves the field null rather than
            // throwing.
            this.ProjectSettingPopPage = global::Xamarin.Forms.NameScopeExtensions.FindByName<Fenberio.TraceViewer.CustomRenderer.PopUpBase>(this, "ProjectSettingPopPage");
            // The Uwp-prefixed controls and the Mobile-prefixed controls look like alternative
            // layouts for the same values; both sets are still looked up, so code that uses them
            // should expect either set to be present.
            this.UwpVpCustomEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<Fenberio.TraceViewer.CustomRenderer.CustomEntry>(this, "UwpVpCustomEntry");
            this.VpPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<Fenberio.TraceViewer.CustomRenderer.CustomPicker>(this, "VpPicker");
            this.UwpNotesStk = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "UwpNotesStk");
            this.UwpProjectNotesStk = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "UwpProjectNotesStk");
            this.ProjectNoteTxt = global::Xamarin.Forms.NameScopeExtensions.FindByName<Fenberio.TraceViewer.CustomRenderer.CustomEditor>(this, "ProjectNoteTxt");
            this.UwpHeaderNotesStk = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "UwpHeaderNotesStk");
            this.HeaderNoteTxt = global::Xamarin.Forms.NameScopeExtensions.FindByName<Fenberio.TraceViewer.CustomRenderer.CustomEditor>(this, "HeaderNoteTxt");
            this.UwpFooterNotesStk = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "UwpFooterNotesStk");
            this.FooterNoteTxt = global::Xamarin.Forms.NameScopeExtensions.FindByName<Fenberio.TraceViewer.CustomRenderer.CustomEditor>(this, "FooterNoteTxt");
            this.VpUnitsStk = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "VpUnitsStk");
            this.VpMobileEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::WELVADOR.Controls.OutlinedEntryControl>(this, "VpMobileEntry");
            this.UnitsStk = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "UnitsStk");
            // DecimalRadio, MetrePerNanoSecondRadio and FeetPerNanoSecondRadio are the three unit
            // choices, so renaming one in the XAML means changing its name here too.
            this.DecimalRadio = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RadioButton>(this, "DecimalRadio");
            this.MetrePerNanoSecondRadio = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RadioButton>(this, "MetrePerNanoSecondRadio");
            this.FeetPerNanoSecondRadio = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RadioButton>(this, "FeetPerNanoSecondRadio");
            this.NotesSectionStk = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "NotesSectionStk");
            this.ProjectNotesFloatingInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::WELVADOR.Controls.FloatingLabelInput>(this, "ProjectNotesFloatingInput");
            // Each Count*Lbl shows the character counter for the notes input that is looked up
            // just before it.
            this.CountProjectNotesLbl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "CountProjectNotesLbl");
            this.HeaderNotesFloatingInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::WELVADOR.Controls.FloatingLabelInput>(this, "HeaderNotesFloatingInput");
            this.CountHeaderNotesLbl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "CountHeaderNotesLbl");
            this.FooterNotesFloatingInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::WELVADOR.Controls.FloatingLabelInput>(this, "FooterNotesFloatingInput");
            this.CountFooterNotesLbl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "CountFooterNotesLbl");
            this.SaveMobileBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "SaveMobileBtn");
        }
    }
}
