/*
 * Switches between the main menu, the game view and the puzzle list by toggling their root
 * objects, and shows progress from CacheFlow.PuzzleTracker. The menu shows either the
 * incomplete-puzzle button or, once every puzzle is done, the random button; both lead to
 * LoadRandomPuzzle. Escape toggles the menu only after OnLoadPuzzle has run, so it does nothing on
 * the first screen.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code
{
    public class MainMenu : MonoBehaviour
    {
        [SerializeField] private GameObject MenuUI;
        [SerializeField] private GameObject GameUI;
        [SerializeField] private GameObject HowToPlay;
        [SerializeField] private GameObject SplashObject;
        [SerializeField] private GameObject PuzzleListObject;
        [SerializeField] private TMPro.TMP_Text completionLabel;
        [SerializeField] private PuzzleHandler puzzleHandler;

        [SerializeField] private GameObject incompleteButton;
        [SerializeField] private GameObject randomButton;

        private bool puzzleActive = false;

        private void Awake()
        {
            SplashObject.SetActive(true);
        }

        private void Start()
        {
            OpenMenu();
            // The label is polled once a second rather than notified, so it can lag a completion
            // by up to a second.
            InvokeRepeating("TickCompletionLabel", 0f, 1f);
        }

        [ContextMenu("Test")]
        public void ClearPrefs()
        {
            // This clears saved data only. CacheFlow.PuzzleTracker in memory keeps its lists until
            // CheckPlayerPrefs runs again.
            PlayerPrefs.DeleteAll();
        }

        // Update is called once per frame
        private void Update()
        {
            if (Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                if (puzzleActive)
                {
                    if (MenuUI.activeSelf)
                    {
                        CloseMenu();
                    }
                    else
                    {
                        OpenMenu();
                    }
                }
            }
        }

        void TickCompletionLabel()
        {
            completionLabel.text =
                $"<color=yellow>Completed: {CacheFlow.PuzzleTracker.completedPuzzleNames.Count} / {CacheFlow.PuzzleTracker.allPuzzleNames.Count}";
        }

        public void OpenMenu()
        {
            MenuUI.SetActive(true);
            GameUI.SetActive(false);
            PuzzleListObject.SetActive(false);

            // Equal counts mean nothing is left unfinished, so only the random option is offered.
            if (CacheFlow.PuzzleTracker.completedPuzzleNames.Count ==
                CacheFlow.PuzzleTracker.allPuzzleNames.Count)
            {
                incompleteButton.SetActive(false);
                randomButton.SetActive(true);
            }
            else
            {
                randomButton.SetActive(false);
                incompleteButton.SetActive(true);
            }
        }

        public void OpenPuzzleList()
        {
            PuzzleListObject.SetActive(true);
            MenuUI.SetActive(false);
            GameUI.SetActive(false);
        }
        
        public void ClosePuzzleList()
        {
            PuzzleListObject.SetActive(false);
            MenuUI.SetActive(true);
            GameUI.SetActive(false);
        }

        public void CloseMenu()
        {
            MenuUI.SetActive(false);
            GameUI.SetActive(true);
            PuzzleListObject.SetActive(false);

            HideHowToPlay();
        }

        public void Quit()
        {
            Application.Quit();
        }

        public void ShowHowToPlay()
        {
            HowToPlay.SetActive(true);
        }

        public void HideHowToPlay()
        {
            HowToPlay.SetActive(false);
        }

        public void LoadRandomPuzzle()
        {
            // GetIncompletePuzzle returns the first unfinished puzzle and picks at random only
            // once all are complete, so it serves both buttons.
            puzzleHandler.LoadPuzzle(CacheFlow.GetIncompletePuzzle());
            OnLoadPuzzle();
        }

        public void OnLoadPuzzle()
        {
            CloseMenu();
            // Arms the Escape toggle in Update.
            puzzleActive = true;
        }
    }
}
