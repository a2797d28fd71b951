/*
 * Prism pub/sub event whose payload bundles three note texts with Vp and its unit, all held as
 * strings.
 */
using Prism.Events;

namespace TRM.Events
{
    public class ProjectSettingData
    {
        public string ProjectNotes { get; set; }

        public string HeaderNotes { get; set; }

        public string FooterNotes { get; set; }

        public string Vp { get; set; }

        public string VpUnit { get; set; }
    }
    public class ProjectSettingEvent : PubSubEvent<ProjectSettingData>
    { }
}
