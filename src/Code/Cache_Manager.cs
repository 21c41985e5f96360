/*
 * Keeps puzzle progress and the register cache that a running puzzle fills. CacheFlow loads every
 * puzzle JSON from Resources once at startup into allPuzzles, keyed by each JSON's name, then
 * builds PuzzleTracker from the saved PlayerPrefs entry; completing a puzzle appends its name and
 * rewrites that entry. CacheManager holds registers with byte sizes against maxCacheSize:
 * activeCache maps each register to its size, and registerQueue keeps the named registers oldest
 * first, while the '~' temp entry lives only in activeCache. Each change of contents recomputes
 * the total and pushes it to the shared ratio variable and the two text readouts.
 */
using TMPro;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Code
{
    /// <summary>
    /// JsonUtility turns this into the PlayerPrefs string; allPuzzleNames is refilled from
    /// allPuzzles in CheckPlayerPrefs, so only completedPuzzleNames carries progress between
    /// sessions.
    /// </summary>
    [System.Serializable]
    public class PuzzleTracker
    {
        public List<string> completedPuzzleNames = new();
        public List<string> allPuzzleNames = new();
    }

    
    public static class CacheFlow
    {
        public static PuzzleTracker PuzzleTracker;

        /// <summary>
        /// With no argument this attribute runs after the first scene has loaded. allPuzzles is
        /// declared below but is set up before Init reads it, because static field initializers run
        /// before first use.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void Init()
        {
            // The frame rate follows the display refresh rate, truncated by the int cast, so 59.94
            // Hz gives 59.
            Application.targetFrameRate = (int)Screen.currentResolution.refreshRateRatio.value;

            var puzzles = Resources.LoadAll<TextAsset>("puzzles");
            foreach (var puzzle in puzzles)
            {
                var data = JsonUtility.FromJson<PuzzleDefinition>(puzzle.text);
                // Dictionary.Add throws on a repeated key, so every puzzle file needs a distinct
                // name.
                allPuzzles.Add(data.name, puzzle.text);
            }

            // This must come after the loading loop, since the tracker's puzzle list is copied
            // from allPuzzles.
            CheckPlayerPrefs();
        }
        public static Dictionary<string, string> allPuzzles = new();


        public static void ClearProgress()
        {
            // Deleting the key makes CheckPlayerPrefs take its fresh-tracker branch, which saves
            // an empty completed list.
            PlayerPrefs.DeleteKey("CompletedPuzzles");

            CheckPlayerPrefs();
        }

        public static void CheckPlayerPrefs()
        {
            if (PlayerPrefs.HasKey("CompletedPuzzles"))
            {
                // A saved tracker keeps its completed names, but its puzzle list is replaced by
                // the current resources so the totals match the loaded files. This branch does not
                // write back to PlayerPrefs.
                PuzzleTracker = JsonUtility.FromJson<PuzzleTracker>(PlayerPrefs.GetString("CompletedPuzzles"));

                PuzzleTracker.allPuzzleNames.Clear();
                foreach (var puzzle in allPuzzles)
                {
                    PuzzleTracker.allPuzzleNames.Add(puzzle.Key);
                }
            }
            else
            {
                PuzzleTracker = new();

                foreach (var puzzle in allPuzzles)
                {
                    PuzzleTracker.allPuzzleNames.Add(puzzle.Key);
                }

                PlayerPrefs.SetString("CompletedPuzzles", JsonUtility.ToJson(PuzzleTracker));
            }
        }

        public static void AddCompletedPuzzle(string puzzleName)
        {
            // Duplicates are ignored, so the completed count grows by one per distinct puzzle at
            // most.
            if (PuzzleTracker.completedPuzzleNames.Contains(puzzleName))
                return;

            PuzzleTracker.completedPuzzleNames.Add(puzzleName);

            PlayerPrefs.SetString("CompletedPuzzles", JsonUtility.ToJson(PuzzleTracker));
        }

        public static PuzzleDefinition GetIncompletePuzzle()
        {
            // Returns the first unfinished puzzle in dictionary enumeration order, parsed fresh
            // from its JSON on each call. When all are done it falls back to a random pick.
            foreach (var puzzle in allPuzzles)
            {
                if (!PuzzleTracker.completedPuzzleNames.Contains(puzzle.Key))
                {
                    return JsonUtility.FromJson<PuzzleDefinition>(puzzle.Value);
                }
            }

            return GetRandomPuzzle();
        }

        public static PuzzleDefinition GetRandomPuzzle()
        {
            PuzzleDefinition output = null;

            // Each pass gives every puzzle in turn a 10% chance and stops at the first hit, and
            // passes repeat until one is chosen. With three puzzles, one pass picks them with
            // chances 0.1, 0.09 and 0.081, so earlier entries are slightly favoured.
            while (output == null)
            {
                foreach (var puzzle in allPuzzles)
                {
                    if (Random.value < 0.1f)
                    {
                        output = JsonUtility.FromJson<PuzzleDefinition>(puzzle.Value);
                        break;
                    }
                }
            }
            
            return output;
        }
    }

    /// <summary>
    /// Start and OnLoadPuzzle both empty the cache, and InstructionExecutor drives it while running
    /// a queue.
    /// </summary>
    public class CacheManager : MonoBehaviour
    {
        public int maxCacheSize = 36;
        public bool logging;
        /// <summary>
        /// After each change this is set to used divided by max; FloatRatioGraphicFill reads it to
        /// draw the bar.
        /// </summary>
        public FloatVariable currentCacheRatio;
        public TMP_Text cacheReadout;
        public TMP_Text cacheSize;

        /// <summary>
        /// Maps register name to byte size, plus the pooled '~' temp entry. CurrentSize sums these
        /// values.
        /// </summary>
        private Dictionary<string, int> activeCache = new();
        /// <summary>
        /// Named registers in insertion order, oldest at index 0. EvictRegister takes from the
        /// front and ReverseCache flips the order.
        /// </summary>
        private List<string> registerQueue = new();
        
        public bool IsInCache(string register)
        {
            return activeCache.ContainsKey(register);
        }
        void Start()
        {
            ClearCache();
        }

        public void OnLoadPuzzle()
        {
            ClearCache();
        }

        public bool AddToCache(string register, int size)
        {
            // A register already cached succeeds without being charged again, so re-adding an
            // output never overflows.
            if (activeCache.ContainsKey(register))
            {
                if (logging) Debug.LogWarning($"Tried to add register to cache that is already in cache");
                return true;
            }
            
            if (size > maxCacheSize)
            {
                if (logging) Debug.LogWarning($"Tried to add register to cache that is too big");
                return false;
            }
            
            // Temp bytes count toward the limit. With max 36 and 30 in use, size 8 gives 38 and is
            // refused, leaving the cache unchanged.
            if (CurrentSize() + size > maxCacheSize)
            {
                if (logging) Debug.LogWarning($"Tried to add register to cache that would exceed max cache size");
                return false;
            }


            activeCache[register] = size;
            registerQueue.Add(register);
            
            cacheReadout.text += register;
            currentCacheRatio.value = (float) CurrentSize() / maxCacheSize;
            cacheSize.text = CurrentSize().ToString();

            return true;
        }

        public void EvictRegister()
        {
            // Removes the oldest register. The queue must hold at least one entry, because index 0
            // of an empty list throws.
            string removedRegister = registerQueue[0];
            Debug.Log("Evicting " + removedRegister + " from cache, size: " + activeCache[removedRegister]);
            activeCache.Remove(removedRegister);
            registerQueue.RemoveAt(0);
            
            cacheReadout.text = cacheReadout.text.Replace(removedRegister, "");
            currentCacheRatio.value = (float) CurrentSize() / maxCacheSize;
            cacheSize.text = CurrentSize().ToString();
        }

        public void ReverseCache()
        {
            registerQueue.Reverse();
            // The readout is rebuilt from the queue alone, so any '~' markers vanish from the text
            // while the temp bytes stay counted.
            cacheReadout.text = string.Join("", registerQueue);
        }

        public bool StoreRegister(string register)
        {
            // Removes one register from anywhere in the queue and leaves the others alone. Returns
            // false when the register is absent.
            if (registerQueue.Contains(register))
            {
                registerQueue.Remove(register);
                activeCache.Remove(register);
                
                cacheReadout.text = cacheReadout.text.Replace(register, "");
                currentCacheRatio.value = (float) CurrentSize() / maxCacheSize;
                cacheSize.text = CurrentSize().ToString();

                return true;
            }
            
            if (logging) Debug.LogWarning($"Tried to store register that is not in cache");
            return false;
        }

        // removes and evicts register, then also all registers in front of it
        public void SweepRegister(string register)
        {
            if (!IsInCache(register)) return;

            // The index is read before removal so the loop below knows how many older entries come
            // before it.
            int index = registerQueue.IndexOf(register);

            registerQueue.Remove(register);
            activeCache.Remove(register);
            cacheReadout.text = cacheReadout.text.Replace(register, "");
            
            if (index > 0)
            {
                // Walking from index-1 down to 0 means RemoveAt never shifts the indices still to
                // visit. For queue A,B,C,D, sweeping C first gives A,B,D, then removes B at 1 and
                // A at 0, leaving D.
                for (int i = index - 1; i >= 0; i--)
                {
                    activeCache.Remove(registerQueue[i]);
                    cacheReadout.text = cacheReadout.text.Replace(registerQueue[i], "");
                    registerQueue.RemoveAt(i);
                }
            }
            
            currentCacheRatio.value = (float) CurrentSize() / maxCacheSize;
            cacheSize.text = CurrentSize().ToString();
        }

        public int CurrentSize()
        {
            return activeCache.Values.Sum();
        }

        public void ClearCache()
        {
            activeCache.Clear();
            registerQueue.Clear();
            cacheReadout.text = "";
            currentCacheRatio.value = (float) CurrentSize() / maxCacheSize;
            cacheSize.text = CurrentSize().ToString();
        }

        public bool AllocateTemp(int size)
        {
            // All temp bytes pool under one '~' key, however many instructions allocate them. A
            // refusal changes nothing.
            if (CurrentSize() + size > maxCacheSize)
            {
                return false;
            }
            else
            {
                if (activeCache.ContainsKey("~"))
                {
                    activeCache["~"] += size;
                }
                else
                {
                    activeCache.Add("~", size);
                }
                
                currentCacheRatio.value = (float) CurrentSize() / maxCacheSize;
                cacheSize.text = CurrentSize().ToString();
                cacheReadout.text += "~";
                return true;
            }
        }

        public void ReleaseTemp(int size)
        {
            // Subtracts from the pooled entry, which stays in activeCache even at zero, and the
            // readout loses every '~' at once. Call this only after a successful AllocateTemp,
            // since the '~' key must already exist.
            activeCache["~"] -= size;
            currentCacheRatio.value = (float) CurrentSize() / maxCacheSize;
            cacheReadout.text = cacheReadout.text.Replace("~", "");
            cacheSize.text = CurrentSize().ToString();
        }
    }
}
