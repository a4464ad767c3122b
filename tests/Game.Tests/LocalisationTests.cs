using Xunit;

namespace Game.Tests
{
    public class LocalisationTests : GameTest
    {
        [Fact]
        public void AKeyGivesTheEnglishTextAndAnUnknownKeyGivesItself()
        {
            Assert.Equal("Play", LocManager.GetLocalisation("Menu_Play"));
            Assert.Equal("No_Such_Key", LocManager.GetLocalisation("No_Such_Key"));
        }
    }
}
