// Stands in for the FishNet namespaces the game's generated code imports but takes nothing from (one real FishNet name in each).
using System;

namespace FishNet.CodeGenerating { public sealed class NotSerializerAttribute : Attribute { } }
namespace FishNet.Managing.Object { public abstract class PrefabObjects : UnityEngine.ScriptableObject { } }
namespace FishNet.Object { public sealed class ServerRpcAttribute : Attribute { } }
namespace FishNet.Object.Synchronizing { public enum ReadPermission { Observers } }
namespace FishNet.Object.Synchronizing.Internal { public abstract class SyncBase { } }
