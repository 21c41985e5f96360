/*
 * A draggable instruction card that owns one InstructionInstance and renders its label. Dragging
 * it out of a drop zone removes its instance from the executor's queue. While dragged it sits
 * under the root with raycasts off, so the zone under the pointer receives OnDrop. If no zone
 * accepts it, the card goes back to the parent it had at Awake. SetData or Configure must run
 * before use, since they create the instance and the label from the op data.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Code
{
    public class InstructionObject : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private InstructionOpData instructionData;
        private InstructionInstance instructionInstance;
        public Image activeIcon;

        private CanvasGroup canvasGroup;
        [SerializeField] private Canvas canvas;
        private RectTransform rectTransform;
        private Transform originalParent;
        
        [SerializeField] private TMPro.TMP_Text instructionText;
        private StringBuilder sb = new(50);
        
        public bool droppedInSlot;
        
        private InstructionExecutor executor;

        /// <summary>
        /// The executor and its highlight compare this by reference, so each SetData call gives the
        /// card a new identity.
        /// </summary>
        public InstructionInstance Instruction => instructionInstance;
        
        void Awake()
        {
            // A canvas tagged MainCanvas is required; its scaleFactor converts drag deltas.
            canvas = GameObject.FindWithTag("MainCanvas").GetComponent<Canvas>();
            
            canvasGroup = GetComponent<CanvasGroup>();
            rectTransform = GetComponent<RectTransform>();
            // Captured once here, so a card dragged out of a slot and dropped nowhere returns to
            // this parent, not to the slot.
            originalParent = transform.parent;
            
            executor = FindObjectOfType<InstructionExecutor>();
            if (executor == null)
            {
                Debug.LogError("No InstructionExecutor found");
            }
        }
        public void OnBeginDrag(PointerEventData eventData)
        {
            // we only want to remove from the queue if we are picking up an object from the slot
            if (transform.parent.TryGetComponent<InstructionDropZone>(out _))
            {
                executor.RemoveFromQueue(Instruction);
            }
            
            // Reparenting to the root draws the card above the slots and frees its old slot for
            // drops.
            transform.SetParent(transform.root);
            
            canvasGroup.blocksRaycasts = false;
            droppedInSlot = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // The screen-pixel delta is divided by the scale, so at scale 2 a 10-pixel move shifts
            // the card 5 canvas units.
            rectTransform.anchoredPosition += eventData.delta / canvas.scaleFactor;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!droppedInSlot)
            {
                transform.SetParent(originalParent);
            }
            
            canvasGroup.blocksRaycasts = true;
        }

        public void SetData(InstructionOpData data)
        {
            instructionData = data;
            instructionInstance = new InstructionInstance(instructionData);
            UpdateText();
        }

        [ContextMenu("Update Label")]
        public void UpdateText()
        {
            sb.Clear();
            sb.Append($"<color=yellow>{instructionData.type}</color>");
            foreach (var reg in instructionData.inputRegisters)
            {
                sb.Append($" <color=green>{reg}</color>");
            }
            
            if (instructionData.outputRegisters.Length > 0)
            {
                sb.Append(" <sprite=0>");
                foreach (var reg in instructionData.outputRegisters)
                {
                    sb.Append($" <color=green>{reg}</color>");
                }
            }

            // The cost shown is cacheCost times the number of outputs, or 0 for MOV, with a plus
            // sign only when cacheCost is positive. cacheCost 4 with two outputs prints +8B, and
            // -2 with one output prints -2B.
            bool spaceSaver = instructionData.cacheCost <= 0;
            bool isMov = instructionData.type == InstructionType.MOV;
            string plus = spaceSaver ? "" : "+";
            int calculatedCost = isMov ? 0 : instructionData.cacheCost * instructionData.outputRegisters.Length;
            sb.Append($" {plus}<color=orange>{calculatedCost}</color>B");
            if (instructionData.tempCost > 0)
            {
                sb.Append($" +<color=orange>{instructionData.tempCost}</color>TMP");
            }

            instructionText.text = sb.ToString();
        }

        public void Configure(InstructionOpData data, string[] inputRegs, string[] outputRegs)
        {
            // Cloning the op data keeps register edits off the shared asset. Null inputs become an
            // empty array, but outputRegs is stored as given and UpdateText reads its Length.
            InstructionOpData instantiated = Instantiate(data);
            instantiated.inputRegisters = inputRegs ?? Array.Empty<string>();
            instantiated.outputRegisters = outputRegs;

            SetData(instantiated);
        }
        
    }
}
