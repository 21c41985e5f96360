/*
 * Builds the puzzle selection list. PuzzleListUI creates one button per entry in
 * CacheFlow.allPuzzles each time it is enabled and destroys them when disabled, so the completion
 * markers reflect the tracker at the moment the list opens. Clicking an entry parses its stored
 * JSON, loads it through PuzzleHandler, raises PuzzleLoaded and hides the list.
 */
using System;
using System.Dynamic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Code
{
    public class PuzzleListEntry : MonoBehaviour
    {
        [SerializeField] private GameObject _completeMarker;
        [SerializeField] private GameObject _incompleteMarker;
        [SerializeField] private TMP_Text _label;

        public string JSONText { get; private set; }
        
        public void Configure(string puzzleName, string jsonText, bool complete)
        {
            _label.text = "<color=yellow> " + puzzleName;
            JSONText = jsonText;
            
            _completeMarker.SetActive(complete);
            _incompleteMarker.SetActive(!complete);
        }
    }

    public class PuzzleListUI : MonoBehaviour
    {
        [SerializeField] private Transform _listLayoutParent;
        [SerializeField] private GameObject _puzzleButtonPrefab;
        [SerializeField] private PuzzleHandler _puzzleHandler;
        [SerializeField] private MainMenu _mainMenu;

        public UnityEvent PuzzleLoaded;

        public void OnEnable()
        {
            PopulateList();
        }
        
        public void OnDisable()
        {
            ClearList();
        }

        private void PopulateList()
        {
            foreach (var puzzle in CacheFlow.allPuzzles)
            {
                var inst = Instantiate(_puzzleButtonPrefab, _listLayoutParent, false);
                inst.GetComponent<PuzzleListEntry>()
                    .Configure(puzzle.Key, puzzle.Value, 
                        CacheFlow.PuzzleTracker.completedPuzzleNames.Contains(puzzle.Key));
                // The foreach variable is fresh on each iteration, so each listener keeps its own
                // puzzle's JSON.
                inst.GetComponent<Button>().onClick.AddListener(() => OnEntryClick(puzzle.Value));
            }
        }

        private void ClearList()
        {
            foreach (Transform child in _listLayoutParent)
            {
                // Destroy is deferred to the end of the frame, so removing children while
                // iterating over them is allowed.
                Destroy(child.gameObject);
            }
        }

        public void OnEntryClick(string jsonText)
        {
            var puzzle = JsonUtility.FromJson<PuzzleDefinition>(jsonText);
            _puzzleHandler.LoadPuzzle(puzzle);
            PuzzleLoaded?.Invoke();
            // Deactivating triggers OnDisable, which clears the buttons.
            gameObject.SetActive(false);
        }
    }
}
