using UnityEngine.SceneManagement;
using UnityEngine;

public class QuitSessionOnAnyInput : MonoBehaviour
{
	void Start () 
	{
		CardboardMagnetSensor magneti = GetComponent<CardboardMagnetSensor>();

		if (magneti != null)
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
