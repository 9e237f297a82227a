/*
 * Shows or hides a loading indicator by switching its assigned top object on or off, and does
 * nothing when no object is assigned.
 */
using UnityEngine;

public class AvatarNowloading2 : MonoBehaviour
{
    [SerializeField] public Transform avatarLoadingTop = null;

    private void Start()
    {
    }

    public void SetAvatarLoading(bool isOn)
    {
        if (avatarLoadingTop != null)
        {
            avatarLoadingTop.gameObject.SetActive(isOn);
        }
    }

    private void Update()
    {

    }
}
