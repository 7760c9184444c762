// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem's current selection and the select/deselect callbacks it sends.
namespace UnityEngine.EventSystems;

public class BaseEventData
{
    public BaseEventData(EventSystem eventSystem) { }
}

public interface ISelectHandler
{
    void OnSelect(BaseEventData eventData);
}

public interface IDeselectHandler
{
    void OnDeselect(BaseEventData eventData);
}

public class EventSystem : MonoBehaviour
{
    public static EventSystem current { get; set; }
    public GameObject currentSelectedGameObject { get; private set; }

    void Awake() => current = this;

    void OnDestroy()
    {
        if (ReferenceEquals(current, this)) current = null;
    }

    public void SetSelectedGameObject(GameObject selected)
    {
        if (ReferenceEquals(selected, currentSelectedGameObject)) return;
        var eventData = new BaseEventData(this);
        // This stub calls handlers even on disabled behaviours, whereas Unity sends select events
        // only to active, enabled ones.
        if (currentSelectedGameObject)
            foreach (var handler in currentSelectedGameObject.Components<IDeselectHandler>()) handler.OnDeselect(eventData);
        currentSelectedGameObject = selected;
        if (selected)
            foreach (var handler in selected.Components<ISelectHandler>()) handler.OnSelect(eventData);
    }
}
