/*
 * Checks LocManager lookups against the English localisation asset, including an unknown key and a
 * text wrapped in braces.
 */
using UnityEngine;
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

        [Fact]
        public void CurlyBracesInTheLocalisationFileAreLeftOut()
        {
            TextAsset file = Resources.Load<TextAsset>("Loc/TextData_eng");
            string text = file.text;
            // The asset's private text is edited in place and put back in finally, so later
            // lookups read the untouched file.
            Set(file, "_text", text.Replace("text=\"Play\"", "text=\"{Play}\""));
            try
            {
                Assert.Equal("Play", LocManager.GetLocalisation("Menu_Play"));
            }
            finally
            {
                Set(file, "_text", text);
            }
        }
    }
}
