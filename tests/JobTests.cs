using Chaos.Data;
using Chaos.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One short test for each job in the job list, driven through the console as a user drives it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void J3_LoadTable_ListsSortedSections()
        {
            App.StartWithTable();
            var shown = App.Run("show");
            Assert.Contains("\"Loot Sources\"", shown);
            Assert.True(shown.IndexOf("crate_basic") < shown.IndexOf("crate_normal"));
            Assert.True(shown.IndexOf("\"NPC Loot Profiles\"") < shown.IndexOf("\"scientist\""));
            Assert.DoesNotContain("Exception", shown);
        }
    }
}
