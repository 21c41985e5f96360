/*
 * Plays background music with a mute toggle, edge fades and random track changes, all polled every
 * frame. The icon follows isPlaying and Space pauses or resumes. Volume ramps between 0 and 0.5
 * over the first and last 5% of a clip, and when a clip ends a random entry from tracks starts.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Code
{
    public class MusicControl : MonoBehaviour
    {
        [SerializeField] private Image PlayStateImage;
        [SerializeField] private Sprite isPlayingIcon;
        [SerializeField] private Sprite isMutedIcon;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip[] tracks;
        [SerializeField] private TMP_Text trackTitle;

        private void Start()
        {
            trackTitle.text = audioSource.clip.name;
        }

        // Update is called once per frame
        void Update()
        {
            // switch sprite on playing clip
            if (audioSource.isPlaying)
            {
                PlayStateImage.sprite = isPlayingIcon;
            }
            else
            {
                PlayStateImage.sprite = isMutedIcon;
            }

            // press spacebar to mute clip
            if (Keyboard.current.spaceKey.wasPressedThisFrame)
            {
                TogglePlay();
            }

            // fadeout and fadein if we are in the last or first 5% of the clip
            float fadeRatio = audioSource.time / audioSource.clip.length;
            if (fadeRatio >= 0.95f)
            {
                // At 97.5% through a clip, (0.975 - 0.95) / 0.05 is 0.5, which gives volume 0.25.
                // Between the two windows the volume stays at its last set value.
                audioSource.volume = Mathf.Lerp(0.5f, 0f, (fadeRatio - 0.95f) / 0.05f);
            }
            
            
            if (fadeRatio <= 0.05f)
            {
                audioSource.volume = Mathf.Lerp(0.0f, 0.5f, fadeRatio / 0.05f);
            }
            
            
            // play random clip when complete
            if (!audioSource.isPlaying && audioSource.time == 0f)
            {
                // A finished clip stops with its time back at 0, while a paused one keeps its
                // position, so pausing does not start a new track. The random pick may repeat the
                // same clip.
                audioSource.clip = tracks[UnityEngine.Random.Range(0, tracks.Length)];
                audioSource.Play();
                audioSource.time = 0f;
                
                trackTitle.text = audioSource.clip.name;
            }
        }

        public void TogglePlay()
        {
            if (audioSource.isPlaying)
            {
                audioSource.Pause();
            }
            else
            {
                audioSource.UnPause();
            }
        }
    }
}
