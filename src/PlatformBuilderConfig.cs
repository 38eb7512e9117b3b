/*
 * Serializable data pairing an integer build number with a version name.
 */
using UnityEngine;

[System.Serializable]
public class PlatformBuilderConfig
{
    public int buildNumber;
    public string VersionName;
}
