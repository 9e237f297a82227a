/*
 * Prepares a scene that loads a single world for checking. Awake puts the client into world-check
 * mode and takes the world path from the deep-link parameter "ch" when one is present. Start
 * initialises the movement and bridge modules and can add a dummy avatar as the local model. It
 * then scales the culling distances by the "nc" parameter and asks the bridge to load the world.
 */
using UnityEngine;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient;
using Delta.Avatar;

public class IW_WorldCheckScene : MonoBehaviour
{
    [SerializeField] public string checkWorldBinaryPath = null;
    [SerializeField] public GameObject dummyAvatarObject = null;

    private void Awake()
    {
        IWClient.isWorldCheck = true;
        if (UniversalDeepLinkManager.IsExistsKey("ch"))
        {
            checkWorldBinaryPath = UniversalDeepLinkManager.GetParameter("ch");
        }

        
    }

    private async void Start()
    {
        // モジュールをDDolに入れる
        SingletonMonoBehaviour<MoveManager>.Instance.Initialize();
        SingletonMonoBehaviour<IW_Bridge>.Instance.Initialize();

        if (dummyAvatarObject != null)
        {
            GameObject Avatar = Object.Instantiate(dummyAvatarObject);
            SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(Avatar);
            SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(Avatar, "");
        }

        // URLにncが付与されている場合は調整する
        float nc = 0;
        // If nc is missing or is not a number, the factor falls back to 1, which gives near and
        // far distances of 0.3 and 20. With nc=2 they become 0.6 and 40.
        if (!float.TryParse(UniversalDeepLinkManager.GetParameter("nc"), out nc))
        {
            nc = 1.0f;
        }

        IWClient.NearDistance = 0.3f * nc; // Distance culling, nearest distance
        IWClient.FarDistance = 20f * nc; // Distance culling, furthest distance

        // Start MapLoad after the preparations is complete
        SingletonMonoBehaviour<IW_Bridge>.Instance.RequestLocalWorld(checkWorldBinaryPath);
    }
}
