/*
 * Opens Url via Application.OpenURL when the Button on this same GameObject is clicked.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OpenLinkBehaviour : MonoBehaviour
{
	public string Url;


	private void Start()
	{
		GetComponent<Button>().onClick.AddListener(() => Open());
	}

	public void Open()
	{
		Application.OpenURL(Url);
	}
}
