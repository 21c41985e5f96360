/*
 * A shared float asset that one component writes and others read. It resets to zero whenever it
 * loads or is enabled.
 */
using UnityEngine;

namespace Code
{
    [CreateAssetMenu(fileName = "FloatVariable", menuName = "Cache Flow/Float Variable")]
    public class FloatVariable : ScriptableObject
    {
        public float value;

        void Awake()
        {
            value = 0;
        }

        void OnEnable()
        {
            value = 0;
        }
    }
}
