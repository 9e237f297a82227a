/*
 * Oculus Go controller that adds nothing to HandControllerBase, so all of its behaviour, including
 * ray selection and scrolling, comes from the base class.
 */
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
public class HandControllerOculusGo : HandControllerBase
{

}
}
