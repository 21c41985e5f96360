/*
 * Plays the shipped game through the typed commands that GameTest sends to the scene: clicks on
 * named objects, drags from a bank index or a slot onto a target, key presses, waits in seconds
 * and context menu items. Each test reads its results back from object names, TMP texts, active
 * flags and component fields. SolveHelloCache is shared by the three tests that need a finished
 * run of the first puzzle before they check what follows it.
 */
using System.Linq;
using Code;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test for each thing the player does, played through host/ as the player plays it.
    /// </summary>
    public class PlayTests : GameTest
    {
        /// <summary>
        /// Each drag takes whatever piece is now at bank index 0, so the first two bank pieces go
        /// to SLOT0 and SLOT1 in bank order before RUN.
        /// </summary>
        private static readonly string[] SolveHelloCache = { "click NEXTPUZZLE", "drag 0 SLOT0", "drag 0 SLOT1", "click RUN", "wait 2" };

        [Fact]
        public void StartUpShowsMenuCompletionAndFadesTheSplash()
        {
            // The prefs file is new for each test, so the CompletedPuzzles key must have been
            // written during start-up.
            Assert.Equal(3, CacheFlow.allPuzzles.Count);
            Assert.True(PlayerPrefs.HasKey("CompletedPuzzles"));
            Assert.True(Shown("MENU"));
            Assert.False(Shown("GAME"));
            Assert.EndsWith("Completed: 0 / 3", Text("COMPLETION"));
            Assert.Equal(1f, Get<RawImage>("SPLASH").color.a);

            // Just over two seconds is enough for the splash alpha to fall from 1 to zero or
            // below.
            Play("wait 2.1");

            Assert.True(Get<RawImage>("SPLASH").color.a <= 0);
        }

        [Fact]
        public void NextPuzzleLoadsTheFirstIncompleteThenRandomOnceAllAreComplete()
        {
            Play("click NEXTPUZZLE");
            Assert.Contains("Hello Cache", Text("PUZZLENAME"));
            Assert.True(Shown("GAME"));

            // Marking all three shipped names completed and restarting brings the menu to its
            // all-complete state, where NEXTPUZZLE is hidden and RANDOMPUZZLE loads a game
            // instead.
            PlayerPrefs.SetString("CompletedPuzzles", "{\"completedPuzzleNames\":[\"Hello Cache\",\"Exclusive\",\"Crowded\"]}");
            StartGame();
            Assert.False(Shown("NEXTPUZZLE"));
            Play("click RANDOMPUZZLE");
            Assert.True(Shown("GAME"));
            // The random pick is not fixed, so any shipped name in the title passes.
            Assert.Contains(CacheFlow.allPuzzles.Keys, name => Text("PUZZLENAME").Contains(name));
        }

        [Fact]
        public void PuzzleListShowsMarkersLoadsAnEntryAndGoesBack()
        {
            Play("click PUZZLES");
            Assert.False(Shown("MENU"));
            // The list has one entry per shipped puzzle, and with nothing solved yet the
            // INCOMPLETE marker shows.
            Assert.Equal(3, Find("ENTRIES").transform.childCount);
            Assert.True(Shown("INCOMPLETE"));
            Play("click BACK");
            Assert.True(Shown("MENU"));

            // Entries are clicked by puzzle name; loading Exclusive closes the list and fills the
            // bank with its four pieces.
            Play("click PUZZLES", "click Exclusive");

            Assert.True(Shown("GAME"));
            Assert.False(Shown("PUZZLELIST"));
            Assert.Contains("Exclusive", Text("PUZZLENAME"));
            Assert.Equal(4, Find("BANK").transform.childCount);
        }

        [Fact]
        public void LoadingAPuzzleReplacesTheBoardAndResetsCacheFeedbackAndBloom()
        {
            Play(SolveHelloCache);
            Assert.Equal("a", Text("CACHEREADOUT"));

            // Escape reopens the menu over the solved board so that another puzzle can be picked
            // from the list.
            Play("key escape", "click PUZZLES", "click Crowded");

            // Nothing of Hello Cache is left: every queue entry is null, SLOT0 is empty, and the
            // seven piece objects found, inactive ones included, are exactly Crowded's seven bank
            // pieces.
            Assert.All(Executor.queue, Assert.Null);
            Assert.Equal(0, Find("SLOT0").transform.childCount);
            Assert.Equal(7, Object.FindObjectsByType<InstructionObject>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length);
            Assert.Equal(7, Find("BANK").transform.childCount);
            // The label is compared as raw TMP rich text, so any change to its colors, spacing or
            // sprite index breaks this check.
            Assert.Equal("<color=yellow>XOR</color> <color=green>a</color> <color=green>x</color> <sprite=0> <color=green>y</color> +<color=orange>8</color>B +<color=orange>4</color>TMP",
                Label(Piece("BANK", 1)));
            Assert.Equal("", Text("CACHEREADOUT"));
            Assert.Equal("", Text("FEEDBACK"));
            // Blue is the tint after a load; it replaces the green that the solve left.
            Assert.Equal(Color.blue, Bloom);
        }

        [Fact]
        public void DraggingInsertsShiftsAndReturnsPiecesToTheBank()
        {
            Play("click PUZZLES", "click Crowded");
            var first = Piece("BANK", 0);
            var second = Piece("BANK", 1);

            // Both drags target SLOT0, so the second insert pushes the first piece on to SLOT1,
            // and the executor queue shifts in the same way.
            Play("drag 0 SLOT0", "drag 0 SLOT0");

            Assert.Equal(second, Piece("SLOT0"));
            Assert.Equal(first, Piece("SLOT1"));
            Assert.Equal(new[] { second.Instruction, first.Instruction }, Executor.queue.Take(2));

            // A drop on no slot sends the piece back: SLOT1 and queue[1] are empty, and the piece
            // is appended at bank index 5, after the five pieces left from Crowded's seven.
            Play("drag SLOT1 nowhere");

            Assert.Null(Piece("SLOT1"));
            Assert.Null(Executor.queue[1]);
            Assert.Equal(first, Piece("BANK", 5));
        }

        [Fact]
        public void RunStepsThroughTheQueueAndShowsTheCache()
        {
            Play("click NEXTPUZZLE", "drag 0 SLOT0", "drag 0 SLOT1", "click RUN");
            // Right after RUN the first step is under way: its active icon is on, the SYSTEMS
            // sound plays and the feedback names MOV, while the readout stays empty until the
            // wait.
            Assert.True(Piece("SLOT0").activeIcon.enabled);
            Assert.True(Get<AudioSource>("SYSTEMS").isPlaying);
            Assert.Equal("MOV", Text("FEEDBACK"));
            Assert.Equal("", Text("CACHEREADOUT"));

            Play("wait 1");

            Assert.Equal("a", Text("CACHEREADOUT"));
            Assert.Equal("4", Text("CACHESIZE"));
            // A single register of size 4 gives a ratio of 4/36, which matches the 36-unit cache
            // that RuleTests relies on.
            Assert.Equal(4f / 36, Cache.currentCacheRatio.value);
        }

        [Fact]
        public void SolvingRecordsCompletionThatOutlivesARestart()
        {
            Play(SolveHelloCache);

            Assert.Equal("<sprite=3> Output", Text("FEEDBACK"));
            Assert.Equal(Color.green, Bloom);
            // Completion is saved under CompletedPuzzles in the prefs file, which StartGame keeps,
            // so both the count and the COMPLETE marker come back after the restart.
            Assert.Contains("Hello Cache", PlayerPrefs.GetString("CompletedPuzzles"));
            Assert.EndsWith("Completed: 1 / 3", Text("COMPLETION"));

            StartGame();
            Play("click PUZZLES");

            Assert.EndsWith("Completed: 1 / 3", Text("COMPLETION"));
            Assert.True(Shown("COMPLETE"));
            Assert.Contains("Hello Cache", Text("LABEL"));
        }

        [Fact]
        public void CacheBarFollowsTheRatio()
        {
            Play(SolveHelloCache);

            var bar = Get<SpriteRenderer>("CACHEBAR");
            // The bar width is the ratio times 4, so 4/36 × 4 ≈ 0.4444, checked to four decimals;
            // its color is the Lerp from green to red at the same ratio.
            Assert.Equal(4f / 36 * 4, bar.size.x, 4);
            Assert.Equal(Color.Lerp(Color.green, Color.red, 4f / 36), bar.color);
        }

        [Fact]
        public void EscapeTogglesTheMenuOnceAPuzzleIsLoadedAndButtonsShowHelpAndQuit()
        {
            // Before any puzzle is loaded, escape leaves the menu up; the toggle only starts once
            // NEXTPUZZLE has loaded a puzzle.
            Play("key escape");
            Assert.True(Shown("MENU"));
            Play("click HOWTOPLAYBUTTON");
            Assert.True(Shown("HOWTOPLAY"));
            Play("click CLOSE");
            Assert.False(Shown("HOWTOPLAY"));

            Play("click NEXTPUZZLE", "key escape");
            Assert.True(Shown("MENU"));
            Play("key escape");
            Assert.False(Shown("MENU"));
            Assert.True(Shown("GAME"));

            Play("key escape", "click QUIT");
            // QUIT is observed through the engine's quit flag.
            Assert.True(Engine.quit);
        }

        [Fact]
        public void MusicTogglesFadesAndMovesOnToARandomTrack()
        {
            var music = Get<AudioSource>("MUSIC");
            // The PLAYSTATE sprite name follows the music: playing at start and muted after space.
            Assert.Equal("playing", Get<Image>("PLAYSTATE").sprite.name);
            Play("wait 0.5");
            // Half a second in, the volume sits near 0.25.
            Assert.InRange(music.volume, 0.24f, 0.26f);

            Play("key space");
            Assert.False(music.isPlaying);
            Play("click NEXTPUZZLE");
            Assert.Equal("muted", Get<Image>("PLAYSTATE").sprite.name);
            Play("click PLAYSTATE");
            Assert.True(music.isPlaying);

            // At this point the track is partway through its fade. Half a second later a new clip
            // has started from near zero time, and its name is shown in TRACKTITLE.
            Play("wait 19.25");
            Assert.InRange(music.volume, 0.05f, 0.45f);
            Play("wait 0.5");
            Assert.True(music.isPlaying);
            Assert.True(music.time < 0.5f);
            Assert.Equal(music.clip.name, Text("TRACKTITLE"));
        }

        [Fact]
        public void LogoSwingsAboutItsStartingYaw()
        {
            Play("wait 0.25");
            // The yaw is 30 at 0.25 s and 330 at 0.75 s; 330 is −30 wrapped by eulerAngles into
            // 0–360, and precision 0 rounds both values to whole degrees.
            Assert.Equal(30f, Find("LOGO").transform.rotation.eulerAngles.y, 0);

            Play("wait 0.5");
            Assert.Equal(330f, Find("LOGO").transform.rotation.eulerAngles.y, 0);
        }

        [Fact]
        public void ContextMenuItemsRunAsTheInspectorRunsThem()
        {
            // Menu items are named by object and item text; PIECE(Clone) is the name the engine
            // gives an instantiated copy of PIECE.
            Play("menu SYSTEMS Load Test", "drag 0 SLOT0", "drag 0 SLOT1");
            Assert.Contains("Test Puzzle", Text("PUZZLENAME"));
            Assert.True(Shown("GAME"));
            // Blanking the label first shows that Update Label writes it again.
            Get<TMPro.TMP_Text>("LABEL").text = "";
            Play("menu PIECE(Clone) Update Label");
            Assert.Contains("MOV", Text("LABEL"));

            Play("menu SYSTEMS Execute Queue", "wait 2");
            Assert.Contains("Test Puzzle", CacheFlow.PuzzleTracker.completedPuzzleNames);

            // Clear Progress empties the tracker in memory, and the prefs key is checked as gone
            // after the CANVAS Test item runs.
            Play("menu SYSTEMS Clear Progress");
            Assert.Empty(CacheFlow.PuzzleTracker.completedPuzzleNames);
            Play("menu CANVAS Test");
            Assert.False(PlayerPrefs.HasKey("CompletedPuzzles"));
        }
    }
}
