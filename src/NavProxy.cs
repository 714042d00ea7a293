/*
 * Stands in for another transform on the treasure tracker, using its own position when the target
 * or hero is missing.
 */
using UnityEngine;

// Reports a point toward `target` whose distance from the hero is clamped,
// so distant targets still register a tracker direction.
public class NavProxy : MonoBehaviour, ITreasureTrackerItem
{
    public Transform target;
    public bool allowInactive;

    public Vector2 TrackingPosition
    {
        get
        {
            HeroController hc = HeroController.instance;
            if (target == null || hc == null) return transform.position;
            Vector2 h = hc.transform.position;
            Vector2 t = target.position;
            Vector2 d = t - h;
            float m = d.magnitude;
            if (m <= 9f) return t;
            // For a target 50 units away, this reports 38 units along that direction; at 9.5 units
            // it is pushed out to 10.
            return h + d / m * Mathf.Clamp(m, 10f, 38f);
        }
    }

    public bool IsTrackingActive => target != null && (allowInactive || target.gameObject.activeInHierarchy);

    public void Register()
    {
        // Removing first keeps a repeated call from adding this item twice.
        try { TreasureTracker.RemoveActiveItem(this); } catch { }
        TreasureTracker.AddActiveItem(this);
    }
}
