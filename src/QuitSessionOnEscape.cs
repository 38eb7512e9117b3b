/*
 * Returns to the hub through TorradorSceneManager, using a GeneralManager's HubSceneName when one
 * is found and hub otherwise; Escape triggers this only while checkInput is set, but ExitSession
 * can be called directly.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class QuitSessionOnEscape : MonoBehaviour
{
    public bool checkInput;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && checkInput)
        {
            ExitSession();
        }
    }

    public void ExitSession()
    {
        var hubName = "hub";

        var gmInstance = FindObjectOfType<GeneralManager>();
        if (gmInstance != null)
        {
            hubName = gmInstance.HubSceneName;
        }

        TorradorSceneManager.GetInstance().TransitionTo(hubName);
    }



}
