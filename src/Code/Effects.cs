using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UIElements;

namespace Code
{
    /// <summary>
    /// Tints the bloom on a Volume on the same GameObject; bloom stays null if the profile has no
    /// Bloom override.
    /// </summary>
    public class Effects : MonoBehaviour
    {
        public Volume volume;
        public Bloom bloom;
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            volume = GetComponent<Volume>();
            // Edits the shared profile, so the tint change applies to every Volume using it.
            volume.profile.TryGet(out bloom);
        }

        public void SetBloomRed()
        {
            bloom.tint.value = Color.red;
        }
        
        public void SetBloomBlue()
        {
            bloom.tint.value = Color.blue;
        }
        
        public void SetBloomGreen()
        {
            bloom.tint.value = Color.green;
        }
    }

}
