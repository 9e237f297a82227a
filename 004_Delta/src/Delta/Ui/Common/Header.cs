/*
 * Header bar that shows the player's name, ID, icon, official badge and coin counts, plus battery
 * and Wi-Fi indicators. The setter methods read UserInfoManager when called; the user icon is
 * requested from ThumbnailManager with a loading placeholder shown first. Awake hides the battery
 * widget. While it is active, Update refreshes the level every 30 seconds and switches the
 * charging image to match the battery status, and OnEnable refreshes the level at once.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Network.Thumbnail;

namespace Delta.Ui.Common
{
    public class Header : MonoBehaviour
    {
        // バッテリーのアップデート間隔
        const float BATTERY_UPDATE_INTERVAL = 30.0f;
        // バッテリー残量わずかの基準値
        const float VATTERY_FEW_BORDER = 0.2f;

        // headerのui
        [SerializeField]
        private UiColliderCallbacker uiCoin;

    	[SerializeField]
    	private Text playerName;

    	[SerializeField]
    	private Text playerID;

    	[SerializeField]
    	private Text payCoin;

    	[SerializeField]
    	private Text freePoint;

    	[SerializeField]
    	private Image userIcon;

    	[SerializeField]
    	private GameObject officialIcon;

        [SerializeField]
        private GameObject batteryUi;

        /// <summary>
        /// バッテリー通常時カラー
        /// </summary>
        [SerializeField]
        private Color batteryNormalColor = Color.green;

        /// <summary>
        /// バッテリー低下時カラー
        /// </summary>
        [SerializeField]
        private Color batteryFewColor = Color.red;

        /// <summary>
        /// バッテリースライダー
        /// </summary>
        [SerializeField]
        private Slider batterySlider;

        /// <summary>
        /// バッテリー画像
        /// </summary>
        [SerializeField]
        private Image batteryAmountImage;

        /// <summary>
        /// バッテリー充電中画像
        /// </summary>
        [SerializeField]
        private Image batteryChargingImage;

    	[SerializeField]
    	private GameObject[] wifiIcons;
        /// <summary>
        /// Returns whatever playerName shows, such as the name SetUserNameID last wrote.
        /// </summary>
        public string UserName
        {
            get
            {
                return playerName.text;
            }
        }
        /// <summary>
        /// 経過時間
        /// </summary>
        float elapsedTime = 0.0f;
        public void ViewUpdate()
    	{
    	}

        /// <summary>
        /// Hides the battery widget and every Wi-Fi icon.
        /// </summary>
        private void Awake()
        {
            batteryUi.SetActive(false);
            UpdateWifiIcon();
        }

        private void Update()
        {
            // Nothing here runs while batteryUi is inactive, and the timer stays paused too.
            if(batteryUi.activeSelf)
            {
                elapsedTime += Time.deltaTime;
                // Once 30 seconds have built up, UpdateBattery reads the level and resets the
                // timer.
                if(elapsedTime >= BATTERY_UPDATE_INTERVAL)
                {
                    UpdateBattery();
                }

                // The status is checked every frame, but enabled is written only when it changes.
                bool batteryCharging = SystemInfo.batteryStatus == BatteryStatus.Charging;
                if (batteryChargingImage.enabled != batteryCharging)
                {
                    batteryChargingImage.enabled = batteryCharging;
                }
            }
    	}

        void UpdateBattery()
        {
            // batteryLevel runs from 0 to 1, or -1 when unknown. The comparison reads the slider
            // value after the slider clamps it to its range. For example, 0.15 gets
            // batteryFewColor, and exactly 0.2 does too.
            batterySlider.value = SystemInfo.batteryLevel;

            if (batterySlider.value <= VATTERY_FEW_BORDER)
            {
                batteryAmountImage.color = batteryFewColor;
            }
            else
            {
                batteryAmountImage.color = batteryNormalColor;
            }

            // Resetting here makes the next interval count from this refresh, including one run
            // from OnEnable.
            elapsedTime = 0.0f;
        }
        public void SetUserNameID()
        {
            playerName.text = UserInfoManager.Instance.myProfileData.accountName;
            playerID.text = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
        }

        public void SetOfficailIcon(bool isOfficial)
        {
            officialIcon.SetActive(isOfficial);
        }

        /// <summary>
        /// Skipped when userIcon is missing or there is no login info. Otherwise a "user" loading
        /// sprite shows until the request fills the image.
        /// </summary>
        public void SetUserIcon()
        {
            // 自分のアイコンはサムネイルで取得してくる
            if (userIcon && UserInfoManager.Instance.UserInfo.LoginInfo != null)
            {
                userIcon.sprite = ThumbnailManager.Instance.GetLoadingImage("user");
                ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.User, UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, userIcon, "user");
            }
        }

        public void RemoveUserIcon()
        {
            // Releases the reference for the same character UUID and Image that SetUserIcon
            // registered.
            ThumbnailManager.Instance.RemoveReference(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, userIcon);
        }

        public void SetUserMoney()
        {
            // The "#,0" format adds group separators with no decimals; 1234567 shows as 1,234,567
            // under a culture that groups with commas.
            payCoin.text = UserInfoManager.Instance.myProfileData.payPoint.ToString("#,0");
            freePoint.text = UserInfoManager.Instance.myProfileData.freePoint.ToString("#,0");
        }

        private void OnEnable()
        {
            // Refreshes the battery as soon as the header is enabled instead of waiting 30
            // seconds.
            if(batteryUi.activeSelf)
            {
                UpdateBattery();
            }
        }

    	/// <summary>
    	/// Only hides the icons, skipping null entries; none is shown here.
    	/// </summary>
    	public void UpdateWifiIcon()
    	{
    		// アイコンを全て非表示に
    		if( wifiIcons != null )
    		{
    			for(int i = 0; i < wifiIcons.Length; ++i)
    			{
    				GameObject icon = wifiIcons[i];
    				if( icon != null )
    				{
    					icon.SetActive(false);
    				}
    			}
            }
        }
    }
}
