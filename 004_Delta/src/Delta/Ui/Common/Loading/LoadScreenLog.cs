using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common.Loading
{

public class LoadScreenLog : MonoBehaviour
{
    [SerializeField] public Text text;
    [SerializeField] public Image image;
    [SerializeField] public Color[] colors;
    int id_;

    // Start is called before the first frame update
    void Start()
    {
        return;
    }

    // Update is called once per frame
    void Update()
    {
        return;
    }

    public void SetId(int id)
    {
        id_ = id;
        // Alternates the row color by parity of id; colors needs at least two entries.
        image.color = colors[id & 0x1];
    }
}

}
