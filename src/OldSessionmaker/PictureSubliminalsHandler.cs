/*
 * Lists the session's subliminal pictures as icons and shows a scaled preview of the selected one.
 * Pictures are picked in a multi-file dialog and copied into the session by the
 * MainscreenViewModel. The list is then rebuilt from the view model's picture paths by a coroutine
 * that loads one file per frame. Each list item is named after its file, and deletion passes that
 * name back to the view model.
 */
using TorradorSessionmaker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    public class PictureSubliminalsHandler : MonoBehaviour
    {
        public List<Sprite> Sprites;

        [SerializeField]
        private ListViewIcons listViewIcons;

        [SerializeField]
        private Image PreviewImage;
        private float desiredPreviewHeightWidth;


        [SerializeField]
        private MainscreenViewModel mainscreenViewModel;

        void Start()
        {
            // The preview's starting width becomes the side of the square box that OnItemSelected
            // fits each picture into.
            desiredPreviewHeightWidth = PreviewImage.rectTransform.sizeDelta.x;
        }

        void OnEnable()
        {
            // Loading only when the list is empty stops a re-enable from adding every picture a
            // second time.
            if (listViewIcons != null && listViewIcons.DataSource.Count == 0)
            {
                StartCoroutine(LoadImagesCoroutine());        
            }

        }

        public void OnClickAddPicture()
        {
            Sprites = new List<Sprite>();
            var initialDirectory = PlayerPrefs.GetString("lastImagesPath",  Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            NativeFileDialog.OpenMultipleFilesPanel("Add Picture(s)", initialDirectory, new string[] { "jpg", "png" }, (bool canceled, string[] filePaths) =>

            {

                if (canceled)
                {
                    Debug.Log("[Add Picture(s)] Canceled");
                    return;
                }

                // The folder of the first chosen file becomes the start folder of the next dialog.
                PlayerPrefs.SetString("lastImagesPath", Path.GetDirectoryName(filePaths[0]));

                LoadPicture(filePaths);

            });
        }

        private void LoadPicture(string[] filePaths)
        {
            mainscreenViewModel.CopyImagesToSession(filePaths);
            UpdateList();
        }

        public void UpdateList()
        {
            // a load still running would add its entries to the new list too
            StopAllCoroutines();
            // the old entries' pictures are freed, the previewed one among them
            foreach (var item in listViewIcons.DataSource)
            {
                Destroy(item.Icon.texture);
                Destroy(item.Icon);
            }
            PreviewImage.gameObject.SetActive(false);
            listViewIcons.DataSource.Clear();
            StartCoroutine(LoadImagesCoroutine());
        }

        private IEnumerator LoadImagesCoroutine()
        {

            string[] allPicPaths = mainscreenViewModel.GetSublimPictures();

            for (int i = 0; i < allPicPaths.Length; i++)
            {
                // Yielding before each file spreads the loading over frames, one picture per
                // frame.
                yield return 1;

                Sprite sprite = LoadSprite(File.ReadAllBytes(allPicPaths[i]), Path.GetFileName(allPicPaths[i]));

                
                var newItem = new ListViewIconsItemDescription();
                newItem.Icon = sprite;
                newItem.Name = sprite.name;
                listViewIcons.DataSource.Add(newItem);
            }


            yield return null;

        }

        private Sprite LoadSprite(byte[] iconData, string fileName)
        {
            //Create a new texture with placeholder values
            Texture2D spriteTexture = new Texture2D(2, 2);

            //Load the iconData to the texture
            spriteTexture.LoadImage(iconData);

            //Make a sprite by converting the texture
            Sprite tempSprite = Sprite.Create(spriteTexture, new Rect(0, 0, spriteTexture.width, spriteTexture.height), Vector2.zero);
            // The file name becomes the list item's Name, which OnClickDeletePicture uses to
            // identify the picture.
            tempSprite.name = fileName;
            return tempSprite;
        }

        public void OnClickDeletePicture()
        {
            var selectedItem = listViewIcons.SelectedItem;
            if (selectedItem == null) return;

            // The picture is removed by the file name stored when the list was loaded.
            mainscreenViewModel.RemoveSubliminalPicture(selectedItem.Name);
            UpdateList();

            PreviewImage.gameObject.SetActive(false);
        }

        public void OnItemSelected(int index, ListViewItem item)
        {
            ListViewIconsItemDescription newItem = listViewIcons.DataSource[index];

            PreviewImage.sprite = newItem.Icon;
            PreviewImage.gameObject.SetActive(true);
            var width = PreviewImage.sprite.texture.width;
            var height = PreviewImage.sprite.texture.height;
            var maxPreviewHeight = desiredPreviewHeightWidth;
            var maxPreviewWidth = desiredPreviewHeightWidth;
            // Fits the picture inside the square box and keeps its aspect ratio. With a 200 box
            // and an 800x400 picture, the width stays 200 and the height becomes 200 * 400/800 =
            // 100. A square picture takes the else branch and stays 200x200.
            if (width > height)
            {
                maxPreviewHeight = desiredPreviewHeightWidth * (height / (float)width);
            }
            else
            {
                maxPreviewWidth = desiredPreviewHeightWidth * (width / (float)height);
            }
            PreviewImage.rectTransform.sizeDelta = new Vector2(maxPreviewWidth, maxPreviewHeight);

        }
    }
}
