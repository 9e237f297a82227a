// Stands in for outside namespaces that the code imports while using nothing of theirs (DOTween, MEC,
// UniTask, SteamVR, Ookii dialogs, I2 Localization, Windows Forms,
// VR Standard Assets, Twity models, Firebase storage tools, PDF Renderer internals, JetBrains annotations, MessagePack, SharpZipLib,
// the Unity editor). A namespace is seen from another assembly only through a type, hence one each.
namespace DG.Tweening { internal static class Namespace { } }
namespace MEC { internal static class Namespace { } }
namespace UniRx.Async { internal static class Namespace { } }
namespace Cysharp.Threading.Tasks { internal static class Namespace { } }
namespace Valve.VR { internal static class Namespace { } }
namespace Valve.VR.InteractionSystem { internal static class Namespace { } }
namespace SteamVR_Standalone_IW { internal static class Namespace { } }
namespace Ookii.Dialogs { internal static class Namespace { } }
namespace I2.Loc { internal static class Namespace { } }
namespace System.Windows.Forms { internal static class Namespace { } }
namespace VRStandardAssets.Utils { internal static class Namespace { } }
namespace VRStandardAssets.Menu { internal static class Namespace { } }
namespace VRStandardAssets.Windows { internal static class Namespace { } }
namespace JetBrains.Annotations { internal static class Namespace { } }
namespace MessagePack { internal static class Namespace { } }
namespace Streamed.MessagePack { internal static class Namespace { } }
namespace Import.MsgPack { internal static class Namespace { } }
namespace ICSharpCode.SharpZipLib.Zip { internal static class Namespace { } }
namespace UnityEditor { internal static class Namespace { } }
namespace Paroxe.PdfRenderer.Internal { internal static class Namespace { } }
namespace FirebaseStorageTools { internal static class Namespace { } }
namespace Unity.Storage.Utility { internal static class Namespace { } }
namespace SRF.UI.Layout { internal static class Namespace { } }
namespace Twity.DataModels.Core { internal static class Namespace { } }
namespace Twity.Responses { internal static class Namespace { } }
