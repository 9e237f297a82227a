/*
 * Serializable shapes for a room preset reply: the response's __dat holds a Preset array, each an
 * id plus a binary code.
 */
namespace Delta.Network.Container
{
    [System.Serializable]
    public class RoomPresetResponse : BaseResponse
    {
        public PresetData __dat;
    }

    [System.Serializable]
    public class PresetData
    {
        public Preset[] presets;
    }

    [System.Serializable]
    public class Preset
    {
        public int presetId;
        public string binaryCode = "";
    }
}
