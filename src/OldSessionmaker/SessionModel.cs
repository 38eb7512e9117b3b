/*
 * Holds the session being edited as plain fields and converts it to and from the Session data
 * object. CreateSessionData builds a new Session on each call and turns the icon sprite into PNG
 * bytes. LoadSessionFromData and LoadSessionFromFinalData read values back and rebuild the icon
 * sprite from those bytes. The model owns its icon sprite: loading a new icon destroys the
 * previous sprite and its texture.
 */
using TORRADOR;
using TorradorSessionmaker;
using OldSessionmaker;
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    public class SessionModel 
    {
        /// <summary>
        /// These defaults apply until a session is loaded or the properties are set.
        /// </summary>
        private string title = "placeholderTitle";

        private string description = "placeholderDesciption";

        private string audioFile = string.Empty;

        private string subliminals = string.Empty;

        private string hypnoticEffect = string.Empty;

        private bool isLooping;

        private string iconFile = string.Empty;

        private string textScript = string.Empty;

        /// <summary>
        /// Callers can set this directly, and LoadIconSprite also sets it. Whatever it holds is
        /// destroyed on the next icon load.
        /// </summary>
        public Sprite IconSprite;

        private Session.MindSyncSettings mindSyncSettings;

        private Session.SubliminalSettings textSubliminalsSettings;
        private Session.SubliminalSettings imageSubliminalsSettings;

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
            }
        }

        public string AudioFile
        {
            get
            {
                return audioFile;
            }

            set
            {
                audioFile = value;
            }
        }

        public string Subliminals
        {
            get
            {
                return subliminals;
            }

            set
            {
                subliminals = value;
            }
        }

        public string HypnoticEffect
        {
            get
            {
                return hypnoticEffect;
            }
            set
            {
                hypnoticEffect = value;
            }
        }

        public bool IsLooping
        {
            get
            {
                return isLooping;
            }

            set
            {
                isLooping = value;
            }
        }

        public string IconFile
        {
            get
            {
                return iconFile;
            }

            set
            {
                iconFile = value;
            }
        }

        public string TextScript
        {
            get
            {
                return textScript;
            }

            set
            {
                textScript = value;
            }
        }

        public Session.MindSyncSettings MindSyncSettings
        {
            get
            {
                return mindSyncSettings;
            }

            set
            {
                mindSyncSettings = value;
            }
        }

        public Session.SubliminalSettings TextSubliminalsSettings
        {
            get
            {
                return textSubliminalsSettings;
            }

            set
            {
                textSubliminalsSettings = value;
            }
        }

        public Session.SubliminalSettings ImageSubliminalsSettings
        {
            get
            {
                return imageSubliminalsSettings;
            }

            set
            {
                imageSubliminalsSettings = value;
            }
        }

        /// <summary>
        /// The audio file and text subliminals are wrapped in new objects here, so the model itself
        /// keeps only their path and text.
        /// </summary>
        public Session CreateSessionData()
        {
            Session newSessionData = new Session();

            newSessionData.Name = title;
            newSessionData.Description = description;
            newSessionData.audiofile = new Session.AudioFile();
            newSessionData.audiofile.Path = audioFile;

            newSessionData.textSubliminals = new Session.TextSubliminals();
            newSessionData.textSubliminals.Subliminals = subliminals;

            newSessionData.HypnoticEffect = hypnoticEffect;

            newSessionData.mindSyncSettings = mindSyncSettings;
            // A missing mind-sync setting is replaced by default values, so the returned session
            // has one.
            if (newSessionData.mindSyncSettings == null)
            {
                newSessionData.mindSyncSettings = new Session.MindSyncSettings();
            }

            newSessionData.IsLooping = isLooping;

            newSessionData.textScript = textScript;

            // The flag and the bytes go together: IconData is written only when ContainsIconPng is
            // true.
            newSessionData.ContainsIconPng = IconSprite != null;
            if (IconSprite != null)
            {
                newSessionData.IconData = IconSprite.texture.EncodeToPNG();
            }

            // Both subliminal settings pass through as they are and may be null.
            newSessionData.TextSubliminalsSettings = textSubliminalsSettings;
            newSessionData.ImageSubliminalsSettings = imageSubliminalsSettings;

            return newSessionData;
        }

        public void LoadSessionFromData(Session data)
        {
            title = data.Name;
            description = data.Description;
            // audiofile is read without a null check, so the data must contain one. Missing text
            // subliminals, by contrast, become an empty string.
            audioFile = data.audiofile.Path;
            if (data.textSubliminals != null)
            {
                subliminals = data.textSubliminals.Subliminals;
            }
            else
            {
                subliminals = string.Empty;
            }
            hypnoticEffect = data.HypnoticEffect;
            // This may be null here; CreateSessionData fills in defaults later.
            mindSyncSettings = data.mindSyncSettings;
            isLooping = data.IsLooping;
            textScript = data.textScript;
            // Rebuilds IconSprite from the PNG bytes and frees the sprite held before.
            LoadIconSprite(data.ContainsIconPng, data.IconData);
            textSubliminalsSettings = data.TextSubliminalsSettings;
            imageSubliminalsSettings = data.ImageSubliminalsSettings;
        }

        private void LoadIconSprite(bool containsIconPng, byte[] iconData)
        {
            // the previous icon was made in code (here or from a picked file), so it is freed
            if (IconSprite != null)
            {
                Object.Destroy(IconSprite.texture);
                Object.Destroy(IconSprite);
            }
            if (containsIconPng)
            {
                //Create a new texture with placeholder values
                Texture2D spriteTexture = new Texture2D(2, 2);

                //Load the iconData to the texture
                spriteTexture.LoadImage(iconData);

                //Make a sprite by converting the texture
                IconSprite = Sprite.Create(spriteTexture, new Rect(0, 0, spriteTexture.width, spriteTexture.height), Vector2.zero);
            }
            else
            {
                // With no PNG in the data there is no icon; the old one was already destroyed
                // above.
                IconSprite = null;
            }
        }

        /// <summary>
        /// Only the name, description and icon are taken, and every other field keeps its previous
        /// value.
        /// </summary>
        public void LoadSessionFromFinalData(FinalSessionDescription data)
        {
            title = data.Name;
            description = data.Description;
            LoadIconSprite(data.ContainsIconPng, data.IconData);
        }
    }
}
