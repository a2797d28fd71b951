/*
 * Exposes one shared instance whose EventTypes array holds a named entry for each EventTypeIndex,
 * filled from AppResources when that instance is built.
 */
namespace Common.Localizations
{
    public class StringLists
    {
        /// <summary>
        /// Sized by _Count, the last enum member, so a new index added before it stays null until
        /// the constructor assigns it.
        /// </summary>
        public EventType[] EventTypes { get; } = new EventType[(int)EventType.EventTypeIndex._Count];

        private StringLists()
        {
            EventTypes[(int)EventType.EventTypeIndex.Undimensioned] = new EventType { Name = AppResources.Undimensioned, Index = EventType.EventTypeIndex.Undimensioned };
            EventTypes[(int)EventType.EventTypeIndex.Dimensioned] = new EventType { Name = AppResources.Dimensioned, Index = EventType.EventTypeIndex.Dimensioned };
        }

        public static StringLists Current { get; } = new StringLists();

        public class EventType
        {
            public enum EventTypeIndex
            {
                Undimensioned,
                Dimensioned,
                _Count
            }
            public EventTypeIndex Index { get; set; }
            public string Name { get; set; }
        }
    }
}
