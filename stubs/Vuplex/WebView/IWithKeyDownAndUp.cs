// Stands in for Vuplex 3D WebView's IWithKeyDownAndUp (web views taking separate key down and up).
namespace Vuplex.WebView
{
    public interface IWithKeyDownAndUp
    {
        void KeyDown(string key, KeyModifier modifiers);
        void KeyUp(string key, KeyModifier modifiers);
    }
}
