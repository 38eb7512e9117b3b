/*
 * Parses a timed text script into lines and, while running, writes into a TextMeshPro field the
 * text of whichever line covers the current clock. InitWithTextScript or LoadHardCodedSession
 * fills the list first. RestartScript then zeroes the clock and lets Update advance it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a timed text script, one "start | stay | text" entry per line: each line's text is shown
/// from its start time for its stay time, and nothing between lines.
/// </summary>
public class HypnoScriptPresenter : MonoBehaviour
{
    private class ScriptLine
    {
        public float StartTime;
        public float StayTime;
        public string LineText;
    }

    [SerializeField] private TextMeshProUGUI ScriptText;

    [TextArea(3, 10)]
    [SerializeField] private string HardCodedScript;

    private List<ScriptLine> lines = new List<ScriptLine>();
    private float clock;
    private bool running;

    public bool InitWithTextScript(string script)
    {
        var parsed = Parse(script);
        // On a parse failure the previous lines are kept and false is returned, so the presenter
        // goes on showing the last script that parsed.
        if (parsed == null)
        {
            Debug.LogError("text script could not be parsed");
            return false;
        }
        lines = parsed;
        return true;
    }

    public void LoadHardCodedSession()
    {
        InitWithTextScript(HardCodedScript);
    }

    public float getLength()
    {
        if (lines.Count == 0)
        {
            return 0;
        }
        // The last line's end is the script length: Parse rejects any line that starts before the
        // previous one ends, so the last line also ends latest.
        var last = lines[lines.Count - 1];
        return last.StartTime + last.StayTime;
    }

    public void RestartScript()
    {
        clock = 0;
        running = true;
        ShowCurrentLine();
    }

    void Update()
    {
        if (!running)
        {
            return;
        }
        clock += Time.deltaTime;
        ShowCurrentLine();
    }

    private void ShowCurrentLine()
    {
        var text = string.Empty;
        foreach (var line in lines)
        {
            // The start is inclusive and the end exclusive, so a line ending at 5 and the next
            // starting at 5 never match together. If no line covers the clock, the field is
            // cleared.
            if (clock >= line.StartTime && clock < line.StartTime + line.StayTime)
            {
                text = line.LineText;
            }
        }
        ScriptText.text = text;
    }

    /// <summary>
    /// The rules of TextScriptHandler: point decimals without sign, lines that don't overlap,
    /// non-empty text, empty lines skipped. Null when the script breaks one.
    /// </summary>
    private static List<ScriptLine> Parse(string script)
    {
        if (string.IsNullOrEmpty(script))
        {
            return null;
        }
        var result = new List<ScriptLine>();
        double lastEnd = 0;
        foreach (var line in Regex.Split(script, "\r\n|\r|\n"))
        {
            // Only truly empty lines are skipped; a line of spaces splits into one field and fails
            // the three-field check.
            if (string.IsNullOrEmpty(line)) continue;
            var split = line.Split('|');
            double start, stay;
            if (split.Length != 3 ||
                !double.TryParse(split[0].Trim(), NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out start) ||
                !double.TryParse(split[1].Trim(), NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out stay) ||
                start < lastEnd || string.IsNullOrEmpty(split[2].TrimStart()))
            {
                return null;
            }
            lastEnd = start + stay;
            // The text is everything after the second bar, with leading whitespace removed; a bar
            // inside the text would make four fields and reject the line.
            result.Add(new ScriptLine { StartTime = (float)start, StayTime = (float)stay, LineText = split[2].TrimStart() });
        }
        return result;
    }
}
