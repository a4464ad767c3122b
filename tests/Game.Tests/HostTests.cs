/*
 * Runs host console commands line by line into one writer: the test builds a TextCounter, sets a
 * nested label field by path, advances frames and prints the scene tree.
 */
using System.IO;
using Host;
using Xunit;

namespace Game.Tests
{
    public class HostTests : GameTest
    {
        private string Run(params string[] lines)
        {
            StringWriter output = new StringWriter();
            Commands commands = new Commands(output);
            foreach (string line in lines)
            {
                commands.Execute(line);
            }
            return output.ToString();
        }

        [Fact]
        public void TypedCommandsBuildSetRunAndShowTheScene()
        {
            string output = Run(
                "add Counter TextCounter   # a label is wired for its _counterLabel",
                "set Counter/_counterLabel.UILabel.KeyLoc Menu_Play",
                "frames 3",
                "show");
            Assert.Contains("- Counter (0.0, 0.0, 0.0): TextCounter", output);
            // The label's KeyLoc Menu_Play is printed as its localized text, Play.
            Assert.Contains("  - _counterLabel (0.0, 0.0, 0.0): UILabel \"Play\"", output);
        }
    }
}
