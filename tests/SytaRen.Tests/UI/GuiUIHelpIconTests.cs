/*
 * Fades the help icon in twice, with an EngineLoop reset before each run. Each time the image must
 * go from alpha 0 to 1 within 40 frames, so the fade still works after a reset.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SytaRen.Tests.UI
{
    [Collection("EngineLoop")]
    public class GuiUIHelpIconTests
    {
        /// <summary>The first fade makes the tween updater; the reset between drops it from the loop.</summary>
        [Fact]
        public void TheIconFadesInAgainAfterTheEngineLoopIsReset()
        {
            for (int run = 0; run < 2; run++)
            {
                EngineLoop.Reset();
                var image = new GameObject("help").AddComponent<Image>();
                image.color = new Color(1f, 1f, 1f, 0f);
                image.gameObject.AddComponent<GuiUIHelpIcon>().Show();
                // Forty frames must be enough for the fade to reach full alpha.
                for (int frame = 0; frame < 40; frame++)
                    EngineLoop.Step();
                Assert.Equal(1f, image.color.a);
            }
        }
    }
}
