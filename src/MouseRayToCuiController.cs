/*
 * Each frame asks the CurvedUI raycaster which objects lie under the mouse and, on the frame Fire1
 * goes down, activates those carrying a VrUGuiButton marked mouse-clickable.
 */
using System.Collections.Generic;
using UnityEngine;
using CurvedUI;

public class MouseRayToCuiController : MonoBehaviour
{
	public CurvedUIRaycaster CuiRaycaster;
	
	// Update is called once per frame
	void Update () 
	{
		List<GameObject> clickableObjects = CuiRaycaster.GetObjectsUnderScreenPos(Input.mousePosition);

		if (Input.GetButtonDown("Fire1"))
		{
			// Every matching button under the cursor fires from one click.
			foreach (GameObject clickableObj in clickableObjects)
			{
				VrUGuiButton clickButton = clickableObj.GetComponent<VrUGuiButton>();

				if (clickButton != null && clickButton.isMouseClickable)
				{
					Debug.Log ("Energize!");
					clickButton.Activate ();
				}

			}
		}
	}
}
