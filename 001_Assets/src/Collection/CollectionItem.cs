/*
 * Abstract base for a collection-screen tile. Subclasses supply display data (image id, title,
 * description, status, percent complete, sprite) and hooks for selection, animation status,
 * marking as viewed, and whether a progress bar is shown.
 */
using UnityEngine;

public abstract class CollectionItem : MonoBehaviour
{
    public abstract void SetSelected(bool isSelected);

    public abstract string ImageId { get; }
    public abstract string Title { get; }
    public abstract string Description { get; }
    public abstract string Status { get; }
    public abstract float PercentComplete { get; }
    public abstract bool IsComplete { get; }
    public abstract Sprite Sprite { get; }

    public abstract void SetAnimStatus();
    public abstract void MarkAsViewedOnPage();
    public abstract bool ShouldShowProgressBar();
}
