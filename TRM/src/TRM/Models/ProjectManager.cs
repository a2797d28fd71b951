/*
 * Lazily created singleton that holds the current Project and swaps it when a project is created
 * or loaded. Each swap makes TraceManager recompute its extents. Header and footer notes are kept
 * in Xamarin.Essentials Preferences rather than on the Project. EventAggregator must be assigned
 * before NewProject runs, because NewProject publishes through it.
 */
using System.Collections.Generic;
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Models;
using Prism.Events;
using Prism.Mvvm;
using TRM.Utilities;
using Xamarin.Essentials;

namespace TRM.Models
{
    public class ProjectManager : BindableBase
    {
        public static readonly string ProjectFileExtension = ".trw";

        private static ProjectManager _Current = null;
        private Project _Project;

        public Project Project
        {
            get => _Project;
            set
            {
                SetProperty(ref _Project, value);
                // Runs on every assignment, even when SetProperty finds the value unchanged.
                TraceManager.Current.UpdateExtents(null);
            }
        }

        /// <summary>
        /// ProjectName already falls back to "New Project", so this default appears only when
        /// Project is null.
        /// </summary>
        public static string Name => Current?.Project?.ProjectName ?? "Tempo Report Writer";


        public static void NewProject()
        {
            // Subscribers are notified before the traces and stored notes are cleared. The new
            // Project's constructor then nulls the shared Vp.
            EventAggregator.GetEvent<NewProjectEvent>().Publish(new NewProjectEventData());
            TraceManager.Current.Traces.Clear();
            Preferences.Remove("HeaderNotes");
            Preferences.Remove("FooterNotes");
            Preferences.Remove("ProjectNotes");
            Current.Project = new Project();
        }

        public static string HeaderNotes
        {
            // A missing key returns the empty default.
            get => Preferences.Get("HeaderNotes", string.Empty)?.ToString() ?? string.Empty;
            set => Preferences.Set("HeaderNotes", value);
        }

        public static string FooterNotes
        {
            get => Preferences.Get("FooterNotes", string.Empty)?.ToString() ?? string.Empty;
            set => Preferences.Set("FooterNotes", value);
        }

        public static IEventAggregator EventAggregator { get; set; }

        public static ProjectManager Current
        {
            get
            {
                if (_Current == null)
                {
                    _Current = new ProjectManager();
                }
                return _Current;
            }
        }

        /// <summary>
        /// Private, so instances come only through Current. Assigning Project here also triggers
        /// UpdateExtents.
        /// </summary>
        ProjectManager()
        {
            Project = new Project();
        }

        public static void GetProject(ProjectFileInfo projectFileInfo)
        {
            // Clearing first keeps no traces from the previous project once the loaded Project is
            // installed.
            TraceManager.Current.Traces.Clear();

            var project = TRM.Utilities.ProjectUtil.GetProject(projectFileInfo);
            Current.Project = project;
        }
    }
}
