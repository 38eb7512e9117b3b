/*
 * Steps through a serialized list of named spiral sprites and shows the current one in a preview
 * image; index -1 means no spiral. In that state the preview shows the sprite it held at Start,
 * and GetCurrentSpiralName returns an empty string.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    public class SpiralChooser : MonoBehaviour
    {
        [Serializable]
        public struct SpiralPrefab
        {
            public string name;
            public Sprite image;
        }

        [SerializeField]
        public SpiralPrefab[] Spirals;

        [SerializeField]
        private Image spiralPreviewImage;

        private Sprite noneSpiralSprite;

        private int currentSpiralIndex = -1;

        public bool SetSpiral(string spiralName)
        {
            for (int i = 0; i < Spirals.Length; i++)
            {
                // Names must match exactly, including case. A name that matches nothing selects no
                // spiral and returns false.
                if (Spirals[i].name.Equals(spiralName))
                {
                    currentSpiralIndex = i;
                    UpdateSpiralPreview();
                    return true;
                }
            }
            currentSpiralIndex = -1;
            UpdateSpiralPreview();
            return false;
        }

        /// <summary>
        /// From no spiral (-1) the next one is the first, and past the last it wraps to the first.
        /// Stepping forward therefore never returns to the no-spiral state unless the array is
        /// empty.
        /// </summary>
        public string NextSpiral()
        {
            currentSpiralIndex++;
            if (currentSpiralIndex >= Spirals.Length)
            {
                // with an empty Spirals array this is -1, no spiral, as in PreviousSpiral
                currentSpiralIndex = Spirals.Length > 0 ? 0 : -1;
            }
            UpdateSpiralPreview();
            return GetCurrentSpiralName();
        }

        public string PreviousSpiral()
        {
            currentSpiralIndex--;
            if (currentSpiralIndex < 0)
            {
                // From the first spiral, or from no spiral (-1 becomes -2), this wraps to the
                // last. For example, with three spirals, index 0 goes to 2.
                currentSpiralIndex = Spirals.Length - 1;
            }

            UpdateSpiralPreview();
            return GetCurrentSpiralName();
        }

        private void UpdateSpiralPreview()
        {
            if (currentSpiralIndex == -1)
            {
                spiralPreviewImage.sprite = noneSpiralSprite;
                return;
            }
            spiralPreviewImage.sprite = Spirals[currentSpiralIndex].image;
        }

        public string GetCurrentSpiralName()
        {
            if (currentSpiralIndex >= 0)
            {
                return Spirals[currentSpiralIndex].name;
            }

            return string.Empty;
        }

        void Start()
        {
            noneSpiralSprite = spiralPreviewImage.sprite;
        }
    }
}
