/*
 * Stand-in for the game's own types (not the game): the game manager, the hero, the input handler
 * that shows and hides the cursor, the version number, the treasure tracker and one behaviour
 * that puts the game's own lights on it, the hunter's journal, enemies, pickups, doors and the
 * save data, with only the members the plug-in calls and the host needs to lay out a room.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance => FindObjectOfType<GameManager>();
    public bool IsMenuScene() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Menu_Title";
    public bool IsGameplayScene() => !IsMenuScene() && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "";
}

public class HeroController : MonoBehaviour
{
    public static HeroController instance => FindObjectOfType<HeroController>();
}

public class InputHandler : MonoBehaviour
{
    // Kept out of line so that a Harmony prefix on it always runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCursorEnabled(bool isEnabled)
    {
        Cursor.visible = isEnabled;
        Cursor.lockState = isEnabled ? CursorLockMode.None : CursorLockMode.Locked;
    }
}

public class SetVersionNumber : MonoBehaviour { }

public interface ITreasureTrackerItem
{
    Vector2 TrackingPosition { get; }
    bool IsTrackingActive { get; }
}

public class TreasureTracker : MonoBehaviour
{
    private static List<ITreasureTrackerItem> _activeItems = new List<ITreasureTrackerItem>();
    public float minDistance, targetDistance, maxDistance;

    public static void AddActiveItem(ITreasureTrackerItem item) => _activeItems.Add(item);
    public static void RemoveActiveItem(ITreasureTrackerItem item) => _activeItems.Remove(item);
}

/// <summary>One of the game's own things that the tracker lights up while it is enabled.</summary>
public class TrackerLight : MonoBehaviour, ITreasureTrackerItem
{
    public Vector2 TrackingPosition => transform.position;
    public bool IsTrackingActive => isActiveAndEnabled;
    void OnEnable() => TreasureTracker.AddActiveItem(this);
    void OnDisable() => TreasureTracker.RemoveActiveItem(this);
}

public class Remasker : MonoBehaviour { }

public class EnemyJournalRecord : Object
{
    public string DisplayName { get; set; }
    public int KillsRequired { get; set; }
    public int KillCount { get; set; }
}

public static class EnemyJournalManager
{
    public static EnemyJournalRecord GetRecord(string name) => GetRequiredEnemies().FirstOrDefault(r => r.name == name);
    public static List<EnemyJournalRecord> GetRequiredEnemies() => Resources.FindObjectsOfTypeAll<EnemyJournalRecord>().ToList();
}

public class EnemyDeathEffects : MonoBehaviour
{
    private EnemyJournalRecord journalRecord;
}

public class HealthManager : MonoBehaviour
{
    private bool isDead;
}

public class SavedItem : Object
{
    private string popupName;
    public string GetPopupName() => popupName;
}

public class CollectableItemPickup : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    private SavedItem item;
}

public class TransitionPoint : MonoBehaviour
{
    public string targetScene;
}

/// <summary>Save values kept per scene and object id.</summary>
public class PersistentItems<T>
{
    readonly Dictionary<(string, string), T> values = new Dictionary<(string, string), T>();
    public T GetValueOrDefault(string sceneName, string id) => values.TryGetValue((sceneName, id), out T v) ? v : default(T);
    public void SetValue(string sceneName, string id, T value) => values[(sceneName, id)] = value;
}

public class SceneData
{
    public static SceneData instance = new SceneData();
    public PersistentItems<bool> PersistentBools = new PersistentItems<bool>();
    public PersistentItems<int> PersistentInts = new PersistentItems<int>();
}

/// <summary>A named list in the player's data; GetData gives the entry of that name.</summary>
public class NamedData<T> where T : new()
{
    readonly Dictionary<string, T> entries = new Dictionary<string, T>();
    public T GetData(string name) => entries.TryGetValue(name, out T d) ? d : entries[name] = new T();
}

public class ReelbugData { public bool IsDeposited; }
public class CollectableData { public int Amount; }

public class PlayerData
{
    public static PlayerData instance = new PlayerData();
    public NamedData<ReelbugData> ReelbugsDeposited = new NamedData<ReelbugData>();
    public NamedData<CollectableData> Collectables = new NamedData<CollectableData>();
}
