/*
 * Shows a loading image that spins for as long as the component is enabled. SetAvatarLoading
 * toggles the top object and straightens the image, and Start moves this RectTransform to its
 * anchor point.
 */
using UnityEngine;

public class AvatarNowloading : MonoBehaviour
{
    [SerializeField] public Transform avatarLoadingTop = null;
    [SerializeField] public RectTransform avatarLoadingImage_ = null;

    private void Start()
    {        
        var rect = GetComponent<RectTransform>();        
        if (rect != null)
        {            
            rect.anchoredPosition = new Vector2(0, 0);       
        }
    }

    public void SetAvatarLoading(bool isOn)
    {
        if (avatarLoadingTop != null)
        {
            avatarLoadingTop.gameObject.SetActive(isOn);
            avatarLoadingImage_.rotation = Quaternion.identity;

        }
    }

    private void Update()
    {
        if (avatarLoadingImage_ != null)
        {
           // Turns the image 5 degrees about its z axis on every frame, so the spin speed depends
           // on the frame rate.
           avatarLoadingImage_.transform.Rotate(new Vector3(0f, 0f, 1f), -5f);            
        }
    }

}
