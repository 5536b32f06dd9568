/*
 * Checks that song assets packed in a zip or bundle reach the game's readers. InstallZip writes an
 * archive under the data folder and registers it in StateDataController's two code-name maps. Each
 * test then drives one reader (motion data, coach image, carousel cover) and checks what it
 * loaded. One test checks that a two-player bundle holding only one coach's motion data is still
 * listed, and a theory checks ParseTime on both time forms.
 */
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The rules the song files rest on: assets found by name in a song archive, encrypted JSON, times.</summary>
    public class SongFileTests : GameTest
    {
        /// <summary>
        /// Song code name used as the archive name, the asset-name prefix and the key in
        /// StateDataController's maps by every test here.
        /// </summary>
        const string Code = "zipsong";

        void InstallZip(Dictionary<string, byte[]> entries)
        {
            // SongFiles.Zip writes Songs/zipsong.zip with each entry under a "zipsong/" folder
            // rather than at the archive root.
            string zip = SongFiles.Zip(Path.Combine(DataPath, "Songs"), Code, entries);
            // The bundle map gets null for the code and the zip map gets the archive path, so the
            // assets read below can only come from the zip.
            StateDataController.songCodeNameToAssetBundle[Code] = null;
            StateDataController.songCodeNameToZipPath[Code] = zip;
        }

        [Fact]
        public void EncryptedMotionDataInAZipIsReadByTheMotionReader()
        {
            Start("GameMenu");
            // The motion file goes through EncryptDecryptJson before it is zipped, so the reader
            // must decrypt it; MotionData("normal", "gold", "normal") gives beats at 1, 2 and 3 s
            // with one gold move, which the two asserts count.
            InstallZip(new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData(Code)),
                [Code + "_motiondata_0.json"] = SongFiles.Text(StateDataController.EncryptDecryptJson(SongFiles.MotionData("normal", "gold", "normal"))),
            });
            var reader = new GameObject("Card").AddComponent<MotionDataReader>();

            // "0" picks coach 0, matching the _motiondata_0 entry name.
            reader.SetSongToLoad(Code, "0");

            Assert.Equal(3, reader.jdMotionData.beatTimes.Length);
            Assert.Equal(1, reader.GetTotalGoldMoves());
        }

        [Fact]
        public void ABundleWithoutOneCoachsMotionDataIsListedAsAZipIs()
        {
            Start("GameMenu");
            Run("wait 1");
            // The bundle's entries sit at the archive root, and its songdata declares two players
            // while motion data exists for coach 0 only.
            SongFiles.Bundle(Path.Combine(DataPath, "JDEXE Files", "Songs"), Code, new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData(Code, players: 2)),
                [Code + "_motiondata_0.json"] = SongFiles.Text(SongFiles.MotionData("normal")),
            });

            // ReloadSongs rescans the folder; the song must be listed and the screen must show no
            // error message about it.
            MenuEvents.current.ReloadSongs();

            Assert.True(StateDataController.songs.ContainsKey(Code));
            Assert.DoesNotContain("Errors were found", Run("wait 1\nscreen"));
        }

        [Fact]
        public void CoachImageComesFromTheZipAndAnAbsentImageIsNotTakenFromIt()
        {
            Start("GameMenu");
            // The zip holds coach 0's image but no background image, so the background must not be
            // filled from it.
            InstallZip(new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData(Code)),
                ["images/" + Code + "_coach_0.png"] = SongFiles.Png(16, 8),
            });
            var coach = new GameObject("Coach").AddComponent<ButtonCoach>();
            SceneBuilder.Fill(coach, 0);

            coach.SetCoachData(Code, 0, "Coach", 1, 0, 1f);

            var coachImage = (Image)SceneBuilder.Get(coach, "coachImage");
            var background = (Image)SceneBuilder.Get(coach, "backgroundImage");
            Assert.Equal(Code + "_coach_0", coachImage.sprite.name);
            // Width 16 comes from Png(16, 8), which shows the sprite was built from the zipped
            // PNG.
            Assert.Equal(16, coachImage.sprite.texture.width);
            // The null-conditional lets the check pass when no background sprite is set at all.
            Assert.NotEqual(Code + "_background", background.sprite?.name);
        }

        [Fact]
        public void TheCarouselsCoverCardAndCoverShowAZipSongsImages()
        {
            Start("GameMenu");
            DataPersistanceManager.instance.NewGame();
            InstallZip(new Dictionary<string, byte[]>
            {
                [Code + "_cover.png"] = SongFiles.Png(8, 8),
                [Code + "_cover_blur.png"] = SongFiles.Png(8, 8),
            });
            // The song is registered by hand, since this zip has no songdata.json.
            StateDataController.songs[Code] = new Song { name = "Zip song" };
            var card = Hidden<SongCardInfo>();
            SceneBuilder.Set(card, "difficultyBar", new[] { new GameObject(), new GameObject(), new GameObject(), new GameObject() });
            var cover = Hidden<CoverInfoSetter>();

            card.SetCoverData(Code);
            cover.SetCoverImage(Code);

            // The card's background takes the blurred cover, and the carousel cover takes the
            // plain one.
            Assert.Equal(Code + "_cover_blur", ((Image)SceneBuilder.Get(card, "imageBackground")).sprite.name);
            Assert.Equal(Code + "_cover", ((Image)SceneBuilder.Get(cover, "coverImage")).sprite.name);
        }

        [Theory]
        [InlineData("01:02.500", 62.5f)]
        [InlineData("7.25", 7.25f)]
        public void TimesAreReadInBothForms(string text, float seconds)
        {
            // "01:02.500" is 1 min + 2.5 s = 62.5 s, and "7.25" has no colon and reads as seconds;
            // both are compared to 3 decimal places.
            Assert.Equal(seconds, StateDataController.ParseTime(text), 3);
        }
    }
}
