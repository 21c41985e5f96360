/*
 * Builds a puzzle's instruction bank from a PuzzleDefinition and records the loaded puzzle's name
 * for completion tracking. Awake must run before LoadPuzzle, because it fills the op lookup and
 * loads the text assets in the Resources "puzzles" folder. LoadPuzzle clears the executor queue,
 * destroys every existing InstructionObject, spawns one configured prefab per recognised op, and
 * labels the puzzle.
 */
using Code;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;

[CreateAssetMenu(fileName = "InstructionSO", menuName = "Cache Flow/Instruction")]
public class InstructionOpData : ScriptableObject {
    public InstructionType type;
    public string[] outputRegisters;
    public string[] inputRegisters;
    public int cacheCost;
    public int tempCost;
}

[System.Serializable]
public class PuzzleDefinition
{
    public string name;
    public int difficulty;
    public List<PuzzleInstruction> instructions;
}

[System.Serializable]
public class PuzzleInstruction
{
    public string op;
    public string[] input;
    public string[] output;
}

public class PuzzleHandler : MonoBehaviour
{
    [TextArea(20, 10)]
    [SerializeField] private string testPuzzleJson;

    public GameObject instructionPrefab;
    public List<InstructionOpData> allOpDefinitions;
    private Dictionary<string, InstructionOpData> opLookup;
    [SerializeField] private Transform instructionsContainer;
    [SerializeField] private TMP_Text _puzzleNameLabel;

    private string currentPuzzleName;
    private List<TextAsset> puzzles = new List<TextAsset>();
    
    private void Awake()
    {
        // Keys are the enum names, so a puzzle's op string must match one exactly, case included;
        // two definitions with the same type make ToDictionary throw.
        opLookup = allOpDefinitions.ToDictionary(op => op.type.ToString(), op => op);
        puzzles = Resources.LoadAll<TextAsset>("puzzles").ToList();
    }

    public void ReturnInstructionToBank(Transform button)
    {
        button.SetParent(instructionsContainer);
    }

    public void LoadPuzzle(PuzzleDefinition puzzle)
    {
        // Clear anything due to the next puzzle
        FindFirstObjectByType<InstructionExecutor>().ClearQueue();
        // Inactive objects are included, so hidden frames from the previous puzzle are removed
        // too.
        var framesInScene = FindObjectsByType<InstructionObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var frame in framesInScene)
        {
            Destroy(frame.gameObject);
        }
        
        foreach (var instr in puzzle.instructions)
        {
            // Unknown ops are logged and skipped, so the bank can hold fewer items than the count
            // logged below.
            if (!opLookup.TryGetValue(instr.op, out var instrData))
            {
                Debug.LogError("Unknown op: " + instr.op);
                continue;
            }

            var spawnInstr = Instantiate(instructionPrefab, instructionsContainer);
            // Null input or output arrays become empty arrays, so Configure never receives null.
            spawnInstr.GetComponent<InstructionObject>().Configure(
                instrData,
                instr.input ?? new string[] {},
                instr.output ?? new string[] {}
                );
        }

        // PuzzleComplete records this name, which stays null until a puzzle has loaded.
        currentPuzzleName = puzzle.name;
        _puzzleNameLabel.text = $"<color=yellow>{puzzle.name}</color>";

        Debug.Log($"Loaded puzzle '{puzzle.name}' with {puzzle.instructions.Count} instructions.");
    }
    
    [ContextMenu("Load Test")]
    public void LoadTestPuzzle()
    {
        // JsonUtility fills PuzzleDefinition fields by matching JSON keys to field names.
        var puzzle = JsonUtility.FromJson<PuzzleDefinition>(testPuzzleJson);
        LoadPuzzle(puzzle);
        
        FindFirstObjectByType<MainMenu>().OnLoadPuzzle();
    }
    
    [ContextMenu("Clear Progress")]
    public void ClearProgress()
    {
        CacheFlow.ClearProgress();
    }

    public void PuzzleComplete()
    {
        CacheFlow.AddCompletedPuzzle(currentPuzzleName);
    }
}
