/*
 * Edits a session's mind-sync settings through toggles and text fields and converts them to and
 * from a Session.MindSyncSettings object. SetMindSyncSettings and SetOptionsForLoopingSession both
 * end in UpdateUiElementsBasedOnToggles. That method enables or disables the fields from the
 * toggle states and the looping flag, then runs ValidateInputs, so the field colours match the
 * enabled states it has just set. Validation only colours fields red or white, and
 * GetMindSyncSettings reads the fields whatever their colour. The isLooping flag is the only state
 * kept outside the UI widgets.
 */
using TorradorSessionmaker;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    public class MindSyncOptionsHandler : MonoBehaviour
    {

        [SerializeField]
        private Toggle BinauralBeatsToggle;
        [SerializeField]
        private Toggle SlowStrobeToggle;
        [SerializeField]
        private Toggle UseIsochronicsToggle;

        [SerializeField]
        private TMP_InputField BaseToneInput;

        [SerializeField]
        private TMP_InputField WakeFrequencyInput;

        [SerializeField]
        private TMP_InputField TranceFrequencyInput;

        [SerializeField]
        private TMP_InputField BringDownTimeInput;

        [SerializeField]
        private TMP_InputField WakeUpTimeInput;

        [SerializeField]
        private Toggle OscillateToggle;

        [SerializeField]
        private TMP_InputField OscillateRangeInput;

        [SerializeField]
        private TMP_InputField OscillateTimeInput;

        [SerializeField]
        private TMP_InputField CustomLengthInput;


        /// <summary>
        /// Set only by SetOptionsForLoopingSession; when true, the wake-up time field is disabled.
        /// </summary>
        private bool isLooping;

        /// <summary>
        /// Each field is checked on its own current text and coloured by MarkInput. The oscillation
        /// range check also reads the wake and trance frequency fields, so it has to run again
        /// after either of those changes.
        /// </summary>
        public void ValidateInputs()
        {
            // Binaural base frequency must be at least more than 0
            MarkInput(BaseToneInput, IsPositiveFloat(BaseToneInput.text));

            // Wake frequency must be at least more than 0
            MarkInput(WakeFrequencyInput, IsPositiveFloat(WakeFrequencyInput.text));

            // Trance frequency must be at least larger than 0
            MarkInput(TranceFrequencyInput, IsPositiveFloat(TranceFrequencyInput.text));

            // Time must be a positive integer
            
            MarkInput(BringDownTimeInput, IsPositiveInt(BringDownTimeInput.text));

            // Time must be a positive integer 
            MarkInput(WakeUpTimeInput, IsPositiveInt(WakeUpTimeInput.text));

            // Time for oscillation must be a positive float
            MarkInput(OscillateTimeInput, IsPositiveFloat(OscillateTimeInput.text));

            // Range must be positive and lower than half the trance frequency
            MarkInput(OscillateRangeInput, IsOscillateRangeValid(OscillateRangeInput.text));

            // Custom length must be a non-negative float or entirely empty
            MarkInput(CustomLengthInput, IsEmptyOrPositiveFloat(CustomLengthInput.text));
        }

        private void MarkInput(TMP_InputField input, bool isValid)
        {
            // A disabled field turns white even when its text is invalid, so switching a feature
            // off hides the errors in its fields.
            if (isValid || !input.interactable)
            {
                input.GetComponent<Image>().color = Color.white;
            }
            else
            {
                input.GetComponent<Image>().color = Color.red;
            }
        }

        private bool IsPositiveInt(string text)
        {
            int resultValue;
            // TryParse uses the current culture, and a decimal such as "2.5" does not parse as an
            // int; "0" parses but fails the > 0 test.
            bool success = int.TryParse(text, out resultValue);
            return success && resultValue > 0;
        }

        private bool IsPositiveFloat(string text)
        {
            float resultValue;
            bool success = float.TryParse(text, out resultValue );

            return success && resultValue > 0;
        }

        /// <summary>
        /// A range passes only if it parses, is above zero and is below half the trance frequency,
        /// and the wake frequency field also holds a positive number. With a trance frequency of
        /// 10, a range of 4 passes (4 &lt; 5) and a range of 5 fails.
        /// </summary>
        private bool IsOscillateRangeValid(string text)
        {
          
            float oscillationRange;
            bool success = float.TryParse(text, out oscillationRange);
            bool wakeFrequencyCorrect = IsPositiveFloat(WakeFrequencyInput.text);
            // Range must be positive and lower than half the trance frequency
            if (success && wakeFrequencyCorrect)
            {
                float tranceFrequency;
                // If the trance text does not parse, tranceFrequency is 0, so no positive range
                // can pass.
                float.TryParse(TranceFrequencyInput.text, out tranceFrequency);
                return oscillationRange > 0 && oscillationRange < tranceFrequency/2;
            }
            return false;
        }

        private bool IsEmptyOrPositiveFloat(string text)
        {
            // its ok, if text is empty. but if it has something, it has to be correct
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            else
            {
                float resultvalue;
                bool success = float.TryParse(text, out resultvalue);
                // The >= makes "0" valid, so a zero custom length passes just as an empty field
                // does.
                return success && resultvalue >= 0;
            }
           
        }

        public Session.MindSyncSettings GetMindSyncSettings()
        {
            // A new object is built on each call. Any TryParse below that fails stores 0 in its
            // field, because TryParse writes the default on failure, so an empty CustomLength
            // field becomes 0.
            Session.MindSyncSettings newSyncSettings = new Session.MindSyncSettings();

            newSyncSettings.UseBinauralBeats = BinauralBeatsToggle.isOn;
            newSyncSettings.UseSlowStrobe = SlowStrobeToggle.isOn;
            newSyncSettings.UseIsochronicTones = UseIsochronicsToggle.isOn;

            float.TryParse(BaseToneInput.text, out newSyncSettings.BinauralBaseFrequency);
            float.TryParse(TranceFrequencyInput.text, out newSyncSettings.TranceFrequency);
            float.TryParse(WakeFrequencyInput.text, out newSyncSettings.WakeFrequency);
            int.TryParse(BringDownTimeInput.text, out newSyncSettings.BringDownTime);
            int.TryParse(WakeUpTimeInput.text, out newSyncSettings.WakeUpTime);
            newSyncSettings.ShouldOscillateInTrance = OscillateToggle.isOn;
            float.TryParse(OscillateRangeInput.text, out newSyncSettings.OscillationFrequencyRange);
            float.TryParse(OscillateTimeInput.text, out newSyncSettings.OscillationTime);
            float.TryParse(CustomLengthInput.text, out newSyncSettings.CustomLength);
                       
            return newSyncSettings;
        }

        public void SetMindSyncSettings(Session.MindSyncSettings newSettings)
        {
            // Null clears every toggle and field. UpdateUiElementsBasedOnToggles then disables all
            // the fields, because no feature toggle is on.
            if (newSettings == null)
            {
                BinauralBeatsToggle.isOn = false;
                SlowStrobeToggle.isOn = false;
                UseIsochronicsToggle.isOn = false;
                BaseToneInput.text = string.Empty;
                WakeFrequencyInput.text = string.Empty;
                TranceFrequencyInput.text = string.Empty;
                BringDownTimeInput.text = string.Empty;
                WakeUpTimeInput.text = string.Empty;
                OscillateToggle.isOn = false;
                OscillateRangeInput.text = string.Empty;
                OscillateTimeInput.text = string.Empty;
                CustomLengthInput.text = string.Empty;
            }
            else
            {
                BinauralBeatsToggle.isOn = newSettings.UseBinauralBeats;
                SlowStrobeToggle.isOn = newSettings.UseSlowStrobe;
                UseIsochronicsToggle.isOn = newSettings.UseIsochronicTones;
                // "##.###" rounds to three decimals and prints nothing for 0, so a zero value
                // shows as an empty field. For example, 7.5 shows as "7.5" and 123.4567 shows as
                // "123.457".
                BaseToneInput.text = newSettings.BinauralBaseFrequency.ToString("##.###");
                WakeFrequencyInput.text = newSettings.WakeFrequency.ToString("##.###");
                TranceFrequencyInput.text = newSettings.TranceFrequency.ToString("##.###");
                BringDownTimeInput.text = newSettings.BringDownTime.ToString();
                WakeUpTimeInput.text = newSettings.WakeUpTime.ToString();
                OscillateToggle.isOn = newSettings.ShouldOscillateInTrance;
                OscillateRangeInput.text = newSettings.OscillationFrequencyRange.ToString("##.###");
                OscillateTimeInput.text = newSettings.OscillationTime.ToString("##.###");
                CustomLengthInput.text = newSettings.CustomLength.ToString("##.###");

                
            }

            // This must run after the toggles are set, so that enablement and colours match the
            // loaded values.
            UpdateUiElementsBasedOnToggles();
        }

        public void SetOptionsForLoopingSession(bool isLooping)
        {
            this.isLooping = isLooping;
            UpdateUiElementsBasedOnToggles();
        }

        /// <summary>
        /// Slow strobe alone enables the frequency and time fields but not the base tone field,
        /// which needs binaural beats or isochronic tones. The oscillation range and time fields
        /// also need the oscillate toggle. Validation comes last because MarkInput reads the
        /// interactable states set here.
        /// </summary>
        public void UpdateUiElementsBasedOnToggles()
        {

            bool globalState = BinauralBeatsToggle.isOn || SlowStrobeToggle.isOn || UseIsochronicsToggle.isOn;

            BaseToneInput.interactable = BinauralBeatsToggle.isOn || UseIsochronicsToggle.isOn;
            WakeFrequencyInput.interactable = globalState;
            TranceFrequencyInput.interactable = globalState;
            BringDownTimeInput.interactable = globalState;
            WakeUpTimeInput.interactable = globalState && !isLooping;
            
            OscillateToggle.interactable = globalState;

            OscillateRangeInput.interactable = globalState && OscillateToggle.isOn;


            OscillateTimeInput.interactable = globalState && OscillateToggle.isOn;
            ValidateInputs();
        }

    }
}
