/*
 * Runs the queued instructions one by one as a coroutine against CacheManager, pausing after each
 * visible step. For each non-null slot it highlights the matching card, may reserve temp space,
 * checks that inputs are cached, applies any special cache operation, adds each output at
 * cacheCost bytes, then frees the temp space. ECHO ends the run with ExecuteSuccess. Overflow or a
 * failed input check ends it with ExecuteFailed and leaves the cache as it stands. Drop zones and
 * cards edit the queue through the add, insert and remove methods.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Code
{
    public class InstructionExecutor : MonoBehaviour
    {
        public CacheManager cache;
        public AudioSource stepSound;
        public AudioSource releaseTmpSound;
        /// <summary>
        /// Fifteen fixed slots. Empty slots stay null and are skipped during execution, so gaps
        /// left by removals are harmless.
        /// </summary>
        public InstructionInstance[] queue = new InstructionInstance[15];
        public UnityEvent ExecuteFailed;
        public UnityEvent ExecuteSuccess;
        
        public TMP_Text cyclesText;
        public TMP_Text feedbackText;
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            ClearQueue();
            feedbackText.text = "idle";
        }

        public void OnLoadPuzzle()
        {
            StopAllCoroutines();
            feedbackText.text = "";
        }

        [ContextMenu("Execute Queue")]
        public void ExecuteQueue()
        {
            // Stopping first means a second press restarts from slot 0 instead of running two
            // passes at once. The cache is not cleared here.
            StopAllCoroutines();
            feedbackText.text = "";
            StartCoroutine(Execute_Internal());
        }

        IEnumerator Execute_Internal(float delay = 0.75f)
        {
            for (var i = 0; i < queue.Length; i++)
            {
                var inst = queue[i];
                if (inst == null || inst.data == null)
                {
                    continue;
                }

                // Cards are matched by reference to the InstructionInstance, so only the card
                // owning this exact instance lights up.
                var objs = FindObjectsByType<InstructionObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                foreach (var obj in objs)
                {
                    if (obj.Instruction == inst)
                    {
                        obj.activeIcon.enabled = true;
                    }
                    else
                    {
                        obj.activeIcon.enabled = false;
                    }
                }
                
                Debug.Log($"Executing {inst.data.type}");
                
                stepSound.Stop();
                stepSound.Play();
                
                // allocate temp space if we need to
                if (inst.data.tempCost > 0)
                {
                    // On refusal the run stops before any inputs are checked.
                    if (cache.AllocateTemp(inst.data.tempCost))
                    {
                        feedbackText.text = $"Alloc TMP";
                        yield return new WaitForSeconds(delay);
                    }
                    else
                    {
                        Debug.LogWarning($"Execution Failed: Cache Failure");
                        feedbackText.text = "<sprite=2> overflow";
                        ExecuteFailed?.Invoke();
                        yield break;
                    }
                }

                // xor handled separately, because it checks only one of the two inputs
                if (inst.data.type == InstructionType.XOR)
                {
                    // XOR reads inputRegisters[0] and [1], so its data needs at least two inputs,
                    // and exactly one of them must be cached.
                    if (cache.IsInCache(inst.data.inputRegisters[0]) && cache.IsInCache(inst.data.inputRegisters[1]))
                    {
                        Debug.LogWarning($"Execution Failed: XOR fail, both inputs in cache");
                        feedbackText.text = "<sprite=2> XOR Fail";
                        ExecuteFailed?.Invoke();
                        yield break;
                    }
                    
                    if (!cache.IsInCache(inst.data.inputRegisters[0]) && !cache.IsInCache(inst.data.inputRegisters[1]))
                    {
                        Debug.LogWarning($"Execution Failed: XOR fail, neither inputs in cache");
                        feedbackText.text = "<sprite=2> XOR Fail";
                        ExecuteFailed?.Invoke();
                        yield break;
                    }
                }
                else if (!CheckInputsCached(inst))
                {
                    Debug.LogWarning($"Execution Failed: Missing Inputs");
                    feedbackText.text = "<sprite=2> null Input";
                    ExecuteFailed?.Invoke();
                    yield break;
                }

                // special cases flags
                bool hasSpecialCase = true;
                // EVICT drops the oldest register whatever its inputs are, and INV reverses the
                // eviction order. STORE and MOV remove each input, and SWEEP removes each input
                // plus everything older. ECHO reports success and ends the coroutine before any
                // outputs are added.
                switch (inst.data.type)
                {
                    case InstructionType.EVICT:
                        cache.EvictRegister();
                        feedbackText.text = $"EVICT";
                        break;
                    case InstructionType.INV:
                        cache.ReverseCache();
                        feedbackText.text = $"INVERT";
                        break;
                    case InstructionType.STORE:
                        foreach (var reg in inst.data.inputRegisters)
                        {
                            cache.StoreRegister(reg);

                        }
                        feedbackText.text = $"STORE";
                        break;
                    case InstructionType.SWEEP:
                        foreach (var reg in inst.data.inputRegisters)
                        {
                            cache.SweepRegister(reg);

                        }
                        feedbackText.text = $"SWEEP";
                        break;
                    case InstructionType.MOV:
                        foreach (var reg in inst.data.inputRegisters)
                        {
                            cache.StoreRegister(reg);
                        }
                        feedbackText.text = "MOV";
                        break;
                    case InstructionType.ECHO:
                        ExecuteSuccess?.Invoke();
                        feedbackText.text = $"<sprite=3> Output";
                        Debug.Log($"Execution Success");
                        yield break;
                    default:
                        hasSpecialCase = false;
                        break;
                }
                
                //extra wait so that the discard is visible before the next add
                if (hasSpecialCase)
                    yield return new WaitForSeconds(delay);
                
                // Each output costs the full cacheCost, so two outputs at 4 bytes add 8. An output
                // already cached counts as a success at no extra cost. An overflow partway through
                // leaves the earlier outputs in place.
                foreach (var reg in inst.data.outputRegisters)
                {
                    if (cache.AddToCache(reg, inst.data.cacheCost))
                    {
                        feedbackText.text = $"{inst.data.type}";
                        yield return new WaitForSeconds(delay);

                    }
                    else
                    {
                        Debug.LogWarning($"Execution Failed: Cache Failure");
                        feedbackText.text = "<sprite=2> overflow";
                        ExecuteFailed?.Invoke();
                        yield break;
                    }
                }

                // Temp is released only after every output is added, so temp and outputs must fit
                // together at the peak. With max 36 and 28 used, temp 4 plus one output of 4
                // reaches exactly 36.
                if (inst.data.tempCost > 0)
                {
                    cache.ReleaseTemp(inst.data.tempCost);
                    feedbackText.text = $"Release TMP";
                    releaseTmpSound.Stop();
                    releaseTmpSound.Play();
                    yield return new WaitForSeconds(delay);
                }
            }
        }

        private bool CheckInputsCached(InstructionInstance inst)
        {
            // All returns true for an empty list, so an instruction without inputs always passes
            // this check.
            return inst.data.inputRegisters.All(reg => cache.IsInCache(reg));
        }

        public void ClearQueue()
        {
            queue = new InstructionInstance[15];
        }

        public void AddToQueue(InstructionInstance instruction, int index)
        {
            // Out-of-range indices snap to the nearest end, so 20 becomes 14. The slot's previous
            // occupant is overwritten.
            index = Mathf.Clamp(index, 0, queue.Length - 1);
            queue[index] = instruction;
        }
        
        public void InsertIntoQueue(InstructionInstance instruction, int index)
        {
            index = Mathf.Clamp(index, 0, queue.Length - 1); // Clamp to ensure it's within bounds
            // Shifts slots index through 13 one place right, and whatever sat in slot 14 is
            // discarded. Inserting at 3 moves 3..13 to 4..14.
            for (var i = queue.Length - 1; i > index; i--) // shift
            {
                queue[i] = queue[i - 1];
            }
            queue[index] = instruction;
        }

        public void RemoveFromQueue(InstructionInstance instruction)
        {
            if (!queue.Contains(instruction))
                return;

            for (var i = 0; i < queue.Length; i++)
            {
                // Every slot holding this reference is nulled, and the queue is not compacted.
                if (queue[i] == instruction)
                {
                    queue[i] = null;
                }
            }
        }
    }
}
