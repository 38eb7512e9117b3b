/*
 * Covers the splash timing, Escape quitting from the hub, and a scene transition that keeps the
 * GeneralManager while destroying the hub's objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void SplashFadesInWaitsFadesOutAndLoadsTheHub()
        {
            Host.Start("splash");
            var group = Object.FindObjectOfType<Splashscreen>().GetComponent<CanvasGroup>();
            Run("wait 1");
            // One second in, the splash has faded in almost fully.
            Assert.True(group.alpha > 0.95f);
            Assert.Equal("splash", Engine.ActiveScene);
            Run("wait 1.5");
            Assert.True(group.alpha < 0.8f, "fading out after TimeBeforeLoadingHub");
            Run("wait 2");
            Assert.Equal("hub", Engine.ActiveScene);
            // The host writes scene loads to Output, which this test reads.
            Assert.Contains("scene: hub", Output.ToString());
        }

        [Fact]
        public void EscapeInTheHubQuits()
        {
            Host.Start("hub");
            Run("key Escape");
            Assert.True(Host.Quit);
        }

        [Fact]
        public void TransitionKeepsTheGeneralManagerAndDestroysTheOldScene()
        {
            Host.Start("hub");
            var manager = Object.FindObjectOfType<GeneralManager>();
            var library = Object.FindObjectOfType<SessionListHandler>();
            TorradorSceneManager.GetInstance().TransitionTo("sessionmaker");
            Run("wait 1.5");
            Assert.Equal("sessionmaker", Engine.ActiveScene);
            // Unity's bool conversion is false for destroyed objects: the manager survives the
            // transition and the library is destroyed, and only one manager exists afterward.
            Assert.True(manager);
            Assert.Same(manager, Object.FindObjectOfType<GeneralManager>());
            Assert.False(library);
            Assert.Single(Object.FindObjectsOfType<GeneralManager>());
        }
    }
}
