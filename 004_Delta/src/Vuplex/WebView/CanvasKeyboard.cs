// Stands in for Vuplex 3D WebView's CanvasKeyboard (an on-screen keyboard on a UI canvas; its key
// presses come through BaseKeyboard.InputReceived).
namespace Vuplex.WebView {

    public class CanvasKeyboard : BaseKeyboard {
    }
}
