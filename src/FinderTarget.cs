/*
 * Keeps this object on the treasure tracker while enabled, counting it only when its sprite is
 * absent or shown.
 */
using UnityEngine;

public class FinderTarget : MonoBehaviour, ITreasureTrackerItem
{
    public SpriteRenderer sprite;

    public Vector2 TrackingPosition => transform.position;
    public bool IsTrackingActive => isActiveAndEnabled && (sprite == null || sprite.enabled);

    void OnEnable() => TreasureTracker.AddActiveItem(this);
    void OnDisable() => TreasureTracker.RemoveActiveItem(this);
}
