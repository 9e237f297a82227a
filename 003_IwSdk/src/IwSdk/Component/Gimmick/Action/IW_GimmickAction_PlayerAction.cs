/*
 * Action that reports the PlayerAction type and stores an ordered list of CommandParameter
 * entries, each a command string with separate int, float, string and GameObject argument lists.
 * GetCommands and the properties return the stored List instances themselves, so a caller that
 * modifies them changes the component's data directly.
 */
using IwSdk.Common.Constant;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_PlayerAction : IW_GimmickActionCluster
    {
        /// <summary>
        /// Marked Serializable so Unity saves and edits each entry inline within commands_. Every
        /// argument list starts empty rather than null.
        /// </summary>
        [Serializable]
        public class CommandParameter
        {
            //メンバ変数

            //コマンド
            [SerializeField] private string command_ = "";

            //引数
            [SerializeField] private List<int> intParams_ = new List<int>();
            [SerializeField] private List<float> floatParams_ = new List<float>();
            [SerializeField] private List<string> strParams_ = new List<string>();
            [SerializeField] private List<GameObject> gameObjectParams_ = new List<GameObject>();


            //プロパティ

            public string Command { get => command_;}
            public List<int> IntParams { get => intParams_;}
            public List<float> FloatParams { get => floatParams_;}
            public List<string> StrParams { get => strParams_;}
            public List<GameObject> GameObjectParams { get => gameObjectParams_;}
        }

        [SerializeField] private List<CommandParameter> commands_ = new List<CommandParameter>();

        public List<CommandParameter> GetCommands() { return commands_; }

        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.PlayerAction;

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
