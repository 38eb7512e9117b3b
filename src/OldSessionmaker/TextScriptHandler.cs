/*
 * Edits a timed text script in which each non-empty line reads "start | stay | text", with times
 * in seconds. Every edit, end of edit and deselect re-parses the whole text. Parsing stops at the
 * first bad line with a 1-based line message; on success it shows the script's end time in minutes
 * and seconds. That end time is kept in lastLength, and the auto-add option writes it at the start
 * of a new line after Enter, so parsing must run before the insertion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OldSessionmaker
{
    public class TextScriptHandler : MonoBehaviour
    {

        [SerializeField]
        private TMP_InputField ScriptingInput;

        [SerializeField]
        private TextMeshProUGUI LengthInfo;

        [SerializeField]
        private TextMeshProUGUI ErrorMessage;

        [SerializeField]
        private Toggle AutoAddSecondsToggle;

        public string textLengthEmpty = "Text is empty, feature is unused.";
        public string textLengthError = "Text cannot be parsed.";

        /// <summary>
        /// Holds the end of the last script that parsed successfully; an error leaves the previous
        /// value in place.
        /// </summary>
        private double lastLength = 0;

        private bool gotoLastCaretPosition;
        private int unchangedCaretPosition;

        class ScriptLineAlt
        {
            public float StartTime = 1f;
            public float StayTime = 1f;
            public string LineText = string.Empty;

            public ScriptLineAlt(double startTime, double stayTime, string text)
            {
                StartTime = (float)startTime;
                StayTime = (float)stayTime;
                LineText = text;
            }
        }

        public void OnInputValueChanged()
        {
            var inputText = ScriptingInput.text;

            if (string.IsNullOrEmpty(inputText)) return;

            // check if input is valid. this is also done 
            // a) when deselecting the input field and
            // b) when pressing enter key
            ParseTextScript();


            // check if we should automatically add the seconds.
            if (AutoAddSecondsToggle.isOn)
            {
                // detect, if the last key was return
                if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
                {

                    // Checking for the trailing line break also stops the text set below, which
                    // raises this handler again, from being appended a second time, because the
                    // new text no longer ends with a line break. For example, after "0 | 5 |
                    // Hello" and Enter, "5 | " is added so that the next line starts when the last
                    // one ends.
                    if (inputText.EndsWith("\r\n") || inputText.EndsWith("\n") || inputText.EndsWith("\r"))
                    {
                        // lastLength is written with a point, the only decimal separator the
                        // parser accepts, whatever the current culture.
                        inputText += lastLength.ToString(CultureInfo.InvariantCulture);
                        inputText += " | ";
                        // this sets the same value to the inputfield and raises an event ... :-(
                        // and sets the cursor to the start of the line
                        ScriptingInput.text = inputText;
                    }

                }
            }

        }

        public void OnEndEdit()
        {
            ParseTextScript();

        }

        public void OnDeselect()
        {
            ParseTextScript();
        }

        public void ParseTextScript()
        {

            ErrorMessage.text = string.Empty;
            LengthInfo.text = string.Empty;
            var text = ScriptingInput.text;


            if (string.IsNullOrEmpty(text))
            {
                LengthInfo.text = textLengthEmpty;
                return;
            }



            // Empty lines are skipped, including the one left after a trailing line break, but
            // they still count in the line numbers of error messages.
            var lines = Regex.Split(text, "\r\n|\r|\n");

            double startTime = 0;
            double stayTime = 0;

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (string.IsNullOrEmpty(line)) continue;

                // Exactly three parts are required, so the display text itself cannot contain '|'.
                var split = line.Split('|');
                if (split.Length != 3)
                {
                    SetError("Error in Line " + (i + 1) + ", invalid format");
                    return;
                }

                // Computed before the parses overwrite startTime and stayTime, so it holds the
                // previous line's end.
                var computedStartTime = startTime + stayTime;

                // After trimming, only digits and a point are accepted: no sign, thousands
                // separator or comma. So "-1" and "1,5" both fail.
                var startOkay = double.TryParse(split[0].Trim(),
                                                 NumberStyles.AllowDecimalPoint,
                                                 NumberFormatInfo.InvariantInfo,
                                                 out startTime);

                var stayOkay = double.TryParse(split[1].Trim(),
                                                 NumberStyles.AllowDecimalPoint,
                                                 NumberFormatInfo.InvariantInfo,
                                                 out stayTime);

                string lineText = split[2].TrimStart();

                if (!startOkay)
                {
                    SetError("Error in Line " + (i + 1) + ", could not parse StartTime");
                    return;
                }

                if (!stayOkay)
                {
                    SetError("Error in Line " + (i + 1) + ", could not parse StayTime");
                    return;
                }

                // After "0 | 5 | a", a line "3 | 2 | b" fails because 5 > 3, while a line starting
                // exactly at 5 passes.
                if (computedStartTime > startTime)
                {
                    SetError("Error in Line " + (i + 1) + ", Line begins before last line finishes at " + computedStartTime);
                    return;
                }

                if (string.IsNullOrEmpty(lineText))
                {
                    SetError("Error in Line " + (i + 1) + ", TextToDisplay is empty");
                    return;
                }


            }

            // The loop variables still hold the last non-empty line, so that line's end is the
            // script length. For example, 125.7 seconds gives 2 minutes and 5 seconds, and the
            // fraction is dropped.
            var scriptLength = startTime + stayTime;
            var scriptLengthMinutes = (int)(scriptLength / 60);
            var scriptLengthSeconds = (int)(scriptLength % 60);

            var lengthText = "Length of Script: ";
            // For a total under one second, neither part is added and only the label is shown.
            if (scriptLengthMinutes > 0)
            {
                if (scriptLengthMinutes == 1)
                {
                    lengthText += "1 minute";
                }
                else
                {
                    lengthText = lengthText + scriptLengthMinutes + " minutes";
                }
            }
            if (scriptLengthSeconds > 0)
            {
                if (scriptLengthMinutes > 0)
                {
                    lengthText += " and ";
                }
                if (scriptLengthSeconds == 1)
                {
                    lengthText += "1 second";
                }
                else
                {
                    lengthText = lengthText + scriptLengthSeconds + " seconds";
                }
            }

            LengthInfo.text = lengthText;

            lastLength = scriptLength;
        }

        private void SetError(string message)
        {
            LengthInfo.text = textLengthError;
            ErrorMessage.text = message;
        }

        public void SetText(string text)
        {
            // Null becomes empty text, for which parsing shows textLengthEmpty.
            if (text == null) text = string.Empty;

            ScriptingInput.text = text;

            ParseTextScript();
        }

        public string GetText()
        {
            return ScriptingInput.text;
        }
    }
}
