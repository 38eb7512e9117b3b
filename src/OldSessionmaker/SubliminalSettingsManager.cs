using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    /// <summary>
    /// Edits timing, scaling, fade and opacity for text or picture cues, checking that each min
    /// does not exceed its max.
    /// </summary>
    public class SubliminalSettingsManager : MonoBehaviour
    {

        [SerializeField]
        private TMP_InputField StayTimeMinInput;

        [SerializeField]
        private TMP_InputField StayTimeMaxInput;

        [SerializeField]
        private TMP_InputField ScalingMinInput;

        [SerializeField]
        private TMP_InputField ScalingMaxInput;

        [SerializeField]
        private TMP_InputField FadeInInput;

        [SerializeField]
        private TMP_InputField FadeOutInput;

        [SerializeField]
        private TMP_InputField MaxOpacityInput;

        [SerializeField]
        private TMP_InputField IntervalInput;

        private bool isLooping;

        public void ValidateInputs()
        {
            // Minimum stay must be at least more than 0
            // Stay min must be smaller than stay max
            MarkInput(StayTimeMinInput, IsPositiveFloatAndLowerThanInclusive(StayTimeMinInput.text, StayTimeMaxInput.text));

            // Maximum stay must be at least more than 0
            // Stay max must be larger than stay min
            MarkInput(StayTimeMaxInput, IsPositiveFloatAndLargerThanInclusive(StayTimeMaxInput.text, StayTimeMinInput.text));

            // Minimum of scaling must be at least more than 0
            // Scaling min must be smaller than scaling max
            MarkInput(ScalingMinInput, IsPositiveFloatAndLowerThanInclusive(ScalingMinInput.text, ScalingMaxInput.text));

            // Maximum of scaling must be at least more than 0
            // Scaling max must be larger than scaling min
            MarkInput(ScalingMaxInput, IsPositiveFloatAndLargerThanInclusive(ScalingMaxInput.text, ScalingMinInput.text));

            // Time must be a positive float
            MarkInput(FadeInInput, IsPositiveFloat(FadeInInput.text));

            // Time must be a positive float
            MarkInput(FadeOutInput, IsPositiveFloat(FadeOutInput.text));

            // Max opacity must be over 0 (out of 1)
            MarkInput(MaxOpacityInput, IsPositiveFloat(MaxOpacityInput.text));

            // Interval must be over 0 (can be more than 1 because some text is supposed to be shown twice, all statements are still looped as long as Session is long though)
            MarkInput(IntervalInput, IsPositiveFloat(IntervalInput.text));
        }

        private void MarkInput(TMP_InputField input, bool isValid)
        {
            if (isValid || !input.interactable)
            {
                input.GetComponent<Image>().color = Color.white;
            }
            else
            {
                input.GetComponent<Image>().color = Color.red;
            }

        }

        private bool IsPositiveFloat(string text)
        {
            float resultValue;
            bool success = float.TryParse(text, out resultValue);

            return success && resultValue > 0;
        }

        private bool IsPositiveFloatAndLowerThanInclusive(string text, string comparisonText)
        {
            float resultValue;
            float comparisonResult;

            bool success = float.TryParse(text, out resultValue);
            bool comparisonSuccess = float.TryParse(comparisonText, out comparisonResult);

            // If the other bound fails to parse, only positivity is checked, so the error shows on
            // the bad field alone. Equal min and max are allowed.
            return success && resultValue > 0 && (!comparisonSuccess || (comparisonSuccess && resultValue <= comparisonResult));
        }

        private bool IsPositiveFloatAndLargerThanInclusive(string text, string comparisonText)
        {
            float resultValue;
            float comparisonResult;

            bool success = float.TryParse(text, out resultValue);
            bool comparisonSuccess = float.TryParse(comparisonText, out comparisonResult);

            return success && resultValue > 0 && (!comparisonSuccess || (comparisonSuccess && resultValue >= comparisonResult));
        }

        /// <summary>
        /// Fields that fail to parse are stored as 0 without error.
        /// </summary>
        public Session.SubliminalSettings GetSettings()
        {
            Session.SubliminalSettings newSubliminalSettings = new Session.SubliminalSettings();

            float.TryParse(StayTimeMinInput.text, out newSubliminalSettings.StayMin);
            float.TryParse(StayTimeMaxInput.text, out newSubliminalSettings.StayMax);
            float.TryParse(ScalingMinInput.text, out newSubliminalSettings.ScaleMin);
            float.TryParse(ScalingMaxInput.text, out newSubliminalSettings.ScaleMax);
            float.TryParse(FadeInInput.text, out newSubliminalSettings.FadeInTime);
            float.TryParse(FadeOutInput.text, out newSubliminalSettings.FadeOutTime);
            float.TryParse(MaxOpacityInput.text, out newSubliminalSettings.MaxOpacity);
            float.TryParse(IntervalInput.text, out newSubliminalSettings.Interval);

            return newSubliminalSettings;
        }

        public void SetSettings(Session.SubliminalSettings newSettings)
        {
            if (newSettings == null)
            {
                // A null argument fills the fields from a default settings object.
                newSettings = new Session.SubliminalSettings();
            }

            // With "##.###" a zero value becomes an empty string, and any other value is rounded
            // to three decimals.
            StayTimeMinInput.text = newSettings.StayMin.ToString("##.###");
            StayTimeMaxInput.text = newSettings.StayMax.ToString("##.###");
            ScalingMinInput.text = newSettings.ScaleMin.ToString("##.###");
            ScalingMaxInput.text = newSettings.ScaleMax.ToString("##.###");
            FadeInInput.text = newSettings.FadeInTime.ToString("##.###");
            FadeOutInput.text = newSettings.FadeOutTime.ToString("##.###");
            MaxOpacityInput.text = newSettings.MaxOpacity.ToString("##.###");
            IntervalInput.text = newSettings.Interval.ToString("##.###");
        }

    }
}
