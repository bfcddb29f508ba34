/*
 * Checks that two Z presses skip the title sequence to the stage picker, with the help text shown
 * and all seven stage labels grown.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RainbowDriver.Tests
{
    public class TitleTests
    {
        [Fact]
        public void ZSkipsTheTitleSequenceToTheStagePicker()
        {
            Play.Boot();
            Engine.PlayLevel("");
            Play.Frames(55);
            // Five rendered frames after 55 plain ones; before the skip, the help is hidden and
            // the Stage 1 label has scale 0.
            Play.Frames(5, render: true);
            TextRenderer help = Play.Text("        Z - Fire\n   X - Grab/Throw\nArrow Keys to Move\n\n      Hit Z to Begin");
            Assert.False(help.active);
            Assert.Equal(0f, Play.Text("Stage 1").transform.localScale);

            Play.Press(Keys.Z);
            Play.Press(Keys.Z);
            Play.Frames(25);
            Play.Frames(5, render: true);

            Assert.Null(Engine.Level);
            Assert.True(help.active);
            for (int i = 1; i <= 7; i++)
                Assert.True(Play.Text("Stage " + i).transform.localScale > 0.5f);
        }
    }
}
