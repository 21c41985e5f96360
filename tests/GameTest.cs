using System;
using System.IO;
using System.Linq;
using Code;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game from the scene that host/ builds, on a PlayerPrefs file of the test's own,
    /// and drives it with the player's typed commands.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected GameTest()
        {
            PlayerPrefs.path = Path.Combine(Path.GetTempPath(), $"cacheflow-{Guid.NewGuid()}.json");
            StartGame();
        }

        public void Dispose()
        {
            File.Delete(PlayerPrefs.path);
        }

        /// <summary>
        /// A new start of the program: its static state begins empty, the saved prefs stay.
        /// </summary>
        protected static void StartGame()
        {
            CacheFlow.allPuzzles.Clear();
            Scene.Start();
        }

        protected static void Play(params string[] commands)
        {
            foreach (var command in commands)
            {
                Scene.Run(command);
            }
        }

        protected static GameObject Find(string name) => Scene.Find(name);

        protected static T Get<T>(string name) => Find(name).GetComponent<T>();

        protected static string Text(string name) => Get<TMP_Text>(name).text;

        protected static bool Shown(string name) => Find(name).activeInHierarchy;

        protected static InstructionExecutor Executor => Get<InstructionExecutor>("SYSTEMS");

        protected static CacheManager Cache => Get<CacheManager>("SYSTEMS");

        protected static Color Bloom => Get<Effects>("VOLUME").bloom.tint.value;

        protected static InstructionObject Piece(string parent, int index = 0)
        {
            var transform = Find(parent).transform;
            return transform.childCount > index ? transform.GetChild(index).GetComponent<InstructionObject>() : null;
        }

        protected static string Label(InstructionObject piece)
        {
            return piece.transform.Cast<Transform>().Select(child => child.GetComponent<TMP_Text>()).First(text => text != null).text;
        }

        /// <summary>
        /// Loads a puzzle of the test's own as the puzzle list does; its instructions are JSON
        /// objects written with single quotes.
        /// </summary>
        protected static void Load(string instructions)
        {
            var json = $"{{'name':'Own','instructions':[{instructions}]}}".Replace('\'', '"');
            Get<PuzzleHandler>("SYSTEMS").LoadPuzzle(JsonUtility.FromJson<PuzzleDefinition>(json));
            Get<MainMenu>("CANVAS").OnLoadPuzzle();
            Play("wait 0");
        }

        /// <summary>
        /// Queues every piece in bank order and runs the queue for that many seconds.
        /// </summary>
        protected static void QueueAndRun(float seconds)
        {
            for (var slot = 0; Find("BANK").transform.childCount > 0; slot++)
            {
                Play($"drag 0 SLOT{slot}");
            }
            Play("click RUN", $"wait {seconds}");
        }
    }
}
