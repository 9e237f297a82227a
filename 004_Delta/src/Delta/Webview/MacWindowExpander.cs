/*
 * On start, shrinks the window height by 10 pixels, waits 0.1 seconds, then restores the original
 * size and fullscreen mode. Afterwards it destroys its own GameObject, so the resize happens once
 * per instance.
 */
using System.Collections;
using UnityEngine;

namespace Delta.Webview
{
    // MacOSの表示に関するハック
    public class MacWindowExpander : MonoBehaviour
    {
        private void Start()
        {
            StartCoroutine(UpdateScreenSize());
        }

        private IEnumerator UpdateScreenSize()
        {
            int width = Screen.width;
            int height = Screen.height;
            bool fullScreen = Screen.fullScreen;

            Screen.SetResolution(width, height - 10, fullScreen);

            yield return new WaitForSeconds(0.1f);

            // The width, height and fullscreen values restored here are the ones captured before
            // the change.
            Screen.SetResolution(width, height, fullScreen);
            Destroy(gameObject);
        }
    }
}
