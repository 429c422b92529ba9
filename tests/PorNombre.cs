// Game components that the plug-in looks for only by their type name.
public class ShipItemLampHook : ShipItem { }

public class HangableItem : UnityEngine.MonoBehaviour { }
