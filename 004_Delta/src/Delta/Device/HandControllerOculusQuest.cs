/*
 * Maps Quest thumbstick and button input. HandActionLeft quick-moves by stick position.
 * HandActionRight enters teleport on an upward tilt, jumps on primary button release and turns by
 * 30 either way on a sideways tilt. Quick moves and turns need quickMoveFlag, each turn starts
 * QuickMoveDelay, and teleport ends once the stick returns near center.
 */
using System;
using Cinemachine;
using Delta.Core.Utility;
using Delta.Core.Test;
using Frontier.VtClient.Gimmick;
using Frontier.VtClient.Cinematography;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.Jukebox;
using Delta.VtClient;
using Delta.VtClient.Teleporter;
using Delta.Device;
using I2.Loc;
using UnityEngine;

namespace Delta.Device
{
/// <summary>
/// MMVV VR用のOculusQuest用のControllerクラス
/// 
/// </summary>
public class HandControllerOculusQuest : HandControllerVr
{

    protected override void HandActionLeft()
    {
        if(!quickMoveFlag){return;}        

        Vector2 stickValue = xrInput.GetPadStickValue( GetDeviceRoleByHandType(handType), 0 );


        QuickMoveByPos(stickValue);
    }

    protected override void HandActionRight()
    {
        Vector2 stickValue = xrInput.GetPadStickValue( GetDeviceRoleByHandType(handType), 0 );

        //テレポートオブジェクドを表示
        if ( stickValue.y > 0.5f && System.Math.Abs(stickValue.x) < 0.5f)
        {
            // Tilt example: (0.2, 0.8) enters Teleport, while (0.6, 0.6) does not, because x is
            // too far from center.
            moveCtl.SetMoveNavTransform(transform);
            ChangeCameraDispLayer(true);
            state = State.Teleport;
        }

        //ジャンプ
        if(xrInput.GetPrimaryUp( GetDeviceRoleByHandType(handType), 0 ))
        {
            moveCtl.Jump();
        }

        // Teleport and jump above work regardless of quickMoveFlag; only the turns below need it.
        if(!quickMoveFlag){return;}

        if(stickValue.x > 0.5f && System.Math.Abs(stickValue.y) < 0.5f){
            moveCtl.TurnHeadCenter(30);
            StartCoroutine(QuickMoveDelay());
        }
        else if(stickValue.x < -0.5f && System.Math.Abs(stickValue.y) < 0.5f){
            moveCtl.TurnHeadCenter(-30);
            StartCoroutine(QuickMoveDelay());
        }
    }

    protected override bool TeleportRelease()
    {
        var stickValue = xrInput.GetPadStickValue( GetDeviceRoleByHandType(handType), 0 );

        // Dead zone: both axes must be strictly within ±0.2, so (0.1, -0.15) releases and (0.2, 0)
        // does not.
        if(  -0.2f < stickValue.x && stickValue.x < 0.2f 
            && -0.2f < stickValue.y && stickValue.y < 0.2f)
        {
            return true;
        }

        return false;
    }
}
}
