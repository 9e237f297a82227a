/*
 * Drives a labelled slider whose value comes from a caller-supplied getter. It has minus and plus
 * buttons that step by a fixed amount (also on long press) and an initial-value button that
 * restores the clamped value read at Initialize. The value label shows the slider value times 100
 * with no decimals. SetValue clamps to the given range. Redraw re-reads the getter and clamps to
 * 0..1.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Delta.Core.Language;

namespace Delta.Avatar.Default
{
    public class DefaultAvatarUiSlider : DefaultAvatarUiBase
    {
        public delegate void OnValueChanged(float value);

        /// <summary>
        /// Read once in Initialize and again on each Redraw, so it must be set by Initialize before
        /// Redraw runs.
        /// </summary>
        Func<float> sliderValueGetter_;
        /// <summary>
        /// The clamped start value, e.g. a getter result of 1.3 with max 1 stores 1.0, which the
        /// initial-value button restores.
        /// </summary>
        float initValue;

        [SerializeField]
        Text labelText = null;

        [SerializeField]
        Text valueText = null;

        [SerializeField]
        Slider slider = null;

        [SerializeField]
        UiColliderCallbacker initBtnCol = null;

        [SerializeField]
        UiColliderCallbackerWithRepeat minusBtnCol = null;

        [SerializeField]
        UiColliderCallbackerWithRepeat plusBtnCol = null;

        public void Initialize(string label, Func<float> getter, float changeAmount = 0.01f, float min = 0, float max = 1)
        {

            // ゲッター設定
            sliderValueGetter_ = getter;

            // 値取得
            float currentSliderValue = sliderValueGetter_();

            // ラベル設定
            if (labelText != null && !string.IsNullOrEmpty(label))
            {
                labelText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(label);
            }

            // 初期設定ボタン
            if (initBtnCol != null)
            {
                initBtnCol.Initialize();
            }

            // マイナスボタン
            if (minusBtnCol != null)
            {
                minusBtnCol.Initialize();
            }

            // プラスボタン
            if (plusBtnCol != null)
            {
                plusBtnCol.Initialize();
            }

            // 値変更を伝えるためにコールバック設定
            if (minusBtnCol != null)
            {
                minusBtnCol.Callback = () =>
                {
                    // Steps from the slider's current value and clamps, e.g. 0.005 - 0.01 becomes
                    // 0.
                    SetValue(slider.value - changeAmount, min, max);
                };
                minusBtnCol.onLongPress = () =>
                {
                    SetValue(slider.value - changeAmount, min, max);
                };
            }

            if (plusBtnCol != null)
            {
                plusBtnCol.Callback = () =>
                {
                    SetValue(slider.value + changeAmount, min, max);
                };
                plusBtnCol.onLongPress = () =>
                {
                    SetValue(slider.value + changeAmount, min, max);
                };
            }

            if (initBtnCol != null)
            {
                initBtnCol.Callback = () =>
                {
                    SetValue(initValue, min, max);
                };
            }

            // スライダーも値変更が来たら値表示を変更
            slider.onValueChanged.AddListener((float a) =>
            {
                // Shows a percent-style number, e.g. 0.456 gives 45.6 and displays "46".
                valueText.text = (slider.value * 100).ToString("f0");
            });

            // いきなりセットせず0からスタートする
            slider.value = 0;

            // 値
            initValue = SetValue(currentSliderValue, min, max);
        }

        public float SetValue(float value, float min = 0, float max = 1)
        {
            slider.value = Mathf.Clamp(value, min, max);
            return slider.value;
        }

        public void SetOnValueChangedEvent(OnValueChanged callback)
        {
            if (callback != null)
            {
                // RemoveAllListeners also drops the label listener added in Initialize, so
                // afterwards the label follows the slider only if the callback updates it.
                slider?.onValueChanged.RemoveAllListeners();
                slider?.onValueChanged.AddListener(callback.Invoke);
            }
        }

        // スライダーUI独自の処理
        public override void Redraw()
        {
            base.Redraw();

            // スライダーの値が変更されていたら再設定
            SetValue(sliderValueGetter_(), 0, 1);
        }
    }
}
