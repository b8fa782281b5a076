using System.Text.RegularExpressions;
using Xunit;

namespace EventManager.Tests
{
    [Collection("host")]
    public class EventListTests
    {
        private readonly HostFixture host;

        public EventListTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void FirstLoadListsTheEventsThatTakeRegistrationsForTheAdministratorOnly()
        {
            string page = new Browser(host, "admin").Get("/");
            Assert.Contains("Spring Conference", page);
            Assert.Equal(3, Regex.Matches(page, "Weekly Workshop").Count);

            string refused = new Browser(host, "user").Get("/");
            Assert.DoesNotContain("Spring Conference", refused);
            Assert.Contains("not permitted", refused);
        }
    }
}
