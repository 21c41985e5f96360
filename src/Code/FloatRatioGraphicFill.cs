/*
 * Sizes and tints a sprite bar from a shared ratio on each physics step. Ratio 0.5 with maxLength
 * 4 gives width 2 and a colour halfway between green and red.
 */
using TMPro;
using UnityEngine;

namespace Code
{
    public class FloatRatioGraphicFill : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer graphic;
        [SerializeField] private FloatVariable ratio;
        [SerializeField] private float maxLength;
        
        void FixedUpdate()
        {
            graphic.size = new Vector2(ratio.value * maxLength, graphic.size.y);
            graphic.color = Color.Lerp(Color.green, Color.red, ratio.value);
        }
    }
}
