/// <summary>A VR UI element that the gaze pointer can activate.</summary>
public interface iVrGui
{
    bool IsGazeActivatable();
    void Activate();
    void OnGazeEnter();
    void OnGazeLeft();
}

/// <summary>Reloads what it reads from the player preferences when SettingsUiManager changes them.</summary>
public interface iSettingsDependency
{
    void ReloadPlayerSettings();
}

namespace TORRADOR
{
    /// <summary>What TORRADORServer reports to the Sessionmaker's main view.</summary>
    public interface IMainView
    {
        void UpdateNetworkStatus(string status);
        void UpdateTransmissionStatus(string status);
        void SetTransmissionDone();
    }
}
