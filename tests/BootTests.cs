/*
 * Starts the game with no scene named and drives it through the test host: one test follows the
 * timed notice panels into the menu scene, the other checks that a cloned LoadHandler's
 * panelSafety is the clone's own child rather than the original's.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BootTests : GameTest
    {
        [Fact]
        public void BootShowsTheNoticesThenLoadsTheMenuScene()
        {
            Start();
            Assert.Contains("PanelSafety  (shown)", Run("wait 3\nscreen"));
            Assert.Contains("PanelSave  (shown)", Run("wait 6\nscreen"));
            // Fourteen seconds of game time in all (3 + 6 + 5) must carry the game into the menu
            // scene with no LoadHandler left.
            Run("wait 5");
            Assert.Equal(nameof(GameScenes.GameMenu), SceneManager.GetActiveScene().name);
            Assert.Null(Object.FindObjectOfType<LoadHandler>());
            Assert.Equal(0f, GameObject.Find("ImageSceneTransition").GetComponent<UnityEngine.UI.Image>().color.a);   // the fade clears on the title
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void InstantiatePointsTheCloneAtItsOwnChildren()
        {
            Start();
            var original = Object.FindObjectOfType<LoadHandler>();
            var clone = Object.Instantiate(original.gameObject).GetComponent<LoadHandler>();
            var panel = (GameObject)SceneBuilder.Get(clone, "panelSafety");
            Assert.NotSame(SceneBuilder.Get(original, "panelSafety"), panel);
            Assert.Same(clone.transform, panel.transform.parent);
        }
    }
}
