using Delta.Core.Utility;
using Delta.Network.RealTime;
using Sample;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.Avatar.Animation
{
    /// <summary>
    /// 動畫參數管理
	/// 內容: 動畫參數 (名字、類別(Bool Float Int Trigger None)、是否需要同步)、索引對應參數名稱、更新數值對應動畫參數、角色動畫 (從Animator元件拿值)
    /// </summary>
    public class AnimationParameterManager : MonoBehaviour
    {
        public Animator AvatarAnimator { get; set; }

        //動畫參數 (字典[名字,參數])
        private Dictionary<string, AnimationParameter> animationParams
            = new Dictionary<string, AnimationParameter>();

        //索引對應參數名稱 (字典[索引,動畫名稱])
        private Dictionary<int, string> indexToParamName
            = new Dictionary<int, string>();

        //索引對應排序編號 (字典[索引,排序編號])
        private Dictionary<int, int> indexSortNumbers
            = new Dictionary<int, int>();

        //待更新的動畫參數數值 (字典[參數,數值])
        private Dictionary<AnimationParameter, object> updateParamValueBuffer
            = new Dictionary<AnimationParameter, object>();

        //動畫參數數值 (字典[參數,數值])
        private Dictionary<AnimationParameter, object> paramValues
            = new Dictionary<AnimationParameter, object>();

        //預設動畫參數數值 (字典[參數,預設數值])
        private Dictionary<AnimationParameter, object> defaultParamValues
            = new Dictionary<AnimationParameter, object>();

        //字典[列舉,參數]
        private Dictionary<Enum, AnimationParameter> enumToParam
            = new Dictionary<Enum, AnimationParameter>();

        //float數值變化的門檻
        private float floatValueThreshold = 0.00001f;

        private bool initialized = false;
        private bool isOtherPlayer = false;
        private bool isDirty = false;

        /// <summary>
        /// 初始角色動畫
        /// </summary>
        public void Init()
        {
            // 如果初始角色動畫，則return
            if (initialized) { return; }

            // 讀取本地角色資訊 AvatarAnimator (從結點Animator元件拿)
            AvatarAnimator = GetComponentInChildren<Animator>();
            // 判斷是否為其他玩家
            isOtherPlayer = GetComponentInParent<OtherPlayer>() != null;
            // The default values are read through animationParams, so the parameters must be
            // collected first.
            CollectAnimationParams();
            CollectDefaultParamValues();
            initialized = true;
        }

        /// <summary>
        /// 收集動畫參數 (名字、參數類別)
        /// </summary>
        private void CollectAnimationParams()
        {
            if (AvatarAnimator == null)
            {
                return;
            }

            AnimatorControllerParameter[] parameters = AvatarAnimator.parameters;
            int sortNumber = 0;
            foreach (var param in parameters)
            {
                int index = Animator.StringToHash(param.name);                              // 名字
                AnimationParameter.Type type = AnimationParameter.ConvertType(param.type);  // 參數類別
                // Add throws on a duplicate name or hash, so Init would stop partway and leave
                // initialized false.
                animationParams.Add(param.name, new AnimationParameter(index, type, true)); // 字典[動畫名稱,結構體[名字,參數類別,設定可同步物件]
                indexToParamName.Add(index, param.name);                                    // 索引對應參數名稱的字典[索引,動畫名稱]
                indexSortNumbers.Add(index, sortNumber);                                    // 索引對應排序編號的字典[索引,排序編號]
                sortNumber++;
            }
        }

        /// <summary>
        /// 收集預設動畫參數數值、動畫參數數值
        /// </summary>
        private void CollectDefaultParamValues()
        {
            if (AvatarAnimator == null)
            {
                return;
            }

            foreach (var param in animationParams.Values)
            {
                // Triggers hold no lasting value, so they never enter paramValues and are never
                // sent to other players.
                if (param.ParamType != AnimationParameter.Type.Trigger)     // trigger 不需紀錄預設值
                {
                    object value = null;
                    switch (param.ParamType)
                    {
                        case AnimationParameter.Type.Float:
                            value = AvatarAnimator.GetFloat(param.Index);   // 預設數值
                            break;
                        case AnimationParameter.Type.Int:
                            value = AvatarAnimator.GetInteger(param.Index);
                            break;
                        case AnimationParameter.Type.Bool:
                            value = AvatarAnimator.GetBool(param.Index);
                            break;
                    }
                    defaultParamValues.Add(param, value);
                    paramValues.Add(param, value);
                }
            }
        }

        /// <summary>
        /// 數據更新
        /// </summary>
        private void Update()
        {
            //set data
            UpdateParameterFromBuffer();
        }

        /// <summary>
        /// 重設動畫參數
        /// </summary>
        public void ResetParameterValues()
        {
            if (!initialized) { return; }

            //把動畫參數值丟回動畫
            foreach (KeyValuePair<AnimationParameter, object> pair in defaultParamValues)
            {
                // Goes through the buffer, so the defaults reach the Animator and the network on
                // the next Update.
                SetAnimationParameter(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// 透過動畫索引取得動畫物件
        /// </summary>
        /// <param name="index">動畫索引</param>
        /// <returns></returns>
        public AnimationParameter GetParameterObject(int index)
        {
            //If it's not initialized, return null.
            if (!initialized) { return null; }

            //If in indexToParamName doesn't have the index param, return null.
            if (!indexToParamName.ContainsKey(index)) { return null; }

            //Find the index param.
            string nameToFind = indexToParamName[index];

            //Return the param index.
            return GetParameterObject(nameToFind);
        }

        /// <summary>
        /// 透過動畫名字取得動畫物件
        /// </summary>
        /// <param name="paramName">動畫名字</param>
        /// <returns></returns>
        public AnimationParameter GetParameterObject(string paramName)
        {
            //If it's not initialized, return null.
            if (!initialized) { return null; }

            //If in animationParams doesn't have the paramName animation param, return null.
            if (!animationParams.ContainsKey(paramName)) { return null; }

            //Return the paramName animation param.
            return animationParams[paramName];
        }

        /// <summary>
        /// 透過列舉是否有找到動畫物件，沒有就新增
        /// </summary>
        /// <param name="param">動畫物件</param>
        /// <returns></returns>
        public AnimationParameter GetParameterObject(Enum param)
        {
            //If it's not initialized, return null.
            if (!initialized) { return null; }

            //If in enum animation param doesn't have the param, then add animation param.
            if (!enumToParam.ContainsKey(param))
            {
                // The enum name must match the Animator parameter name; a miss caches null and
                // later set calls on it do nothing.
                enumToParam.Add(param, GetParameterObject(param.ToString()));
            }

            //Return the animation param.
            return enumToParam[param];
        }

        /// <summary>
        /// 透過參數物件取得動畫參數
        /// </summary>
        /// <param name="param">參數物件</param>
        /// <returns></returns>
        public object GetParameterValue(AnimationParameter param)
        {
            //If paramValues doesn't have param animation object, then return null.
            if (param == null || !paramValues.ContainsKey(param)) { return null; }

            //Return param param animation object.
            return paramValues[param];
        }

        /// <summary>
        /// 透過列舉取得動畫參數
        /// </summary>
        /// <param name="param">列舉物件</param>
        /// <returns></returns>
        public object GetParameterValue(Enum param)
        {
            return GetParameterValue(GetParameterObject(param));
        }

        /// <summary>
        /// 設置動畫參數
        /// </summary>
        /// <param name="param">列舉物件</param>
        /// <param name="value">預設null</param>
        public void SetAnimationParameter(AnimationParameter param, object value = null)
        {
            //Return if Animator component is null or the param is null
            if (AvatarAnimator == null || param == null) { return; }

            //Return if the param is not trigger type and value is null
            if (param.ParamType != AnimationParameter.Type.Trigger && value == null) { return; }

            //Mark dirty
            isDirty = true;

            //Update param value.
            if (!updateParamValueBuffer.ContainsKey(param))
            {
                updateParamValueBuffer.Add(param, value);
            }
            else
            {
                updateParamValueBuffer[param] = value;
            }
        }

        /// <summary>
        /// 設置動畫參數
        /// </summary>
        /// <param name="paramIndex">動畫參數索引</param>
        /// <param name="value">動畫數值</param>
        /// <param name="animationParameter">動畫物件</param>
        public void SetAnimationParameter(int paramIndex, object value = null, AnimationParameter animationParameter = null)
        {
            //If it's not initialized, return.
            if (!initialized) { return; }

            //If value is not null and animation param is not null
            if (value != null && animationParameter != null)
            {
                //Get original param value.
                object originalParam = GetParameterValue(animationParameter);

                //If value equals original param, return
                if (value.Equals(originalParam))
                {
                    return;
                }
            }

            //If indexToParamName does not have the param index, return
            if (!indexToParamName.ContainsKey(paramIndex)) { return; }

            //Get param name
            string paramName = indexToParamName[paramIndex];

            //Set animation parameter
            SetAnimationParameter(animationParams[paramName], value);
        }
        /// <summary>
        /// 透過動畫名稱設定動畫參數
        /// </summary>
        /// <param name="paramName">動畫名稱</param>
        /// <param name="value">動畫數值</param>
        public void SetAnimationParameter(string paramName, object value = null)
        {
            //If it is not initialized, return.
            if (!initialized) { return; }

            //If it does not have a parameter.
            if (!animationParams.ContainsKey(paramName)) { return; }

            //Set animation parameter
            SetAnimationParameter(animationParams[paramName], value);
        }

        /// <summary>
        /// 透過動畫列舉設定動畫參數
        /// </summary>
        /// <param name="param">動畫列舉</param>
        /// <param name="value">動畫數值</param>
        public void SetAnimationParameter(Enum param, object value = null)
        {
            //If it is not initialized, return.
            if (!initialized) { return; }

            //If enumToParam does not have the param, then added animation param.
            if (!enumToParam.ContainsKey(param))
            {
                // The enum name must match the Animator parameter name; a miss caches null for
                // this enum and does not look it up again later.
                enumToParam.Add(param, GetParameterObject(param.ToString()));
            }

            //Set animation parameter
            SetAnimationParameter(enumToParam[param], value);
        }

        /// <summary>
        /// 移除動畫列舉設定動畫參數
        /// </summary>
        /// <param name="param">動畫列舉</param>
        /// <param name="value">動畫數值</param>
        public void RemoveAnimationParameter(Enum param, object value = null)
        {
            //If enumParam has the param, update the value to animation.
            if (enumToParam.ContainsKey(param))
            {
                //Get animation param.
                AnimationParameter animParam = enumToParam[param];

                //If animation param exists, remove flag in animation buffer and transmit flag.
                if (animParam != null)
                {
                    // A pending value is dropped, but paramValues and the Animator keep the last
                    // applied value.
                    if (updateParamValueBuffer.ContainsKey(animParam))
                    {
                        updateParamValueBuffer.Remove(animParam);
                    }

                    isDirty = true;
                }

                //Remvoe a param from enum param container.
                enumToParam.Remove(param);
            }
        }

        /// <summary>
        /// 更新動畫參數
        /// </summary>
        private void UpdateParameterFromBuffer()
        {
            //If it's not dirty or the indexsortnumbers does not exists, return.
            if (!isDirty || indexSortNumbers.Count == 0)
            {
                return;
            }

            //Set flag false.
            bool transformUpdate = false;

            //把動畫參數存入buffer才set到unity動畫中
            //For each param value buffer's params and value.
            foreach (KeyValuePair<AnimationParameter, object> pair in updateParamValueBuffer)
            {
                //Get param.
                AnimationParameter param = pair.Key;

                //Get value.
                object value = pair.Value;

                //Find the param value in param value dictionary, otherwise create one in the dictionary.
                object paramValueInDict = null;
                paramValues.TryGetValue(param, out paramValueInDict);

                switch (param.ParamType)
                {
                    case AnimationParameter.Type.Float:
                        //If paramValueInDict is not null
                        if (paramValueInDict != null)
                        {
                            //If abs(value - valeInDict) is smaller than the threshold, skip
                            if (Mathf.Abs((float)paramValueInDict - (float)value) < floatValueThreshold) { break; }

                            //Update param value in dictionary.
                            paramValues[param] = value;
                        }
                        else
                        {
                            paramValues.Add(param, value);
                        }

                        transformUpdate = true;
                        // The buffered value must be a boxed float; an int or double boxed here
                        // makes the cast throw.
                        AvatarAnimator.SetFloat(param.Index, (float)value);
                        break;
                    case AnimationParameter.Type.Int:
                        //如果paramValueInDict不等於null
                        if (paramValueInDict != null)
                        {
                            //如果paramValueInDict等於value則return
                            if (paramValueInDict.Equals(value)) { break; }

                            //更新paramValueInDict值
                            paramValues[param] = value;
                        }
                        else
                        {
                            paramValues.Add(param, value);
                        }

                        transformUpdate = true;
                        AvatarAnimator.SetInteger(param.Index, (int)value);
                        break;
                    case AnimationParameter.Type.Bool:
                        //如果paramValueInDict不等於null
                        if (paramValueInDict != null)
                        {
                            //如果paramValueInDict等於value則return
                            if (paramValueInDict.Equals(value)) { break; }

                            //否則更新paramValueInDict值
                            paramValues[param] = value;

                        }
                        else
                        {
                            //否則新增paramValues的參數
                            paramValues.Add(param, value);
                        }
                        transformUpdate = true;
                        AvatarAnimator.SetBool(param.Index, (bool)value);
                        break;
                    case AnimationParameter.Type.Trigger:
                        // Triggers fire every time and do not set transformUpdate, so they are
                        // never sent to other players.
                        AvatarAnimator.SetTrigger(param.Index);
                        break;
                }

            }

            // Only the local player sends values; avatars of other players apply what they receive
            // without echoing it back.
            if (!isOtherPlayer)
            {
                if (transformUpdate)
                {
                    // Sends every recorded value, not only the changed ones; keys and values come
                    // from the same dictionary, so their order lines up.
                    SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMoitonParams(paramValues.Keys.ToArray(), paramValues.Values.ToArray());
                }
            }

            // Cleared after applying, so each buffered value is applied once.
            updateParamValueBuffer.Clear();
            isDirty = false;
        }
    }
}
