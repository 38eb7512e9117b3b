/*
 * Keeps the chosen session icon and mirrors it onto the icon button. GetIcon returns the stored
 * sprite, and SetInteractable locks the icon button and hides the clear button together.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    public class SessionIconHandler : MonoBehaviour
    {
        [SerializeField]
        private SessionIconButton iconButton;

        [SerializeField]
        private Button clearButton;

        private Sprite currentSprite;

        public void SetIcon(Sprite iconSprite)
        {
            currentSprite = iconSprite;
            iconButton.SetIcon(currentSprite);
        }

        public Sprite GetIcon()
        {
            return currentSprite;
        }

        public void SetInteractable(bool interactable)
        {
            iconButton.GetComponent<Button>().interactable = interactable;
            clearButton.gameObject.SetActive(interactable);
        }
    }
}
