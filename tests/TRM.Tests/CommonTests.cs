/*
 * Checks the localized event-type list: one entry per EventTypeIndex value before _Count, each at
 * the position equal to its own Index, and each Name equal to the non-empty AppResources string
 * keyed by that index's enum name.
 */
using Common.Localizations;
using Xunit;

namespace TRM.Tests
{
    public class CommonTests
    {
        [Fact]
        public void EventTypesSitAtTheirIndexWithLocalizedNames()
        {
            var eventTypes = StringLists.Current.EventTypes;
            Assert.Equal((int)StringLists.EventType.EventTypeIndex._Count, eventTypes.Length);
            for (int i = 0; i < eventTypes.Length; i++)
            {
                Assert.NotNull(eventTypes[i]);
                Assert.Equal(i, (int)eventTypes[i].Index);
                var text = AppResources.ResourceManager.GetString(eventTypes[i].Index.ToString());
                Assert.False(string.IsNullOrEmpty(text));
                Assert.Equal(text, eventTypes[i].Name);
            }
        }
    }
}
