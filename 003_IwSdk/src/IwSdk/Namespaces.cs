// Namespaces the SDK's files import while nothing of theirs is used; declared empty so the imports resolve.
namespace IwSdk.Core.Actor.Gimmick { }
namespace IwSdk.WebAPI { }
namespace IwSdk.Provider { }
namespace IwSdk.Common.Class { }
namespace IwSdk.Common.Utils { }
namespace IwSdk.Component.Character.Event { }
namespace IwSdk.Component.SpeakTextBubble { }
namespace IwSdk.Component.StoredInfo { }
namespace IwSdk.Component.Gimmick.Base { }
namespace IwSdk.Component.Gimmick.Event { }
namespace IwSdk.Component.Gimmick.Util { }
namespace IwSdk.Component.Gimmick.Condition { }
namespace IwSdk.Component.Gimmick.Area { }
