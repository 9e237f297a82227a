// Stands in for TextMesh Pro's TextMeshProUGUI (UI text component).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
