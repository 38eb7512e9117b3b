/// <summary>
/// Names the folder under persistentDataPath that sessions are extracted into.
/// </summary>
public class TorradorGlobals
{
    public const string version1PathSuffix = ".v1Sessions";
}
