/*
 * Fades the attached RawImage out after fadeDelay seconds, lowering alpha by fadeSpeed per second
 * each frame until it reaches zero. At fadeSpeed 0.5 a fully opaque image takes two seconds.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Code
{
    public class SplashFade : MonoBehaviour
    {
        [SerializeField] private float fadeTime;
        [SerializeField] private float fadeDelay;
        [SerializeField] private float fadeSpeed;
        [SerializeField] private RawImage image;
        
        // Start is called before the first frame update
        IEnumerator Start()
        {
            image = GetComponent<RawImage>();
            yield return new WaitForSeconds(fadeDelay);
            while (image.color.a > 0)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a - fadeSpeed * Time.deltaTime);
                yield return null;
            }
        }
    }
}
