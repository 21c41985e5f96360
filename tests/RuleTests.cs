/*
 * Calls cache methods directly on CacheManager and loads puzzles of the test's own through Load,
 * so each rule and failure path is met without the shipped puzzles. The expected numbers assume a
 * cache of 36 units, the figure the ratio assertions divide by.
 */
using System;
using System.IO;
using System.Linq;
using Code;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules and error paths that play rests on, each once.
    /// </summary>
    public class RuleTests : GameTest
    {
        [Fact]
        public void CacheAddsOnlyWhatFitsWithTempCounted()
        {
            // Adding a register that is already cached still returns true but adds no size; 37 is
            // refused because it exceeds 36.
            Assert.True(Cache.AddToCache("a", 4));
            Assert.True(Cache.AddToCache("a", 4));
            Assert.Equal(4, Cache.CurrentSize());
            Assert.False(Cache.AddToCache("big", 37));

            // Temp space counts toward the limit: 4 + 28 = 32, so an 8-unit register (total 40)
            // and 8 more temp are both refused. The readout marks temp space with a tilde.
            Assert.True(Cache.AllocateTemp(28));
            Assert.Equal("a~", Text("CACHEREADOUT"));
            Assert.False(Cache.AddToCache("b", 8));
            Assert.False(Cache.AllocateTemp(8));
            Cache.ReleaseTemp(28);

            // Once the temp space is released, the 8-unit register fits: 4 + 8 = 12.
            Assert.Equal("a", Text("CACHEREADOUT"));
            Assert.True(Cache.AddToCache("b", 8));
            Assert.Equal("12", Text("CACHESIZE"));
        }

        [Fact]
        public void CacheEvictsTheOldestReversesStoresAndSweepsFromTheFront()
        {
            // Five registers of 2 units each are added, a first and e last.
            foreach (var register in new[] { "a", "b", "c", "d", "e" })
            {
                Cache.AddToCache(register, 2);
            }

            // Eviction drops the oldest register, a; reversing the remaining four then reads edcb.
            Cache.EvictRegister();
            Assert.False(Cache.IsInCache("a"));
            Cache.ReverseCache();
            Assert.Equal("edcb", Text("CACHEREADOUT"));
            Cache.EvictRegister();
            // Storing c succeeds once, and a second store of the same register returns false.
            Assert.True(Cache.StoreRegister("c"));
            Assert.False(Cache.StoreRegister("c"));
            Cache.AddToCache("f", 2);
            Cache.SweepRegister("b");

            // After the sweep of b only f is left, 2 units of 36.
            Assert.Equal("f", Text("CACHEREADOUT"));
            Assert.Equal(2f / 36, Cache.currentCacheRatio.value);
        }

        /// <summary>
        /// Each row gives a puzzle and the feedback its run must end on. At the 4 units a register
        /// that the Hello Cache run shows, ten outputs need 40 of 36, while nine fill 36 exactly,
        /// so the XOR that follows them overflows.
        /// </summary>
        [Theory]
        [InlineData("{'op':'MOV','output':['a','b']},{'op':'XOR','input':['a','b'],'output':['c']}", "<sprite=2> XOR Fail")]
        [InlineData("{'op':'XOR','input':['a','b'],'output':['c']}", "<sprite=2> XOR Fail")]
        [InlineData("{'op':'MOV','input':['a'],'output':['b']}", "<sprite=2> null Input")]
        [InlineData("{'op':'MOV','output':['a','b','c','d','e','f','g','h','i','j']}", "<sprite=2> overflow")]
        [InlineData("{'op':'MOV','output':['a','b','c','d','e','f','g','h','i']},{'op':'XOR','input':['a','x'],'output':['y']}", "<sprite=2> overflow")]
        public void RunStopsOnAFailedStepAndTurnsTheBloomRed(string instructions, string feedback)
        {
            Load(instructions);
            QueueAndRun(10);

            Assert.Equal(feedback, Text("FEEDBACK"));
            Assert.Equal(Color.red, Bloom);
        }

        [Fact]
        public void EchoEndsTheRun()
        {
            // ECHO ends the run: the later MOV b never reaches the cache, and the puzzle still
            // counts as solved.
            Load("{'op':'MOV','output':['a']},{'op':'ECHO','input':['a']},{'op':'MOV','output':['b']}");
            QueueAndRun(5);

            Assert.Equal("a", Text("CACHEREADOUT"));
            Assert.Contains("Own", CacheFlow.PuzzleTracker.completedPuzzleNames);
        }

        [Fact]
        public void ThePiecePushedPastTheLastSlotGoesBackToTheBank()
        {
            // Sixteen pieces for fifteen slots, SLOT0 to SLOT14, so one piece is still in the bank
            // after the loop.
            Load(string.Join(",", Enumerable.Range(0, 16).Select(i => $"{{'op':'MOV','output':['r{i}']}}")));
            for (var slot = 0; slot < 15; slot++)
            {
                Play($"drag 0 SLOT{slot}");
            }
            var last = Piece("SLOT14");
            var beforeLast = Piece("SLOT13");

            // Inserting at SLOT0 shifts every piece right by one. The SLOT14 piece has nowhere to
            // go, so it returns to the bank and its instruction leaves the queue.
            Play("drag 0 SLOT0");

            Assert.Equal(last, Piece("BANK"));
            Assert.Equal(beforeLast, Piece("SLOT14"));
            Assert.Equal(beforeLast.Instruction, Executor.queue[14]);
            Assert.DoesNotContain(last.Instruction, Executor.queue);
        }

        [Fact]
        public void ACompletionIsRecordedOnce()
        {
            // Running the solved queue a second time must not add the name again.
            Play("click NEXTPUZZLE", "drag 0 SLOT0", "drag 0 SLOT1", "click RUN", "wait 2", "click RUN", "wait 2");

            Assert.Equal(new[] { "Hello Cache" }, CacheFlow.PuzzleTracker.completedPuzzleNames);
        }

        [Fact]
        public void SavedProgressIsRestoredWithTheShippedPuzzleNames()
        {
            // The saved allPuzzleNames is replaced by the shipped list, while completedPuzzleNames
            // is kept. NEXTPUZZLE then skips Exclusive and loads Hello Cache.
            PlayerPrefs.SetString("CompletedPuzzles", "{\"completedPuzzleNames\":[\"Exclusive\"],\"allPuzzleNames\":[\"Gone\"]}");
            StartGame();

            Assert.Equal(new[] { "Exclusive" }, CacheFlow.PuzzleTracker.completedPuzzleNames);
            Assert.Equal(new[] { "Hello Cache", "Exclusive", "Crowded" }, CacheFlow.PuzzleTracker.allPuzzleNames);
            Play("click NEXTPUZZLE");
            Assert.Contains("Hello Cache", Text("PUZZLENAME"));
        }

        [Fact]
        public void LoadPuzzleLogsAndSkipsAnUnknownOp()
        {
            // Console.Error is swapped for a writer to capture the log and restored in finally, so
            // a throwing Load cannot leave it redirected for later tests.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);
            try
            {
                Load("{'op':'JUMP'},{'op':'MOV','output':['a']}");
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.Contains("Unknown op: JUMP", log.ToString());
            // The unknown op yields no piece, so only the MOV reaches the bank.
            Assert.Equal(1, Find("BANK").transform.childCount);
            Assert.Contains("MOV", Label(Piece("BANK")));
        }
    }
}
