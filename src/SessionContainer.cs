/*
 * Holds a serializable description of a session (title, text, icon, file name and length in
 * seconds) and hands it to a SessionInfoPresenter. getLengthFormatted turns the length into
 * readable text, and the constructor fills the title and description from a Session while leaving
 * the file name empty.
 */
using System;
using UnityEngine;

public class SessionContainer : MonoBehaviour
{
    [Serializable]
    public class SessionDescriptor
    {
        public string filename;
        public string Title;
        [TextArea(3, 10)]
        public string Description;
        public Sprite Icon;
        public float Length;
        public bool isStandAloneScene;
        public string customSessionFeatures;

        public string getLengthFormatted()
        {
            // Any length of −1 or below means the length is not known yet.
            if (Length <= -1)
            {
                return "Unknown, play once to determine";
            }
            else
            {
                var returnString = String.Empty;
                // Each nonzero unit is appended in singular or plural form, with a comma only
                // after earlier text; e.g. 3725 s gives 1 hour, 2 minutes, 5 seconds, and 90061 s
                // gives 1 day, 1 hour, 1 minute, 1 second.
                var tsp = TimeSpan.FromSeconds(Length);
                if (tsp.Days > 0)
                {
                    returnString = returnString + tsp.Days + (tsp.Days != 1 ? " days" : " day");
                }
                if (tsp.Hours > 0)
                {
                    if (returnString.Length > 0)
                    {
                        returnString += ", ";
                    }
                    returnString = returnString + tsp.Hours + (tsp.Hours != 1 ? " hours" : " hour");
                }
                if (tsp.Minutes > 0)
                {
                    if (returnString.Length > 0)
                    {
                        returnString += ", ";
                    }
                    returnString = returnString + tsp.Minutes + (tsp.Minutes != 1 ? " minutes" : " minute");
                }
                if (tsp.Seconds > 0)
                {
                    if (returnString.Length > 0)
                    {
                        returnString += ", ";
                    }
                    returnString = returnString + tsp.Seconds + (tsp.Seconds != 1 ? " seconds" : " second");
                }

                // Zero, lengths under one second and lengths between −1 and 0 skip every unit and
                // give an empty string; fractions of a second are dropped.
                return returnString;
            }
        }
    }

    public SessionDescriptor session;

    public SessionContainer(Session sessionInfos)
    {
        session = new SessionDescriptor();
        session.Title = sessionInfos.Name;
        session.Description = sessionInfos.Description;
        session.filename = String.Empty;
    }

    public void SetInfoToSessionPresenter(SessionInfoPresenter sip)
    {
        sip.SetInfo(session);
    }
}
