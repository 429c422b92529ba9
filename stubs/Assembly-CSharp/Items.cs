// Stand-in for the game's own classes (not the game's code): the buttons and items the pointer works on,
// the rigidbody wrapper an item in the world moves with, and the pointer that holds an item.
using System.Runtime.CompilerServices;
using UnityEngine;

public enum TransactionCategory { OTHER }

public class GoPointerButton : MonoBehaviour
{
    public string lookText = "";
    public string description = "";

    public virtual void OnActivate() { }
    public virtual void OnActivate(GoPointer activatingPointer) { OnActivate(); }
}

public class PickupableItem : GoPointerButton
{
    public GoPointer held;

    public virtual void OnDrop() { }
    public virtual void OnAltActivate() { }
    public virtual void OnAltHeld() { }
    public virtual bool AllowOnItemClick(GoPointerButton lookedAtButton) { return false; }
    public virtual bool OnItemClick(PickupableItem heldItem) { return false; }
}

public class ShipItem : PickupableItem
{
    public bool sold;
    public int value;
    public float mass = 1f;
    public float amount;
    public float holdDistance = 1.5f;
    public float holdHeight;
    public bool big;
    public float furniturePlaceHeight;
    public TransactionCategory category;
    public float inventoryScale = 1f;
    public float floaterHeight;
    public bool allowPlacingItems;
    public bool wallAttachment;
    public ItemRigidbody itemRigidbodyC;

    public virtual void OnLoad() { }
    public virtual void OnBuy() { }
    public virtual void UpdateLookText() { }
    public virtual void ExtraLateUpdate() { }

    public Rigidbody GetItemRigidbody() { return itemRigidbodyC != null ? itemRigidbodyC.GetComponent<Rigidbody>() : null; }

    // An item in the world moves with its own rigidbody object, made as soon as the item wakes, with a
    // box like the item's.
    protected virtual void Awake()
    {
        var cuerpo = new GameObject(name + " rigidbody");
        cuerpo.transform.position = transform.position;
        cuerpo.transform.rotation = transform.rotation;
        cuerpo.transform.localScale = transform.lossyScale;
        cuerpo.AddComponent<Rigidbody>();
        BoxCollider caja = GetComponent<BoxCollider>(), copia = cuerpo.AddComponent<BoxCollider>();
        if (caja != null) { copia.center = caja.center; copia.size = caja.size; }
        itemRigidbodyC = cuerpo.AddComponent<ItemRigidbody>();
        itemRigidbodyC.item = this;
        itemRigidbodyC.UpdateMass();
    }

    protected virtual void Start() { OnLoad(); }

    protected virtual void LateUpdate()
    {
        ExtraLateUpdate();
        if (held == null && itemRigidbodyC != null)
        {
            transform.position = itemRigidbodyC.transform.position;
            transform.rotation = itemRigidbodyC.transform.rotation;
        }
    }

    protected virtual void OnDestroy()
    {
        if (itemRigidbodyC != null) Destroy(itemRigidbodyC.gameObject);
    }
}

public class ItemRigidbody : MonoBehaviour
{
    public ShipItem item;
    bool attached;

    public void UpdateMass() { GetComponent<Rigidbody>().mass = item.mass; }

    // The game fixes an item in place (nailed, or hung from a hook) and frees it again.
    public void SetAttached(bool value) { attached = value; }
}

public class GoPointer : MonoBehaviour
{
    PickupableItem heldItem;

    public PickupableItem GetHeldItem() { return heldItem; }

    public void PickUpItem(PickupableItem item)
    {
        if (heldItem != null) DropItem();
        heldItem = item;
        item.held = this;
    }

    public void DropItem()
    {
        PickupableItem item = heldItem;
        if (item == null) return;
        heldItem = null;
        item.held = null;
        item.OnDrop();
    }

    // The held item, and its rigidbody object, float in front of the camera.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void LateUpdate()
    {
        ShipItem item = heldItem as ShipItem;
        if (item == null || Camera.main == null) return;
        Transform cam = Camera.main.transform;
        item.transform.position = cam.position + cam.forward * item.holdDistance + cam.up * item.holdHeight;
        item.transform.rotation = cam.rotation;
        if (item.itemRigidbodyC != null)
        {
            item.itemRigidbodyC.transform.position = item.transform.position;
            item.itemRigidbodyC.transform.rotation = item.transform.rotation;
        }
    }
}

public class LookUI : MonoBehaviour
{
    GoPointer pointer;
    TextMesh controlsText;
    GameObject licon, ricon;

    void Awake()
    {
        pointer = FindObjectOfType<GoPointer>();
        controlsText = Hijo("controls text").AddComponent<TextMesh>();
        licon = Hijo("left icon");
        ricon = Hijo("right icon");
    }

    GameObject Hijo(string nombre)
    {
        var g = new GameObject(nombre);
        g.transform.SetParent(transform, false);
        return g;
    }

    void ShowLicon() { licon.SetActive(true); }
    void ShowRicon() { ricon.SetActive(true); }

    // The prompt for what the pointer looks at: an item offers to be picked up, other buttons say
    // their own text.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowLookText(GoPointerButton button)
    {
        licon.SetActive(false);
        ricon.SetActive(false);
        controlsText.text = button is PickupableItem && pointer.GetHeldItem() == null ? "pick up" : button.lookText;
        if (controlsText.text != "") ShowLicon();
    }
}
