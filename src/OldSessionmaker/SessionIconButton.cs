/*
 * Shows either an icon sprite or a "none" label on a button, and fills the button's background
 * only when there is no icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    public class SessionIconButton : MonoBehaviour
    {
        
        [SerializeField]
        private Image IconImage;

        [SerializeField]
        private Text NoneText;

        private Image ButtonImage;

        

        void Start()
        {
            ButtonImage = GetComponent<Image>();
        }

        public void SetIcon(Sprite sprite)
        {
            // Unity's object test is false for null and for a destroyed sprite. ButtonImage is set
            // in Start, so this code needs Start to have run first.
            if (sprite)
            {
                NoneText.gameObject.SetActive(false);
                IconImage.gameObject.SetActive(true);
                IconImage.sprite = sprite;
                ButtonImage.fillCenter = false;
            }
            else
            {
                IconImage.gameObject.SetActive(false);
                IconImage.sprite = null;
                NoneText.gameObject.SetActive(true);
                ButtonImage.fillCenter = true;
            }
        }




    }
}
