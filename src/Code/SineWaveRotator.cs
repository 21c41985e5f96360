/*
 * Swings the object's yaw along a sine wave by up to amplitude degrees either side of its starting
 * yaw, one cycle every 1/frequency seconds. At frequency 1, t = 0.25 s gives +30 degrees.
 */
using UnityEngine;

namespace Code
{
    public class SineWaveRotator : MonoBehaviour
    {
        public float amplitude = 30f;
        public float frequency = 1f;
        
        float elapsedTime = 0;
        private float startAngle;

        void Start()
        {
            startAngle = transform.rotation.eulerAngles.y;
        }
        void Update()
        {
            elapsedTime += Time.deltaTime;
            float yRotation = Mathf.Sin(elapsedTime * frequency * 2 * Mathf.PI) * amplitude;
            transform.rotation = Quaternion.Euler(0, startAngle + yRotation, 0);
        }
    }
}
