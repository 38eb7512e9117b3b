/*
 * Loads the hub scene on any key or button press, and on the Cardboard magnet trigger when a
 * CardboardMagnetSensor sits on this object.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class QuitSessionOnAnyInput : MonoBehaviour
{
	void Start () 
	{
		CardboardMagnetSensor magnetSensor = GetComponent<CardboardMagnetSensor>();

		if (magnetSensor != null)
		{
			CardboardMagnetSensor.OnCardboardTrigger += OnCardBoardTrigger;
		}
	}

	void OnDestroy()
	{
		CardboardMagnetSensor.OnCardboardTrigger -= OnCardBoardTrigger;
	}

	void OnCardBoardTrigger()
	{
		QuitSession();
	}
	
	void Update () 
	{
		if (Input.anyKeyDown)
		{
			QuitSession();
		}
	}

	void QuitSession()
	{
		SceneManager.LoadScene ("hub");
	}
}
