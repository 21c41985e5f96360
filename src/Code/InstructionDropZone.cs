/*
 * Lets a queue slot accept a dragged instruction card and mirrors the drop into
 * InstructionExecutor's queue at this slot's index. If the slot is occupied, its card is pushed
 * into the next sibling slot, cascading down, and the executor shifts its array the same way. A
 * card pushed past the last slot goes back to PuzzleHandler's bank.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Code
{
    public class InstructionDropZone : MonoBehaviour, IDropHandler
    {
        [SerializeField] private InstructionExecutor executor;
        [SerializeField] private int index;
        [SerializeField] private PuzzleHandler puzzleHandler;
        public void OnDrop(PointerEventData eventData)
        {
            var droppedObject = eventData.pointerDrag;

            if (droppedObject == null)
                return;

            if (!droppedObject.TryGetComponent<InstructionObject>(out var instruction))
                return;

            // If there is already an object in the slot, move it up one index
            if (transform.childCount > 0)
            {
                var existingObject = transform.GetChild(0);
                ShiftObjectsDown(existingObject, transform.GetSiblingIndex() + 1);
                executor.InsertIntoQueue(instruction.Instruction, index);
            }
            else
            {
                executor.AddToQueue(instruction.Instruction, index);
            }
        
            droppedObject.transform.SetParent(transform);
            droppedObject.transform.localPosition = Vector3.zero;
            // Tells the card's OnEndDrag, which the EventSystem delivers after OnDrop, not to send
            // the card back to its bank.
            instruction.droppedInSlot = true;
        }

        private void ShiftObjectsDown(Transform objectToMove, int targetSlotIndex)
        {
            // If the target slot index is beyond the last slot, return the object
            if (targetSlotIndex >= transform.parent.childCount)
            {
                // Return the object to the bank
                puzzleHandler.ReturnInstructionToBank(objectToMove);
                return;
            }

            Transform nextSlot = transform.parent.GetChild(targetSlotIndex);
            // Recursion empties the next slot first, so each slot keeps at most one child, the one
            // OnDrop reads with GetChild(0).
            if (nextSlot.childCount > 0)
            {
                var nextObject = nextSlot.GetChild(0);
                ShiftObjectsDown(nextObject, targetSlotIndex + 1);
            }

            objectToMove.SetParent(nextSlot, false);
        }
    }
}
