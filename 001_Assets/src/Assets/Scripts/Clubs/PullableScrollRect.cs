using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A scroll view that tells when the player lets go after pulling the list up past its bottom end (to load more).
/// </summary>
public class PullableScrollRect : ScrollRect, IEndDragHandler
{
    public event Delegates.Action onPullBottom;

    public void OnEndDrag(PointerEventData eventData)
    {
        if (verticalNormalizedPosition < 0f && onPullBottom != null)
        {
            onPullBottom();
        }
    }
}
