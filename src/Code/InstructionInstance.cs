/*
 * Wraps a single InstructionOpData value, given at construction, in a serializable class.
 */
using System;
using UnityEngine;

namespace Code {
    [Serializable]
    public class InstructionInstance {
        public InstructionOpData data;
        public InstructionInstance(InstructionOpData data) {
            this.data = data;
        }
    }
    
}
