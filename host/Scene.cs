// Stands in for the Unity player and the scene file: builds the game's scene in code,
// as the inspector sets it, and turns typed commands into the player's clicks, drags and keys.
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Code;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Build lays out the whole scene at load time and wires every reference into private fields by
    /// reflection. Run then turns each typed command into the UnityEvent invocations and handler
    /// calls that a player's input would cause. Every command, whether it succeeds or fails, ends
    /// with exactly one more frame.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Covers instance members of any visibility. Set uses it to reach private serialized
        /// fields and ContextMenu uses it to list methods, so neither of them ever matches a static
        /// member.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Holds two instructions, a MOV that writes register t and an ECHO that reads t. Build
        /// hands this text to PuzzleHandler's testPuzzleJson field.
        /// </summary>
        public const string TestPuzzleJson =
            "{\"name\":\"Test Puzzle\",\"difficulty\":1,\"instructions\":[{\"op\":\"MOV\",\"input\":[],\"output\":[\"t\"]},{\"op\":\"ECHO\",\"input\":[\"t\"],\"output\":[]}]}";

        /// <summary>
        /// Loads the scene, runs every [RuntimeInitializeOnLoadMethod] after its Awake and before
        /// any Start, then runs the first frame.
        /// </summary>
        public static void Start()
        {
            // While Build runs, the engine is loading, so no Awake or OnEnable fires until every
            // reference below has been set. Load then wakes the active roots.
            Engine.Load(Build);
            // Searches only the assembly that holds PuzzleHandler and takes static methods of any
            // visibility. Reflection gives no fixed order, so no initializer can count on running
            // before another.
            var initializers = typeof(PuzzleHandler).Assembly.GetTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(method => method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)));
            foreach (var method in initializers)
            {
                // Each initializer is called with no arguments. One that throws surfaces as a
                // TargetInvocationException that nothing here catches, so it ends Start.
                method.Invoke(null, null);
            }
            // Start reaches every enabled behaviour in this first frame, which is why Program
            // renders the scene only after it.
            Engine.Frame();
        }

        /// <summary>
        /// Every object is made first and referenced later, because Set needs the finished objects.
        /// Hidden panels are deactivated here so that Load does not wake them.
        /// </summary>
        private static void Build()
        {
            // The same FloatVariable goes to CacheManager as currentCacheRatio and to the cache
            // bar as ratio, which is how the bar follows the cache.
            var cacheRatio = ScriptableObject.CreateInstance<FloatVariable>();
            cacheRatio.name = "CACHERATIO";
            // Makes one op definition per InstructionType member, in the enum's value order from
            // XOR to ECHO. The list becomes PuzzleHandler's allOpDefinitions.
            var ops = Enum.GetValues<InstructionType>().Select(Op).ToList();
            var tracks = new[] { new AudioClip { name = "Track A", length = 20 }, new AudioClip { name = "Track B", length = 30 } };
            var playing = new Sprite { name = "playing" };
            var muted = new Sprite { name = "muted" };

            // The instruction piece is built once and turned into an asset, so its LABEL and
            // ACTIVEICON never show in the scene or clash with Find. PuzzleHandler receives it as
            // instructionPrefab.
            var piece = Make("PIECE", null, typeof(RectTransform), typeof(CanvasGroup), typeof(InstructionObject));
            var pieceIcon = Make("ACTIVEICON", piece, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            // Starts disabled, so Render shows the icon as off.
            pieceIcon.enabled = false;
            Set(piece.GetComponent<InstructionObject>(), "instructionText", Make("LABEL", piece, typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>(), "activeIcon", pieceIcon);
            Engine.MakeAsset(piece);

            // This is the prefab for one puzzle list row and goes to PuzzleListUI as
            // _puzzleButtonPrefab. Click matches a row by the text of its LABEL.
            var entry = Make("ENTRY", null, typeof(RectTransform), typeof(Button), typeof(PuzzleListEntry));
            Set(entry.GetComponent<PuzzleListEntry>(), "_label", Make("LABEL", entry, typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>(),
                "_completeMarker", Make("COMPLETE", entry, typeof(RectTransform)), "_incompleteMarker", Make("INCOMPLETE", entry, typeof(RectTransform)));
            Engine.MakeAsset(entry);

            var systems = Make("SYSTEMS", null, typeof(CacheManager), typeof(InstructionExecutor), typeof(PuzzleHandler));
            var cache = systems.GetComponent<CacheManager>();
            var executor = systems.GetComponent<InstructionExecutor>();
            var puzzleHandler = systems.GetComponent<PuzzleHandler>();
            // Both extra AudioSources sit on SYSTEMS, so they are told apart only by the
            // references that Set gives the executor below.
            var stepSound = systems.AddComponent<AudioSource>();
            stepSound.clip = new AudioClip { name = "step", length = 0.2f };
            var releaseTmpSound = systems.AddComponent<AudioSource>();
            releaseTmpSound.clip = new AudioClip { name = "release", length = 0.2f };

            // The profile gets a Bloom override, whose tint Effects changes and Render prints.
            var volume = Make("VOLUME", null, typeof(Volume), typeof(Effects));
            volume.GetComponent<Volume>().profile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.GetComponent<Volume>().profile.Add<Bloom>();
            var effects = volume.GetComponent<Effects>();

            var music = Make("MUSIC", null, typeof(AudioSource), typeof(MusicControl));
            var audioSource = music.GetComponent<AudioSource>();
            // Music starts on Track A at load, and its playback time runs from the first frame.
            audioSource.clip = tracks[0];
            audioSource.Play();
            Make("LOGO", null, typeof(SineWaveRotator));

            var canvas = Make("CANVAS", null, typeof(RectTransform), typeof(Canvas), typeof(MainMenu));
            canvas.tag = "MainCanvas";
            var mainMenu = canvas.GetComponent<MainMenu>();
            // NEXTPUZZLE and RANDOMPUZZLE share these four listeners, which UnityEvent calls in
            // the order added: LoadRandomPuzzle, then the cache's and the executor's OnLoadPuzzle,
            // then SetBloomBlue.
            UnityAction[] loadPuzzle = { mainMenu.LoadRandomPuzzle, cache.OnLoadPuzzle, executor.OnLoadPuzzle, effects.SetBloomBlue };

            var menu = Make("MENU", canvas, typeof(RectTransform));
            var completion = Make("COMPLETION", menu, typeof(RectTransform), typeof(TMP_Text));
            var nextPuzzle = Button("NEXTPUZZLE", menu, loadPuzzle);
            var randomPuzzle = Button("RANDOMPUZZLE", menu, loadPuzzle);
            Button("PUZZLES", menu, mainMenu.OpenPuzzleList);
            Button("HOWTOPLAYBUTTON", menu, mainMenu.ShowHowToPlay);
            Button("QUIT", menu, mainMenu.Quit);
            var howToPlay = Make("HOWTOPLAY", menu, typeof(RectTransform));
            // Inactive at load, so HOWTOPLAY, its TEXT and its CLOSE button are neither woken nor
            // rendered until it is shown.
            howToPlay.SetActive(false);
            Make("TEXT", howToPlay, typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>().text =
                "Drag pieces into the queue and press RUN; reach ECHO without overflowing the 36-byte cache.";
            Button("CLOSE", howToPlay, mainMenu.HideHowToPlay);

            var puzzleList = Make("PUZZLELIST", canvas, typeof(RectTransform), typeof(PuzzleListUI));
            // Inactive at load, so Refresh sends PuzzleListUI no Awake or OnEnable until the list
            // becomes active.
            puzzleList.SetActive(false);
            var puzzleListUI = puzzleList.GetComponent<PuzzleListUI>();
            Set(puzzleListUI, "_listLayoutParent", Make("ENTRIES", puzzleList, typeof(RectTransform)).transform, "_puzzleButtonPrefab", entry,
                "_puzzleHandler", puzzleHandler, "_mainMenu", mainMenu);
            // The list's PuzzleLoaded event starts with MainMenu.OnLoadPuzzle where the menu
            // buttons start with LoadRandomPuzzle. The same three listeners then follow in the
            // same order.
            foreach (var listener in new UnityAction[] { mainMenu.OnLoadPuzzle, cache.OnLoadPuzzle, executor.OnLoadPuzzle, effects.SetBloomBlue })
            {
                puzzleListUI.PuzzleLoaded.AddListener(listener);
            }
            Button("BACK", puzzleList, mainMenu.ClosePuzzleList);

            var game = Make("GAME", canvas, typeof(RectTransform));
            var puzzleName = Make("PUZZLENAME", game, typeof(RectTransform), typeof(TMP_Text));
            var bank = Make("BANK", game, typeof(RectTransform));
            var queue = Make("QUEUE", game, typeof(RectTransform));
            // Makes fifteen slots named SLOT0 to SLOT14, each given its own index. The drag
            // command addresses them by these names.
            for (var i = 0; i < 15; i++)
            {
                Set(Make("SLOT" + i, queue, typeof(RectTransform), typeof(InstructionDropZone)).GetComponent<InstructionDropZone>(),
                    "executor", executor, "index", i, "puzzleHandler", puzzleHandler);
            }
            // The cache is cleared before the queue runs, because the two listeners fire in the
            // order given.
            Button("RUN", game, cache.ClearCache, executor.ExecuteQueue);
            var feedback = Make("FEEDBACK", game, typeof(RectTransform), typeof(TMP_Text));
            var cycles = Make("CYCLES", game, typeof(RectTransform), typeof(TMP_Text));
            var cacheReadout = Make("CACHEREADOUT", game, typeof(RectTransform), typeof(TMP_Text));
            var cacheSize = Make("CACHESIZE", game, typeof(RectTransform), typeof(TMP_Text));
            var cacheBar = Make("CACHEBAR", game, typeof(RectTransform), typeof(SpriteRenderer), typeof(FloatRatioGraphicFill));
            // The bar's SpriteRenderer is the graphic whose size Render prints, with a maxLength
            // of 4.
            Set(cacheBar.GetComponent<FloatRatioGraphicFill>(), "graphic", cacheBar.GetComponent<SpriteRenderer>(), "ratio", cacheRatio, "maxLength", 4f);
            // The Image is added after the Button exists and becomes MusicControl's
            // PlayStateImage, whose sprite Render prints.
            var playState = Button("PLAYSTATE", game, music.GetComponent<MusicControl>().TogglePlay);
            playState.AddComponent<Image>();
            var trackTitle = Make("TRACKTITLE", game, typeof(RectTransform), typeof(TMP_Text));

            var splash = Make("SPLASH", canvas, typeof(RectTransform), typeof(RawImage), typeof(SplashFade));
            splash.SetActive(false);
            Set(splash.GetComponent<SplashFade>(), "fadeDelay", 1f, "fadeSpeed", 1f);

            // The wiring comes last, once every target object exists.
            Set(cache, "currentCacheRatio", cacheRatio, "cacheReadout", cacheReadout.GetComponent<TMP_Text>(), "cacheSize", cacheSize.GetComponent<TMP_Text>());
            Set(executor, "cache", cache, "stepSound", stepSound, "releaseTmpSound", releaseTmpSound,
                "feedbackText", feedback.GetComponent<TMP_Text>(), "cyclesText", cycles.GetComponent<TMP_Text>());
            // On success, PuzzleComplete runs before SetBloomGreen. Failure only calls
            // SetBloomRed.
            executor.ExecuteSuccess.AddListener(puzzleHandler.PuzzleComplete);
            executor.ExecuteSuccess.AddListener(effects.SetBloomGreen);
            executor.ExecuteFailed.AddListener(effects.SetBloomRed);
            // BANK is the instructionsContainer, and Drag takes bank pieces by their child index
            // there.
            Set(puzzleHandler, "instructionPrefab", piece, "allOpDefinitions", ops, "instructionsContainer", bank.transform,
                "_puzzleNameLabel", puzzleName.GetComponent<TMP_Text>(), "testPuzzleJson", TestPuzzleJson);
            Set(music.GetComponent<MusicControl>(), "PlayStateImage", playState.GetComponent<Image>(), "isPlayingIcon", playing, "isMutedIcon", muted,
                "audioSource", audioSource, "tracks", tracks, "trackTitle", trackTitle.GetComponent<TMP_Text>());
            // MainMenu receives NEXTPUZZLE as incompleteButton and RANDOMPUZZLE as randomButton.
            Set(mainMenu, "MenuUI", menu, "GameUI", game, "HowToPlay", howToPlay, "SplashObject", splash, "PuzzleListObject", puzzleList,
                "completionLabel", completion.GetComponent<TMP_Text>(), "puzzleHandler", puzzleHandler, "incompleteButton", nextPuzzle, "randomButton", randomPuzzle);
        }

        /// <summary>
        /// The op catalogue: MOV loads or moves registers of 4 bytes, XOR makes one of 8 bytes with
        /// 4 bytes of temp space, and the others only free space or end the run.
        /// </summary>
        private static InstructionOpData Op(InstructionType type)
        {
            var op = ScriptableObject.CreateInstance<InstructionOpData>();
            // The asset takes the op's name as text, such as "MOV".
            op.name = type.ToString();
            op.type = type;
            op.cacheCost = type switch { InstructionType.MOV => 4, InstructionType.XOR => 8, _ => 0 };
            op.tempCost = type == InstructionType.XOR ? 4 : 0;
            op.inputRegisters = Array.Empty<string>();
            op.outputRegisters = Array.Empty<string>();
            return op;
        }

        private static GameObject Make(string name, GameObject parent, params Type[] components)
        {
            var gameObject = new GameObject(name, components);
            // A null parent passes null to SetParent, so the object becomes a root.
            gameObject.transform.SetParent(parent?.transform);
            return gameObject;
        }

        private static GameObject Button(string name, GameObject parent, params UnityAction[] listeners)
        {
            var button = Make(name, parent, typeof(RectTransform), typeof(Button));
            // Listeners are added in the order given, and a click calls them in that order.
            foreach (var listener in listeners)
            {
                button.GetComponent<Button>().onClick.AddListener(listener);
            }
            return button;
        }

        private static void Set(object target, params object[] namesAndValues)
        {
            // The arguments alternate between a field name and its value. An odd count throws
            // IndexOutOfRangeException. A misspelt name gets null from GetField, which then throws
            // NullReferenceException. A value of the wrong type throws ArgumentException.
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                target.GetType().GetField((string)namesAndValues[i], Fields).SetValue(target, namesAndValues[i + 1]);
            }
        }

        public static GameObject Find(string name)
        {
            // Includes inactive objects. With no match, First throws InvalidOperationException,
            // which Run reports. With several matches, the search is unsorted, so which one comes
            // back is not defined.
            return Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .First(transform => transform.name == name).gameObject;
        }

        /// <summary>
        /// Runs one typed command, then a frame: click NAME, drag FROM TO, key escape|space,
        /// wait SECONDS, menu OBJECT LABEL.
        /// </summary>
        public static void Run(string command)
        {
            // A blank command leaves words empty, so words[0] throws IndexOutOfRangeException and
            // the catch below reports it.
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Rejoins the words after the first with single spaces, so a name typed with extra
            // spaces still matches.
            var rest = string.Join(' ', words.Skip(1));
            try
            {
                switch (words[0])
                {
                    case "click":
                        Click(rest);
                        break;
                    case "drag":
                        Drag(words[1], words[2]);
                        break;
                    case "key":
                        // Any key word other than escape presses space. Press marks the key for
                        // frameCount + 1, which is the frame that the trailing Engine.Frame runs.
                        Engine.Press(words[1] == "escape" ? Keyboard.current.escapeKey : Keyboard.current.spaceKey);
                        break;
                    case "wait":
                        // Runs one frame fewer than the time asks for, because Run always ends
                        // with a frame. At 60 frames a second, wait 2 gives 120, so 119 frames run
                        // here and 1 after. A result of 1 or less runs none here.
                        for (var frames = Math.Round(float.Parse(words[1]) * Application.targetFrameRate); frames > 1; frames--)
                        {
                            Engine.Frame();
                        }
                        break;
                    case "menu":
                        // The label is every word after the object name, so labels with spaces
                        // work.
                        ContextMenu(words[1], string.Join(' ', words.Skip(2)));
                        break;
                    default:
                        Console.WriteLine("commands: click NAME, drag FROM TO, key escape|space, wait SECONDS, menu OBJECT LABEL");
                        break;
                }
            }
            catch (Exception e) when (e is InvalidOperationException or IndexOutOfRangeException or ArgumentException or FormatException or TargetInvocationException)
            {
                Console.WriteLine($"cannot {command}: {e.Message}");
            }
            Engine.Frame();
        }

        private static void Click(string name)
        {
            // Only buttons on active objects are searched, and a disabled Button is skipped.
            // Whichever name or label match First meets is clicked.
            var button = Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .First(button => button.enabled && (button.name == name || Label(button.transform) == name));
            button.onClick.Invoke();
        }

        private static string Label(Transform button)
        {
            // Looks only at direct children and takes the first one with a TMP_Text. Rich-text
            // tags are stripped, so "<b>Test Puzzle</b>" matches Test Puzzle. A button with no
            // such child gets a null label and matches by its name alone.
            var label = button.Cast<Transform>().Select(child => child.GetComponent<TMP_Text>()).FirstOrDefault(text => text != null);
            return label == null ? null : Regex.Replace(label.text, "<[^>]*>", "").Trim();
        }

        /// <summary>
        /// FROM is a position in BANK or a slot's name; TO is a slot's name, or anything else to
        /// drop the piece on no slot.
        /// </summary>
        private static void Drag(string from, string to)
        {
            // From a slot, the piece is the slot's first child. From a number, it is that child of
            // BANK, so 0 is the first bank piece. A FROM that is not a number throws
            // FormatException.
            var piece = from.StartsWith("SLOT") ? Find(from).transform.GetChild(0).gameObject : Find("BANK").transform.GetChild(int.Parse(from)).gameObject;
            // The same event object goes to every handler, and its pointerDrag names the piece
            // being dragged.
            var pointer = new PointerEventData { pointerDrag = piece, delta = new Vector2(8, 0) };
            piece.GetComponent<IBeginDragHandler>().OnBeginDrag(pointer);
            piece.GetComponent<IDragHandler>().OnDrag(pointer);
            // The drop reaches the slot before OnEndDrag reaches the piece, the order in which
            // Unity's event system sends them. A TO that is not a slot skips the drop, so the
            // piece ends its drag over nothing.
            if (to.StartsWith("SLOT"))
            {
                Find(to).GetComponent<IDropHandler>().OnDrop(pointer);
            }
            piece.GetComponent<IEndDragHandler>().OnEndDrag(pointer);
        }

        private static void ContextMenu(string objectName, string item)
        {
            // Matches behaviours by GameObject name, inactive ones included. It then picks the
            // first instance method whose ContextMenu label equals item exactly and calls it with
            // no arguments.
            var (behaviour, method) = Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(behaviour => behaviour.name == objectName)
                .SelectMany(behaviour => behaviour.GetType().GetMethods(Fields).Select(method => (behaviour, method)))
                .First(pair => pair.method.GetCustomAttribute<UnityEngine.ContextMenu>()?.menuItem == item);
            method.Invoke(behaviour, null);
        }
    }
}
