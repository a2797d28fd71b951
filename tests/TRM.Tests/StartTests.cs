using Xunit;

namespace TRM.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsTheShellWithTheMainPage()
        {
            Phone.Start();
            Assert.IsType<Pages.ShellPageMobile>(Phone.Shell);
            Assert.Empty(Phone.Crashes);
        }
    }
}
